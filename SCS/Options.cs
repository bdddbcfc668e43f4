/*
 * Provides an options panel with two buttons. Each asks for a game's root folder and copies
 * bundled telemetry plugin DLLs into it from the application's Support Plugins folder. On OK, a
 * handler builds the source and target paths, copies the files with overwrite on, and then shows
 * either a success dialog or the caught exception's message. Cancelling the browser copies
 * nothing, and the browser is disposed either way.
 */
using System;
using System.Windows.Forms;
using System.IO;

using PlatformCommon;
using PlatformCommon.Controls;

namespace SCS
{
    public partial class Options : UserControl
    {
        public Options()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the bundled telemetry.dll into bin/win_x64/plugins and bin/win_x86/plugins under
        /// the chosen root.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
            folderBrowserDialog1.Description = "Select Truck Simulator Root Folder";
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The source is the application's own "Support Plugins" folder, not the chosen
                    // folder.
                    String pluginFolder = Path.Combine(Application.StartupPath, "Support Plugins", "EuroTruckSimulator2_Plugin");

                    String dir64 = Path.Combine(folderBrowserDialog1.SelectedPath, "bin", "win_x64");
                    String dir32 = Path.Combine(folderBrowserDialog1.SelectedPath, "bin", "win_x86");
                    // A folder is rejected only when neither architecture folder exists. The
                    // thrown message reaches the user through the Failed dialog in the catch
                    // below.
                    if (!Directory.Exists(dir64) && !Directory.Exists(dir32))
                        throw new DirectoryNotFoundException("No bin/win_x64 or bin/win_x86 folder in " + folderBrowserDialog1.SelectedPath);

                    // Each architecture is handled only if its bin folder already exists. Its
                    // plugins folder is created when absent, and an existing telemetry.dll is
                    // overwritten.
                    if (Directory.Exists(dir64))
                    {
                        String plugindir = Path.Combine(dir64, "plugins");

                        if (!Directory.Exists(plugindir)) Directory.CreateDirectory(plugindir);
                        // Because overwrite is true, a repeat install replaces the DLL. If this
                        // copy throws, for example because the bundled source file is missing, the
                        // x86 step is skipped.
                        File.Copy(Path.Combine(pluginFolder, "win_x64", "plugins", "telemetry.dll"),
                                                            Path.Combine(plugindir, "telemetry.dll"), true);
                    }


                    if (Directory.Exists(dir32))
                    {
                        String plugindir = Path.Combine(dir32, "plugins");

                        if (!Directory.Exists(plugindir)) Directory.CreateDirectory(plugindir);
                        File.Copy(Path.Combine(pluginFolder, "win_x86", "plugins", "telemetry.dll"),
                                                            Path.Combine(plugindir, "telemetry.dll"), true);
                    }

                    // This is reached only when every copy attempted above finished without
                    // throwing.
                    BetterDialog.ShowDialog("Success", "Plugin installed successfully", "", "", "OK", ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
                }
                catch (Exception ex)
                {
                    BetterDialog.ShowDialog("Failed", ex.Message, "", "", "OK", ResourceCommon.Security_Shields_Critical_32xLG_color);
                }
            }
            // This runs after OK or Cancel, including after a caught failure.
            folderBrowserDialog1.Dispose();
        }

        /// <summary>
        /// Copies the 32-bit and 64-bit rFactor2 plugin DLLs from the bundled rFactor2_Plugin
        /// folder into Bin32/Plugins and Bin64/Plugins under the chosen folder.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
            folderBrowserDialog1.Description = "Select rFactor2 Root Folder";
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    String pluginFolder = Path.Combine(Application.StartupPath, "Support Plugins", "rFactor2_Plugin");

                    // Path.Combine with a single argument returns the selected path unchanged, so
                    // the copies target the chosen folder itself.
                    String rfactorFolder = Path.Combine(folderBrowserDialog1.SelectedPath);
                    Directory.CreateDirectory(rfactorFolder);

                    if (!Directory.Exists(rfactorFolder)) Directory.CreateDirectory(rfactorFolder);
                    // The Plugins target folders are not created here. If one is absent, File.Copy
                    // throws and the Failed dialog shows its message. A failure on the 64-bit copy
                    // leaves the 32-bit DLL already in place.
                    File.Copy(Path.Combine(pluginFolder, "Bin32", "Plugins", "rF2x86-PlatformOutput.dll"),
                                                        Path.Combine(rfactorFolder, "Bin32", "Plugins", "rF2x86-PlatformOutput.dll"), true);

                    File.Copy(Path.Combine(pluginFolder, "Bin64", "Plugins", "rF2x64-PlatformOutput.dll"),
                                                        Path.Combine(rfactorFolder, "Bin64", "Plugins", "rF2x64-PlatformOutput.dll"), true);

                    BetterDialog.ShowDialog("Success", "Plugin installed successfully", "", "", "OK", ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
                }
                catch (Exception ex)
                {
                    BetterDialog.ShowDialog("Failed", ex.Message, "", "", "OK", ResourceCommon.Security_Shields_Critical_32xLG_color);
                }
            }
            folderBrowserDialog1.Dispose();
        }
    }//class
}//namespace
