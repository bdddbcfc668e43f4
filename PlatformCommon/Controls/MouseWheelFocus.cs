using System;
using System.Windows.Forms;

namespace PlatformCommon.Controls
{
    /// <summary>
    /// Gives the control the focus while the mouse is over it, so that it gets the mouse wheel, and hands the focus back on leaving.
    /// </summary>
    public class MouseWheelFocus
    {
        private readonly Control mControl;
        private Control mPrevious;

        public MouseWheelFocus(Control control)
        {
            mControl = control;
            control.MouseEnter += Control_MouseEnter;
            control.MouseLeave += Control_MouseLeave;
        }

        private void Control_MouseEnter(object sender, EventArgs e)
        {
            mPrevious = mControl.FindForm()?.ActiveControl;
            mControl.Focus();
        }

        private void Control_MouseLeave(object sender, EventArgs e)
        {
            if (mPrevious != null && mControl.Focused)
                mPrevious.Focus();
            mPrevious = null;
        }
    }
}
