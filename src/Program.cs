/*
 * Main enables visual styles and runs the message loop on the form that Start builds. Start fills
 * ProMemory, loads the person list through the local connection, picks Form2 when formType is "2"
 * and Form1 otherwise, starts listening, and hands the camera to a one-second timer.
 */
using irisDataBase;
using irisHelper;
using irisRefactor.FrmService;
using irisRefactor.IrisCamera;
using irisRefactor.IrisScoket;
using IrisIO;
using System;
using System.Windows.Forms;

namespace irisRefactor
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(Start());
        }

        /// <summary>
        /// 启动：读取配置，创建服务，打开本地数据库并加载特征码，创建界面，开始监听，启动相机定时器。
        /// 在界面线程上调用。
        /// </summary>
        public static Form1 Start()
        {
            ProMemory.appConfig = new AppConfig();
            ProMemory.formType = ConfigHelper.GetAppConfig("formType");
            ProMemory.proConfig = new ProConfig();
            ProMemory.IoControllService = new IoControllService();
            ProMemory.irisDataService = new IrisDataService();
            ProMemory.irisSynchDataService = new IrisSynchDataService();
            ProMemory.cameraController = CameraController.GetInstance();

            //本地数据库连接由相机定时器第一次触发时关闭
            DatabaseLocal.OpenDB(ProMemory.appConfig.DbLocalConfig);
            // The list is read through the connection opened just above; if OpenDB returned -1,
            // this read throws out of Start.
            ProMemory.proConfig.CodeListMgr.CreateList(ProMemory.irisDataService.getAllIrisCodeLocal());

            Form1 form = ProMemory.formType == "2" ? Form2.GetInstance() : Form1.GetInstance();
            new SocketHelper().start();

            // A Windows Forms timer raises Tick on the thread running the message loop, so
            // timerCamera_Tick runs on the UI thread.
            ProMemory.timerCamera = new Timer { Interval = 1000 };
            ProMemory.timerCamera.Tick += ProMemory.cameraController.timerCamera_Tick;
            ProMemory.timerCamera.Start();
            return form;
        }
    }
}
