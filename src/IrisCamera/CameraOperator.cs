/*
 * Wraps one MyCamera device and passes each SDK call through, returning the SDK's code, where
 * MyCamera.MV_OK means success. A caller enumerates devices, opens one, sets enum values and
 * registers callbacks, then starts and stops grabbing, and at the end closes it; nothing here
 * checks that order or retries a failed call.
 */
using MvCamCtrl.NET;
using System;

namespace irisRefactor.IrisCamera
{
    /// <summary>
    /// 相机工作模块：对 MyCamera 的调用，返回 SDK 的错误码
    /// </summary>
    public class CameraOperator
    {
        private MyCamera m_pMyCamera = new MyCamera();

        /// <summary>
        /// 枚举设备
        /// </summary>
        public static int EnumDevices(uint nLayerType, ref MyCamera.MV_CC_DEVICE_INFO_LIST stDeviceList)
        {
            // Static, so it never touches this instance's device.
            return MyCamera.MV_CC_EnumDevices_NET(nLayerType, ref stDeviceList);
        }

        /// <summary>
        /// 创建并打开设备
        /// </summary>
        public int Open(ref MyCamera.MV_CC_DEVICE_INFO stDeviceInfo)
        {
            int nRet = m_pMyCamera.MV_CC_CreateDevice_NET(ref stDeviceInfo);
            // If creating the device fails, its code is returned and opening is not tried.
            if (nRet != MyCamera.MV_OK) return nRet;
            return m_pMyCamera.MV_CC_OpenDevice_NET();
        }

        public int SetEnumValue(string strKey, uint stValue)
        {
            return m_pMyCamera.MV_CC_SetEnumValue_NET(strKey, stValue);
        }

        public int RegisterImageCallBack(MyCamera.cbOutputdelegate CallBackFunc, IntPtr pUser)
        {
            return m_pMyCamera.MV_CC_RegisterImageCallBack_NET(CallBackFunc, pUser);
        }

        public int RegisterExceptionCallBack(MyCamera.cbExceptiondelegate CallBackFunc, IntPtr pUser)
        {
            return m_pMyCamera.MV_CC_RegisterExceptionCallBack_NET(CallBackFunc, pUser);
        }

        public int StartGrabbing()
        {
            return m_pMyCamera.MV_CC_StartGrabbing_NET();
        }

        public int StopGrabbing()
        {
            return m_pMyCamera.MV_CC_StopGrabbing_NET();
        }

        /// <summary>
        /// 显示到窗口句柄
        /// </summary>
        public int Display(IntPtr hWnd)
        {
            return m_pMyCamera.MV_CC_Display_NET(hWnd);
        }

        /// <summary>
        /// 关闭并销毁设备
        /// </summary>
        public int Close()
        {
            int nRet = m_pMyCamera.MV_CC_CloseDevice_NET();
            // If closing fails, destroying is skipped and the close code is returned.
            if (nRet != MyCamera.MV_OK) return nRet;
            return m_pMyCamera.MV_CC_DestroyDevice_NET();
        }
    }
}
