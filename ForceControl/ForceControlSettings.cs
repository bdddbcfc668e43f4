using PlatformCommon;

namespace ForceControl
{
    /// <summary>
    /// Settings of the host program, kept in ForceControl.xml.
    /// </summary>
    public enum ForceControlSettings
    {
        [SettingsAttributes]
        TelemetryWindowPosition,
        [SettingsAttributes]
        TelemetryWindowState,
        [SettingsAttributes]
        InputManagerWindowPosition,
        [SettingsAttributes]
        InputManagerWindowState,
        [SettingsAttributes]
        Platforms,
        /// <summary>
        /// TCP port the remote server listens on.
        /// </summary>
        [SettingsAttributes(DefaultValue = 30001)]
        RemotePort,
    }
}
