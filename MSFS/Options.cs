/*
 * Installs the simulator side of the integration from the "Support Plugins\MSFS_Plugin" folder
 * under the application's startup path. One button copies the plugin DLL into the chosen game's
 * Modules folder and merges its launch entry into each DLL.XML found under the user's roaming
 * application data. The other button launches the bundled SimConnect installer. Failures are shown
 * in a dialog with the exception message instead of propagating.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PlatformCommon.Controls;


namespace MSFS
{
    public partial class Options : UserControl
    {
        public Options()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog();
            fb.Description = "Select FSX or PREPAR3D Root Folder";

            if (fb.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    string SIMXPlugin = Path.Combine(Application.StartupPath, "Support Plugins", "MSFS_Plugin");
                    string gamedir = Path.Combine(fb.SelectedPath, "Modules");
                    if (!Directory.Exists(gamedir))
                    {
                        // Creating Modules lets a game root without that folder still take the
                        // copy.
                        Directory.CreateDirectory(gamedir);
                    }
                    // Overwrite is true, so installing again replaces an older plugin DLL.
                    File.Copy(Path.Combine(SIMXPlugin, "MSFS-PlatformOutput.dll"), Path.Combine(gamedir, "MSFS-PlatformOutput.dll"), true);

                    //  copy DLL.XML to the FSX AND Prepar3D directories.
                    string FSXdir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "FSX");
                    string P3Ddir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lockheed Martin", "Prepar3D v2");

                    // A simulator's DLL.XML is written only when its settings folder already
                    // exists, and a missing folder is skipped without notice.
                    if (Directory.Exists(FSXdir))
                    {
                        InstallDllXml(Path.Combine(SIMXPlugin, "DLL.XML"), Path.Combine(FSXdir, "DLL.XML"));
                    }

                    if (Directory.Exists(P3Ddir))
                    {
                        InstallDllXml(Path.Combine(SIMXPlugin, "DLL.XML"), Path.Combine(P3Ddir, "DLL.XML"));
                    }


                    // The success dialog appears even when neither settings folder existed and no
                    // DLL.XML was written.
                    BetterDialog.ShowDialog("Success", "Plugin installed successfully", "", "", "OK", PlatformCommon.ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
                }
                catch (Exception ex)
                {
                    // A missing source file, denied access or malformed XML all end here. Steps
                    // that finished earlier stay done, so the DLL can be copied while the XML is
                    // left unmerged.
                    BetterDialog.ShowDialog("Failed", ex.Message, "", "", "OK", PlatformCommon.ResourceCommon.Security_Shields_Critical_32xLG_color);
                }
            }
            fb.Dispose();
        }

        /// <summary>
        /// Adds the plugin's launch entries to an existing DLL.XML, keeping the add-ons already
        /// registered there; where there is none, the plugin's DLL.XML is copied.
        /// </summary>
        private static void InstallDllXml(string source, string target)
        {
            if (!File.Exists(target))
            {
                // With no existing target, the plugin's own file is copied as it is.
                File.Copy(source, target);
                return;
            }
            XDocument document = XDocument.Load(target);
            // Entries are matched on their Path text. For example, if the target lists add-ons A
            // and B and the source holds plugin entry P, the result is A, B, P. Running again
            // finds P's Path and adds nothing, so entries are not duplicated.
            foreach (XElement addon in XDocument.Load(source).Root.Elements("Launch.Addon"))
            {
                if (!document.Root.Elements("Launch.Addon").Any(a => (string)a.Element("Path") == (string)addon.Element("Path")))
                    document.Root.Add(addon);
            }
            // Save rewrites the whole file using XDocument's own formatting.
            document.Save(target);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Install SIMConnect.
            string SIMXConnect = Path.Combine(Application.StartupPath, "Support Plugins", "MSFS_Plugin");
            try
            {
                // The .msi opens through the shell's file association, and the call returns
                // without waiting for the installer to finish.
                System.Diagnostics.Process.Start(Path.Combine(SIMXConnect, "SimConnect.msi"));
            }
            catch (Exception ex)
            {
                BetterDialog.ShowDialog("Failed", ex.Message, "", "", "OK", PlatformCommon.ResourceCommon.Security_Shields_Critical_32xLG_color);
            }
        }
    }
}
