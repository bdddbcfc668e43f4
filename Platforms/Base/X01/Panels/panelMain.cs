/*
 * Shows the platform's status line, a row of control buttons, the selected page and the log,
 * refreshed by a 250 ms timer. Setup waits until the platform is initialized and exposes a page
 * manager. From then on, pages the manager selects are shown in the centre panel, and each tick
 * tops up the log list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Interface;
using PlatformCommon.Remote;

namespace Platforms.Base.X01.Panels
{
    /// <summary>
    /// The platform's control panel: its state and faults, the control actions, the page picked in the tree
    /// (the platform page first) and the log.
    /// </summary>
    public class panelMain : UserControl
    {
        private readonly IPlatform mPlatform;
        private readonly Label labelStatus = new Label { Dock = DockStyle.Top, Height = 44, Font = new Font(FontFamily.GenericSansSerif, 10F), Padding = new Padding(4) };
        private readonly FlowLayoutPanel panelActions = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private readonly Panel panelPage = new Panel { Dock = DockStyle.Fill };
        private readonly ListBox listLog = new ListBox { Dock = DockStyle.Bottom, Height = 160, IntegralHeight = false, HorizontalScrollbar = true };
        private readonly Dictionary<string, Control> mPages = new Dictionary<string, Control>();
        /// <summary>
        /// A Windows Forms timer, so ticks run on the UI thread and can touch the controls
        /// directly.
        /// </summary>
        private readonly Timer timerUpdate = new Timer { Interval = 250 };
        private PageManager mPage;
        /// <summary>
        /// The value returned by LogManager.Show is kept and passed back to it on the next tick.
        /// </summary>
        private LogItem mLogLast;

        public panelMain(IPlatform platform)
        {
            mPlatform = platform;
            // The fill panel is added first so the docked bars claim their edges before it fills
            // the rest. The status label, added last, sits above the actions row.
            Controls.Add(panelPage);
            Controls.Add(listLog);
            Controls.Add(panelActions);
            Controls.Add(labelStatus);
            timerUpdate.Tick += (s, e) => UpdatePanel();
            timerUpdate.Start();
        }

        private void UpdatePanel()
        {
            // One-time setup: mPage stays null until this succeeds, so it is retried on every tick
            // until the platform is initialized and has a PageManager.
            if (mPage == null && mPlatform.IsInitialized && mPlatform.GetObject("Page") is PageManager page)
            {
                mPage = page;
                mPage.PageSelected += ShowPage;
                if (mPlatform.GetObject("Action") is ActionManager action)
                {
                    // Only actions in the "control" group that take no arguments get buttons. Each
                    // action's key is kept in the button's Tag and read back on click.
                    foreach (ActionItem item in action.Items.Where(i => i.Group == "control" && !i.HasArgs))
                    {
                        var button = new Button { Text = item.Title, AutoSize = true, Tag = item.Key };
                        button.Click += (s, e) => action.Run((string)((Button)s).Tag);
                        panelActions.Controls.Add(button);
                    }
                }
                ShowPage(mPage.Items.FirstOrDefault());
            }

            var fault = mPlatform.GetObject("Fault") as FaultManager;
            string faults = fault == null ? "" : fault.GetCriticalFaultString();
            labelStatus.Text = mPlatform.Name + " (" + mPlatform.Description.Variant + (mPlatform.Virtual ? ", virtual" : "") + ")   State: " + mPlatform.GetObject("StateString")
                + "   " + (mPlatform.IsConnected ? "Connected" : "Not connected") + (faults == "" ? "" : "   Faults: " + faults)
                + (RemoteServerManager.Message == "" ? "" : "\r\n" + RemoteServerManager.Message);
            // The label turns dark red whenever the critical fault string is not empty.
            labelStatus.ForeColor = faults == "" ? SystemColors.ControlText : Color.DarkRed;

            if (mPlatform.GetObject("Log") is LogManager log)
                mLogLast = log.Show(listLog, mLogLast);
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
                if (mPage != null)
                    mPage.PageSelected -= ShowPage;
            }
            base.Dispose(disposing);
        }
    }
}
