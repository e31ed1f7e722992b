/*
 * Process-wide static state shared by startup, the forms, camera callbacks and message handling;
 * Program.Start fills the fields, and the volatile flags are read and written from several
 * threads.
 */
using irisDataBase;
using irisHelper;
using irisRefactor.IrisCamera;
using IrisIO;
using MvCamCtrl.NET;
using System;

namespace irisRefactor
{
    /// <summary>
    /// 程序共享的内存：配置、服务、相机与状态
    /// </summary>
    public class ProMemory
    {
        public static AppConfig appConfig;
        public static ProConfig proConfig;
        /// <summary>
        /// 界面类型："1" Form1，"2" Form2
        /// </summary>
        public static string formType;
        public static System.Windows.Forms.Timer timerCamera;

        public static MyCamera.MV_CC_DEVICE_INFO_LIST m_pDeviceList;
        /// <summary>
        /// Holding the callback delegates in static fields keeps them reachable for as long as the
        /// camera may call them.
        /// </summary>
        public static MyCamera.cbOutputdelegate ImageCallback;
        public static MyCamera.cbExceptiondelegate CallBackFunc;
        public static CameraController cameraController;
        public static IoControllService IoControllService;

        public static IrisDataService irisDataService;
        public static IrisSynchDataService irisSynchDataService;

        public static volatile bool isWait = false;
        public static volatile bool isSyning = false;
        /// <summary>
        /// SaveImage hands frames to picLive only while both m_bGrabbing and findingEyes are true.
        /// </summary>
        public static volatile bool m_bGrabbing = false;
        public static volatile bool findingEyes = false;
    }

    /// <summary>
    /// App.config 中的配置
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// 1 中文
        /// </summary>
        public int Language = Convert.ToInt32(ConfigHelper.GetAppConfig("Language"));
        /// <summary>
        /// Every new AppConfig reads the file again; a missing key leaves its string null, and
        /// makes Language 0, since Convert.ToInt32(null) returns 0.
        /// </summary>
        public DbConfig DbLocalConfig = new DbConfig { ConnectionString = ConfigHelper.GetAppConfig("LocalDb") };
        public DbConfig DbServerConfig = new DbConfig
        {
            ConnectionString = ConfigHelper.GetAppConfig("ServerDb"),
            ListenPort = ConfigHelper.GetAppConfig("ListenPort"),
            ServerIp = ConfigHelper.GetAppConfig("ServerIp"),
            ServerAppPort = ConfigHelper.GetAppConfig("ServerAppPort")
        };
    }

    public class ProConfig
    {
        public CodeListMgr CodeListMgr = new CodeListMgr();
    }
}
