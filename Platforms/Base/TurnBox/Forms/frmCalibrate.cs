/*
 * Starts a pedal calibration on the device when shown, then every 50 ms copies the raw Y, Z and RZ
 * values from the device's current state into labels. Each button sends one config command with a
 * single zero byte, and closing either keeps the result or sends a cancel. Every command goes
 * through SetConfig, which sends nothing while the device is disconnected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PlatformCommon;

namespace Platforms.Base.TurnBox.Forms
{
    /// <summary>
    /// Pedal calibration: opening it starts a calibration on the device; for each pedal (Y, Z, RZ) the user
    /// stores the released and the pressed position of its raw value; Done keeps them, Cancel or closing
    /// gives the device back its former calibration.
    /// </summary>
    public class frmCalibrate : Form
    {
        private PlatformCommon.Interface.IPlatform mPlatform;
        private DeviceManager mDevice;
        private LogManager mStatus;
        private Label[] mRawLabels = new Label[3];
        private Timer timerRaw = new Timer { Interval = 50 };

        public frmCalibrate(PlatformCommon.Interface.IPlatform platform)
        {
            mPlatform = platform;
            mDevice = (DeviceManager)mPlatform.GetObject("Device");
            mStatus = (LogManager)mPlatform.GetObject("Status");
            InitializeComponent();
            Utilities.FixChildControls(this, true, true, true);
        }

        private void InitializeComponent()
        {
            Text = "Calibrate Pedals";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(420, 190);

            string[] pedals = { "Pedal Y", "Pedal Z", "Pedal RZ" };
            for (int i = 0; i < 3; i++)
            {
                int pedal = i;
                int y = 14 + i * 40;
                Controls.Add(new Label { Text = pedals[i], Location = new Point(12, y + 5), AutoSize = true });
                mRawLabels[i] = new Label { Name = "labelRaw" + i, Location = new Point(90, y + 5), Size = new Size(70, 20) };
                Controls.Add(mRawLabels[i]);
                var released = new Button { Name = "buttonReleased" + i, Text = "Set Released", Location = new Point(170, y), Size = new Size(110, 28) };
                released.Click += (s, e) => SetPedal(ConfigType.CONFIG_CALIBRATEYL + pedal, pedals[pedal] + " released");
                var pressed = new Button { Name = "buttonPressed" + i, Text = "Set Pressed", Location = new Point(290, y), Size = new Size(110, 28) };
                pressed.Click += (s, e) => SetPedal(ConfigType.CONFIG_CALIBRATEY + pedal, pedals[pedal] + " pressed");
                Controls.Add(released);
                Controls.Add(pressed);
            }

            var buttonDone = new Button { Name = "buttonDone", Text = "Done", DialogResult = DialogResult.OK, Location = new Point(210, 150), Size = new Size(90, 28) };
            var buttonCancel = new Button { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(310, 150), Size = new Size(90, 28) };
            Controls.Add(buttonDone);
            Controls.Add(buttonCancel);
            AcceptButton = buttonDone;
            CancelButton = buttonCancel;

            timerRaw.Tick += timerRaw_Tick;
            Load += frmCalibrate_Load;
            FormClosed += frmCalibrate_FormClosed;
        }

        private void frmCalibrate_Load(object sender, EventArgs e)
        {
            mDevice.SetConfig(ConfigType.CONFIG_CALIBRATE, new byte[] { 0 });
            mStatus.Add("Pedal Calibration Started", LogType.Normal);
            timerRaw.Start();
        }

        /// <summary>
        /// The type is a base command plus the pedal index 0..2, so Pedal Z released sends
        /// CONFIG_CALIBRATEYL + 1, and each kind's three commands must have consecutive values.
        /// </summary>
        private void SetPedal(ConfigType type, string text)
        {
            mDevice.SetConfig(type, new byte[] { 0 });
            mStatus.Add("Calibrated " + text, LogType.Normal);
        }

        private void timerRaw_Tick(object sender, EventArgs e)
        {
            // While the legacy layout is in use, State keeps its reset values, so these labels
            // stay still.
            DeviceState state = mDevice.State;
            mRawLabels[0].Text = state.RawY.ToString();
            mRawLabels[1].Text = state.RawZ.ToString();
            mRawLabels[2].Text = state.RawRZ.ToString();
        }

        private void frmCalibrate_FormClosed(object sender, FormClosedEventArgs e)
        {
            timerRaw.Stop();
            // Only the Done button gives OK, so Cancel, Escape and the close box all send the
            // cancel command.
            if (DialogResult == DialogResult.OK)
            {
                mStatus.Add("Pedal Calibration Done", LogType.Normal);
                return;
            }
            mDevice.SetConfig(ConfigType.CONFIG_CALIBRATECANCEL, new byte[] { 0 });
            mStatus.Add("Pedal Calibration Cancelled", LogType.Normal);
        }
    }
}
