using PlatformCommon.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace LFS
{
    public class Options : UserControl
    {
        public Options()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Replaces each whole line that contains a known key with a fixed key-value line. For
        /// example, "OutGauge Port 30000" becomes "OutGauge Port 32003". Keys absent from the file
        /// are not added, and other lines are written back unchanged. Matching is a substring test,
        /// so any line that mentions a key, even inside other text, is overwritten whole.
        /// </summary>
        private void UpdateCFG(string path)
        {
            // The whole file is held in memory and rewritten in place by WriteAllLines, and any
            // read or write failure throws to the caller.
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Contains("OutSim Mode"))
                {
                    lines[i] = "OutSim Mode 2";
                }
                if (lines[i].Contains("OutSim Delay"))
                {
                    lines[i] = "OutSim Delay 1";
                }
                if (lines[i].Contains("OutSim IP"))
                {
                    lines[i] = "OutSim IP 127.0.0.1";
                }
                if (lines[i].Contains("OutSim Port"))
                {
                    lines[i] = "OutSim Port 32002";
                }
                if (lines[i].Contains("OutSim ID"))
                {
                    lines[i] = "OutSim ID 0";
                }
                if (lines[i].Contains("OutGauge Mode"))
                {
                    lines[i] = "OutGauge Mode 2";
                }
                if (lines[i].Contains("OutGauge Delay"))
                {
                    lines[i] = "OutGauge Delay 1";
                }
                if (lines[i].Contains("OutGauge IP"))
                {
                    lines[i] = "OutGauge IP 127.0.0.1";
                }
                if (lines[i].Contains("OutGauge Port"))
                {
                    lines[i] = "OutGauge Port 32003";
                }
                if (lines[i].Contains("OutGauge ID"))
                {
                    lines[i] = "OutGauge ID 0";
                }
            }
            File.WriteAllLines(path, lines);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Browse for LFS cfg.txt file";
            openFileDialog.InitialDirectory = "c:\\";
            openFileDialog.Filter = "cfg.txt (cfg.txt)|cfg.txt";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            // Cancelling the dialog leaves the file untouched and shows no message.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // A locked, missing or read-only file throws here and lands in the catch,
                    // where the exception message is shown.
                    this.UpdateCFG(openFileDialog.FileName);
                    BetterDialog.ShowDialog("Success", "File updated.", "", "", "OK", PlatformCommon.ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
                }
                catch (Exception ex)
                {
                    BetterDialog.ShowDialog("Failed", ex.Message, "", "", "OK", PlatformCommon.ResourceCommon.StatusAnnotations_Critical_32xLG_color);
                }
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = "Select BeamNG Root Folder";
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The source scripts are read from Support Plugins\BeamNG_Plugin under the
                    // application's startup folder, and a missing script makes File.Copy throw.
                    string pluginPath = System.IO.Path.Combine(new string[] { Application.StartupPath, "Support Plugins", "BeamNG_Plugin" });
                    string vehiclePath = System.IO.Path.Combine(new string[] { folderBrowserDialog.SelectedPath, "lua", "vehicle" });
                    // The target folder is created when absent, including the intermediate lua
                    // folder, so a fresh root folder still receives the copies.
                    if (!Directory.Exists(vehiclePath))
                    {
                        Directory.CreateDirectory(vehiclePath);
                    }
                    // Copies overwrite files of the same name. If one copy fails, the earlier
                    // copies stay in place and the later ones are skipped.
                    File.Copy(System.IO.Path.Combine(pluginPath, "outgauge.lua"), System.IO.Path.Combine(vehiclePath, "outgauge.lua"), true);
                    File.Copy(System.IO.Path.Combine(pluginPath, "outsim.lua"), System.IO.Path.Combine(vehiclePath, "outsim.lua"), true);
                    File.Copy(System.IO.Path.Combine(pluginPath, "main.lua"), System.IO.Path.Combine(vehiclePath, "main.lua"), true);
                    BetterDialog.ShowDialog("Success", "Plugin installed successfully", "", "", "OK", PlatformCommon.ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
                }
                catch (Exception ex)
                {
                    BetterDialog.ShowDialog("Failed", ex.Message, "", "", "OK", PlatformCommon.ResourceCommon.Security_Shields_Critical_32xLG_color);
                }
            }
        }

        /// <summary>
        /// Disposes the component container when present, then lets the base class release the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.checkPatch = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            base.SuspendLayout();
            this.checkPatch.AutoSize = true;
            this.checkPatch.Location = new System.Drawing.Point(3, 3);
            this.checkPatch.Name = "checkPatch";
            this.checkPatch.Size = new System.Drawing.Size(119, 17);
            this.checkPatch.TabIndex = 0;
            this.checkPatch.Text = "Use Network Patch";
            this.checkPatch.UseVisualStyleBackColor = true;
            this.checkPatch.Visible = false;
            this.button1.Location = new System.Drawing.Point(3, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(168, 38);
            this.button1.TabIndex = 1;
            this.button1.Text = "Auto Configure LFS...";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.button2.Location = new System.Drawing.Point(3, 47);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(168, 38);
            this.button2.TabIndex = 2;
            this.button2.Text = "Install BeamNG Plugin...";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            base.Controls.Add(this.button2);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.checkPatch);
            base.Name = "Options";
            base.Size = new System.Drawing.Size(386, 248);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private IContainer components;

        private CheckBox checkPatch;

        private Button button1;

        private Button button2;
    }
}
