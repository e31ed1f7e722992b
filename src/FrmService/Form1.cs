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

        public PictureBox picLive = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Black };
        public Panel panel1 = new Panel { Dock = DockStyle.Bottom, Height = 80, Visible = false, BackColor = Color.Black };
        public Label label6 = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 18F) };

        protected Form1()
        {
            Text = "iris";
            ClientSize = new Size(640, 560);
            panel1.Controls.Add(label6);
            Controls.Add(picLive);
            Controls.Add(panel1);
            //提示面板由其他线程显示或隐藏：句柄在界面线程上创建，布局也回到界面线程
            IntPtr handle = label6.Handle;
            panel1.VisibleChanged += (sender, e) => { if (InvokeRequired) BeginInvoke(new Action(PerformLayout)); };
            FormClosing += (sender, e) => ProMemory.cameraController.CloseCamera();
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
            ProMemory.findingEyes = false;
            picLive.Image = null;
        }
    }
}
