/*
 * Settings panel whose visible button installs the bundled Aerofly plugin. The handler copies one
 * DLL from the application's "Support Plugins" folder into the game's external_dll folder, which
 * sits in the user's personal documents folder. It reports success or the error text in a dialog.
 */
using System;
using System.Windows.Forms;

namespace Aerofly
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class Options : UserControl
    {
        public Options()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                string pluginPath = System.IO.Path.Combine(Application.StartupPath, "Support Plugins", "AeroflyFS2_Plugin");

                // This folder must already exist. If it is missing, the handler reports an error
                // instead of creating it.
                string appPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Aerofly FS 2");

                if (System.IO.Directory.Exists(appPath))
                {
                    string dllPath = System.IO.Path.Combine(appPath, "external_dll");

                    // Only the external_dll subfolder is created on demand.
                    if (!System.IO.Directory.Exists(dllPath))
                    {
                        System.IO.Directory.CreateDirectory(dllPath);
                    }

                    // Overwrite is set, so an older copy of the DLL is replaced. A missing source
                    // file throws and ends up in the catch block.
                    System.IO.File.Copy(
                        System.IO.Path.Combine(pluginPath, "aerofly_fs_2_external_dll_fd.dll"),
                        System.IO.Path.Combine(dllPath, "aerofly_fs_2_external_dll_fd.dll"), true);
                }
                else
                {
                    throw new Exception("Could not find Aerofly configuration path. Run the game at least once and try again.");
                }

                PlatformCommon.Controls.BetterDialog.ShowDialog(this.ParentForm, "Success", "Plugin installed successfully", "", "", "OK", PlatformCommon.ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
            }
            catch (Exception ex)
            {
                // Every failure, including copy and permission errors, is shown as a dialog with
                // the exception message instead of being rethrown.
                PlatformCommon.Controls.BetterDialog.ShowDialog(this.ParentForm, "Failed", ex.Message, "", "", "OK", PlatformCommon.ResourceCommon.Security_Shields_Critical_32xLG_color);
            }
        }
    }
}
