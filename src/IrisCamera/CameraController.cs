/*
 * Finds the first USB camera, sets it to continuous acquisition with triggering off, and streams
 * its frames into the live picture box of the form that ProMemory.formType selects.
 * timerCamera_Tick is the entry point. It enumerates devices into ProMemory.m_pDeviceList, closes
 * the local database connection, disposes the timer and lights the yellow lamp, and then
 * ConnectCamera opens device 0 and registers the frame and exception callbacks. Grabbing and
 * stopGrabbing start and stop streaming and record the state in ProMemory.m_bGrabbing.
 * ContinuousShot_TriggerOn stops streaming and waits for the sensor, while
 * ContinuousShot_TriggerOff restarts streaming unless a database sync has set ProMemory.isSyning.
 */
using irisDataBase;
using irisHelper;
using irisRefactor.FrmService;
using irisRefactor.IrisThread;
using MvCamCtrl.NET;
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace irisRefactor.IrisCamera
{
    /// <summary>
    /// 相机控制器
    /// </summary>
    public class CameraController
    {
        /// <summary>
        /// Holds the one instance that GetInstance hands out; the private constructor keeps other
        /// code from creating more, so every caller shares the same m_pOperator.
        /// </summary>
        private static CameraController _cameraController = null;

        /// <summary>
        /// 相机工作模块
        /// </summary>
        CameraOperator m_pOperator = new CameraOperator();

        /// <summary>
        /// 构造函数
        /// </summary>
        private CameraController()
        {
        }

        /// <summary>
        /// 返回CameraController的单例实例
        /// </summary>
        /// <returns></returns>
        public static CameraController GetInstance()
        {
            // Created on the first call; every later call returns the same object.
            if (_cameraController == null) _cameraController = new CameraController();
            return _cameraController;
        }

        /// <summary>
        /// 定时器，定时打开相机
        /// </summary>
        public void timerCamera_Tick(object sender, EventArgs myEventArgs)
        {
            // Each tick enumerates again; when no camera is found the timer is left running, so
            // the next tick retries and shows the message box again.
            LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "CameraTickBegin");
            //枚举设备 
            uint deviceNum = DeviceListAcq();
            if (deviceNum == 0)
            {
                // Language 1 selects the Chinese text; any other value falls back to English.
                if (ProMemory.appConfig.Language == 1) MessageBox.Show("没有检测到相机！", "提示");
                else MessageBox.Show("No Device!", "提示");
            }
            else
            {
                // The connection is closed in any state except Closed, so an open, connecting or
                // broken connection is all closed before the camera starts.
                if (DatabaseLocal.mySqlConnect.State != System.Data.ConnectionState.Closed)
                {
                    DatabaseLocal.CloseDB();
                }

                // Disposing the timer stops further ticks, so this path connects only once; a
                // later reconnect goes through getException instead.
                ProMemory.timerCamera.Dispose();

                // Green and red are switched off and yellow on while the camera is being set up.
                ProMemory.IoControllService.GreenOff();
                ProMemory.IoControllService.RedOff();
                ProMemory.IoControllService.YellowOn();

                //创建设备 打开设备 注册回调 开始采集 创建显示线程
                ConnectCamera();

            }
        }




        /// <summary>
        /// 枚举
        /// </summary>
        private uint DeviceListAcq()
        {
            // Looks only for USB devices and fills the shared ProMemory.m_pDeviceList, which
            // ConnectCamera reads afterwards.
            int nRet = CameraOperator.EnumDevices(MyCamera.MV_USB_DEVICE, ref ProMemory.m_pDeviceList);

            if (nRet != MyCamera.MV_OK)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "DeviceListAcq ：enum failed");
                // An enumeration error is reported as zero devices, so the tick handler treats it
                // the same as no camera attached.
                return 0;
            }
           
            return ProMemory.m_pDeviceList.nDeviceNum;
 
           
        }

        /// <summary>
        /// 连接相机
        /// </summary>
        private void ConnectCamera()
        {
            try
            {
                // Checked again because getException calls this method without a fresh
                // enumeration.
                if (ProMemory.m_pDeviceList.nDeviceNum == 0)
                {
                    if (ProMemory.appConfig.Language == 1) MessageBox.Show("无设备!", "提示"); else MessageBox.Show("No Device!", "Meaasge");
                    return;
                }

                int nRet = -1;
               
                // Only the first enumerated device is used; its info is copied from the unmanaged
                // pointer into a managed struct before Open.
                MyCamera.MV_CC_DEVICE_INFO device =
                    (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(ProMemory.m_pDeviceList.pDeviceInfo[0], typeof(MyCamera.MV_CC_DEVICE_INFO));
                //打开设备 
                nRet = m_pOperator.Open(ref device);
              
                // On a failed open the method returns before any mode or callback is set, so
                // streaming never starts.
                if (nRet != MyCamera.MV_OK)
                {
                    if (ProMemory.appConfig.Language == 1) MessageBox.Show("相机打开失败!", "提示"); else MessageBox.Show("No Device!", "Message");
                    return;
                }
            

                //设置采集连续模式
                m_pOperator.SetEnumValue("AcquisitionMode", (uint)MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_CONTINUOUS);

                //关闭触发模式
                m_pOperator.SetEnumValue("TriggerMode", (uint)MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_OFF); 

                //注册回调
                ProMemory.ImageCallback = new MyCamera.cbOutputdelegate(SaveImageTh.GetInstance().SaveImage);
                // The delegate is kept in ProMemory.ImageCallback so it stays referenced while
                // unmanaged code calls it; frames go to SaveImageTh.SaveImage.
                nRet = m_pOperator.RegisterImageCallBack(ProMemory.ImageCallback, IntPtr.Zero);
               
                // A failed registration only shows a message; setup continues and streaming still
                // starts.
                if (nRet != MyCamera.MV_OK)
                {
                    if (ProMemory.appConfig.Language == 1) MessageBox.Show("注册回调失败!", "提示"); else MessageBox.Show("regist failed", "message");
                }

                //注册异常回调
                ProMemory.CallBackFunc = new MyCamera.cbExceptiondelegate(getException);
                // The exception delegate is also held in ProMemory to keep it alive; the return
                // code of this registration is not checked.
                m_pOperator.RegisterExceptionCallBack(ProMemory.CallBackFunc, IntPtr.Zero);              

                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "CAMERA,START");
                // Streaming starts right away through ContinuousShot_TriggerOff, which also resets
                // the active form and does nothing while a sync is running.
                ContinuousShot_TriggerOff();
            }
            catch (Exception e)
            {
                // An exception is logged and shown, and the camera stays in whatever state the
                // last completed step left it.
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "connect camera failed：" + e.Message);
                MessageBox.Show("ConnectCamera:" + e.Message);
            }


        }

        /// <summary>
        /// 异常回调方法
        /// </summary>
        /// <param name="nMsgType"></param>
        /// <param name="pUser"></param>
        private void getException(uint nMsgType, IntPtr pUser)
        {
            // Invoked by the camera library on a device exception; nMsgType is only logged, and
            // every type leads to a full reconnect.
            LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "Exception callback：" + nMsgType);
            try
            {
                // Reopens the first device from the existing device list without enumerating
                // again.
                ConnectCamera();
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "camera save success!");
               

            }
            catch (Exception)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "camera save failed");
            }


        }

        /// <summary>
        /// 触发待机
        /// </summary>
        public void ContinuousShot_TriggerOn()
        {
            try
            {
                // isWait is set before streaming stops, so a sync that finishes in the meantime
                // returns the camera to this waiting mode rather than to continuous streaming.
                ProMemory.isWait = true;
                //停止取流
                stopGrabbing();
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "触发待机线程：" + System.Threading.Thread.CurrentThread.Name);
                // Polls without pausing and blocks the calling thread until a trigger arrives or
                // other code clears isWait.
                while (ProMemory.isWait)
                {
                    // A sensor value of 1 starts streaming only when no sync is running; during a
                    // sync the loop keeps waiting.
                    if (ProMemory.IoControllService.getSensorVal() == 1 && !ProMemory.isSyning)
                    {
                        LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "外触发到来");
                        ProMemory.IoControllService.YellowOn();

                        Grabbing();

                        // Clearing isWait ends the loop after one trigger.
                        ProMemory.isWait = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "外触发采集错误 ：" + ex);
                MessageBox.Show("ContinuousShot_TriggerOn:" + ex.Message);
            }
        }

        /// <summary>
        /// 暂停待机
        /// </summary>
        public void ContinuousShot_TriggerOff()
        {
            // Does nothing during a sync; the sync restore threads call this method again after
            // they clear isSyning.
            if (ProMemory.isSyning) return;

            try
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "外触发到来当前线程：" + System.Threading.Thread.CurrentThread.Name);

                // formType "1" or "2" chooses which form is reset; any other value skips the
                // reset.
                if (ProMemory.formType == "1") Form1.GetInstance().ReInitialize(); else if (ProMemory.formType == "2") Form2.GetInstance().ReInitialize();

                //点亮黄灯
                ProMemory.IoControllService.YellowOn();

                //开始取流
                Grabbing();


            }
            catch (Exception e)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "普通采集错误 ：" + e);
            }
        }

        /// <summary>
        /// 断开相机
        /// </summary>
        public void CloseCamera()
        {
            try
            {
                // If Close throws, m_bGrabbing keeps its old value.
                m_pOperator.Close();

                ProMemory.m_bGrabbing = false;
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "断开相机错误：" + e);
                MessageBox.Show("CloseCamera:" + e.Message);
            }
        }

        /// <summary>
        /// 开始取流
        /// </summary>
        public void Grabbing()
        {
            try
            {
                //开始取流
                int nRet;
                string msg = "";
                // The lock on the singleton makes overlapping calls from the trigger loop, the
                // exception callback and the sync restore threads run their stop and start one
                // after another.
                lock (this)
                {
                    // A running stream is stopped first; if that stop fails the flag stays true
                    // and StartGrabbing is still attempted.
                    if (ProMemory.m_bGrabbing)
                    {
                        nRet = m_pOperator.StopGrabbing();
                        if (nRet != MyCamera.MV_OK) msg += "停止取流失败;";
                        else
                        {
                            msg += "停止取流成功;";
                            ProMemory.m_bGrabbing = false;
                        }
                    }

                    nRet = m_pOperator.StartGrabbing();
                    if (nRet != MyCamera.MV_OK) msg += "开始取流失败;";
                    else
                    {
                        msg += "开始取流成功;";
                        ProMemory.m_bGrabbing = true;

                        // The one-second pause happens while the lock is still held, so a
                        // concurrent Grabbing call waits at least that long.
                        Thread.Sleep(1000);
                    }

                }

                //显示
                int nDib = MyCamera.MV_OK;
                // Binds the stream to the chosen form's picLive handle; with any other formType
                // nDib stays MV_OK and nothing is bound.
                if (ProMemory.formType == "1") nDib = m_pOperator.Display(Form1.GetInstance().picLive.Handle); else if (ProMemory.formType == "2") nDib = m_pOperator.Display(Form2.GetInstance().picLive.Handle);

                if (nDib != MyCamera.MV_OK) LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "DISPLAY：FAIEL");
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, msg);
                // Set whenever no exception occurred, whatever the start and display results were.
                ProMemory.findingEyes = true;
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "StartGrabbingError：" + e);
            }
        }

        /// <summary>
        /// StopGrabbing's return code is ignored, so the image is cleared and the flag set to false
        /// even if the stop failed.
        /// </summary>
        private void stopGrabbing()
        {
            int nRet = m_pOperator.StopGrabbing();
            if (ProMemory.formType == "1") Form1.GetInstance().picLive.Image = null; else if (ProMemory.formType == "2") Form2.GetInstance().picLive.Image = null;
            ProMemory.m_bGrabbing = false;
        }
    }
}
