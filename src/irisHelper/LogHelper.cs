/*
 * Appends one timestamped line naming the type to iris.log in the program directory; the lock
 * keeps lines from this process's threads apart.
 */
using System;
using System.IO;

namespace irisHelper
{
    /// <summary>
    /// 日志：写入程序目录下的 iris.log
    /// </summary>
    public class LogHelper
    {
        private static readonly object locker = new object();

        public static void WriteLog(Type t, string msg)
        {
            lock (locker)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iris.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + t + "] " + msg + Environment.NewLine);
            }
        }
    }
}
