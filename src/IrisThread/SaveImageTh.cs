/*
 * Camera image callback: while the program is looking for eyes, it copies a Mono8 frame, widens it
 * into a 24-bit RGB bitmap and posts that bitmap to picLive of the form chosen by formType.
 */
using irisRefactor.FrmService;
using MvCamCtrl.NET;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace irisRefactor.IrisThread
{
    /// <summary>
    /// 图像回调：把相机的 Mono8 图像显示到当前界面的 picLive
    /// </summary>
    public class SaveImageTh
    {
        private static SaveImageTh _saveImageTh = null;

        public static SaveImageTh GetInstance()
        {
            if (_saveImageTh == null) _saveImageTh = new SaveImageTh();
            return _saveImageTh;
        }

        public void SaveImage(IntPtr pData, ref MyCamera.MV_FRAME_OUT_INFO pFrameInfo, IntPtr pUser)
        {
            if (!ProMemory.findingEyes) return;
            int width = pFrameInfo.nWidth, height = pFrameInfo.nHeight;
            // One byte a pixel with rows packed back to back: a 320x240 frame is 76800 bytes.
            byte[] gray = new byte[width * height];
            Marshal.Copy(pData, gray, 0, gray.Length);

            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bmp.PixelFormat);
            // Bitmap rows are padded to a multiple of four bytes, so Stride can exceed width*3:
            // width 322 gives 966 bytes a row and a Stride of 968.
            byte[] rgb = new byte[bmpData.Stride * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    rgb[y * bmpData.Stride + x * 3] = rgb[y * bmpData.Stride + x * 3 + 1] = rgb[y * bmpData.Stride + x * 3 + 2] = gray[y * width + x];
            Marshal.Copy(rgb, 0, bmpData.Scan0, rgb.Length);
            bmp.UnlockBits(bmpData);

            //在界面线程中显示
            PictureBox picLive = ProMemory.formType == "2" ? Form2.GetInstance().picLive : Form1.GetInstance().picLive;
            // BeginInvoke returns without waiting, so the camera thread is not held up; the flags
            // are checked again on the UI thread because grabbing may have stopped in between.
            picLive.BeginInvoke(new Action(() => { if (ProMemory.findingEyes && ProMemory.m_bGrabbing) picLive.Image = bmp; }));
        }
    }
}
