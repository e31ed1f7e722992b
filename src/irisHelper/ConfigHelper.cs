/*
 * Reads one appSettings value, opening the config file anew on each call so saved changes show at
 * once; a missing key gives null.
 */
using System.Configuration;

namespace irisHelper
{
    /// <summary>
    /// 读取程序的 App.config（appSettings），每次从文件读取
    /// </summary>
    public class ConfigHelper
    {
        public static string GetAppConfig(string strKey)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(typeof(ConfigHelper).Assembly.Location);
            return config.AppSettings.Settings[strKey]?.Value;
        }
    }
}
