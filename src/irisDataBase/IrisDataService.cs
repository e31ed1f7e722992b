/*
 * Reads the person table into Person objects, from the local connection or from any open
 * connection passed in, as the server sync does.
 */
using MySqlConnector;
using System.Collections.Generic;

namespace irisDataBase
{
    /// <summary>
    /// 读取虹膜数据
    /// </summary>
    public class IrisDataService
    {
        /// <summary>
        /// 本地数据库中所有人员的特征码
        /// </summary>
        public List<Person> getAllIrisCodeLocal()
        {
            return getAllPerson(DatabaseLocal.mySqlConnect);
        }

        internal static List<Person> getAllPerson(MySqlConnection connection)
        {
            List<Person> list = new List<Person>();
            // The connection must already be open; otherwise ExecuteReader throws to the caller.
            using (MySqlCommand cmd = new MySqlCommand("SELECT id, name, left_code, right_code, permission FROM person", connection))
            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // id, name and permission are read with no null check, so a NULL there throws;
                    // only the two code columns may be NULL and become null.
                    list.Add(new Person
                    {
                        id = reader.GetString(0),
                        name = reader.GetString(1),
                        left_code = reader.IsDBNull(2) ? null : reader.GetString(2),
                        right_code = reader.IsDBNull(3) ? null : reader.GetString(3),
                        permission = reader.GetInt32(4)
                    });
                }
            }
            return list;
        }
    }
}
