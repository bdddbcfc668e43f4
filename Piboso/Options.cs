/*
 * Lets the user install the bundled plugin file for one of two games into a game folder picked
 * through a folder browser. Both click handlers take the same path: pick the root folder, take the
 * source folder under the application's startup path, build a game-specific plugins folder under
 * the chosen root, create it, copy the .dlo file over any existing copy, and report success or the
 * exception message in a dialog. Cancelling the folder browser does nothing.
 */
using PlatformCommon.Controls;
using PlatformCommon;
using System;
using System.Windows.Forms;
using System.IO;

namespace Piboso
{

    public partial class Options : UserControl
    {

        public Options()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Installs into R\wrs\plugins for a chosen root R, so WorldRacingSeriesOutput.dlo ends up
        /// at R\wrs\plugins\WorldRacingSeriesOutput.dlo.
        /// </summary>
        void button1_Click(object sender, EventArgs e)
        {

            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
            folderBrowserDialog1.Description = "Select WorldRacingSeries Root Folder";
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {

                try
                {
                    string sourcePath = System.IO.Path.Combine(Application.StartupPath, "Support Plugins", "PiBoSo_Plugins");
                    string destPath = System.IO.Path.Combine(folderBrowserDialog1.SelectedPath, "wrs", "plugins");

                    // CreateDirectory also creates any missing parent folders and does nothing
                    // when the folder already exists, so running the install again succeeds.
                    Directory.CreateDirectory(destPath);
                    //install
                    if (!Directory.Exists(destPath))
                    {
                        Directory.CreateDirectory(destPath);
                    }

                    // The overwrite flag replaces an older plugin of the same name; a missing
                    // source file or an unwritable destination throws and is handled by the catch
                    // below.
                    File.Copy(System.IO.Path.Combine(sourcePath, "WorldRacingSeriesOutput.dlo"), System.IO.Path.Combine(destPath, "WorldRacingSeriesOutput.dlo"), true);


                    BetterDialog.ShowDialog("Success", "Plugin installed successfully", "", "", "OK", ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
                }
                catch (System.Exception ex)
                {
                    // Any failure is shown with the exception's own message instead of propagating
                    // into the host application.
                    BetterDialog.ShowDialog("Failed", ex.Message, "", "", "OK", ResourceCommon.Security_Shields_Critical_32xLG_color);

                }
            }

        }

        /// <summary>
        /// Same steps as button1_Click, but Kart Racing Pro takes plugins directly in R\plugins
        /// with no wrs subfolder.
        /// </summary>
        void button2_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
            folderBrowserDialog1.Description = "Select KartRacingPro Root Folder";
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {

                try
                {
                    string sourcePath = System.IO.Path.Combine(Application.StartupPath, "Support Plugins", "PiBoSo_Plugins");
                    string destPath = System.IO.Path.Combine(folderBrowserDialog1.SelectedPath, "plugins");

                    Directory.CreateDirectory(destPath);
                    //install
                    if (!Directory.Exists(destPath))
                    {
                        Directory.CreateDirectory(destPath);
                    }

                    File.Copy(System.IO.Path.Combine(sourcePath, "KartRacingProOutput.dlo"), System.IO.Path.Combine(destPath, "KartRacingProOutput.dlo"), true);


                    BetterDialog.ShowDialog("Success", "Plugin installed successfully", "", "", "OK", ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
                }
                catch (System.Exception ex)
                {
                    BetterDialog.ShowDialog("Failed", ex.Message, "", "", "OK", ResourceCommon.Security_Shields_Critical_32xLG_color);

                }
            }


        }
    }
}
