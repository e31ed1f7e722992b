/*
 * Main window with a live image and a bottom tip panel, built once per process through
 * GetInstance. Its public controls are subclasses whose setters pass the change to the form's UI
 * thread through OnUiThread, so camera, timer and socket threads can set them directly. Closing
 * the window closes the camera.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace irisRefactor.FrmService
{
    /// <summary>
    /// 主界面：实时图像 picLive，提示面板 panel1（label6）
    /// </summary>
    public class Form1 : Form
    {
        private static Form1 _form1 = null;

        public LivePictureBox picLive = new LivePictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Black };
        public LivePanel panel1 = new LivePanel { Dock = DockStyle.Bottom, Height = 80, Visible = false, BackColor = Color.Black };
        public LiveLabel label6 = new LiveLabel { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 18F) };

        protected Form1()
        {
            Text = "iris";
            ClientSize = new Size(640, 560);
            panel1.Controls.Add(label6);
            Controls.Add(picLive);
            Controls.Add(panel1);
            //提示面板由其他线程显示或隐藏：句柄在界面线程上创建
            IntPtr handle = label6.Handle;
            FormClosing += (sender, e) => ProMemory.cameraController.CloseCamera();
        }

        //其他线程对这些控件的修改交给窗体的界面线程执行，如同 Windows 的窗口消息
        private static void OnUiThread(Control control, Action action)
        {
            // With no parent form, no handle yet, or when already on the UI thread, the action
            // runs at once on the caller; otherwise Invoke blocks the caller until the UI thread
            // has run it. The handle exists from the constructor on, because reading label6.Handle
            // there creates the label's window, and WinForms creates the parent windows first.
            Form form = control.FindForm();
            if (form != null && form.IsHandleCreated && form.InvokeRequired) form.Invoke(action); else action();
        }

        public class LivePictureBox : PictureBox
        {
            /// <summary>
            /// new only hides the base property, so this marshaling applies through a
            /// LivePictureBox reference; a PictureBox reference reaches the base setter directly.
            /// Text and ForeColor below are overrides and marshal through any reference.
            /// </summary>
            public new Image Image { get { return base.Image; } set { OnUiThread(this, () => base.Image = value); } }
        }

        public class LivePanel : Panel
        {
            public new bool Visible { get { return base.Visible; } set { OnUiThread(this, () => base.Visible = value); } }
        }

        public class LiveLabel : Label
        {
            public override string Text { get { return base.Text; } set { OnUiThread(this, () => base.Text = value); } }
            public override Color ForeColor { get { return base.ForeColor; } set { OnUiThread(this, () => base.ForeColor = value); } }
        }

        public static Form1 GetInstance()
        {
            if (_form1 == null) _form1 = new Form1();
            return _form1;
        }

        /// <summary>
        /// 回到实时画面
        /// </summary>
        public void ReInitialize()
        {
            picLive.Image = null;
            panel1.Visible = false;
        }

        /// <summary>
        /// 停止查看图像
        /// </summary>
        public void ReInitializeToSleep()
        {
            // findingEyes is cleared before the image, so a frame callback already queued sees the
            // flag and does not put an image back.
            ProMemory.findingEyes = false;
            picLive.Image = null;
        }
    }
}
