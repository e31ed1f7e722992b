/*
 * Runs a TCP command server that accepts connections only from the addresses in the
 * AllowedClientIps setting and reads one text command per connection. start binds the configured
 * port and launches ListenClientConnect, which gives each accepted socket its own ReceiveMessage
 * thread. The commands open the door, clear or refill the local iris tables, or apply person and
 * permission changes. All database work runs under dbLock because the payload fields, the result
 * field and the database connections are shared statics. Each update method opens its databases,
 * rebuilds the iris code list, closes the connections and shows the outcome on the active form;
 * three seconds later it clears isSyning and puts the camera back into waiting or continuous
 * streaming.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Threading;
using System.Reflection;
using irisHelper;
using irisDataBase;
using IrisDoor;
using irisRefactor.FrmService;

namespace irisRefactor.IrisScoket
{
    /// <summary>
    /// Instance members record the accepted connections, while the payload and result fields are
    /// static so the static update methods can reach them.
    /// </summary>
    class SocketHelper
    {
        /// <summary>
        /// Created by start; the listener thread blocks on its Accept.
        /// </summary>
        public static Socket serverSocket;//服务端
        /// <summary>
        /// Overwritten by every Accept, so it holds only the latest connection; the receive threads
        /// get their socket as a thread argument instead.
        /// </summary>
        private static Socket clientSocket;
        /// <summary>
        /// Text of the last "data from offline" command with the marker removed; written and read
        /// under dbLock and emptied after a successful local open.
        /// </summary>
        private static string dataFromOffline = "";
        /// <summary>
        /// Full text of the last addPerson, addPermission or deletePermission command, passed
        /// unchanged to updateTableFromServer.
        /// </summary>
        private static string dataFromServer = "";
        /// <summary>
        /// Code of the last updateDatabaseFromServer run, 0 for success; the permission branch
        /// reads it while it still holds dbLock, so no other update can overwrite it first.
        /// </summary>
        private static int updatePermissionResult = 0;
        //数据库更新一次只做一个：上面的数据和结果、数据库连接都是共用的
        private static object dbLock = new object();

        /// <summary>
        /// Accepted sockets are appended here and never removed in this class.
        /// </summary>
        private List<Socket> allClientSocket = new List<Socket>();
        /// <summary>
        /// Filled in the same order as allClientSocket, so matching indexes refer to the same
        /// connection.
        /// </summary>
        private List<string> allClientIp = new List<string>();

        /// <summary>
        /// Listening on IPAddress.Any accepts connections on every local IPv4 interface at
        /// ListenPort; it must run before any command can arrive.
        /// </summary>
        public void start()
        {
            //实例化套接字(IP4寻址地址,流式传输,TCP协议)
            IPAddress ip = IPAddress.Any;
            // ListenPort is stored as text; a non-numeric value throws here before any socket is
            // created.
            int serverPort = Convert.ToInt32(ProMemory.appConfig.DbServerConfig.ListenPort);
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            //创建IP对象
            ////创建网络节点对象包含ip和port
            IPEndPoint point = new IPEndPoint(ip, serverPort);
            //将套接字绑定到一个本地终结点
            serverSocket.Bind(point);

            //将套接字的连接队列长度设置为10
            serverSocket.Listen(10);

            //创建负责监听的线程
            Thread th = new Thread(ListenClientConnect);
            // A background thread lets the process exit without waiting for the endless Accept
            // loop.
            th.IsBackground = true;
            th.Start();
            LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "开始监听..." + serverPort);
        }

        /// <summary>
        /// 监听客户端
        /// </summary>
        private void ListenClientConnect()
        {
            // Accepts one connection at a time; all reading happens on the per-connection threads.
            while (true)
            {
                clientSocket = serverSocket.Accept();
                ////客户端网络结点号
                IPAddress ip = ((IPEndPoint)clientSocket.RemoteEndPoint).Address;
                ////端口号
                int port = ((IPEndPoint)clientSocket.RemoteEndPoint).Port;
                //只接受设置中列出的地址（中心服务器、离线采集端）的指令
                if (!ConfigHelper.GetAppConfig("AllowedClientIps").Split(',').Any(a => a.Trim() == ip.ToString()))
                {
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "拒绝未授权地址的连接：" + ip);
                    clientSocket.Close();
                    continue;
                }
                allClientSocket.Add(clientSocket);
                allClientIp.Add(ip.ToString() + ":" + port.ToString());

                //创建用于接收客户端发来的消息的线程
                Thread threadReceive = new Thread(ReceiveMessage);
                threadReceive.IsBackground = true;
                // The socket is passed as the thread argument, so each thread keeps its own
                // connection even after the next Accept overwrites clientSocket.
                threadReceive.Start(clientSocket);
            }
        }

        ////接收消息
        private void ReceiveMessage(object clientSocket)
        {
            Socket myClientSocket = (Socket)clientSocket;
            int i = 0;
            // Bytes arrive in chunks of up to 1024 and are collected in ms, so a command of any
            // length is read whole.
            byte[] buffer = new byte[1024];
            MemoryStream ms = new MemoryStream();
            try
            {
                // Receive returns 0 only once the client shuts down its sending side, so a client
                // has to finish sending before it can read the reply on the same socket.
                while ((i = myClientSocket.Receive(buffer)) > 0)
                {
                    ms.Write(buffer, 0, i);
                }
                ////将数据写入缓冲区
                ms.Flush();
                ////转成字节数组
                byte[] byteArr = ms.ToArray();
                ////字节数组转成字符串
                string msg = Encoding.UTF8.GetString(byteArr, 0, byteArr.Length);
                byte[] sendMsg;
                // The reply defaults to ok; only the clear and permission branches can turn it
                // into fail, and the background update commands answer ok before their work is
                // done.
                string reply = "ok";
                // "open" and "update" must be the whole message, while the other commands are
                // found anywhere in the text with Contains.
                if (msg == "open")
                {
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "接收到后台的开门指令...");
                    // The door opens only when doorSystemEnable is exactly the lowercase text
                    // true.
                    if (ConfigHelper.GetAppConfig("doorSystemEnable") == "true") DoorSystem.open();                    
                }
                else if (msg == "update")
                {
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "接收到后台的数据库更新指令...");
                    // isSyning is set before the form goes to sleep, so ContinuousShot_TriggerOff
                    // and the trigger loop leave the camera idle until a restore thread clears it.
                    ProMemory.isSyning = true;
                    //暂停采集，由黄灯提示正在更新数据库中
                    ProMemory.IoControllService.setYellowFlash(false);
                    if (ProMemory.formType == "1")
                    {
                        Form1.GetInstance().panel1.Visible = true;
                        Form1.GetInstance().label6.ForeColor = System.Drawing.Color.LimeGreen;
                        Form1.GetInstance().label6.Text = "正在更新数据库，请稍候...";
                        Form1.GetInstance().ReInitializeToSleep();
                    }
                    else if (ProMemory.formType == "2")
                    {
                        Form2.GetInstance().panel1.Visible = true;
                        Form2.GetInstance().label6.ForeColor = System.Drawing.Color.LimeGreen;
                        Form2.GetInstance().label6.Text = "正在更新数据库，请稍候...";
                        Form2.GetInstance().ReInitializeToSleep();
                    }

                    // The update runs on its own thread under dbLock, so this connection gets its
                    // answer at once and a second update waits until the first one ends.
                    Thread th = new Thread(() => { lock (dbLock) updateDatabase(); });
                    th.Name = "syncScoket";
                    th.IsBackground = true;
                    th.Start();
                }
                else if (msg.Contains("clear from offline"))
                {
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "接收到离线采集端清空命令...");
                    int ret = -1;

                    // The clear runs on this thread under dbLock, so the reply reports its real
                    // result; it neither sets isSyning nor changes the form.
                    lock (dbLock)
                    {
                        try
                        {
                            //连接数据库
                            ret = DatabaseLocal.OpenDB(ProMemory.appConfig.DbLocalConfig);
                            // The table is cleared only when the local open returns 0; the iris
                            // code list is rebuilt from the local table either way.
                            if (ret == 0)
                            {
                                //数据库更新
                                ret = ProMemory.irisSynchDataService.clearTableFromOffline();
                            }
                            //更新特征码
                            ProMemory.proConfig.CodeListMgr.CreateList(ProMemory.irisDataService.getAllIrisCodeLocal());
                        }
                        catch (Exception e)
                        {
                            ret = -1;
                            LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "数据库清空失败" + e.Message);
                        }
                        finally
                        {
                            // The connection is closed even after a failure, so the next locked
                            // update can open it again.
                            DatabaseLocal.CloseDB();
                        }
                    }
                    // A non-zero code from OpenDB or clearTableFromOffline, or an exception,
                    // answers fail.
                    if (ret != 0) reply = "fail";
                }
                else if (msg.Contains("data from offline"))
                {
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "接收到离线采集端的数据...");
                    // Same pause as the update command: isSyning keeps the camera idle and the
                    // form shows the wait message.
                    ProMemory.isSyning = true;

                    //暂停采集，由黄灯提示正在更新数据库中
                    ProMemory.IoControllService.setYellowFlash(false);
                    if (ProMemory.formType == "1")
                    {
                        Form1.GetInstance().panel1.Visible = true;
                        Form1.GetInstance().label6.ForeColor = System.Drawing.Color.LimeGreen;
                        Form1.GetInstance().label6.Text = "更新数据库中，请稍候...";
                        Form1.GetInstance().ReInitializeToSleep();
                    }
                    else if (ProMemory.formType == "2")
                    {
                        Form2.GetInstance().panel1.Visible = true;
                        Form2.GetInstance().label6.ForeColor = System.Drawing.Color.LimeGreen;
                        Form2.GetInstance().label6.Text = "更新数据库中，请稍候...";
                        Form2.GetInstance().ReInitializeToSleep();
                    }

                    // The marker is removed and the rest becomes the payload, so "data from
                    // offline" followed by X leaves X; it is written inside the lock so an earlier
                    // offline update still running keeps its own payload.
                    Thread th = new Thread(() => { lock (dbLock) { dataFromOffline = msg.Replace("data from offline", ""); updateDatabaseFromOffline(); } });
                    th.Name = "syncScoketFromOffline";
                    th.IsBackground = true;
                    th.Start();
                }
                else if (msg.Contains("addPerson:"))
                {
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "接收到后台的新增人员数据...");
                    ProMemory.isSyning = true;
                    //暂停采集，由黄灯提示正在更新数据库中
                    ProMemory.IoControllService.setYellowFlash(false);
                    if (ProMemory.formType == "1")
                    {
                        Form1.GetInstance().panel1.Visible = true;
                        Form1.GetInstance().label6.ForeColor = System.Drawing.Color.LimeGreen;
                        Form1.GetInstance().label6.Text = "更新数据库中，请稍候...";
                        Form1.GetInstance().ReInitializeToSleep();
                    }
                    else if (ProMemory.formType == "2")
                    {
                        Form2.GetInstance().panel1.Visible = true;
                        Form2.GetInstance().label6.ForeColor = System.Drawing.Color.LimeGreen;
                        Form2.GetInstance().label6.Text = "更新数据库中，请稍候...";
                        Form2.GetInstance().ReInitializeToSleep();
                    }

                    // The whole message, prefix included, is stored as the payload;
                    // updateTableFromServer receives it as it arrived.
                    Thread th = new Thread(() => { lock (dbLock) { dataFromServer = msg; updateDatabaseFromServer(); } });
                    th.Name = "syncScoketFromServer";
                    th.IsBackground = true;
                    th.Start();
                }
                else if(msg.Contains("addPermission:") || msg.Contains("deletePermission:"))
                {
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "接收到后台的更新授权数据...");
                    // Permission changes run on this thread under dbLock so the reply can carry
                    // the actual result.
                    lock (dbLock)
                    {
                        dataFromServer = msg;
                        // isSyning is not set on this path, so updateDatabaseFromServer leaves the
                        // form and camera as they are.
                        updateDatabaseFromServer();
                        if(updatePermissionResult != 0)
                        {                        
                            // On failure fail is sent and the socket closed at once; success falls
                            // through to the common ok reply.
                            myClientSocket.Send(Encoding.ASCII.GetBytes("fail"));
                            myClientSocket.Close();
                            return;
                        }
                    }
                }
                ////返回接收到成功数据的标志
                sendMsg = Encoding.ASCII.GetBytes(reply);
                // The reply is ASCII; every branch except the early fail return reaches this send.
                myClientSocket.Send(sendMsg);
            }
            catch (Exception ex)
            {
                ////断开与客户端的连接
                Console.WriteLine(ex.Message);
                // After an exception no reply is sent; the socket is shut down if still connected
                // and closed, and then closed again below.
                if (myClientSocket.Connected) myClientSocket.Shutdown(SocketShutdown.Both);
                myClientSocket.Close();
            }
            myClientSocket.Close();
        }

        /// <summary>
        /// 从中心服务器更新数据库信息
        /// </summary>
        /// <returns></returns>
        public static void updateDatabase()
        {
            // ret starts at -1 and importResult at fail, so a skipped or failed step reports
            // failure to the server.
            int ret = -1;
            string importResult = "fail";
            try
            {
                //连接数据库
                ret = DatabaseServer.OpenDB(ProMemory.appConfig.DbServerConfig);
                // The local database is opened only after the server one, and updateTable works
                // with both and fills importResult through ref; the code list is rebuilt even when
                // an open failed.
                if (ret == 0)
                {
                    ret = DatabaseLocal.OpenDB(ProMemory.appConfig.DbLocalConfig);
                    if (ret == 0)
                    {
                        //数据库更新
                        ret = ProMemory.irisSynchDataService.updateTable(ref importResult);
                    }
                }
                //更新特征码
                ProMemory.proConfig.CodeListMgr.CreateList(ProMemory.irisDataService.getAllIrisCodeLocal());               
            }
            catch (Exception e)
            {
                // An exception forces both the local result and the text sent to the server to
                // failure.
                ret = -1;
                importResult = "fail";
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "updateDatabase 数据库同步失败" + e.Message);
            }
            finally
            {                
                // Both connections are closed before the server is told the result, whatever
                // happened.
                DatabaseServer.CloseDB();
                DatabaseLocal.CloseDB();
                try
                {
                    string serverIp = ProMemory.appConfig.DbServerConfig.ServerIp;
                    string serverAppPort = ProMemory.appConfig.DbServerConfig.ServerAppPort;
                    Http("http://" + serverIp + ":" + serverAppPort + "/device/receiveMsg?msg=" + importResult);
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "回调信息：" + "http://" + serverIp + ":" + serverAppPort + "/device/receiveMsg?msg=" + importResult);
                }
                catch (Exception e2)
                {
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "通知服务器数据库同步结果失败：" + e2.Message);
                }
                finally
                {                    
                    // This inner finally runs even when the notification throws, so the form
                    // message and the camera restore always follow.
                    if (ret == 0)
                    {
                        if (ProMemory.formType == "1")
                        {
                            Form1.GetInstance().panel1.Visible = true;
                            Form1.GetInstance().label6.ForeColor = System.Drawing.Color.LimeGreen;
                            Form1.GetInstance().label6.Text = "数据库更新成功！";
                        }
                        else if (ProMemory.formType == "2")
                        {
                            Form2.GetInstance().panel1.Visible = true;
                            Form2.GetInstance().label6.ForeColor = System.Drawing.Color.LimeGreen;
                            Form2.GetInstance().label6.Text = "数据库更新成功！";
                        }
                        LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "数据库同步成功");

                        // The restore thread leaves the message up for three seconds, hides the
                        // panel, clears isSyning and puts the camera back in the mode isWait
                        // records: waiting for the sensor, or streaming.
                        new System.Threading.Thread(delegate ()
                        {
                            System.Threading.Thread.Sleep(3000);
                            if (ProMemory.formType == "1") Form1.GetInstance().panel1.Visible = false;
                            else if (ProMemory.formType == "2") Form2.GetInstance().panel1.Visible = false;
                            //恢复
                            ProMemory.isSyning = false;
                            if (ProMemory.isWait) ProMemory.cameraController.ContinuousShot_TriggerOn();
                            else ProMemory.cameraController.ContinuousShot_TriggerOff();
                        }).Start();


                    }
                    else
                    {
                        if (ProMemory.formType == "1")
                        {
                            Form1.GetInstance().panel1.Visible = true;
                            Form1.GetInstance().label6.ForeColor = System.Drawing.Color.OrangeRed;
                            Form1.GetInstance().label6.Text = "数据库更新失败！";
                        }
                        else if (ProMemory.formType == "2")
                        {
                            Form2.GetInstance().panel1.Visible = true;
                            Form2.GetInstance().label6.ForeColor = System.Drawing.Color.OrangeRed;
                            Form2.GetInstance().label6.Text = "数据库更新失败！";
                        }

                        // Failure takes the same restore path with an orange-red message, so the
                        // camera resumes even after a failed update.
                        new System.Threading.Thread(delegate ()
                        {
                            System.Threading.Thread.Sleep(3000);
                            if (ProMemory.formType == "1") Form1.GetInstance().panel1.Visible = false;
                            else if (ProMemory.formType == "2") Form2.GetInstance().panel1.Visible = false;
                            //恢复
                            ProMemory.isSyning = false;
                            if (ProMemory.isWait) ProMemory.cameraController.ContinuousShot_TriggerOn();
                            else ProMemory.cameraController.ContinuousShot_TriggerOff();
                        }).Start();
                        LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "数据库同步失败");
                    }
                }
            }
        }

        /// <summary>
        /// 从离线采集端更新数据库信息
        /// </summary>
        /// <returns></returns>
        public static void updateDatabaseFromOffline()
        {
            int ret = -1;
            try
            {
                //连接数据库
                ret = DatabaseLocal.OpenDB(ProMemory.appConfig.DbLocalConfig);
                // Only the local database is used; the iris code list is rebuilt afterwards even
                // when the open failed.
                if (ret == 0)
                {
                    //数据库更新
                    ret = ProMemory.irisSynchDataService.updateTableFromOffline(dataFromOffline);
                    // The payload is emptied only after a successful open; after a failed open it
                    // keeps its text until the next offline command overwrites it.
                    dataFromOffline = "";
                }
                //更新特征码
                ProMemory.proConfig.CodeListMgr.CreateList(ProMemory.irisDataService.getAllIrisCodeLocal());
            }
            catch (Exception e)
            {
                ret = -1;
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "updateDatabase 数据库同步失败" + e.Message);
            }
            finally
            {
                // The outcome is handled as in updateDatabase, but the server is not notified.
                DatabaseLocal.CloseDB();
                if (ret == 0)
                {
                    if (ProMemory.formType == "1")
                    {
                        Form1.GetInstance().panel1.Visible = true;
                        Form1.GetInstance().label6.ForeColor = System.Drawing.Color.LimeGreen;
                        Form1.GetInstance().label6.Text = "数据库更新成功！";
                    }
                    else if (ProMemory.formType == "2")
                    {
                        Form2.GetInstance().panel1.Visible = true;
                        Form2.GetInstance().label6.ForeColor = System.Drawing.Color.LimeGreen;
                        Form2.GetInstance().label6.Text = "数据库更新成功！";
                    }
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "数据库更新成功");

                    // Same three-second restore as the other updates, so the camera resumes in the
                    // mode isWait records.
                    new System.Threading.Thread(delegate ()
                    {
                        System.Threading.Thread.Sleep(3000);
                        if (ProMemory.formType == "1") Form1.GetInstance().panel1.Visible = false;
                        else if (ProMemory.formType == "2") Form2.GetInstance().panel1.Visible = false;
                        //恢复
                        ProMemory.isSyning = false;
                        if (ProMemory.isWait) ProMemory.cameraController.ContinuousShot_TriggerOn();
                        else ProMemory.cameraController.ContinuousShot_TriggerOff();
                    }).Start();
                }
                else
                {
                    if (ProMemory.formType == "1")
                    {
                        Form1.GetInstance().panel1.Visible = true;
                        Form1.GetInstance().label6.ForeColor = System.Drawing.Color.OrangeRed;
                        Form1.GetInstance().label6.Text = "数据库更新失败！";
                    }
                    else if (ProMemory.formType == "2")
                    {
                        Form2.GetInstance().panel1.Visible = true;
                        Form2.GetInstance().label6.ForeColor = System.Drawing.Color.OrangeRed;
                        Form2.GetInstance().label6.Text = "数据库更新失败！";
                    }

                    // Failure also resumes the camera after three seconds, with an orange-red
                    // message.
                    new System.Threading.Thread(delegate ()
                    {
                        System.Threading.Thread.Sleep(3000);
                        if (ProMemory.formType == "1") Form1.GetInstance().panel1.Visible = false;
                        else if (ProMemory.formType == "2") Form2.GetInstance().panel1.Visible = false;
                        //恢复
                        ProMemory.isSyning = false;
                        if (ProMemory.isWait) ProMemory.cameraController.ContinuousShot_TriggerOn();
                        else ProMemory.cameraController.ContinuousShot_TriggerOff();
                    }).Start();
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "数据库更新失败");
                }
            }
        }

        /// <summary>
        /// 从中心服务器更新数据库信息
        /// </summary>
        /// <returns></returns>
        public static void updateDatabaseFromServer()
        {
            // ret stays -1 unless the local open and updateTableFromServer both succeed.
            int ret = -1;
            try
            {
                //连接数据库
                ret = DatabaseLocal.OpenDB(ProMemory.appConfig.DbLocalConfig);
                if (ret == 0)
                {
                    //数据库更新
                    ret = ProMemory.irisSynchDataService.updateTableFromServer(dataFromServer);
                    // Emptied only after a successful open, as with the offline payload.
                    dataFromServer = "";
                }
                //更新特征码
                ProMemory.proConfig.CodeListMgr.CreateList(ProMemory.irisDataService.getAllIrisCodeLocal());      
            }
            catch (Exception e)
            {
                ret = -1;
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "updateDatabase 数据库同步失败" + e.Message);
            }
            finally
            {                
                DatabaseLocal.CloseDB();
                if (ret == 0)
                {
                    // The form and camera are touched only when a caller set isSyning, as the
                    // addPerson path does; the permission path leaves them alone.
                    if (ProMemory.isSyning)
                    {
                        if (ProMemory.formType == "1")
                        {
                            Form1.GetInstance().panel1.Visible = true;
                            Form1.GetInstance().label6.ForeColor = System.Drawing.Color.LimeGreen;
                            Form1.GetInstance().label6.Text = "数据库更新成功！";
                        }
                        else if (ProMemory.formType == "2")
                        {
                            Form2.GetInstance().panel1.Visible = true;
                            Form2.GetInstance().label6.ForeColor = System.Drawing.Color.LimeGreen;
                            Form2.GetInstance().label6.Text = "数据库更新成功！";
                        }                               
                    }

                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "数据库更新成功");
                    if (ProMemory.isSyning)
                    {
                        // The restore runs only if isSyning was set, so a permission update never
                        // restarts the camera.
                        new System.Threading.Thread(delegate ()
                        {
                            System.Threading.Thread.Sleep(3000);
                            if (ProMemory.formType == "1") Form1.GetInstance().panel1.Visible = false;
                            else if (ProMemory.formType == "2") Form2.GetInstance().panel1.Visible = false;
                            //恢复
                            ProMemory.isSyning = false;
                            if (ProMemory.isWait) ProMemory.cameraController.ContinuousShot_TriggerOn();
                            else ProMemory.cameraController.ContinuousShot_TriggerOff();
                        }).Start();
                    }
                }
                else
                {
                    if (ProMemory.isSyning)
                    {
                        if (ProMemory.formType == "1")
                        {
                            Form1.GetInstance().panel1.Visible = true;
                            Form1.GetInstance().label6.ForeColor = System.Drawing.Color.OrangeRed;
                            Form1.GetInstance().label6.Text = "数据库更新失败！";
                        }
                        else if (ProMemory.formType == "2")
                        {
                            Form2.GetInstance().panel1.Visible = true;
                            Form2.GetInstance().label6.ForeColor = System.Drawing.Color.OrangeRed;
                            Form2.GetInstance().label6.Text = "数据库更新失败！";
                        }                          

                        // A failed addPerson update also resumes the camera after three seconds,
                        // with an orange-red message.
                        new System.Threading.Thread(delegate ()
                        {
                            System.Threading.Thread.Sleep(3000);
                            if (ProMemory.formType == "1") Form1.GetInstance().panel1.Visible = false;
                            else if (ProMemory.formType == "2") Form2.GetInstance().panel1.Visible = false;
                            //恢复
                            ProMemory.isSyning = false;
                            if (ProMemory.isWait) ProMemory.cameraController.ContinuousShot_TriggerOn();
                            else ProMemory.cameraController.ContinuousShot_TriggerOff();
                        }).Start();
                    }
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "数据库更新失败");
                }
                // Written last, inside finally, so the permission branch reads this run's code
                // once the call returns, still under dbLock.
                updatePermissionResult = ret;
            }
        }


        /// <summary>
        /// Sends a POST with optional headers and a UTF-8 body, reads the whole response and throws
        /// it away; it returns nothing, so only an exception, such as GetResponse throwing for an
        /// error status, signals failure.
        /// </summary>
        public static void Http(string url, Hashtable header = null, string data = null)
        {
        //建立请求链接
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json;charset=utf-8";
        //请求头键值对
            if (header != null)
            {
                foreach (var key in header.Keys)
                {
                    // Keys and values are turned into text with ToString; a null value throws here
                    // before anything is sent.
                    request.Headers.Add(key.ToString(), header[key].ToString());
                }
            }
        //发送数据
            if (!string.IsNullOrEmpty(data))
            {
                // The request stream is opened only when there is data, so a call without data
                // sends a POST with no body.
                Stream requestStream = request.GetRequestStream();
                byte[] buffer = Encoding.UTF8.GetBytes(data);
                requestStream.Write(buffer, 0, buffer.Length);
                requestStream.Close();
            }
        //获取响应数据
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream responseStream = response.GetResponseStream();
            StreamReader reader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            // The response text is read to the end and ignored before the reader and stream are
            // closed.
            reader.ReadToEnd();
            reader.Close();
            responseStream.Close();
        }
    }
}
