/*
 * Provides the settings panel for this game, whose one visible action copies the bundled plugin
 * DLL into a Plugins folder under a game folder the user picks. The click handler builds the
 * source path from the application's startup folder and copies the file with overwrite. It then
 * shows a dialog with either success or the exception's message. A checkbox also exists but is
 * hidden.
 */
using System;
using System.IO;
using System.Windows.Forms;
using PlatformCommon.Controls;
using PlatformCommon;

namespace RBR
{
    public class Options : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private CheckBox checkPatch;
        private Button button1;

        public Options()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.Description = "Select RBR Root Folder";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The source is "Support Plugins\RBR_Plugin" beside the running executable; if
                    // the DLL is missing there, the copy throws and the failure dialog shows.
                    string pathSource = Path.Combine(Application.StartupPath, "Support Plugins", "RBR_Plugin");
                    string pathTarget = Path.Combine(dialog.SelectedPath, "Plugins");

                    // CreateDirectory also creates missing parent folders and does nothing when
                    // the folder already exists.
                    Directory.CreateDirectory(pathTarget);
                    if (!Directory.Exists(pathTarget))
                    {
                        Directory.CreateDirectory(pathTarget);
                    }

                    // Passing true overwrites an existing copy, so installing again replaces an
                    // older plugin.
                    File.Copy(Path.Combine(pathSource, "RBR-PlatformOutput.dll"), Path.Combine(pathTarget, "RBR-PlatformOutput.dll"), true); 
                    
                    BetterDialog.ShowDialog("Success", $"Plugin installed successfully", "", "", "OK", ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
                }
                catch (Exception ex)
                {
                    BetterDialog.ShowDialog("Failed", ex.Message, "", "", "OK", ResourceCommon.Security_Shields_Critical_32xLG_color);
                    
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// checkPatch and button1 share location (3, 3); because the checkbox is hidden, only the
        /// button shows.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkPatch = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // checkPatch
            // 
            this.checkPatch.AutoSize = true;
            this.checkPatch.Location = new System.Drawing.Point(3, 3);
            this.checkPatch.Name = "checkPatch";
            this.checkPatch.Size = new System.Drawing.Size(119, 17);
            this.checkPatch.TabIndex = 0;
            this.checkPatch.Text = "Use Network Patch";
            this.checkPatch.UseVisualStyleBackColor = true;
            this.checkPatch.Visible = false;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(3, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(168, 38);
            this.button1.TabIndex = 1;
            this.button1.Text = "Install RBR Plugin...";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Options
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.checkPatch);
            this.Name = "Options";
            this.Size = new System.Drawing.Size(386, 248);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
