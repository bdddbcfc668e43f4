/*
 * Gives the user a button that installs a telemetry plugin. It asks for a folder, then copies a
 * DLL of the same name from the application's Support Plugins folder into plugins64 and plugins
 * subfolders of the chosen folder, creating them if they are missing. Success and failure are both
 * reported in a dialog owned by the parent form.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using PlatformCommon;
using PlatformCommon.Controls;

namespace VBS3
{
  [DesignTimeVisible(false)]
  public class Options : UserControl
  {
    private IContainer components;
    private CheckBox checkPatch;
    private Button button1;

    public Options()
    {
      InitializeComponent();
    }

    private void button1_Click(object sender, EventArgs e)
    {
      FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();

      folderBrowserDialog.Description = "Select VBS3 Root Folder";

      if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
      {
        try
        {

          var sSourcePath64 = Path.Combine(Application.StartupPath, "Support Plugins", "VBS3_Plugin", "plugins64");
          var sSourcePath32 = Path.Combine(Application.StartupPath, "Support Plugins", "VBS3_Plugin", "plugins");
          // The target folders are built from whatever folder the user picks, so choosing the
          // wrong root installs into the wrong place without complaint.
          var sTargetPath64 = Path.Combine(folderBrowserDialog.SelectedPath, "plugins64");
          var sTargetPath32 = Path.Combine(folderBrowserDialog.SelectedPath, "plugins");
          if (!Directory.Exists(sTargetPath64))
          {
            Directory.CreateDirectory(sTargetPath64);
          }
          if (!Directory.Exists(sTargetPath32))
          {
            Directory.CreateDirectory(sTargetPath32);
          }

          // Copies overwrite any existing file. The 64-bit copy runs first, so if the 32-bit copy
          // throws, the 64-bit file stays installed and only the Failed dialog with the exception
          // message is shown.
          File.Copy(Path.Combine(sSourcePath64, "VBS3TelemetryPlugin.dll"), Path.Combine(sTargetPath64, "VBS3TelemetryPlugin.dll"), true);
          File.Copy(Path.Combine(sSourcePath32, "VBS3TelemetryPlugin.dll"), Path.Combine(sTargetPath32, "VBS3TelemetryPlugin.dll"), true);
          BetterDialog.ShowDialog(this.ParentForm, "Success", "Plugin installed successfully", "", "", "OK", ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
        }
        catch (Exception ex)
        {
          BetterDialog.ShowDialog(this.ParentForm, "Failed", ex.Message, "", "", "OK", ResourceCommon.Security_Shields_Critical_32xLG_color);
        }
      }
      // Reached both after a confirmed install and after Cancel, which skips the try block
      // entirely.
      folderBrowserDialog.Dispose();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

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
      this.button1.Text = "Install VBS3 Plugin...";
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
