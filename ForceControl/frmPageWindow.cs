using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace ForceControl
{
    /// <summary>
    /// FormPageWindow used to display telemetry page or input manager.  
    /// </summary>
    public class frmPageWindow : Form
    {
        private System.Windows.Forms.Form _parent;
        private PageWindowType _type;
        private ForceControlSettings windowPositionSetting;
        private ForceControlSettings windowStateSetting;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Constructor for frmPageWindow.
        /// </summary>
        /// <param name="parent">Parent form.</param>
        /// <param name="type">Type of pageWindow to display.</param>
        public frmPageWindow(System.Windows.Forms.Form parent, PageWindowType type)
        {
            _parent = parent;
            _type = type;

            InitializeComponent();

            //Load pageWindow
            UserControl userCtrl = null;
            Bitmap grapIcon = null;
            switch (_type)
            {
                case PageWindowType.Telemetry:
                    userCtrl = new PlatformCommon.Pages.pageTelemetry(this);
                    //Load Icon
                    grapIcon = Resource1.BrowseDefinition_5577;

                    windowPositionSetting = ForceControlSettings.TelemetryWindowPosition;
                    windowStateSetting = ForceControlSettings.TelemetryWindowState;
                    this.Text = "Telemetry";
                    break;
                case PageWindowType.Input:
                    userCtrl = new PlatformCommon.Pages.pageInput(this);
                    //Load Icon
                    grapIcon = Resource1.SingleOutput_8170_16x;

                    windowPositionSetting = ForceControlSettings.InputManagerWindowPosition;
                    windowStateSetting = ForceControlSettings.InputManagerWindowState;
                    this.Text = "Input Manager";
                    break;
            }

            //Fill in Client Area
            userCtrl.Location = new System.Drawing.Point(0, 0);
            userCtrl.Size = ClientSize;
            userCtrl.Height -= 20;  //Minus off menu strip height
            userCtrl.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            this.Controls.Add(userCtrl);

            //Set icon            
            ShowIcon = true;
            Icon = System.Drawing.Icon.FromHandle(grapIcon.GetHicon());
        }

        /// <summary>
        /// Event handler for frmPageWindow FormClosing event.
        /// </summary>
        /// <param name="sender">Form.</param>
        /// <param name="e">FormClosingEventArgs.</param>
        private void frmPageWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            switch (e.CloseReason)
            {
                case CloseReason.FormOwnerClosing:
                    //Canel closing
                    e.Cancel = true;
                    break;
                case CloseReason.MdiFormClosing:
                case CloseReason.TaskManagerClosing:
                    break;
                case CloseReason.UserClosing:
                    //Simulate app hide when user close window
                    this.Hide();
                    //Do not want window to close.  Canel closing
                    e.Cancel = true;
                    break;
                case CloseReason.WindowsShutDown:
                    ForceControl.Close();
                    //Canel closing.  Let ForceControl close close this window
                    e.Cancel = true;
                    break;
            }
        }

        /// <summary>
        /// Event handler for frmPageWindow Load event. Show window at previous position.
        /// </summary>
        /// <param name="sender">Form.</param>
        /// <param name="e">EventArgs.</param>
        private void frmPageWindow_Load(object sender, EventArgs e)
        {
            //Load window position
            object positionSetting = ForceControl.Settings.GetValue(windowPositionSetting);

            //if a setting was saved by a previous run use it, otherwise center the window on the parent
            if (positionSetting != null)
            {
                StartPosition = FormStartPosition.Manual;
                DesktopBounds = (System.Drawing.Rectangle)positionSetting;

                object stateSetting = ForceControl.Settings.GetValue(windowStateSetting);
                if (stateSetting != null)
                {
                    WindowState = (FormWindowState)stateSetting;
                }
            }
            else
            {
                StartPosition = FormStartPosition.Manual;
                this.Location = new System.Drawing.Point(_parent.Location.X + ((_parent.Width - this.Width) / 2), _parent.Location.Y + ((_parent.Height - this.Height) / 2));
            }
        }

        /// <summary>
        /// Event handler for frmPageWindow Resize event.
        /// </summary>
        /// <param name="sender">Form.</param>
        /// <param name="e">EventArgs.</param>
        private void frmPageWindow_Resize(object sender, EventArgs e)
        {
            if (this.Visible && this.Created)  //Mono moves the window before Load: keep the saved place until then
            {
                ForceControl.Settings.SetValue(windowPositionSetting, this.DesktopBounds, false);
            }
        }

        /// <summary>
        /// Event handler for frmPageWindow LocationChanged event.
        /// </summary>
        /// <param name="sender">Form.</param>
        /// <param name="e">EventArgs.</param>
        private void frmPageWindow_LocationChanged(object sender, EventArgs e)
        {
            if (this.Visible && this.Created)  //Mono moves the window before Load: keep the saved place until then
            {
                ForceControl.Settings.SetValue(windowPositionSetting, this.DesktopBounds, false);
            }
        }

        #region Windows Forms Designer generated code

        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmPageWindow
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(784, 562);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "frmPageWindow";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PageWindow";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmPageWindow_FormClosing);
            this.Load += new System.EventHandler(this.frmPageWindow_Load);
            this.LocationChanged += new System.EventHandler(this.frmPageWindow_LocationChanged);
            this.Resize += new System.EventHandler(this.frmPageWindow_Resize);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
