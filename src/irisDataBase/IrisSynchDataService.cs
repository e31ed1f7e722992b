/*
 * Changes the local person table, each change in one transaction on the local connection: Run
 * begins it, runs the work and commits, and turns any exception into a logged -1, the uncommitted
 * transaction being rolled back when disposed.
 */
using irisHelper;
using MySqlConnector;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace irisDataBase
{
    /// <summary>
    /// 同步本地数据库；各方法成功返回0，失败返回-1
    /// </summary>
    public class IrisSynchDataService
    {
        /// <summary>
        /// 用中心服务器的人员替换本地人员
        /// </summary>
        public int updateTable(ref string importResult)
        {
            int ret = Run(tr =>
            {
                // The server rows are read, through DatabaseServer's already opened connection,
                // before the delete, so a failed read leaves the local table unchanged.
                List<Person> persons = IrisDataService.getAllPerson(DatabaseServer.mySqlConnect);
                Execute(tr, "DELETE FROM person");
                Save(tr, persons);
            });
            importResult = ret == 0 ? "success" : "fail";
            return ret;
        }

        /// <summary>
        /// 新增或更新人员，data 为 JSON 数组
        /// </summary>
        public int updateTableFromOffline(string data)
        {
            return Run(tr => Save(tr, JsonConvert.DeserializeObject<List<Person>>(data)));
        }

        /// <summary>
        /// msg：addPerson:JSON 数组，addPermission:id,id 或 deletePermission:id,id
        /// </summary>
        public int updateTableFromServer(string msg)
        {
            // msg must contain ':'; with none, IndexOf gives -1 and Substring throws, outside Run.
            int index = msg.IndexOf(':');
            string command = msg.Substring(0, index);
            string data = msg.Substring(index + 1);
            if (command == "addPerson") return updateTableFromOffline(data);
            return Run(tr =>
            {
                foreach (string id in data.Split(','))
                {
                    // addPermission sets 1 and any other command 0; an id that matches no row
                    // throws, so "addPermission:p1,nobody" rolls back the change to p1 as well.
                    if (Execute(tr, "UPDATE person SET permission = @p0 WHERE id = @p1", command == "addPermission" ? 1 : 0, id.Trim()) == 0)
                        throw new Exception("no person " + id);
                }
            });
        }

        public int clearTableFromOffline()
        {
            return Run(tr => Execute(tr, "DELETE FROM person"));
        }

        private static void Save(MySqlTransaction tr, List<Person> persons)
        {
            foreach (Person p in persons)
            {
                // Existing ids get the new name and codes but keep their permission: an existing
                // d1 with permission 1 stays 1.
                Execute(tr, "INSERT INTO person (id, name, left_code, right_code, permission) VALUES (@p0, @p1, @p2, @p3, @p4) " +
                    "ON DUPLICATE KEY UPDATE name = VALUES(name), left_code = VALUES(left_code), right_code = VALUES(right_code)",
                    p.id, p.name, p.left_code, p.right_code, p.permission);
            }
        }

        private static int Execute(MySqlTransaction tr, string sql, params object[] values)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, DatabaseLocal.mySqlConnect, tr))
            {
                // Parameters are named by position, @p0 for the first value, to match the
                // placeholders in the SQL.
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                return cmd.ExecuteNonQuery();
            }
        }

        private static int Run(Action<MySqlTransaction> work)
        {
            try
            {
                // The local connection must be open; a failure anywhere in here, BeginTransaction
                // included, ends in the catch.
                using (MySqlTransaction tr = DatabaseLocal.mySqlConnect.BeginTransaction())
                {
                    work(tr);
                    tr.Commit();
                }
                return 0;
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(typeof(IrisSynchDataService), "数据库更新失败：" + e.Message);
                return -1;
            }
        }
    }
}
