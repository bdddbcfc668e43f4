using PlatformCommon;

namespace Platforms.Base.TurnBox
{
    /// <summary>
    /// Defaults mix types (int, bool, string), so a new default's type must match how that setting
    /// is read; keep member numbers fixed.
    /// </summary>
    public enum SettingsTurnBox
    {
        /// <summary>
        /// Turnbox pulses per second (polling rates)
        /// </summary>
        [SettingsAttributes(DefaultValue = 2)]
        FrequencyResponse = 0,

        /// <summary>
        /// force limiting
        /// </summary>
        [SettingsAttributes(DefaultValue = true)]
        TorqueLimiter = 1,

        [SettingsAttributes(DefaultValue = 0)]
        TorqueBias = 2,

        /// <summary>
        /// user smoothing to the entire Force stream
        /// </summary>
        [SettingsAttributes(DefaultValue = 50)]
        TorqueSmooth = 3,

        [SettingsAttributes(DefaultValue = false)]
        DisablePedals = 4,

        [SettingsAttributes(DefaultValue = "")]
        LastPreset = 5,

        [SettingsAttributes(DefaultValue = 1000)]
        SampleMonitor = 6
    }
}
