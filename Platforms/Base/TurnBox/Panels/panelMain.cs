/*
 * A timer refreshes this control panel every 250 ms. Once the platform reports that it is
 * initialized, the timer fetches the page manager, subscribes to its page selection and shows the
 * first item. On every tick it rebuilds the status line from the device manager. It also hands the
 * log list and the last log item to the log manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Interface;

namespace Platforms.Base.TurnBox.Panels
{
    /// <summary>
    /// The platform's control panel: the wheel's state, the page picked in the tree (settings first) and the log.
    /// </summary>
    public class panelMain : UserControl
    {
        private readonly IPlatform mPlatform;
        private readonly Label labelState = new Label { Dock = DockStyle.Top, Height = 28, Padding = new Padding(4), TextAlign = ContentAlignment.MiddleLeft };
        private readonly Panel panelPage = new Panel { Dock = DockStyle.Fill };
        private readonly ListBox listLog = new ListBox { Dock = DockStyle.Bottom, Height = 120, IntegralHeight = false };
        private readonly Dictionary<string, Control> mPages = new Dictionary<string, Control>();
        private readonly Timer timerUpdate = new Timer { Interval = 250 };
        private PageManager mPage;
        /// <summary>
        /// Holds the item that the log manager's Show returned on the previous tick; it is passed
        /// back on the next tick. It starts as null.
        /// </summary>
        private LogItem mLogLast;

        public panelMain(IPlatform platform)
        {
            mPlatform = platform;
            // The Fill panel is added first so that it is docked last. It then takes only the
            // space that the top label and the bottom log leave.
            Controls.Add(panelPage);
            Controls.Add(listLog);
            Controls.Add(labelState);
            timerUpdate.Tick += timerUpdate_Tick;
            timerUpdate.Start();
        }

        private void timerUpdate_Tick(object sender, EventArgs e)
        {
            // The null check makes the subscription and the first ShowPage happen only once.
            // Before initialization, GetObject("Page") may not return a manager yet.
            if (mPage == null && mPlatform.IsInitialized)
            {
                mPage = (PageManager)mPlatform.GetObject("Page");
                mPage.PageSelected += ShowPage;
                // First throws on an empty sequence, so the page manager must hold at least one
                // item by the time the platform is initialized.
                ShowPage(mPage.Items.First());
            }

            var device = (DeviceManager)mPlatform.GetObject("Device");
            // GetObject can return null before the platform creates its device, which shows as
            // "Initializing...". Torque and version are read only when the device is connected.
            labelState.Text = mPlatform.Name + " (" + mPlatform.Description.Variant + ")   " + (device == null ? "Initializing..." : !device.IsConnected ? "Disconnected"
                : "Connected, firmware v" + device.State.Version + ", torque " + device.State.ActualTorque + (device.FirmwareUpdating ? ", updating firmware" : ""));

            // The cast result is used directly, so the platform must answer "Status" with a log
            // manager from the first tick on.
            mLogLast = ((LogManager)mPlatform.GetObject("Status")).Show(listLog, mLogLast);
        }

        private void ShowPage(PageItem item)
        {
            PageManager.Show(panelPage, mPages, mPlatform, item);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timerUpdate.Dispose();
                // Unsubscribing releases this panel from the page manager's event. mPage is still
                // null if initialization never happened.
                if (mPage != null)
                    mPage.PageSelected -= ShowPage;
            }
            base.Dispose(disposing);
        }
    }
}
