// Stand-in for the USB camera and its SDK (MvCamCtrl.NET): no hardware and no renderer.
// The device count comes from the environment variable IRIS_CAMERA_COUNT (default 1); while
// grabbing, a thread hands the image callback a Mono8 frame five times a second, its pattern
// moving from frame to frame.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace MvCamCtrl.NET
{
    public class MyCamera
    {
        public const int MV_OK = 0;
        public const uint MV_USB_DEVICE = 1;
        private const int NotReady = -1;

        public enum MV_CAM_ACQUISITION_MODE { MV_ACQ_MODE_CONTINUOUS = 1 }
        public enum MV_CAM_TRIGGER_MODE { MV_TRIGGER_MODE_OFF = 0 }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO
        {
            public uint nTLayerType;
            public uint nIndex;
        }

        public struct MV_CC_DEVICE_INFO_LIST
        {
            public uint nDeviceNum;
            public IntPtr[] pDeviceInfo;
        }

        /// <summary>A frame: Mono8, one byte a pixel, nWidth x nHeight.</summary>
        public struct MV_FRAME_OUT_INFO
        {
            public ushort nWidth;
            public ushort nHeight;
            public uint nFrameNum;
            public uint nFrameLen;
        }

        public delegate void cbOutputdelegate(IntPtr pData, ref MV_FRAME_OUT_INFO pFrameInfo, IntPtr pUser);
        public delegate void cbExceptiondelegate(uint nMsgType, IntPtr pUser);

        private bool open;
        private Thread grabThread;
        private volatile bool grabbing;
        private cbOutputdelegate imageCallback;
        private IntPtr imageUser;
        private cbExceptiondelegate exceptionCallback;
        private IntPtr displayHandle;
        private readonly Dictionary<string, uint> enumValues = new Dictionary<string, uint>();

        public static int MV_CC_EnumDevices_NET(uint nTLayerType, ref MV_CC_DEVICE_INFO_LIST stDevList)
        {
            uint count = Convert.ToUInt32(Environment.GetEnvironmentVariable("IRIS_CAMERA_COUNT") ?? "1");
            stDevList.nDeviceNum = count;
            stDevList.pDeviceInfo = new IntPtr[count];
            for (uint i = 0; i < count; i++)
            {
                IntPtr info = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MV_CC_DEVICE_INFO)));
                Marshal.StructureToPtr(new MV_CC_DEVICE_INFO { nTLayerType = nTLayerType, nIndex = i }, info, false);
                stDevList.pDeviceInfo[i] = info;
            }
            return MV_OK;
        }

        public int MV_CC_CreateDevice_NET(ref MV_CC_DEVICE_INFO stDevInfo)
        {
            return stDevInfo.nTLayerType == MV_USB_DEVICE ? MV_OK : NotReady;
        }

        public int MV_CC_OpenDevice_NET()
        {
            open = true;
            Console.WriteLine("[camera] open");
            return MV_OK;
        }

        public int MV_CC_SetEnumValue_NET(string strKey, uint nValue)
        {
            if (!open) return NotReady;
            // Values are only recorded and change nothing about the frames, which stay 320x240
            // whatever is set, unlike the SDK, which applies them to the device.
            enumValues[strKey] = nValue;
            return MV_OK;
        }

        public int MV_CC_RegisterImageCallBack_NET(cbOutputdelegate cbOutput, IntPtr pUser)
        {
            imageCallback = cbOutput;
            imageUser = pUser;
            return MV_OK;
        }

        public int MV_CC_RegisterExceptionCallBack_NET(cbExceptiondelegate cbException, IntPtr pUser)
        {
            // The exception callback is stored but never invoked in this stub, and pUser is
            // dropped; the SDK calls it back with pUser when the device raises an exception such
            // as a disconnect.
            exceptionCallback = cbException;
            return MV_OK;
        }

        public int MV_CC_StartGrabbing_NET()
        {
            if (!open || grabbing) return NotReady;
            grabbing = true;
            grabThread = new Thread(Grab) { IsBackground = true };
            grabThread.Start();
            return MV_OK;
        }

        public int MV_CC_StopGrabbing_NET()
        {
            if (!open) return NotReady;
            grabbing = false;
            if (grabThread != null && grabThread != Thread.CurrentThread) grabThread.Join();
            return MV_OK;
        }

        public int MV_CC_Display_NET(IntPtr hWnd)
        {
            // Only the handle is kept and nothing is drawn, unlike the SDK, which renders frames
            // into that window.
            displayHandle = hWnd;
            return MV_OK;
        }

        public int MV_CC_CloseDevice_NET()
        {
            MV_CC_StopGrabbing_NET();
            open = false;
            Console.WriteLine("[camera] closed");
            return MV_OK;
        }

        public int MV_CC_DestroyDevice_NET()
        {
            imageCallback = null;
            exceptionCallback = null;
            return MV_OK;
        }

        private void Grab()
        {
            const int width = 320, height = 240;
            byte[] frame = new byte[width * height];
            IntPtr data = Marshal.AllocHGlobal(frame.Length);
            for (uint n = 0; grabbing; n++)
            {
                for (int i = 0; i < frame.Length; i++) frame[i] = (byte)(i % width + i / width + n * 16);
                Marshal.Copy(frame, 0, data, frame.Length);
                MV_FRAME_OUT_INFO info = new MV_FRAME_OUT_INFO { nWidth = width, nHeight = height, nFrameNum = n, nFrameLen = (uint)frame.Length };
                imageCallback?.Invoke(data, ref info, imageUser);
                Thread.Sleep(200);
            }
            Marshal.FreeHGlobal(data);
        }
    }
}
