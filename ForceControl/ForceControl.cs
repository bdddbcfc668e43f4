using System;
using System.Drawing;
using System.Windows.Forms;

using PlatformCommon;

namespace ForceControl
{
    /// <summary>
    /// The program: its settings, its start and its close.
    /// </summary>
    public class ForceControl
    {
        public static SettingsManager Settings;

        /// <summary>
        /// Raised with the ActionKey of a pressed hot key.
        /// </summary>
        public static event Action<string> ActionRequested;

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            LoadSettings();
            HotKeyManager.Register(typeof(ForceControlHotKey));
            ForceControlRemote.ForceControlRemote.Start();

            Application.Run(new frmMain());
            ForceControlRemote.ForceControlRemote.Stop();
            SaveSettings();
        }

        public static void LoadSettings()
        {
            Settings = new SettingsManager();
            Settings.GenerateSettings(typeof(ForceControlSettings));
            Settings.AddExtraType(typeof(Rectangle));
            Settings.AddExtraType(typeof(FormWindowState));
            Settings.AddExtraType(typeof(PlatformItem[]));
            Settings.LoadFromFile("", "ForceControl");
            Settings.VerifySettings();
        }

        public static void SaveSettings()
        {
            Settings.SaveToFile("", "ForceControl");
        }

        /// <summary>
        /// Runs the system's own hot keys (the volume) and hands the others on.
        /// </summary>
        public static void RunAction(string actionKey)
        {
            switch (actionKey)
            {
                case "volumeup":
                    Utilities.SystemVolume(Keys.VolumeUp);
                    break;
                case "volumedown":
                    Utilities.SystemVolume(Keys.VolumeDown);
                    break;
                case "volumemute":
                    Utilities.SystemVolume(Keys.VolumeMute);
                    break;
                default:
                    ActionRequested?.Invoke(actionKey);
                    break;
            }
        }

        /// <summary>
        /// Saves the settings and ends the program.
        /// </summary>
        public static void Close()
        {
            SaveSettings();
            Application.Exit();
        }
    }
}
