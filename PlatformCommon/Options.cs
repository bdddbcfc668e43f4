using System;
using System.Threading;
using System.Windows.Forms;

namespace PlatformCommon
{
    /// <summary>
    /// A module's options page that shows the state text the module hands it (process found, pointers locked).
    /// UpdateData may be called from any thread.
    /// </summary>
    public class Options : UserControl
    {
        private readonly Label labelData = new Label { AutoSize = true };
        private volatile string mText = string.Empty;
        private int mPending;

        public Options()
        {
            AutoSize = true;
            Controls.Add(labelData);
        }

        public void UpdateData(string text)
        {
            mText = text;
            if (!IsHandleCreated || Interlocked.Exchange(ref mPending, 1) == 1)
                return;
            try
            {
                BeginInvoke((MethodInvoker)ShowText);
            }
            catch (InvalidOperationException)
            {
                //the handle went away meanwhile: the text shows when it comes back
                mPending = 0;
            }
        }

        private void ShowText()
        {
            mPending = 0;
            labelData.Text = mText;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            ShowText();
        }
    }
}
