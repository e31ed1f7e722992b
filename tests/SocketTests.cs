/*
 * Tests of the messages the program accepts on its listen port, each sent over a fresh TCP
 * connection, checking the reply, the local table, the in-memory list and, for syncs, the result
 * on panel1. They share the running program, so each seeds the tables it reads and leaves the
 * program idle.
 */
using IrisDoor;
using System;
using System.IO;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static irisRefactor.Tests.ProgramFixture;

namespace irisRefactor.Tests
{
    [Collection("program")]
    public class SocketTests
    {
        private readonly ProgramFixture program;
        /// <summary>
        /// Read when each test class instance is built, after the fixture has run Start and filled
        /// ProMemory.appConfig.
        /// </summary>
        private readonly string local = ProMemory.appConfig.DbLocalConfig.ConnectionString;
        private readonly string server = ProMemory.appConfig.DbServerConfig.ConnectionString;

        public SocketTests(ProgramFixture program)
        {
            this.program = program;
        }

        private static string CodeList()
        {
            // "id,permission" pairs joined by ';' in list order, such as "s1,1;s2,0".
            return string.Join(";", ProMemory.proConfig.CodeListMgr.CodeList.Select(p => p.id + "," + p.permission));
        }

        /// <summary>Waits for the result on panel1, then for the panel to hide and the camera to resume.</summary>
        private void Shows(string text)
        {
            WaitFor(() => program.Form.panel1.Visible && program.Form.label6.Text == text);
            // The second wait also needs the sync flag cleared and eye finding back on, so the
            // next test starts from an idle program.
            WaitFor(() => !program.Form.panel1.Visible && !ProMemory.isSyning && ProMemory.findingEyes);
        }

        /// <summary>Sends "update" and returns the request line that the program posted the result with.</summary>
        private static string Update()
        {
            // This listener takes the place of the central server's HTTP endpoint at
            // ServerIp:ServerAppPort; it starts before "update" is sent so the result post can
            // connect.
            TcpListener listener = new TcpListener(IPAddress.Parse(ProMemory.appConfig.DbServerConfig.ServerIp), Convert.ToInt32(ProMemory.appConfig.DbServerConfig.ServerAppPort));
            listener.Start();
            try
            {
                Task<TcpClient> post = listener.AcceptTcpClientAsync();
                // "update" is answered at once; the result comes afterwards as a separate HTTP
                // request.
                Assert.Equal("ok", Send("update"));
                Assert.True(post.Wait(15000));
                using (TcpClient client = post.Result)
                {
                    StreamReader reader = new StreamReader(client.GetStream());
                    string request = reader.ReadLine();
                    // Skips the headers up to the blank line, then answers with an empty 200 so
                    // the program's request completes.
                    while (reader.ReadLine() != "") { }
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n");
                    client.GetStream().Write(reply, 0, reply.Length);
                    return request;
                }
            }
            finally
            {
                // Stopping in finally frees the port for the next Update call.
                listener.Stop();
            }
        }

        private static void SetDoorSystemEnable(string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(typeof(Program).Assembly.Location);
            config.AppSettings.Settings["doorSystemEnable"].Value = value;
            // Saved to the program's own config file; ConfigHelper rereads the file, so the next
            // message sees the change.
            config.Save();
        }

        [Fact]
        public void Open_opens_the_door_only_when_enabled()
        {
            int opened = DoorSystem.OpenCount;
            Assert.Equal("ok", Send("open"));
            Assert.Equal(opened + 1, DoorSystem.OpenCount);

            //an address that AllowedClientIps doesn't list gets no "ok" and opens nothing
            string reply = null;
            // A rejected address may have its connection closed or reset; Record.Exception
            // swallows that and leaves reply null, which also counts as not "ok".
            Record.Exception(() => reply = Send("open", "127.0.0.2"));
            Assert.NotEqual("ok", reply);
            Assert.Equal(opened + 1, DoorSystem.OpenCount);

            SetDoorSystemEnable("false");
            try
            {
                // While disabled, the program still answers "ok" but the open count stays the
                // same.
                Assert.Equal("ok", Send("open"));
                Assert.Equal(opened + 1, DoorSystem.OpenCount);
            }
            finally
            {
                SetDoorSystemEnable("true");
            }
        }

        [Fact]
        public void Update_replaces_the_local_persons_by_the_server_ones_and_posts_success()
        {
            // Inserts without column names follow the table order id, name, left_code, right_code,
            // permission.
            Sql(server, "DELETE FROM person; INSERT INTO person VALUES ('s1', '李四', 'AA==', 'BB==', 1), ('s2', '王五', 'CC==', NULL, 0)");
            Sql(local, "DELETE FROM person; INSERT INTO person (id, name) VALUES ('old', '旧')");
            Assert.Equal("POST /device/receiveMsg?msg=success HTTP/1.1", Update());
            Shows("数据库更新成功！");
            Assert.Equal(Rows(server), Rows(local));
            // The in-memory list is reloaded as well as the table.
            Assert.Equal("s1,1;s2,0", CodeList());
        }

