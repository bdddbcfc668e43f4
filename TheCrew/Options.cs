/*
 * A user control whose Auto Configure button copies ExtraConfig.xml from the application's Support
 * Plugins\TheCrew_Plugin folder into whichever of the two game folders under the user's Documents
 * exist, overwriting any earlier copy. Each copy has its own handler, so one failure does not stop
 * the other, and the success and failure counts are reported in one information dialog. If neither
 * folder exists, or anything outside those handlers throws, the exception message appears in an
 * error dialog instead.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using PlatformCommon;
using System.IO;
using PlatformCommon.Controls;

namespace TheCrew
{
    [DesignTimeVisible(false)]
    public partial class Options : UserControl
    {
        // ------------------------------------------------------------
        // Setting Options

        public enum SettingsLFS
        {
           [SettingsAttributes(DefaultValue = true)]
            ResampleData,
        }

        private SettingsManager Settings = new SettingsManager();
        public bool ResampleData = true;

        #region Private Members ------------------------------

        private bool bIgnore;

        #endregion

        public Options()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                int success = 0;
                int fail = 0;

                // Resolved against the executable's directory; if the source file is absent there,
                // each attempted copy throws and is counted as a failure.
                string pluginPath = Path.Combine(Application.StartupPath, "Support Plugins", @"TheCrew_Plugin");
                string crew1Path = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"The Crew");
                string crew2Path = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"The Crew 2");

                // Checked before any copy, so with no game folder nothing is attempted and the
                // outer catch shows this message.
                if (!Directory.Exists(crew1Path) && !Directory.Exists(crew2Path)) throw new Exception("Path not found. Run game at least once.");

                try
                {
                    if (Directory.Exists(crew1Path))
                    {
                        File.Copy(Path.Combine(pluginPath, "ExtraConfig.xml"), Path.Combine(crew1Path, "ExtraConfig.xml"), true);
                        success++;
                    }
                }
                catch (Exception)
                {
                    fail++;
                }
                try
                {
                    if (Directory.Exists(crew2Path))
                    {
                        File.Copy(Path.Combine(pluginPath, "ExtraConfig.xml"), Path.Combine(crew2Path, "ExtraConfig.xml"), true);
                        success++;

                    }
                }
                catch (Exception)
                {
                    fail++;
                }
                // Each existing folder adds to exactly one count, e.g. only The Crew 2 folder
                // present and copied gives "1 file(s) copy success\n", and both copies failing
                // gives "2 file(s) copy fail\n".
                string sMessage = (success > 0 ? success.ToString() + " file(s) copy success\n" : "") + (fail > 0 ? fail.ToString() + " file(s) copy fail\n" : "");
                BetterDialog.ShowDialog(this.ParentForm, "Auto Configure", sMessage, "", "", "OK", ResourceCommon.StatusAnnotations_Information_32xLG_color);

            }
            catch (Exception err)
            {
                BetterDialog.ShowDialog(this.ParentForm, "Auto Configure", err.Message, "", "", "OK", ResourceCommon.Security_Shields_Critical_32xLG_color);
            }

        }

    }
}
