using PlatformCommon;

namespace ForceControlRemote
{
    /// <summary>
    /// Settings of the remote plug-in, kept in ForceControlRemote.xml.
    /// </summary>
    public enum ForceControlRemoteSettings
    {
        [SettingsAttributes]
        HostItems,
    }
}
