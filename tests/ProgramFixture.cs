/*
 * One-time setup shared by the "program" test collection: it seeds the local database, runs
 * Program.Start and the message loop on a separate STA thread, and waits until the form is shown.
 * Its helpers run SQL, dump the person table, send one message to the program's listener, poll
 * conditions and read the log.
 */
using irisRefactor;
using irisRefactor.FrmService;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace irisRefactor.Tests
{
    /// <summary>
    /// Starts the program once, as Program.Main does, on its own UI thread, with one person in the local database.
    /// </summary>
    public class ProgramFixture
    {
        public Form1 Form;
        public List<irisDataBase.Person> StartList;

        public ProgramFixture()
        {
            // ProMemory.appConfig does not exist yet, so a fresh AppConfig supplies the connection
            // string; unlisted columns take the table defaults.
            Sql(new AppConfig().DbLocalConfig.ConnectionString, "DELETE FROM person; INSERT INTO person (id, name, left_code) VALUES ('start', '张三', 'AAEC')");
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                Form = Program.Start();
                // The list reference is captured right after Start, before any sync can replace
                // it.
                StartList = ProMemory.proConfig.CodeListMgr.CodeList;
                Form.Shown += (sender, e) => shown.Set();
                Application.Run(Form);
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Setup fails if the form is not shown within 20 seconds.
            Assert.True(shown.WaitOne(20000));
        }

        public static void Sql(string connectionString, string sql)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                new MySqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        public static string Rows(string connectionString)
        {
            StringBuilder rows = new StringBuilder();
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                // Each row becomes "id,name,left_code,right_code,permission;" with NULL printed as
                // empty, as in "old,旧,,,0;".
                MySqlDataReader reader = new MySqlCommand("SELECT id, name, left_code, right_code, permission FROM person ORDER BY id", connection).ExecuteReader();
                while (reader.Read()) rows.Append(string.Join(",", reader[0], reader[1], reader[2], reader[3], reader[4]) + ";");
            }
            return rows.ToString();
        }

        /// <summary>One message over one TCP connection, as the server sends it (from the address from); returns the reply.</summary>
        public static string Send(string msg, string from = "127.0.0.1")
        {
            // Binding the local end to from, with port 0, makes the program see that source
            // address.
            using (TcpClient client = new TcpClient(new IPEndPoint(IPAddress.Parse(from), 0)))
            {
                client.Connect("127.0.0.1", Convert.ToInt32(ProMemory.appConfig.DbServerConfig.ListenPort));
                byte[] bytes = Encoding.UTF8.GetBytes(msg);
                client.GetStream().Write(bytes, 0, bytes.Length);
                // Shutting down the send side ends the message; the reply is then read until the
                // program closes the connection.
                client.Client.Shutdown(SocketShutdown.Send);
                Task<string> reply = new StreamReader(client.GetStream()).ReadToEndAsync();
                Assert.True(reply.Wait(20000), msg + ": no reply");
                return reply.Result;
            }
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls up to 150 times, 100 ms apart (about 15 s), then asserts once more, so a
            // condition that turns true late still passes.
            for (int i = 0; i < 150 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        public static string Log()
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iris.log"));
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}
