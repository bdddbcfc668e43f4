using System;
using System.IO;
using System.Windows.Forms;

namespace FURUDASHI
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class Options : UserControl
    {
        private PlatformCommon.SettingsManager Settings = new PlatformCommon.SettingsManager();
        public enum SettingsLFS
        {
            [PlatformCommon.SettingsAttributes(DefaultValue = true)]
            ResampleData,
        }
        private bool bIgnore = false;

        /// <summary>
        /// Starts true, matching the default declared on SettingsLFS.ResampleData.
        /// </summary>
        public bool ResampleData = true;

        public Options()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the whole file into memory, edits it and writes it back, so a failed read leaves
        /// the file untouched. Keys missing from the file are not added.
        /// </summary>
        private void UpdateCFG( string path )
        {
            // Update file
            string[] lines = File.ReadAllLines(path);
            // Matching is by substring, so any line containing a key is replaced whole, including
            // its old value. For example, "OutSim Port 30000" becomes "OutSim Port 32002". The
            // checks are independent, so a line containing two keys ends up as the later
            // replacement.
            for (int l = 0; l < lines.Length; l++)
            {
                // Replace entry
                if (lines[l].Contains("OutSim Mode"))
                    lines[l] = "OutSim Mode 2";
                if (lines[l].Contains("OutSim Delay"))
                    lines[l] = "OutSim Delay 1";
                if (lines[l].Contains("OutSim IP"))
                    lines[l] = "OutSim IP 127.0.0.1";
                if (lines[l].Contains("OutSim Port"))
                    lines[l] = "OutSim Port 32002";
                if (lines[l].Contains("OutSim ID"))
                    lines[l] = "OutSim ID 0";

                if (lines[l].Contains("OutGauge Mode"))
                    lines[l] = "OutGauge Mode 2";
                if (lines[l].Contains("OutGauge Delay"))
                    lines[l] = "OutGauge Delay 1";
                if (lines[l].Contains("OutGauge IP"))
                    lines[l] = "OutGauge IP 127.0.0.1";
                if (lines[l].Contains("OutGauge Port"))
                    lines[l] = "OutGauge Port 32003";
                if (lines[l].Contains("OutGauge ID"))
                    lines[l] = "OutGauge ID 0";
            }

            // Write back
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// The caller must pick a file. Cancelling the dialog does nothing, and any error from
        /// UpdateCFG is shown instead of thrown.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Load txt.cfg
            OpenFileDialog Dialog = new OpenFileDialog();

            Dialog.Title = "Browse for LFS cfg.txt file";
            Dialog.InitialDirectory = @"c:\";
            // Only files named exactly cfg.txt are listed.
            Dialog.Filter = "cfg.txt (cfg.txt)|cfg.txt";
            Dialog.FilterIndex = 1;
            // Puts the process's current directory back after the dialog closes.
            Dialog.RestoreDirectory = true;

            if (Dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    UpdateCFG(Dialog.FileName);
                    PlatformCommon.Controls.BetterDialog.ShowDialog(this.ParentForm, "Success", "File updated.", "", "", "OK", PlatformCommon.ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
                }
                catch (Exception err)
                {
                    PlatformCommon.Controls.BetterDialog.ShowDialog(this.ParentForm, "Failed", err.Message, "", "", "OK", PlatformCommon.ResourceCommon.StatusAnnotations_Critical_32xLG_color);
                }
            }
        }

        /// <summary>
        /// Installs the plugin into lua\vehicle\extensions and its auto subfolder under the
        /// selected root. Both copies overwrite existing files.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog Dialog = new FolderBrowserDialog();
            Dialog.Description = "Select BeamNG Root Folder";

            if (Dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    string srcPath = Path.Combine(Application.StartupPath, @"Support Plugins", "BeamNG_Plugin");

                    // Path
                    string dstPath = Path.Combine(Dialog.SelectedPath, @"lua", "vehicle", "extensions");
                    // The plugin's auto subfolder holds a second outsimfd.lua that goes to the
                    // matching auto folder.
                    string srcPath2 = Path.Combine(Application.StartupPath, @"Support Plugins", "BeamNG_Plugin", @"auto");

                    // Path
                    string dstPath2 = Path.Combine(Dialog.SelectedPath, @"lua", "vehicle", "extensions", "auto");

                    // Check Path Exists
                    if (Directory.Exists(dstPath))
                    {
                        // Create directory
                        Directory.CreateDirectory(dstPath2);
                    }
                    else
                    {
                        // The extensions folder is checked before CreateDirectory runs, because
                        // CreateDirectory would build the whole missing path under any folder
                        // picked by mistake.
                        throw new Exception(@"'lua\vehicle\extensions' path not found");
                    }

                    // If the first copy succeeds and the second fails, the first file stays in
                    // place while the failure is reported.
                    File.Copy(Path.Combine(srcPath, "outsimfd.lua"), Path.Combine(dstPath, "outsimfd.lua"), true);
                    File.Copy(Path.Combine(srcPath2, "outsimfd.lua"), Path.Combine(dstPath2, "outsimfd.lua"), true);
                    PlatformCommon.Controls.BetterDialog.ShowDialog(this.ParentForm, "Success", "Plugin installed successfully", "", "", "OK", PlatformCommon.ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
                }
                catch (Exception err)
                {
                    PlatformCommon.Controls.BetterDialog.ShowDialog(this.ParentForm, "Failed", err.Message, "", "", "OK", PlatformCommon.ResourceCommon.Security_Shields_Critical_32xLG_color);
                }
            }
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
        }
    }
}
