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

            Application.Run(new frmMain());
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
        /// Hands the ActionKey of a hot key on.
        /// </summary>
        public static void RunAction(string actionKey)
        {
            ActionRequested?.Invoke(actionKey);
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
