/*
 * Gates each device action on a service page behind a connection check: if the device reports
 * itself disconnected, an error dialog appears and nothing else happens. Otherwise, calibration
 * and firmware open modal forms built from the shared platform, while center and reset send
 * configuration commands directly to the device manager. Each action that goes ahead writes one
 * line to the status log. The constructor fetches that log, along with the device, before
 * InitializeComponent runs.
 */
using System;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Controls;
using Platforms.Base.TurnBox.Forms;

namespace Platforms.Base.TurnBox.Pages
{
	public partial class pageService : UserControl
    {
        /// <summary>
        /// Kept so that the calibration and firmware forms can be built from the same platform this
        /// page received.
        /// </summary>
        private PlatformCommon.Interface.IPlatform mPlatform;
        private DeviceManager mDevice;
        private LogManager mStatus;

        /// <summary>
        /// The device and status log are fetched by name from the platform and cast. The page
        /// assumes both exist.
        /// </summary>
        public pageService(PlatformCommon.Interface.IPlatform platform)
        {
            mPlatform = platform;
            mDevice = (DeviceManager)mPlatform.GetObject("Device");
            mStatus = (LogManager)mPlatform.GetObject("Status");
            InitializeComponent();
            Utilities.FixChildControls(this, true, true, true);
        }

        private void buttonCalibrate_Click(object sender, EventArgs e)
        {
            // Connection is checked only at click time and is not checked again while the
            // calibration form is open.
            if (mDevice.IsConnected == false)
            {
                BetterDialog.ShowDialog("Error", "Disconnected", "Device disconnected.", "", "OK", ResourceCommon.StatusAnnotations_Critical_32xLG_color);
                return;
            }
            mStatus.Add("Opening Calibration Dialog...", LogType.Normal);
            frmCalibrate f = new frmCalibrate(mPlatform);
            f.ShowDialog();
            // ShowDialog does not dispose a modal form when it closes, so each form is disposed
            // here once the user has finished with it.
            f.Dispose();
        }

        private void buttonCenter_Click(object sender, EventArgs e)
        {
            if (mDevice.IsConnected == false)
            {
                BetterDialog.ShowDialog("Error", "Disconnected", "Device disconnected.", "", "OK", ResourceCommon.StatusAnnotations_Critical_32xLG_color);
                return;
            }
            // The center command carries a 15-byte all-zero payload.
            mDevice.SetConfig(ConfigType.CONFIG_SETCENTER, new byte[15]);
            // Logged only after SetConfig returns, so an exception while sending leaves no log
            // entry.
            mStatus.Add("Center Command Sent", LogType.Normal);
        }

        private void buttonReset_Click(object sender, EventArgs e)
        {
            if (mDevice.IsConnected == false)
            {
                BetterDialog.ShowDialog("Error", "Disconnected", "Device disconnected.", "", "OK", ResourceCommon.StatusAnnotations_Critical_32xLG_color);
                return;
            }

            // Only Cancel stops the reset; any other dialog result sends the restart command.
            if (BetterDialog.ShowDialog("Reset Device", "Reset Device?", "Are you sure you want to reset the device?", "Yes", "No", ResourceCommon.StatusAnnotations_Help_and_inconclusive_32xLG_color) == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            // Restart uses the same 15-byte payload size as the center command.
            mDevice.SetConfig(ConfigType.CONFIG_RESTART, new byte[15]);
            mStatus.Add("Restart Command Sent", LogType.Normal);
        }

        /// <summary>
        /// Each click builds a new modal firmware form, so each update runs with its own thread.
        /// </summary>
        private void buttonFirmware_Click(object sender, EventArgs e)
        {
            if (mDevice.IsConnected == false)
            {
                BetterDialog.ShowDialog("Error", "Disconnected", "Device disconnected.", "", "OK", ResourceCommon.StatusAnnotations_Critical_32xLG_color);
                return;
            }
            mStatus.Add("Opening Firmware Update Dialog...", LogType.Normal);
            frmFirmware f = new frmFirmware(mPlatform);
            f.ShowDialog();
            // Runs only after the firmware form closes, because ShowDialog blocks this handler
            // until then.
            f.Dispose();
        }
    }
}