        [Fact]
        public void Update_posts_and_shows_the_failure_when_the_server_database_cannot_open()
        {
            Sql(local, "DELETE FROM person; INSERT INTO person (id, name) VALUES ('old', '旧')");
            // The program reads this same DbServerConfig object, so its next server open targets a
            // database that does not exist; finally restores it.
            ProMemory.appConfig.DbServerConfig.ConnectionString = server.Replace("iris_server", "iris_missing");
            try
            {
                Assert.Equal("POST /device/receiveMsg?msg=fail HTTP/1.1", Update());
                Shows("数据库更新失败！");
            }
            finally
            {
                ProMemory.appConfig.DbServerConfig.ConnectionString = server;
            }
            // The failed read comes before any delete, so the local row survives.
            Assert.Equal("old,旧,,,0;", Rows(local));
        }

        [Fact]
        public void Clear_from_offline_empties_the_local_persons()
        {
            Sql(local, "DELETE FROM person; INSERT INTO person (id, name) VALUES ('c1', '甲'), ('c2', '乙')");
            Assert.Equal("ok", Send("clear from offline"));
            Assert.Equal("", Rows(local));
            // Checked right after the reply, so the list must be reloaded before "ok" is sent.
            Assert.Equal("", CodeList());
        }

        [Fact]
        public void Data_from_offline_adds_and_updates_persons()
        {
            Sql(local, "DELETE FROM person; INSERT INTO person VALUES ('d1', '旧名', 'AA==', NULL, 1)");
            Assert.Equal("ok", Send("data from offline[{\"id\":\"d1\",\"name\":\"赵六\",\"left_code\":\"AQ==\",\"right_code\":\"Ag==\"}," +
                "{\"id\":\"d2\",\"name\":\"钱七\",\"left_code\":\"Aw==\",\"right_code\":null}]"));
            Shows("数据库更新成功！");
            // d1 keeps permission 1 because the upsert leaves that column alone; d2 has none in
            // the JSON and is stored with 0.
            Assert.Equal("d1,赵六,AQ==,Ag==,1;d2,钱七,Aw==,,0;", Rows(local));
            Assert.Equal("d1,1;d2,0", CodeList());
        }

        [Fact]
        public void AddPerson_adds_the_server_persons()
        {
            Sql(local, "DELETE FROM person");
            Assert.Equal("ok", Send("addPerson:[{\"id\":\"a1\",\"name\":\"孙八\",\"left_code\":\"BA==\",\"right_code\":\"BQ==\"}]"));
            Shows("数据库更新成功！");
            Assert.Equal("a1,孙八,BA==,BQ==,0;", Rows(local));
            Assert.Equal("a1,0", CodeList());

            //persons and a permission sent at the same time all land
            Task<string>[] sends = new[] { "a2", "a3", "a4" }.Select(id => Task.Run(() => Send("addPerson:[{\"id\":\"" + id + "\",\"name\":\"" + id + "\"}]")))
                .Concat(new[] { Task.Run(() => Send("addPermission:a1")) }).ToArray();
            // Every one of the concurrent messages must still be answered "ok".
            Assert.All(sends, send => Assert.Equal("ok", send.Result));
            // Polled, because the four messages may finish in any order.
            WaitFor(() => Rows(local) == "a1,孙八,BA==,BQ==,1;a2,a2,,,0;a3,a3,,,0;a4,a4,,,0;");
            Thread.Sleep(3500);
            // Ends idle so the next test does not see this test's result panel.
            WaitFor(() => !program.Form.panel1.Visible && !ProMemory.isSyning && ProMemory.findingEyes);
        }

        [Fact]
        public void Permissions_are_granted_and_revoked_and_an_unknown_id_fails()
        {
            Sql(local, "DELETE FROM person; INSERT INTO person (id, name) VALUES ('p1', '甲'), ('p2', '乙')");
            Assert.Equal("ok", Send("addPermission:p1,p2"));
            // As with clearing, a permission change reloads the list before the reply.
            Assert.Equal("p1,1;p2,1", CodeList());
            Assert.Equal("ok", Send("deletePermission:p1"));
            Assert.Equal("p1,甲,,,0;p2,乙,,,1;", Rows(local));

            // nobody matches no row, so the whole message fails and p1, listed first, keeps 0.
            Assert.Equal("fail", Send("addPermission:p1,nobody"));
            Assert.Equal("p1,甲,,,0;p2,乙,,,1;", Rows(local));
            Assert.Equal("p1,0;p2,1", CodeList());
        }
    }
}
