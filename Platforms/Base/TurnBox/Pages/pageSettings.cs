/*
 * A WinForms settings page for the turn box: it loads values from the platform's "Settings"
 * manager into its controls and writes each user change back. pageSettings_Load sets mIgnore
 * around UpdateAllSettings, so the change handlers fired by filling the controls return early
 * instead of writing the loaded values back. The defaults button resets five settings in the
 * manager, then calls UpdateAllSettings to show them.
 */
using System;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Interface;


namespace Platforms.Base.TurnBox.Pages
{
    public partial class pageSettings : UserControl
    {
        private IPlatform mPlatform;
        private PlatformCommon.SettingsManager mSettings;
        /// <summary>
        /// True only while pageSettings_Load fills the controls; every change handler checks it
        /// first.
        /// </summary>
        private bool mIgnore;

        public pageSettings(IPlatform platform)
        {
            this.mPlatform = platform;
            // A direct cast, so an object of another type throws InvalidCastException here.
            this.mSettings = (PlatformCommon.SettingsManager)platform.GetObject("Settings");

            InitializeComponent();
            Utilities.FixChildControls(this, true, true, true);

            if (Application.RenderWithVisualStyles)
            {
                this.trackTorqueBias.BackColor = System.Drawing.SystemColors.Window;
                this.trackTorqueSmooth.BackColor = System.Drawing.SystemColors.Window;
            }
        }

        private void UpdateAllSettings()
        {
            // Stored values must fit the controls: index 0–4 for the five combo items, -1000..1000
            // for bias and 0..99 for smoothing, or the setters throw ArgumentOutOfRangeException.
            this.comboPID.SelectedIndex = this.mSettings.GetInt(SettingsTurnBox.FrequencyResponse);
            this.checkTorqueLimiter.Checked = this.mSettings.GetBool(SettingsTurnBox.TorqueLimiter);
            this.checkDisablePedals.Checked = this.mSettings.GetBool(SettingsTurnBox.DisablePedals);

            this.trackTorqueBias.Value = this.mSettings.GetInt(SettingsTurnBox.TorqueBias);
            // The labels are set here because during loading UpdateTorqueBias returns early. The
            // format gives 250 → "+250", -40 → "-40", 0 → "0".
            this.labelTorqueBias.Text = this.trackTorqueBias.Value.ToString("+#;-#;0");

            this.trackTorqueSmooth.Value = this.mSettings.GetInt(SettingsTurnBox.TorqueSmooth);
            this.labelTorqueSmooth.Text = this.trackTorqueSmooth.Value.ToString("+#;-#;0");
        }

        private void pageSettings_Load(object sender, EventArgs e)
        {
            this.mIgnore = true;
            this.UpdateAllSettings();
            this.mIgnore = false;
        }

        /// <summary>
        /// mIgnore is not set here, so any control whose value changes in UpdateAllSettings fires
        /// its handler, which stores that value again through SetValue.
        /// </summary>
        private void buttonDefaults_Click(object sender, EventArgs e)
        {
            this.mSettings.SetValueDefault(SettingsTurnBox.DisablePedals, false);
            this.mSettings.SetValueDefault(SettingsTurnBox.FrequencyResponse, false);
            this.mSettings.SetValueDefault(SettingsTurnBox.TorqueBias, false);
            this.mSettings.SetValueDefault(SettingsTurnBox.TorqueSmooth, false);
            this.mSettings.SetValueDefault(SettingsTurnBox.TorqueLimiter, true);

            this.UpdateAllSettings();
        }

        public void UpdateTorqueSmooth()
        {
            if (this.mIgnore) return;

            this.labelTorqueSmooth.Text = this.trackTorqueSmooth.Value.ToString("+#;-#;0");
            this.mSettings.SetValue(SettingsTurnBox.TorqueSmooth, this.trackTorqueSmooth.Value, true);
        }

        public void UpdateTorqueBias()
        {
            if (this.mIgnore) return;

            this.labelTorqueBias.Text = this.trackTorqueBias.Value.ToString("+#;-#;0");
            this.mSettings.SetValue(SettingsTurnBox.TorqueBias, this.trackTorqueBias.Value, true);
        }

        /// <summary>
        /// A user drag can raise both Scroll and ValueChanged, so the same value may be stored
        /// twice. ValueChanged also fires for values set in code.
        /// </summary>
        private void trackTorqueBias_Scroll(object sender, EventArgs e)
        {
            this.UpdateTorqueBias();
        }

        private void trackTorqueBias_ValueChanged(object sender, EventArgs e)
        {
            this.UpdateTorqueBias();
        }
 
        private void comboPID_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.mIgnore) return;

            // Stores the index (0 for "Very Loose" through 4 for "Very Tight"), which
            // UpdateAllSettings reads back as SelectedIndex.
            this.mSettings.SetValue(SettingsTurnBox.FrequencyResponse, this.comboPID.SelectedIndex, true);
        }

        private void checkTorqueLimiter_CheckedChanged(object sender, EventArgs e)
        {
            if (this.mIgnore) return;

            this.mSettings.SetValue(SettingsTurnBox.TorqueLimiter, this.checkTorqueLimiter.Checked, true);
        }

        private void checkDisablePedals_CheckedChanged(object sender, EventArgs e)
        {
            if (this.mIgnore) return;

            this.mSettings.SetValue(SettingsTurnBox.DisablePedals, this.checkDisablePedals.Checked, true);
        }

        private void trackTorqueSmooth_Scroll(object sender, EventArgs e)
        {
            this.UpdateTorqueSmooth();
        }

        /// <summary>
        /// Smoothing runs 0..99, so the default 50 shows as "+50".
        /// </summary>
        private void trackTorqueSmooth_ValueChanged(object sender, EventArgs e)
        {
            this.UpdateTorqueSmooth();
        }

    }
}
