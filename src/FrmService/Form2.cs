/*
 * Portrait layout of Form1 with its own singleton: a 480x800 client area and a 160-pixel tip
 * panel, while Form1.GetInstance still returns a separate Form1.
 */
using System.Drawing;

namespace irisRefactor.FrmService
{
    /// <summary>
    /// 竖屏界面：与 Form1 只有布局不同
    /// </summary>
    public class Form2 : Form1
    {
        private static Form2 _form2 = null;

        private Form2()
        {
            ClientSize = new Size(480, 800);
            panel1.Height = 160;
        }

        public new static Form2 GetInstance()
        {
            if (_form2 == null) _form2 = new Form2();
            return _form2;
        }
    }
}
