/*
 * Lays out a tabbed settings page and keeps each control in step with one stored platform setting.
 * The constructor fetches the managers, builds the controls, fills the tuning and network-rate
 * lists, and shows the rotation options only when a rotation servo exists. The Load event then
 * runs UpdateAllSettings, which copies stored values into the controls with mIgnore set. Each
 * change handler writes its control's value back through SettingsManager.SetValue, and Reset
 * Defaults stores the defaults and then reloads. The hidden yaw slider and the two hidden text
 * boxes write to the cueing manager and the servo configurations instead of to settings.
 */
using PlatformCommon;
using PlatformCommon.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Platforms.Base.X01.Pages
{
    /// <summary>
    /// Keeps this control out of the designer toolbox.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class pageSettings : UserControl
    {
        /// <summary>
        /// Set once in the constructor from platform.GetObject. The direct casts throw
        /// InvalidCastException if a stored object is of another type.
        /// </summary>
        private PlatformCommon.Interface.IPlatform mPlatform = null;
        private SettingsManager mSettings = null;
        private ConfigurationManager mConfiguration = null;
        /// <summary>
        /// Supplies the tuning lists and the rotation servo count; the hidden text box handlers
        /// fetch the servo manager from the platform again instead.
        /// </summary>
        private ServoManager mServo = null;
        /// <summary>
        /// Only the yaw slider handlers use it.
        /// </summary>
        private CueingManager mCueing = null;
        /// <summary>
        /// Set while UpdateAllSettings copies stored settings into the controls. Handlers that
        /// check it skip writing, so loading the page does not write values back or open the
        /// reconnect prompt.
        /// </summary>
        private bool mIgnore = false;

        /// <summary>
        /// InitializeComponent here never assigns it, so it stays null and Dispose only reaches the
        /// base call.
        /// </summary>
        private IContainer components = null;
        private Label labelDescription;
        /// <summary>
        /// The six timeout boxes map as follows: numericUpDown1 TimeoutDisable, 2
        /// TimeoutParkMotion, 3 TimeoutDoorAjar, 4 TimeoutAccelRamp, 5 TimeoutPark, 6
        /// TimeoutMotionOffTrack.
        /// </summary>
        private NumericUpDown numericUpDown1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private Label label2;
        private Label label4;
        private NumericUpDown numericUpDown2;
        private CheckBox checkDoorAjar;
        private Button buttonDefaults;
        private CheckBox checkRotateToStart;
        private TabPage tabPage4;
        private Label label7;
        private NumericUpDown numericUpDown3;
        private Label label8;
        private NumericUpDown numericUpDown4;
        private Label labelParkCenter;
        private Label label10;
        private TrackBar trackParkCenter;
        private Label label9;
        private NumericUpDown numericUpDown5;
        private TabControl tabSettings;
        /// <summary>
        /// Both hidden boxes feed every servo's configuration directly: textBox1 sets
        /// ThermalResistance and textBox2 sets RMSSamples. Neither value is stored as a setting.
        /// </summary>
        private TextBox textBox2;
        private TextBox textBox1;
        private TabPage tabPage5;
        private ComboBox comboBoxNetwork;
        private TabPage tabPage6;
        private CheckBox checkInvert;
        private CheckBox checkThermal;
        private Label label12;
        private NumericUpDown numericUpDownMissedCount;
        private CheckBox checkAutoResync;
        private TabPage tabPage7;
        private Label label13;
        private NumericUpDown numericUpDownForceCalibration;
        private CheckBox checkForceCalibration;
        private TabPage tabPage3;
        private ComboBox comboRotationTuning;
        private ComboBox comboLinearTuning;
        private Label label1;
        private CheckBox checkEncoderCheck;
        private GroupBox groupBox1;
        private GroupBox groupBox4;
        /// <summary>
        /// radioGeometryMode1 is UDP and radioGeometryMode2 is Shared Memory; radioGeometryType1 is
        /// Encoder and radioGeometryType2 is Commanded.
        /// </summary>
        private RadioButton radioGeometryMode2;
        private RadioButton radioGeometryMode1;
        private TextBox textGeometryOutputAddress;
        private Label label6;
        private TextBox textGeometryOutputPort;
        private Label label5;
        private GroupBox groupBox3;
        private RadioButton radioGeometryType1;
        private RadioButton radioGeometryType2;
        private CheckBox checkGeometryOutputEnabled;
        private GroupBox groupBox5;
        private GroupBox groupBox2;
        private GroupBox groupBox6;
        private GroupBox groupBox7;
        private GroupBox groupBox9;
        private GroupBox groupBox10;
        private GroupBox groupBoxRotationTuning;
        private GroupBox groupBox11;
        /// <summary>
        /// Hidden slider from -100 to 100 whose position sets mCueing.YawRateConstant. It is never
        /// read from or written to settings.
        /// </summary>
        private TrackBar trackBarYawConstant;
        private GroupBox groupBox12;
        private GroupBox groupDevOptions;
        private CheckBox checkBypassDoor;
        private NumericUpDown numericUpDown6;
        private Label label11;
        private GroupBox groupBox8;
        private Button button1;
        private Label label3;
        private ComboBox comboVoices;
        private CheckBox checkPlayNotification;
        private TextBox textEndSession;
        private CheckBox checkPlayEndSession;

        /// <summary>
        /// The managers are fetched before InitializeComponent so they are available to any handler
        /// the designer code might trigger.
        /// </summary>
        public pageSettings(PlatformCommon.Interface.IPlatform platform)
        {
            mPlatform = platform;
            mSettings = (SettingsManager)platform.GetObject("Settings");
            mConfiguration = (ConfigurationManager)platform.GetObject("Configuration");
            mServo = (ServoManager)mPlatform.GetObject("Servo");
            mCueing = (CueingManager)mPlatform.GetObject("Cueing");

            // Every designer value in InitializeComponent is set before that control's handler is
            // attached, so building the controls writes no settings. Handlers first run when
            // UpdateAllSettings or the user changes a value.
            InitializeComponent();

            Utilities.FixChildControls(this, true, true, true, true);
            // Under visual styles the tab page paints its own background. The trackbar's fixed
            // designer colour would show as a block unless it is matched.
            if (Application.RenderWithVisualStyles)
            {
                trackParkCenter.BackColor = Utilities.TabPageColor;
            }
            // These lists are filled once here. UpdateAllSettings only selects within them, so a
            // reset does not reload them.
            comboLinearTuning.Items.Clear();
            // Both tuning lists get the same TuningItems entries in the same order, so one object
            // returned by GetTuningFromKey can be selected in either list.
            foreach(var item in mServo.TuningItems)
            {
                comboLinearTuning.Items.Add(item);
            }
            comboRotationTuning.Items.Clear();
            foreach (var item in mServo.TuningItems)
            {
                comboRotationTuning.Items.Add(item);
            }
            comboBoxNetwork.Items.Clear();
            // The items are the NetworkRates objects themselves.
            // comboBoxNetwork_SelectedIndexChanged casts the selection back to NetworkRateItem to
            // read its Key.
            foreach (var item in mConfiguration.NetworkRates)
            {
                comboBoxNetwork.Items.Add(item);
            }

            // The rotation options appear only when at least one rotation servo exists. Otherwise
            // they stay hidden and their handlers are never reached from the UI.
            if (mServo != null && mServo.GetCountByType(ServoType.Rotation) > 0)
            {
                checkRotateToStart.Visible = true;
                groupBoxRotationTuning.Visible = true;
            }
            else
            {
                checkRotateToStart.Visible = false;
                groupBoxRotationTuning.Visible = false;
            }
        }

        /// <summary>
        /// Handlers that pass false as the third argument, this one among them, never test mIgnore,
        /// while every handler that passes true does. So when UpdateAllSettings moves this box to a
        /// different value, the loaded value is written back here with false.
        /// </summary>
        private void numericUpDown1_ValueChanged(object sender, EventArgs e)
        {
            mSettings.SetValue(SettingsX01.TimeoutDisable, numericUpDown1.Value, false);
        }

        private void numericUpDown2_ValueChanged(object sender, EventArgs e)
        {
            mSettings.SetValue(SettingsX01.TimeoutParkMotion, numericUpDown2.Value, false);
        }       

        private void checkDoorAjar_CheckedChanged(object sender, EventArgs e)
        {
            mSettings.SetValue(SettingsX01.PlayDoorAjar, checkDoorAjar.Checked, false);
        }

        private void checkPlayNotification_CheckedChanged(object sender, EventArgs e)
        {
            mSettings.SetValue(SettingsX01.PlayNotifications, checkPlayNotification.Checked, false);
        }

        /// <summary>
        /// Copies every stored setting into its control. mIgnore wraps the whole body so the
        /// controls' own change handlers do not echo values back.
        /// </summary>
        private void UpdateAllSettings()
        {
            // Each NumericUpDown and TrackBar assignment throws ArgumentOutOfRangeException if the
            // stored value lies outside that control's range. The ranges are 0 to 100 for the
            // timeout boxes that keep the default limits and door ajar, 1 to 100 for accel ramp, 1
            // to 10 for missed count, and 10 to 400 for park speed.
            mIgnore = true;
            // Assigning a value that differs from the current one raises ValueChanged, so the
            // unguarded timeout boxes write the just-loaded value straight back. For example, a
            // stored TimeoutDisable of 2.5 loaded into a box showing 0 writes 2.5 again with
            // false.
            numericUpDown1.Value = mSettings.GetDecimal(SettingsX01.TimeoutDisable);
            numericUpDown2.Value = mSettings.GetDecimal(SettingsX01.TimeoutParkMotion);
            numericUpDown5.Value = mSettings.GetDecimal(SettingsX01.TimeoutPark);
            numericUpDown3.Value = mSettings.GetDecimal(SettingsX01.TimeoutDoorAjar);
            numericUpDown4.Value = mSettings.GetDecimal(SettingsX01.TimeoutAccelRamp);
            numericUpDown6.Value = mSettings.GetDecimal(SettingsX01.TimeoutMotionOffTrack);
            numericUpDownMissedCount.Value = mSettings.GetInt(SettingsX01.AutoResyncMissedCount);
            numericUpDownForceCalibration.Value = mSettings.GetDecimal(SettingsX01.ForceCalibrationInches);
            // Value was assigned against the designer range of 1 to 17, so a stored value outside
            // it throws before these bounds apply. Moving either bound past the current Value
            // clamps Value, which raises ValueChanged while mIgnore is still set, so nothing is
            // written back.
            numericUpDownForceCalibration.Minimum = Convert.ToDecimal(mConfiguration.StrutCalibrationInchesMin);
            // Minimum is set first. If it exceeds the designer maximum of 17, NumericUpDown raises
            // Maximum to match, and this line then applies the configured maximum. For example,
            // bounds of 18 to 20 pass through 18 to 18 before ending at 18 to 20.
            numericUpDownForceCalibration.Maximum = Convert.ToDecimal(mConfiguration.StrutCalibrationInchesMax);

            // The voice list is rebuilt on every call, unlike the lists filled in the constructor,
            // so voices installed since the page was built appear after Reset Defaults. Clearing
            // drops the selection, and any SelectedIndexChanged this raises returns at the mIgnore
            // guard.
            comboVoices.Items.Clear();
            // "Default" is always the first entry. Choosing it stores the literal text "Default"
            // as the voice name.
            comboVoices.Items.Add("Default");
            // Each installed voice is listed by its VoiceInfo.Name, which is the exact string
            // later stored as NotificationVoice.
            foreach (var voice in AudioManager.synth.GetInstalledVoices())
            {
                comboVoices.Items.Add(voice.VoiceInfo.Name);
            }

            string voiceName = mSettings.GetString(SettingsX01.NotificationVoice);
            // A stored voice that is not installed leaves the list with no selection instead of
            // falling back to "Default". The stored name is left unchanged.
            if (comboVoices.Items.Contains(voiceName))
            {
                comboVoices.SelectedItem = voiceName;
            }

            // These assignments raise CheckedChanged only when the state changes. checkDoorAjar
            // and checkPlayNotification are unguarded, so a change there writes the loaded value
            // back with false, while checkPlayEndSession's handler returns at the guard.
            checkDoorAjar.Checked = mSettings.GetBool(SettingsX01.PlayDoorAjar);
            checkPlayNotification.Checked = mSettings.GetBool(SettingsX01.PlayNotifications);
            checkPlayEndSession.Checked = mSettings.GetBool(SettingsX01.PlayEndSessionNotification);
            textEndSession.Text = mSettings.GetString(SettingsX01.NotificationEndSessionText);
            // The percentage label is refreshed only by trackParkCenter_ValueChanged. If the
            // stored speed equals the slider's current value, no event fires and the label already
            // matches it.
            trackParkCenter.Value = mSettings.GetInt(SettingsX01.ParkCenterSpeed);
            // The rotate-to-start box is loaded even when it is hidden for lack of a rotation
            // servo, and a change here writes RotateToStart back with false.
            checkRotateToStart.Checked = mSettings.GetBool(SettingsX01.RotateToStart);
            // The stored key is mapped back to an item from NetworkRates. Because this runs under
            // mIgnore, loading never triggers the reconnect prompt.
            comboBoxNetwork.SelectedItem = mConfiguration.GetNetworkRate(mSettings.GetString(SettingsX01.NetworkRateKey2));
            checkThermal.Checked = mSettings.GetBool(SettingsX01.ThermalProtection);
            checkInvert.Checked = mSettings.GetBool(SettingsX01.InvertEStop);
            checkEncoderCheck.Checked = mSettings.GetBool(SettingsX01.EncoderCheck);
            checkAutoResync.Checked = mSettings.GetBool(SettingsX01.AutoResync);
            checkForceCalibration.Checked = mSettings.GetBool(SettingsX01.ForceCalibration);
            // TextChanged from these two boxes returns at the mIgnore guard, so loading does not
            // store the text again.
            textGeometryOutputAddress.Text = mSettings.GetString(SettingsX01.GeometryOutputAddress);
            textGeometryOutputPort.Text = mSettings.GetString(SettingsX01.GeometryOutputPort);
            checkGeometryOutputEnabled.Checked = mSettings.GetBool(SettingsX01.GeometryOutputEnabled);
            // The returned object must match an entry loaded from TuningItems in the constructor
            // for the selection to show.
            comboLinearTuning.SelectedItem = mServo.GetTuningFromKey(mSettings.GetString(SettingsX01.LinearServoTuningKey));
            comboRotationTuning.SelectedItem = mServo.GetTuningFromKey(mSettings.GetString(SettingsX01.RotationServoTuningKey));
            // Any stored mode other than Udp, including a number with no matching option, selects
            // Shared Memory.
            if (mSettings.GetInt(SettingsX01.GeometryOutputMode) == (int)GeometryRelayType.Udp)
            {
                radioGeometryMode1.Checked = true;
                radioGeometryMode2.Checked = false;
            }
            else
            {
                radioGeometryMode1.Checked = false;
                radioGeometryMode2.Checked = true;
            }
            // Called directly because assigning Checked raises no CheckedChanged when that radio
            // was already checked. Without this call, the address and port boxes could keep the
            // enabled state from before. Under mIgnore it only toggles Enabled.
            UpdateGeometryMode();
            // Likewise, any stored type other than Encoding selects Commanded.
            if (mSettings.GetInt(SettingsX01.GeometryOutputType) == (int)PlatformX01.eFeedbackType.Encoding)
            {
                radioGeometryType1.Checked = true;
                radioGeometryType2.Checked = false;
            }
            else
            {
                radioGeometryType1.Checked = false;
                radioGeometryType2.Checked = true;
            }
            UpdateGeometryType();

            // The bypass box is refreshed only in developer mode. Otherwise the group is hidden
            // and the box keeps its previous state.
            if (mPlatform.DevMode)
            {
                groupDevOptions.Visible = true;
                checkBypassDoor.Checked = mSettings.GetBool(SettingsX01.BypassDoorSwitch);
            }
            else
            {
                groupDevOptions.Visible = false;
            }

            // Reached only when every assignment above succeeds. If one throws, for example on an
            // out-of-range number, mIgnore stays true and every guarded handler goes on skipping
            // its write.
            mIgnore = false;
        }
      
        /// <summary>
        /// Runs when the page first loads. By then the constructor has filled the combo lists that
        /// the selections depend on.
        /// </summary>
        private void pageSettings_Load(object sender, EventArgs e)
        {
            UpdateAllSettings();
        }

        /// <summary>
        /// Every setting shown on this page goes back to its default. Then the controls are
        /// reloaded under mIgnore, so their handlers do not write the defaults a second time.
        /// </summary>
        private void buttonDefaults_Click(object sender, EventArgs e)
        {
            // NetworkRateKey2 is not among the keys reset here, so the network rate, and with it
            // the reconnect prompt, is left as stored.
            mSettings.SetValueDefault(SettingsX01.TimeoutDisable, false);
            mSettings.SetValueDefault(SettingsX01.TimeoutParkMotion, false);
            mSettings.SetValueDefault(SettingsX01.TimeoutPark, false);
            mSettings.SetValueDefault(SettingsX01.TimeoutMotionOffTrack, false);
            mSettings.SetValueDefault(SettingsX01.TimeoutDoorAjar, false);
            mSettings.SetValueDefault(SettingsX01.TimeoutAccelRamp, false);
            mSettings.SetValueDefault(SettingsX01.PlayDoorAjar, false);
            mSettings.SetValueDefault(SettingsX01.PlayNotifications, false);
            mSettings.SetValueDefault(SettingsX01.PlayEndSessionNotification, false);
            mSettings.SetValueDefault(SettingsX01.NotificationEndSessionText, false);
            mSettings.SetValueDefault(SettingsX01.NotificationVoice, false);
            mSettings.SetValueDefault(SettingsX01.RotateToStart, false);
            mSettings.SetValueDefault(SettingsX01.ThermalProtection, false);
            mSettings.SetValueDefault(SettingsX01.InvertEStop, false);
            mSettings.SetValueDefault(SettingsX01.EncoderCheck, false);
            mSettings.SetValueDefault(SettingsX01.AutoResync, false);
            mSettings.SetValueDefault(SettingsX01.AutoResyncMissedCount, false);
            mSettings.SetValueDefault(SettingsX01.ForceCalibration, false);
            mSettings.SetValueDefault(SettingsX01.ForceCalibrationInches, false);
            mSettings.SetValueDefault(SettingsX01.ParkCenterSpeed, false);
            mSettings.SetValueDefault(SettingsX01.GeometryOutputEnabled, false);
            mSettings.SetValueDefault(SettingsX01.GeometryOutputAddress, false);
            mSettings.SetValueDefault(SettingsX01.GeometryOutputPort, false);
            mSettings.SetValueDefault(SettingsX01.LinearServoTuningKey, false);
            mSettings.SetValueDefault(SettingsX01.RotationServoTuningKey, false);
            mSettings.SetValueDefault(SettingsX01.BypassDoorSwitch, false);
            mSettings.SetValueDefault(SettingsX01.GeometryOutputMode, false);
            // This last call is the only one in the reset that passes true as the third argument.
            mSettings.SetValueDefault(SettingsX01.GeometryOutputType, true);
            // Reloads the controls so they show the defaults just stored.
            UpdateAllSettings();
        }

        private void checkRotateToStart_CheckedChanged(object sender, EventArgs e)
        {
            mSettings.SetValue(SettingsX01.RotateToStart, checkRotateToStart.Checked, false);
        }
        
        private void radioGeometryMode2_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires on both the radio being cleared and the one being set. Only the
            // newly checked one acts, so the mode is written once.
            if (((RadioButton)sender).Checked)
            {
                UpdateGeometryMode();
            }
        }

        private void radioGeometryMode1_CheckedChanged(object sender, EventArgs e)
        {
            if (((RadioButton)sender).Checked)
            {
                UpdateGeometryMode();
            }
        }

        /// <summary>
        /// The radios share a group box, so only one is checked at a time. One branch runs and one
        /// mode value is written for each user change.
        /// </summary>
        private void UpdateGeometryMode()
        {
            // Mode 0 is UDP and needs an address and port. Mode 1 is shared memory, so those boxes
            // are disabled but keep their text.
            if (radioGeometryMode1.Checked)
            {
                textGeometryOutputAddress.Enabled = true;
                textGeometryOutputPort.Enabled = true;
                if (!mIgnore)
                {
                    mSettings.SetValue(SettingsX01.GeometryOutputMode, (int)GeometryRelayType.Udp, true);
                }
            }
            if (radioGeometryMode2.Checked)
            {
                textGeometryOutputAddress.Enabled = false;
                textGeometryOutputPort.Enabled = false;
                if (!mIgnore)
                {
                    mSettings.SetValue(SettingsX01.GeometryOutputMode, (int)GeometryRelayType.SharedMemory, true);
                }
            }
        }

        private void UpdateGeometryType()
        {
            // Type 0 is Encoder and 1 is Commanded. Under mIgnore nothing is written, so the call
            // during loading has no effect.
            if (radioGeometryType1.Checked && !mIgnore)
            {
                mSettings.SetValue(SettingsX01.GeometryOutputType, (int)PlatformX01.eFeedbackType.Encoding, true);
            }
            if (radioGeometryType2.Checked && !mIgnore)
            {
                mSettings.SetValue(SettingsX01.GeometryOutputType, (int)PlatformX01.eFeedbackType.Reference, true);
            }
        }

        /// <summary>
        /// Writes on every keystroke, so typing "abc" stores "a", then "ab", then "abc", and the
        /// stored address briefly holds partial text.
        /// </summary>
        private void textGeometryOutputAddress_TextChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            mSettings.SetValue(SettingsX01.GeometryOutputAddress, textGeometryOutputAddress.Text, true);
        }

        private void textGeometryOutputPort_TextChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            // On a failed parse, such as empty text or "80a", TryParse leaves port at 0, and 0 is
            // what gets stored.
            Int32.TryParse(textGeometryOutputPort.Text, out int port);
            mSettings.SetValue(SettingsX01.GeometryOutputPort, port, true);
        }

        private void checkGeometryOutputEnabled_CheckedChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            mSettings.SetValue(SettingsX01.GeometryOutputEnabled, checkGeometryOutputEnabled.Checked, true);
        }

        private void numericUpDown3_ValueChanged(object sender, EventArgs e)
        {
            mSettings.SetValue(SettingsX01.TimeoutDoorAjar, numericUpDown3.Value, false);
        }

        private void tabPage1_Click(object sender, EventArgs e)
        {

        }

        private void numericUpDown4_ValueChanged(object sender, EventArgs e)
        {
            // The accel ramp box has a minimum of 1, so 0 can never be stored from here.
            mSettings.SetValue(SettingsX01.TimeoutAccelRamp, numericUpDown4.Value, false);
        }

        private void trackParkCenter_ValueChanged(object sender, EventArgs e)
        {
            // The slider value is shown directly as a percentage. For example, 150 shows "150%".
            labelParkCenter.Text = trackParkCenter.Value.ToString() + "%";
            // Also runs while UpdateAllSettings loads the slider and writes the loaded speed back
            // with false, because this handler does not test mIgnore.
            mSettings.SetValue(SettingsX01.ParkCenterSpeed, trackParkCenter.Value, false);
        }

        /// <summary>
        /// Scroll fires only on user moves. ValueChanged also covers programmatic changes, so a
        /// user drag stores the same value twice.
        /// </summary>
        private void trackParkCenter_Scroll(object sender, EventArgs e)
        {
            labelParkCenter.Text = trackParkCenter.Value.ToString() + "%";
            mSettings.SetValue(SettingsX01.ParkCenterSpeed, trackParkCenter.Value, false);
        }

        private void numericUpDown5_ValueChanged(object sender, EventArgs e)
        {
            mSettings.SetValue(SettingsX01.TimeoutPark, numericUpDown5.Value, false);
        }

        private void checkThermal_CheckedChanged(object sender, EventArgs e)
        {
            mSettings.SetValue(SettingsX01.ThermalProtection, checkThermal.Checked, false);
        }
        
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            foreach(var item in ((ServoManager)mPlatform.GetObject("Servo")).Items)
            {
                item.Configuration.ThermalResistance = Convert.ToDouble(textBox1.Text);
            }
        }

        private void textBox2_TextChanged(object sender, EventArgs e)
        {
            foreach (var item in ((ServoManager)mPlatform.GetObject("Servo")).Items)
            {
                // Same parse and fan-out to every servo as textBox1, for the RMS sample count.
                item.Configuration.RMSSamples = Convert.ToDouble(textBox2.Text);
            }
        }

        private void checkInvert_CheckedChanged(object sender, EventArgs e)
        {
            // Guarded like every handler that passes true, so loading the Safety boxes stores
            // nothing.
            if (mIgnore)
            {
                return;
            }
            mSettings.SetValue(SettingsX01.InvertEStop, checkInvert.Checked, true);
        }

        private void checkEncoderCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            mSettings.SetValue(SettingsX01.EncoderCheck, checkEncoderCheck.Checked, true);
        }

        private void checkAutoResync_CheckedChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            mSettings.SetValue(SettingsX01.AutoResync, checkAutoResync.Checked, true);
        }

        private void comboBoxNetwork_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            // Stores the Key of the selected NetworkRateItem, the same key UpdateAllSettings hands
            // to GetNetworkRate to select the item again.
            mSettings.SetValue(SettingsX01.NetworkRateKey2, ((NetworkRateItem)comboBoxNetwork.SelectedItem).Key, true);
            // Prompts only while connected. The new rate takes effect on reconnect, so declining
            // leaves the current link running at the old rate.
            if (mPlatform.IsConnected && BetterDialog.ShowDialog(this.ParentForm, "Network Rate", "Reconnect?", "Network changes will take effect after reconnecting to platform. Reconnect now?", "Yes", "No", ResourceCommon.StatusAnnotations_Help_and_inconclusive_32xLG_color) == DialogResult.OK)
            {
                ((NetworkManager)mPlatform.GetObject("Network")).Connect();
            }
        }

        private void numericUpDownMissedCount_ValueChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            // Stores the box's decimal Value, while UpdateAllSettings reads this setting back with
            // GetInt.
            mSettings.SetValue(SettingsX01.AutoResyncMissedCount, numericUpDownMissedCount.Value, true);
        }

        private void checkForceCalibration_CheckedChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            // Toggling this box changes only ForceCalibration. The inches value already stored is
            // not rewritten, even though the inches handler passes this box's state.
            mSettings.SetValue(SettingsX01.ForceCalibration, checkForceCalibration.Checked, true);
        }

        private void numericUpDownForceCalibration_ValueChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            // The third argument follows the Force Calibration box here. The other handlers pass a
            // constant.
            mSettings.SetValue(SettingsX01.ForceCalibrationInches, numericUpDownForceCalibration.Value, checkForceCalibration.Checked);
        }

        private void comboLinearTuning_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            // The selection is cast back to ServoTuning and only its Key is stored.
            // UpdateAllSettings turns that key back into an item with GetTuningFromKey.
            mSettings.SetValue(SettingsX01.LinearServoTuningKey, ((ServoTuning)comboLinearTuning.SelectedItem).Key, true);
        }

        private void comboRotationTuning_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            mSettings.SetValue(SettingsX01.RotationServoTuningKey, ((ServoTuning)comboRotationTuning.SelectedItem).Key, true);
        }

        /// <summary>
        /// As with the mode radios, only the radio that becomes checked calls UpdateGeometryType,
        /// so one value is written for each user change.
        /// </summary>
        private void radioGeometryType1_CheckedChanged(object sender, EventArgs e)
        {
            if (((RadioButton)sender).Checked)
            {
                UpdateGeometryType();
            }
        }

        private void radioGeometryType2_CheckedChanged(object sender, EventArgs e)
        {
            if (((RadioButton)sender).Checked)
            {
                UpdateGeometryType();
            }
        }

        /// <summary>
        /// Neither UpdateAllSettings nor Reset Defaults moves this slider, so the page sets
        /// YawRateConstant only when the slider's value changes.
        /// </summary>
        private void trackBarYawConstant_Scroll(object sender, EventArgs e)
        {
            // Maps the -100..100 slider onto -π..π radians. For example, 50 gives π/2, about
            // 1.571.
            mCueing.YawRateConstant = trackBarYawConstant.Value * (Math.PI / 100.0);
        }

        /// <summary>
        /// Fires for programmatic changes as well as drags. It sets the same constant as the Scroll
        /// handler.
        /// </summary>
        private void trackBarYawConstant_ValueChanged(object sender, EventArgs e)
        {
            mCueing.YawRateConstant = trackBarYawConstant.Value * (Math.PI / 100.0);
        }

        private void comboVoices_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            // ToString on the selected entry gives either "Default" or an installed voice's name.
            var voiceName = comboVoices.SelectedItem.ToString();
            mSettings.SetValue(SettingsX01.NotificationVoice, voiceName, true);
        }

        /// <summary>
        /// Speaks a fixed phrase through AudioManager.PlaySpeak; the voice in the combo box is not
        /// passed here.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            AudioManager.PlaySpeak("This is a test.");
        }

        private void checkBypassDoor_CheckedChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            // Reachable only in developer mode, when groupDevOptions is shown.
            mSettings.SetValue(SettingsX01.BypassDoorSwitch, checkBypassDoor.Checked, true);
        }

        private void numericUpDown6_ValueChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            // Unlike the other timeout boxes, this one is guarded by mIgnore and passes true.
            mSettings.SetValue(SettingsX01.TimeoutMotionOffTrack, numericUpDown6.Value, true);
        }

        private void checkPlayEndSession_CheckedChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            mSettings.SetValue(SettingsX01.PlayEndSessionNotification, checkPlayEndSession.Checked, true);
        }

        private void textEndSession_TextChanged(object sender, EventArgs e)
        {
            if (mIgnore)
            {
                return;
            }
            // Stored on every keystroke, so partial text is briefly the stored end-session
            // message.
            mSettings.SetValue(SettingsX01.NotificationEndSessionText, textEndSession.Text, true);
        }

        /// <summary>
        /// Releases the designer component container together with the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout with seven tabs in the order Logic, Safety, Output, Audio, Network,
        /// Tuning and Misc. NumericUpDown boxes without an explicit Minimum or Maximum keep the
        /// default range of 0 to 100. The BeginInit and EndInit pairs defer each NumericUpDown's
        /// and TrackBar's range checks until all of its properties are set.
        /// </summary>
        private void InitializeComponent()
        {
            labelDescription = new Label();
            buttonDefaults = new Button();
            tabSettings = new TabControl();
            tabPage1 = new TabPage();
            groupBox12 = new GroupBox();
            checkRotateToStart = new CheckBox();
            trackBarYawConstant = new TrackBar();
            groupBox5 = new GroupBox();
            label10 = new Label();
            trackParkCenter = new TrackBar();
            labelParkCenter = new Label();
            groupBox2 = new GroupBox();
            numericUpDown6 = new NumericUpDown();
            label11 = new Label();
            numericUpDown1 = new NumericUpDown();
            label2 = new Label();
            numericUpDown2 = new NumericUpDown();
            label9 = new Label();
            label4 = new Label();
            numericUpDown5 = new NumericUpDown();
            numericUpDown4 = new NumericUpDown();
            label8 = new Label();
            textBox2 = new TextBox();
            textBox1 = new TextBox();
            tabPage6 = new TabPage();
            groupBox6 = new GroupBox();
            checkEncoderCheck = new CheckBox();
            checkThermal = new CheckBox();
            checkInvert = new CheckBox();
            tabPage4 = new TabPage();
            groupBox1 = new GroupBox();
            groupBox4 = new GroupBox();
            radioGeometryMode2 = new RadioButton();
            radioGeometryMode1 = new RadioButton();
            textGeometryOutputAddress = new TextBox();
            label6 = new Label();
            textGeometryOutputPort = new TextBox();
            label5 = new Label();
            groupBox3 = new GroupBox();
            radioGeometryType1 = new RadioButton();
            radioGeometryType2 = new RadioButton();
            checkGeometryOutputEnabled = new CheckBox();
            tabPage2 = new TabPage();
            groupBox7 = new GroupBox();
            numericUpDown3 = new NumericUpDown();
            label7 = new Label();
            checkDoorAjar = new CheckBox();
            tabPage5 = new TabPage();
            groupBox10 = new GroupBox();
            comboBoxNetwork = new ComboBox();
            label12 = new Label();
            checkAutoResync = new CheckBox();
            numericUpDownMissedCount = new NumericUpDown();
            tabPage3 = new TabPage();
            groupBoxRotationTuning = new GroupBox();
            comboRotationTuning = new ComboBox();
            groupBox11 = new GroupBox();
            comboLinearTuning = new ComboBox();
            label1 = new Label();
            tabPage7 = new TabPage();
            groupDevOptions = new GroupBox();
            checkBypassDoor = new CheckBox();
            groupBox9 = new GroupBox();
            checkForceCalibration = new CheckBox();
            label13 = new Label();
            numericUpDownForceCalibration = new NumericUpDown();
            checkPlayNotification = new CheckBox();
            comboVoices = new ComboBox();
            label3 = new Label();
            button1 = new Button();
            groupBox8 = new GroupBox();
            textEndSession = new TextBox();
            checkPlayEndSession = new CheckBox();
            tabSettings.SuspendLayout();
            tabPage1.SuspendLayout();
            groupBox12.SuspendLayout();
            ((ISupportInitialize)trackBarYawConstant).BeginInit();
            groupBox5.SuspendLayout();
            ((ISupportInitialize)trackParkCenter).BeginInit();
            groupBox2.SuspendLayout();
            ((ISupportInitialize)numericUpDown6).BeginInit();
            ((ISupportInitialize)numericUpDown1).BeginInit();
            ((ISupportInitialize)numericUpDown2).BeginInit();
            ((ISupportInitialize)numericUpDown5).BeginInit();
            ((ISupportInitialize)numericUpDown4).BeginInit();
            tabPage6.SuspendLayout();
            groupBox6.SuspendLayout();
            tabPage4.SuspendLayout();
            groupBox1.SuspendLayout();
            groupBox4.SuspendLayout();
            groupBox3.SuspendLayout();
            tabPage2.SuspendLayout();
            groupBox7.SuspendLayout();
            ((ISupportInitialize)numericUpDown3).BeginInit();
            tabPage5.SuspendLayout();
            groupBox10.SuspendLayout();
            ((ISupportInitialize)numericUpDownMissedCount).BeginInit();
            tabPage3.SuspendLayout();
            groupBoxRotationTuning.SuspendLayout();
            groupBox11.SuspendLayout();
            tabPage7.SuspendLayout();
            groupDevOptions.SuspendLayout();
            groupBox9.SuspendLayout();
            ((ISupportInitialize)numericUpDownForceCalibration).BeginInit();
            groupBox8.SuspendLayout();
            SuspendLayout();

            // labelDescription
            labelDescription.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelDescription.Location = new Point(13, 0);
            labelDescription.Name = "labelDescription";
            labelDescription.Size = new Size(397, 40);
            labelDescription.TabIndex = 10;
            labelDescription.Tag = ".";
            labelDescription.Text = "Platform Settings";
            labelDescription.TextAlign = ContentAlignment.MiddleLeft;

            // buttonDefaults
            buttonDefaults.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonDefaults.Location = new Point(427, 10);
            buttonDefaults.Name = "buttonDefaults";
            buttonDefaults.Size = new Size(108, 26);
            buttonDefaults.TabIndex = 13;
            buttonDefaults.Text = "Reset Defaults";
            buttonDefaults.UseVisualStyleBackColor = true;
            buttonDefaults.Click += buttonDefaults_Click;

            // tabSettings
            tabSettings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tabSettings.Controls.AddRange(new Control[] { tabPage1, tabPage6, tabPage4, tabPage2, tabPage5, tabPage3, tabPage7 });
            tabSettings.HotTrack = true;
            tabSettings.Location = new Point(13, 43);
            tabSettings.Multiline = true;
            tabSettings.Name = "tabSettings";
            tabSettings.SelectedIndex = 0;
            tabSettings.Size = new Size(522, 373);
            tabSettings.TabIndex = 12;

            // tabPage1
            tabPage1.AutoScroll = true;
            tabPage1.AutoScrollMinSize = new Size(0, 320);
            tabPage1.Controls.AddRange(new Control[] { groupBox12, trackBarYawConstant, groupBox5, groupBox2, textBox2, textBox1 });
            tabPage1.Location = new Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3, 13, 3, 3);
            tabPage1.Size = new Size(514, 347);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "Logic";
            tabPage1.UseVisualStyleBackColor = true;
            tabPage1.Click += tabPage1_Click;

            // groupBox12
            groupBox12.Controls.Add(checkRotateToStart);
            groupBox12.Location = new Point(6, 248);
            groupBox12.Name = "groupBox12";
            groupBox12.Size = new Size(502, 53);
            groupBox12.TabIndex = 33;
            groupBox12.TabStop = false;
            groupBox12.Text = "Options";

            // checkRotateToStart
            checkRotateToStart.AutoSize = true;
            checkRotateToStart.Location = new Point(6, 19);
            checkRotateToStart.Name = "checkRotateToStart";
            checkRotateToStart.Size = new Size(164, 17);
            checkRotateToStart.TabIndex = 17;
            checkRotateToStart.Text = "Rotate to Start angle on Park";
            checkRotateToStart.UseVisualStyleBackColor = true;
            checkRotateToStart.CheckedChanged += checkRotateToStart_CheckedChanged;

            // trackBarYawConstant
            trackBarYawConstant.Location = new Point(244, 279);
            trackBarYawConstant.Maximum = 100;
            trackBarYawConstant.Minimum = -100;
            trackBarYawConstant.Name = "trackBarYawConstant";
            trackBarYawConstant.Size = new Size(258, 45);
            trackBarYawConstant.TabIndex = 32;
            trackBarYawConstant.TickFrequency = 10;
            trackBarYawConstant.Visible = false;
            trackBarYawConstant.Scroll += trackBarYawConstant_Scroll;
            trackBarYawConstant.ValueChanged += trackBarYawConstant_ValueChanged;

            // groupBox5
            groupBox5.Controls.AddRange(new Control[] { label10, trackParkCenter, labelParkCenter });
            groupBox5.Location = new Point(6, 182);
            groupBox5.Name = "groupBox5";
            groupBox5.Size = new Size(502, 60);
            groupBox5.TabIndex = 31;
            groupBox5.TabStop = false;
            groupBox5.Text = "Speed";

            // label10
            label10.Location = new Point(6, 16);
            label10.Name = "label10";
            label10.Size = new Size(83, 33);
            label10.TabIndex = 23;
            label10.Text = "Park/Center";
            label10.TextAlign = ContentAlignment.MiddleRight;

            // trackParkCenter
            trackParkCenter.AutoSize = false;
            trackParkCenter.BackColor = SystemColors.Control;
            trackParkCenter.LargeChange = 10;
            trackParkCenter.Location = new Point(95, 16);
            trackParkCenter.Maximum = 400;
            trackParkCenter.Minimum = 10;
            trackParkCenter.Name = "trackParkCenter";
            trackParkCenter.Size = new Size(332, 33);
            trackParkCenter.TabIndex = 22;
            trackParkCenter.TickFrequency = 10;
            trackParkCenter.TickStyle = TickStyle.TopLeft;
            trackParkCenter.Value = 50;
            trackParkCenter.Scroll += trackParkCenter_Scroll;
            trackParkCenter.ValueChanged += trackParkCenter_ValueChanged;

            // labelParkCenter
            labelParkCenter.Location = new Point(431, 16);
            labelParkCenter.Name = "labelParkCenter";
            labelParkCenter.Size = new Size(65, 33);
            labelParkCenter.TabIndex = 24;
            labelParkCenter.Text = "50%";
            labelParkCenter.TextAlign = ContentAlignment.MiddleLeft;

            // groupBox2
            groupBox2.Controls.AddRange(new Control[] { numericUpDown6, label11, numericUpDown1, label2, numericUpDown2, label9, label4, numericUpDown5, numericUpDown4, label8 });
            groupBox2.Location = new Point(6, 16);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(502, 160);
            groupBox2.TabIndex = 30;
            groupBox2.TabStop = false;
            groupBox2.Text = "Timing";

            // numericUpDown6
            numericUpDown6.DecimalPlaces = 1;
            numericUpDown6.Increment = 0.5M;
            numericUpDown6.Location = new Point(6, 123);
            numericUpDown6.Name = "numericUpDown6";
            numericUpDown6.Size = new Size(56, 20);
            numericUpDown6.TabIndex = 27;
            numericUpDown6.ValueChanged += numericUpDown6_ValueChanged;

            // label11
            label11.AutoSize = true;
            label11.Location = new Point(68, 125);
            label11.Name = "label11";
            label11.Size = new Size(337, 13);
            label11.TabIndex = 28;
            label11.Text = "Seconds(s) Active and Off-Track to Motion Off and Park (0 to Disable)";

            // numericUpDown1
            numericUpDown1.DecimalPlaces = 1;
            numericUpDown1.Increment = 0.5M;
            numericUpDown1.Location = new Point(6, 19);
            numericUpDown1.Name = "numericUpDown1";
            numericUpDown1.Size = new Size(56, 20);
            numericUpDown1.TabIndex = 11;
            numericUpDown1.ValueChanged += numericUpDown1_ValueChanged;

            // label2
            label2.AutoSize = true;
            label2.Location = new Point(68, 21);
            label2.Name = "label2";
            label2.Size = new Size(350, 13);
            label2.TabIndex = 13;
            label2.Text = "Minute(s) Disabled or Locked to enable Hardware Interlock (0 to Disable)";

            // numericUpDown2
            numericUpDown2.DecimalPlaces = 1;
            numericUpDown2.Increment = 0.5M;
            numericUpDown2.Location = new Point(6, 45);
            numericUpDown2.Name = "numericUpDown2";
            numericUpDown2.Size = new Size(56, 20);
            numericUpDown2.TabIndex = 15;
            numericUpDown2.ValueChanged += numericUpDown2_ValueChanged;

            // label9
            label9.AutoSize = true;
            label9.Location = new Point(68, 73);
            label9.Name = "label9";
            label9.Size = new Size(178, 13);
            label9.TabIndex = 26;
            label9.Text = "Minute(s) Parked to Disable Platform";

            // label4
            label4.AutoSize = true;
            label4.Location = new Point(68, 47);
            label4.Name = "label4";
            label4.Size = new Size(237, 13);
            label4.TabIndex = 16;
            label4.Text = "Minute(s) Parked after Motion to Disable Platform";

            // numericUpDown5
            numericUpDown5.DecimalPlaces = 1;
            numericUpDown5.Increment = 0.5M;
            numericUpDown5.Location = new Point(6, 71);
            numericUpDown5.Name = "numericUpDown5";
            numericUpDown5.Size = new Size(56, 20);
            numericUpDown5.TabIndex = 25;
            numericUpDown5.ValueChanged += numericUpDown5_ValueChanged;

            // numericUpDown4
            numericUpDown4.DecimalPlaces = 1;
            numericUpDown4.Increment = 0.5M;
            numericUpDown4.Location = new Point(6, 97);
            numericUpDown4.Minimum = 1M;
            numericUpDown4.Name = "numericUpDown4";
            numericUpDown4.Size = new Size(56, 20);
            numericUpDown4.TabIndex = 20;
            numericUpDown4.Value = 1M;
            numericUpDown4.ValueChanged += numericUpDown4_ValueChanged;

            // label8
            label8.AutoSize = true;
            label8.Location = new Point(68, 99);
            label8.Name = "label8";
            label8.Size = new Size(318, 13);
            label8.TabIndex = 21;
            label8.Text = "Seconds(s) Active to Ramp Acceleration and Velocity to Maximum";

            // textBox2
            textBox2.Location = new Point(429, 307);
            textBox2.Name = "textBox2";
            textBox2.Size = new Size(61, 20);
            textBox2.TabIndex = 29;
            textBox2.Text = "18000";
            textBox2.Visible = false;
            textBox2.TextChanged += textBox2_TextChanged;

            // textBox1
            textBox1.Location = new Point(362, 307);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(61, 20);
            textBox1.TabIndex = 28;
            textBox1.Text = "2.6";
            textBox1.Visible = false;
            textBox1.TextChanged += textBox1_TextChanged;

            // tabPage6
            tabPage6.Controls.Add(groupBox6);
            tabPage6.Location = new Point(4, 22);
            tabPage6.Name = "tabPage6";
            tabPage6.Padding = new Padding(3, 13, 3, 3);
            tabPage6.Size = new Size(514, 347);
            tabPage6.TabIndex = 5;
            tabPage6.Text = "Safety";
            tabPage6.UseVisualStyleBackColor = true;

            // groupBox6
            groupBox6.Controls.AddRange(new Control[] { checkEncoderCheck, checkThermal, checkInvert });
            groupBox6.Location = new Point(6, 16);
            groupBox6.Name = "groupBox6";
            groupBox6.Size = new Size(502, 107);
            groupBox6.TabIndex = 39;
            groupBox6.TabStop = false;
            groupBox6.Text = "Options";

            // checkEncoderCheck
            checkEncoderCheck.AutoSize = true;
            checkEncoderCheck.Location = new Point(6, 19);
            checkEncoderCheck.Name = "checkEncoderCheck";
            checkEncoderCheck.Size = new Size(151, 17);
            checkEncoderCheck.TabIndex = 38;
            checkEncoderCheck.Text = "Encoder Check on Enable";
            checkEncoderCheck.UseVisualStyleBackColor = true;
            checkEncoderCheck.CheckedChanged += checkEncoderCheck_CheckedChanged;

            // checkThermal
            checkThermal.AutoSize = true;
            checkThermal.Location = new Point(6, 42);
            checkThermal.Name = "checkThermal";
            checkThermal.Size = new Size(115, 17);
            checkThermal.TabIndex = 33;
            checkThermal.Text = "Thermal Protection";
            checkThermal.UseVisualStyleBackColor = true;
            checkThermal.CheckedChanged += checkThermal_CheckedChanged;

            // checkInvert
            checkInvert.AutoSize = true;
            checkInvert.Location = new Point(6, 65);
            checkInvert.Name = "checkInvert";
            checkInvert.Size = new Size(116, 17);
            checkInvert.TabIndex = 34;
            checkInvert.Text = "Invert E-Stop State";
            checkInvert.UseVisualStyleBackColor = true;
            checkInvert.CheckedChanged += checkInvert_CheckedChanged;

            // tabPage4
            tabPage4.Controls.Add(groupBox1);
            tabPage4.Location = new Point(4, 22);
            tabPage4.Name = "tabPage4";
            tabPage4.Padding = new Padding(3, 13, 3, 3);
            tabPage4.Size = new Size(514, 347);
            tabPage4.TabIndex = 3;
            tabPage4.Text = "Output";
            tabPage4.UseVisualStyleBackColor = true;

            // groupBox1
            groupBox1.Controls.AddRange(new Control[] { groupBox4, groupBox3, checkGeometryOutputEnabled });
            groupBox1.Location = new Point(6, 16);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(314, 259);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "Geometry Relay";

            // groupBox4
            groupBox4.Controls.AddRange(new Control[] { radioGeometryMode2, radioGeometryMode1, textGeometryOutputAddress, label6, textGeometryOutputPort, label5 });
            groupBox4.Location = new Point(6, 42);
            groupBox4.Name = "groupBox4";
            groupBox4.Size = new Size(302, 130);
            groupBox4.TabIndex = 11;
            groupBox4.TabStop = false;
            groupBox4.Text = "Output Mode";

            // radioGeometryMode2
            radioGeometryMode2.AutoSize = true;
            radioGeometryMode2.Checked = true;
            radioGeometryMode2.Location = new Point(6, 19);
            radioGeometryMode2.Name = "radioGeometryMode2";
            radioGeometryMode2.Size = new Size(99, 17);
            radioGeometryMode2.TabIndex = 1;
            radioGeometryMode2.TabStop = true;
            radioGeometryMode2.Text = "Shared Memory";
            radioGeometryMode2.UseVisualStyleBackColor = true;
            radioGeometryMode2.CheckedChanged += radioGeometryMode2_CheckedChanged;

            // radioGeometryMode1
            radioGeometryMode1.AutoSize = true;
            radioGeometryMode1.Location = new Point(6, 42);
            radioGeometryMode1.Name = "radioGeometryMode1";
            radioGeometryMode1.Size = new Size(48, 17);
            radioGeometryMode1.TabIndex = 0;
            radioGeometryMode1.Text = "UDP";
            radioGeometryMode1.UseVisualStyleBackColor = true;
            radioGeometryMode1.CheckedChanged += radioGeometryMode1_CheckedChanged;

            // textGeometryOutputAddress
            textGeometryOutputAddress.Location = new Point(6, 78);
            textGeometryOutputAddress.Name = "textGeometryOutputAddress";
            textGeometryOutputAddress.Size = new Size(144, 20);
            textGeometryOutputAddress.TabIndex = 3;
            textGeometryOutputAddress.TextChanged += textGeometryOutputAddress_TextChanged;

            // label6
            label6.AutoSize = true;
            label6.Location = new Point(153, 62);
            label6.Name = "label6";
            label6.Size = new Size(26, 13);
            label6.TabIndex = 6;
            label6.Text = "Port";

            // textGeometryOutputPort
            textGeometryOutputPort.Location = new Point(156, 78);
            textGeometryOutputPort.Name = "textGeometryOutputPort";
            textGeometryOutputPort.Size = new Size(55, 20);
            textGeometryOutputPort.TabIndex = 4;
            textGeometryOutputPort.TextChanged += textGeometryOutputPort_TextChanged;

            // label5
            label5.AutoSize = true;
            label5.Location = new Point(3, 62);
            label5.Name = "label5";
            label5.Size = new Size(45, 13);
            label5.TabIndex = 5;
            label5.Text = "Address";

            // groupBox3
            groupBox3.Controls.AddRange(new Control[] { radioGeometryType1, radioGeometryType2 });
            groupBox3.Location = new Point(6, 178);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(302, 69);
            groupBox3.TabIndex = 10;
            groupBox3.TabStop = false;
            groupBox3.Text = "Output Type";

            // radioGeometryType1
            radioGeometryType1.AutoSize = true;
            radioGeometryType1.Checked = true;
            radioGeometryType1.Location = new Point(8, 19);
            radioGeometryType1.Name = "radioGeometryType1";
            radioGeometryType1.Size = new Size(65, 17);
            radioGeometryType1.TabIndex = 9;
            radioGeometryType1.TabStop = true;
            radioGeometryType1.Text = "Encoder";
            radioGeometryType1.UseVisualStyleBackColor = true;
            radioGeometryType1.CheckedChanged += radioGeometryType1_CheckedChanged;

            // radioGeometryType2
            radioGeometryType2.AutoSize = true;
            radioGeometryType2.Location = new Point(8, 42);
            radioGeometryType2.Name = "radioGeometryType2";
            radioGeometryType2.Size = new Size(84, 17);
            radioGeometryType2.TabIndex = 8;
            radioGeometryType2.Text = "Commanded";
            radioGeometryType2.UseVisualStyleBackColor = true;
            radioGeometryType2.CheckedChanged += radioGeometryType2_CheckedChanged;

            // checkGeometryOutputEnabled
            checkGeometryOutputEnabled.AutoSize = true;
            checkGeometryOutputEnabled.Location = new Point(9, 19);
            checkGeometryOutputEnabled.Name = "checkGeometryOutputEnabled";
            checkGeometryOutputEnabled.Size = new Size(95, 17);
            checkGeometryOutputEnabled.TabIndex = 7;
            checkGeometryOutputEnabled.Text = "Relay Enabled";
            checkGeometryOutputEnabled.UseVisualStyleBackColor = true;
            checkGeometryOutputEnabled.CheckedChanged += checkGeometryOutputEnabled_CheckedChanged;

            // tabPage2
            tabPage2.Controls.AddRange(new Control[] { groupBox8, groupBox7 });
            tabPage2.Location = new Point(4, 22);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(3, 13, 3, 3);
            tabPage2.Size = new Size(514, 347);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "Audio";
            tabPage2.UseVisualStyleBackColor = true;

            // groupBox7
            groupBox7.Controls.AddRange(new Control[] { numericUpDown3, label7, checkDoorAjar });
            groupBox7.Location = new Point(6, 16);
            groupBox7.Name = "groupBox7";
            groupBox7.Size = new Size(502, 86);
            groupBox7.TabIndex = 16;
            groupBox7.TabStop = false;
            groupBox7.Text = "Door Ajar Chime";

            // numericUpDown3
            numericUpDown3.Location = new Point(6, 42);
            numericUpDown3.Minimum = 0M;
            numericUpDown3.Name = "numericUpDown3";
            numericUpDown3.Size = new Size(56, 20);
            numericUpDown3.TabIndex = 14;
            numericUpDown3.Value = 1M;
            numericUpDown3.ValueChanged += numericUpDown3_ValueChanged;

            // label7
            label7.AutoSize = true;
            label7.Location = new Point(68, 44);
            label7.Name = "label7";
            label7.Size = new Size(267, 13);
            label7.TabIndex = 15;
            label7.Text = "Minute(s) to Play Door Ajar Chime (0 to Play Indefinitely)";

            // checkDoorAjar
            checkDoorAjar.AutoSize = true;
            checkDoorAjar.Location = new Point(6, 19);
            checkDoorAjar.Name = "checkDoorAjar";
            checkDoorAjar.Size = new Size(144, 17);
            checkDoorAjar.TabIndex = 0;
            checkDoorAjar.Text = "Door Ajar Chime Enabled";
            checkDoorAjar.UseVisualStyleBackColor = true;
            checkDoorAjar.CheckedChanged += checkDoorAjar_CheckedChanged;

            // tabPage5
            tabPage5.Controls.Add(groupBox10);
            tabPage5.Location = new Point(4, 22);
            tabPage5.Name = "tabPage5";
            tabPage5.Padding = new Padding(3, 13, 3, 3);
            tabPage5.Size = new Size(514, 347);
            tabPage5.TabIndex = 4;
            tabPage5.Text = "Network";
            tabPage5.UseVisualStyleBackColor = true;

            // groupBox10
            groupBox10.Controls.AddRange(new Control[] { comboBoxNetwork, label12, checkAutoResync, numericUpDownMissedCount });
            groupBox10.Location = new Point(6, 16);
            groupBox10.Name = "groupBox10";
            groupBox10.Size = new Size(502, 108);
            groupBox10.TabIndex = 44;
            groupBox10.TabStop = false;
            groupBox10.Text = "Contour Data Frequency";

            // comboBoxNetwork
            comboBoxNetwork.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxNetwork.FormattingEnabled = true;
            comboBoxNetwork.Location = new Point(6, 19);
            comboBoxNetwork.Name = "comboBoxNetwork";
            comboBoxNetwork.Size = new Size(250, 21);
            comboBoxNetwork.TabIndex = 0;
            comboBoxNetwork.SelectedIndexChanged += comboBoxNetwork_SelectedIndexChanged;

            // label12
            label12.AutoSize = true;
            label12.Location = new Point(68, 71);
            label12.Name = "label12";
            label12.Size = new Size(184, 13);
            label12.TabIndex = 43;
            label12.Text = "Auto SYNC Missed Packet Threshold";

            // checkAutoResync
            checkAutoResync.AutoSize = true;
            checkAutoResync.Location = new Point(6, 46);
            checkAutoResync.Name = "checkAutoResync";
            checkAutoResync.Size = new Size(80, 17);
            checkAutoResync.TabIndex = 41;
            checkAutoResync.Text = "Auto SYNC";
            checkAutoResync.UseVisualStyleBackColor = true;
            checkAutoResync.CheckedChanged += checkAutoResync_CheckedChanged;

            // numericUpDownMissedCount
            numericUpDownMissedCount.Location = new Point(6, 69);
            numericUpDownMissedCount.Maximum = 10M;
            numericUpDownMissedCount.Minimum = 1M;
            numericUpDownMissedCount.Name = "numericUpDownMissedCount";
            numericUpDownMissedCount.Size = new Size(56, 20);
            numericUpDownMissedCount.TabIndex = 42;
            numericUpDownMissedCount.Value = 1M;
            numericUpDownMissedCount.ValueChanged += numericUpDownMissedCount_ValueChanged;

            // tabPage3
            tabPage3.Controls.AddRange(new Control[] { groupBoxRotationTuning, groupBox11, label1 });
            tabPage3.Location = new Point(4, 22);
            tabPage3.Name = "tabPage3";
            tabPage3.Padding = new Padding(3, 13, 3, 3);
            tabPage3.Size = new Size(514, 347);
            tabPage3.TabIndex = 7;
            tabPage3.Text = "Tuning";
            tabPage3.UseVisualStyleBackColor = true;

            // groupBoxRotationTuning
            groupBoxRotationTuning.Controls.Add(comboRotationTuning);
            groupBoxRotationTuning.Location = new Point(6, 75);
            groupBoxRotationTuning.Name = "groupBoxRotationTuning";
            groupBoxRotationTuning.Size = new Size(502, 55);
            groupBoxRotationTuning.TabIndex = 6;
            groupBoxRotationTuning.TabStop = false;
            groupBoxRotationTuning.Text = "Rotation Servo Tuning";

            // comboRotationTuning
            comboRotationTuning.DropDownStyle = ComboBoxStyle.DropDownList;
            comboRotationTuning.FormattingEnabled = true;
            comboRotationTuning.Location = new Point(6, 19);
            comboRotationTuning.Name = "comboRotationTuning";
            comboRotationTuning.Size = new Size(191, 21);
            comboRotationTuning.TabIndex = 2;
            comboRotationTuning.SelectedIndexChanged += comboRotationTuning_SelectedIndexChanged;

            // groupBox11
            groupBox11.Controls.Add(comboLinearTuning);
            groupBox11.Location = new Point(6, 16);
            groupBox11.Name = "groupBox11";
            groupBox11.Size = new Size(502, 53);
            groupBox11.TabIndex = 5;
            groupBox11.TabStop = false;
            groupBox11.Text = "Linear Servo Tuning";

            // comboLinearTuning
            comboLinearTuning.DropDownStyle = ComboBoxStyle.DropDownList;
            comboLinearTuning.FormattingEnabled = true;
            comboLinearTuning.Location = new Point(6, 19);
            comboLinearTuning.Name = "comboLinearTuning";
            comboLinearTuning.Size = new Size(191, 21);
            comboLinearTuning.TabIndex = 0;
            comboLinearTuning.SelectedIndexChanged += comboLinearTuning_SelectedIndexChanged;

            // label1
            label1.AutoSize = true;
            label1.Location = new Point(6, 152);
            label1.Name = "label1";
            label1.Size = new Size(263, 13);
            label1.TabIndex = 4;
            label1.Text = "*Tuning parameters will not take effect until re-enabled";

            // tabPage7
            tabPage7.Controls.AddRange(new Control[] { groupDevOptions, groupBox9 });
            tabPage7.Location = new Point(4, 22);
            tabPage7.Name = "tabPage7";
            tabPage7.Padding = new Padding(3, 13, 3, 3);
            tabPage7.Size = new Size(514, 347);
            tabPage7.TabIndex = 6;
            tabPage7.Text = "Misc";
            tabPage7.UseVisualStyleBackColor = true;

            // groupDevOptions
            groupDevOptions.Controls.Add(checkBypassDoor);
            groupDevOptions.Location = new Point(6, 108);
            groupDevOptions.Name = "groupDevOptions";
            groupDevOptions.Size = new Size(502, 86);
            groupDevOptions.TabIndex = 48;
            groupDevOptions.TabStop = false;
            groupDevOptions.Text = "Developer Options";
            groupDevOptions.Visible = false;

            // checkBypassDoor
            checkBypassDoor.AutoSize = true;
            checkBypassDoor.Location = new Point(6, 19);
            checkBypassDoor.Name = "checkBypassDoor";
            checkBypassDoor.Size = new Size(139, 17);
            checkBypassDoor.TabIndex = 44;
            checkBypassDoor.Text = "Bypass DoorBelt Switch";
            checkBypassDoor.UseVisualStyleBackColor = true;
            checkBypassDoor.CheckedChanged += checkBypassDoor_CheckedChanged;

            // groupBox9
            groupBox9.Controls.AddRange(new Control[] { checkForceCalibration, label13, numericUpDownForceCalibration });
            groupBox9.Location = new Point(6, 16);
            groupBox9.Name = "groupBox9";
            groupBox9.Size = new Size(502, 86);
            groupBox9.TabIndex = 47;
            groupBox9.TabStop = false;
            groupBox9.Text = "Strut Servo Calibration";

            // checkForceCalibration
            checkForceCalibration.AutoSize = true;
            checkForceCalibration.Location = new Point(6, 19);
            checkForceCalibration.Name = "checkForceCalibration";
            checkForceCalibration.Size = new Size(105, 17);
            checkForceCalibration.TabIndex = 44;
            checkForceCalibration.Text = "Force Calibration";
            checkForceCalibration.UseVisualStyleBackColor = true;
            checkForceCalibration.CheckedChanged += checkForceCalibration_CheckedChanged;

            // label13
            label13.AutoSize = true;
            label13.Location = new Point(68, 44);
            label13.Name = "label13";
            label13.Size = new Size(100, 13);
            label13.TabIndex = 46;
            label13.Text = "Strut Length Inches";

            // numericUpDownForceCalibration
            numericUpDownForceCalibration.DecimalPlaces = 1;
            numericUpDownForceCalibration.Increment = 0.5M;
            numericUpDownForceCalibration.Location = new Point(6, 42);
            numericUpDownForceCalibration.Maximum = 17M;
            numericUpDownForceCalibration.Minimum = 1M;
            numericUpDownForceCalibration.Name = "numericUpDownForceCalibration";
            numericUpDownForceCalibration.Size = new Size(56, 20);
            numericUpDownForceCalibration.TabIndex = 45;
            numericUpDownForceCalibration.Value = 15M;
            numericUpDownForceCalibration.ValueChanged += numericUpDownForceCalibration_ValueChanged;

            // checkPlayNotification
            checkPlayNotification.AutoSize = true;
            checkPlayNotification.Location = new Point(6, 19);
            checkPlayNotification.Name = "checkPlayNotification";
            checkPlayNotification.Size = new Size(166, 17);
            checkPlayNotification.TabIndex = 1;
            checkPlayNotification.Text = "General Notifications Enabled";
            checkPlayNotification.UseVisualStyleBackColor = true;
            checkPlayNotification.CheckedChanged += checkPlayNotification_CheckedChanged;

            // comboVoices
            comboVoices.DropDownStyle = ComboBoxStyle.DropDownList;
            comboVoices.FormattingEnabled = true;
            comboVoices.Location = new Point(6, 97);
            comboVoices.Name = "comboVoices";
            comboVoices.Size = new Size(373, 21);
            comboVoices.TabIndex = 2;
            comboVoices.SelectedIndexChanged += comboVoices_SelectedIndexChanged;

            // label3
            label3.AutoSize = true;
            label3.Location = new Point(6, 81);
            label3.Name = "label3";
            label3.Size = new Size(34, 13);
            label3.TabIndex = 3;
            label3.Text = "Voice";

            // button1
            button1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button1.Location = new Point(385, 93);
            button1.Name = "button1";
            button1.Size = new Size(111, 26);
            button1.TabIndex = 14;
            button1.Text = "Test Voice";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;

            // groupBox8
            groupBox8.Controls.AddRange(new Control[] { textEndSession, checkPlayEndSession, button1, label3, comboVoices, checkPlayNotification });
            groupBox8.Location = new Point(6, 108);
            groupBox8.Name = "groupBox8";
            groupBox8.Size = new Size(502, 129);
            groupBox8.TabIndex = 17;
            groupBox8.TabStop = false;
            groupBox8.Text = "Voice Notifications";

            // textEndSession
            textEndSession.Location = new Point(219, 40);
            textEndSession.Name = "textEndSession";
            textEndSession.Size = new Size(160, 20);
            textEndSession.TabIndex = 19;
            textEndSession.TextChanged += textEndSession_TextChanged;

            // checkPlayEndSession
            checkPlayEndSession.AutoSize = true;
            checkPlayEndSession.Location = new Point(6, 42);
            checkPlayEndSession.Name = "checkPlayEndSession";
            checkPlayEndSession.Size = new Size(183, 17);
            checkPlayEndSession.TabIndex = 18;
            checkPlayEndSession.Text = "End Session Notification Enabled";
            checkPlayEndSession.UseVisualStyleBackColor = true;
            checkPlayEndSession.CheckedChanged += checkPlayEndSession_CheckedChanged;

            // pageSettings
            AutoScaleMode = AutoScaleMode.Inherit;
            AutoScroll = true;
            BackColor = SystemColors.Control;
            Controls.AddRange(new Control[] { buttonDefaults, tabSettings, labelDescription });
            Name = "pageSettings";
            Padding = new Padding(10);
            Size = new Size(548, 429);
            Load += pageSettings_Load;

            tabSettings.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            tabPage1.PerformLayout();
            groupBox12.ResumeLayout(false);
            groupBox12.PerformLayout();
            ((ISupportInitialize)trackBarYawConstant).EndInit();
            groupBox5.ResumeLayout(false);
            ((ISupportInitialize)trackParkCenter).EndInit();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            ((ISupportInitialize)numericUpDown6).EndInit();
            ((ISupportInitialize)numericUpDown1).EndInit();
            ((ISupportInitialize)numericUpDown2).EndInit();
            ((ISupportInitialize)numericUpDown5).EndInit();
            ((ISupportInitialize)numericUpDown4).EndInit();
            tabPage6.ResumeLayout(false);
            groupBox6.ResumeLayout(false);
            groupBox6.PerformLayout();
            tabPage4.ResumeLayout(false);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox4.ResumeLayout(false);
            groupBox4.PerformLayout();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            tabPage2.ResumeLayout(false);
            groupBox7.ResumeLayout(false);
            groupBox7.PerformLayout();
            ((ISupportInitialize)numericUpDown3).EndInit();
            tabPage5.ResumeLayout(false);
            groupBox10.ResumeLayout(false);
            groupBox10.PerformLayout();
            ((ISupportInitialize)numericUpDownMissedCount).EndInit();
            tabPage3.ResumeLayout(false);
            tabPage3.PerformLayout();
            groupBoxRotationTuning.ResumeLayout(false);
            groupBox11.ResumeLayout(false);
            tabPage7.ResumeLayout(false);
            groupDevOptions.ResumeLayout(false);
            groupDevOptions.PerformLayout();
            groupBox9.ResumeLayout(false);
            groupBox9.PerformLayout();
            ((ISupportInitialize)numericUpDownForceCalibration).EndInit();
            groupBox8.ResumeLayout(false);
            groupBox8.PerformLayout();
            ResumeLayout(false);
        }
    }
}
