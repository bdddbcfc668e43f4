/*
 * Loads this plugin's settings at start, hands the stored remote host list to RemoteHostManager,
 * and at stop writes the manager's current host list back and saves the file. Start must run
 * before Stop, because Stop does nothing while Settings is null.
 */
using System.Linq;
using System.Net.Sockets;
using System.Drawing;
using System.Windows.Forms;

using PlatformCommon;
using PlatformCommon.Remote;

namespace ForceControlRemote
{
    // Plugin to handle remote settings propagation
    public static class ForceControlRemote
    {
        public static SettingsManager Settings;
        public static void Start()
        {
            //sets internal settings class
            Settings = new SettingsManager();

            if (Settings != null)
            {
                //creates the settings file if missing
                Settings.GenerateSettings(typeof(ForceControlRemoteSettings));
                // The host array and Rectangle types are registered with the settings manager
                // alongside the generated settings type.
                Settings.AddExtraType(typeof(RemoteHostItem[]));
                Settings.AddExtraType(typeof(Rectangle));
                //loads settings file
                Settings.LoadFromFile("", "ForceControlRemote");

                //adds any default settings that are missing from an existing settings file
                Settings.VerifySettings();

                RemoteHostItem[] hostItems = (RemoteHostItem[])Settings.GetValue(ForceControlRemoteSettings.HostItems);

                // The manager is started even when no host list is stored, and receives null in
                // that case.
                if(hostItems != null)
                {
                    RemoteHostManager.Start(hostItems.ToList());
                }
                else
                {
                    RemoteHostManager.Start(null);
                }
            }
        }

        public static void Stop()
        {
            if (Settings != null)
            {
                // When the manager has no host list, the value loaded at start is saved unchanged.
                if(RemoteHostManager.Hosts != null)
                {
                    Settings.SetValue(ForceControlRemoteSettings.HostItems, RemoteHostManager.Hosts.ToArray(), false);
                }
                Settings.SaveToFile("", "ForceControlRemote");
            }
        }
    }
}
