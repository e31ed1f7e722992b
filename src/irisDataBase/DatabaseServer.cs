/*
 * Server twin of DatabaseLocal with its own single connection, opened through DatabaseLocal.Open,
 * so failures are logged and give -1.
 */
using MySqlConnector;

namespace irisDataBase
{
    /// <summary>
    /// 中心服务器数据库
    /// </summary>
    public class DatabaseServer
    {
        public static MySqlConnection mySqlConnect = new MySqlConnection();

        /// <summary>
        /// 打开数据库，成功返回0，失败返回-1
        /// </summary>
        public static int OpenDB(DbConfig config)
        {
            return DatabaseLocal.Open(mySqlConnect, config);
        }

        public static void CloseDB()
        {
            mySqlConnect.Close();
        }
    }
}
