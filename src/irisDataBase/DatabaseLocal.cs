/*
 * Holds the shared local MySQL connection and the open routine that DatabaseServer reuses; a
 * failed open is logged and reported as -1 instead of thrown.
 */
using irisHelper;
using MySqlConnector;
using System;

namespace irisDataBase
{
    /// <summary>
    /// 数据库连接配置
    /// </summary>
    public class DbConfig
    {
        public string ConnectionString;
        public string ListenPort;
        public string ServerIp;
        public string ServerAppPort;
    }

    /// <summary>
    /// 本地数据库
    /// </summary>
    public class DatabaseLocal
    {
        /// <summary>
        /// One connection object for the whole process; IrisDataService and IrisSynchDataService
        /// run every local command on it.
        /// </summary>
        public static MySqlConnection mySqlConnect = new MySqlConnection();

        /// <summary>
        /// 打开数据库，成功返回0，失败返回-1
        /// </summary>
        public static int OpenDB(DbConfig config)
        {
            return Open(mySqlConnect, config);
        }

        public static void CloseDB()
        {
            mySqlConnect.Close();
        }

        internal static int Open(MySqlConnection connection, DbConfig config)
        {
            try
            {
                // Closing first lets the same object be reopened with a new connection string,
                // which can only be changed while closed; closing a closed connection does
                // nothing.
                connection.Close();
                connection.ConnectionString = config.ConnectionString;
                connection.Open();
                return 0;
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(typeof(DatabaseLocal), "OpenDB failed：" + e.Message);
                return -1;
            }
        }
    }
}
