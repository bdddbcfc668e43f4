/*
 * A settings panel with two buttons, each installing a game plugin DLL. Each handler asks for a
 * game root folder and copies the bundled DLL from the Support Plugins folder next to the
 * executable into it, replacing any existing copy. It then shows the outcome in a dialog. Any
 * exception raised while creating folders or copying is caught, and its message is shown in place
 * of the success dialog.
 */
namespace SimBin_rFactor
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.IO;
  using System.Windows.Forms;

  using PlatformCommon;

  public partial class Options : UserControl
  {
    public Options()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Copies rF1-PlatformOutput.dll into a Plugins folder under the chosen root, creating that
    /// folder first. Cancelling the folder dialog does nothing.
    /// </summary>
    private void button1_Click(object sender, EventArgs e)
    {
      FolderBrowserDialog browser = new FolderBrowserDialog();
      browser.Description = "Select rFactor Root Folder";
      if (browser.ShowDialog() == DialogResult.OK)
      {
        try
        {
          // The source path is built from the executable's folder, so it does not depend on the
          // current working directory.
          string strSource = Path.Combine(Application.StartupPath, "Support Plugins", "rFactor_Plugin");
          string strDest = Path.Combine(browser.SelectedPath, "Plugins");

          Directory.CreateDirectory(strDest);

          if (!Directory.Exists(strDest))
            Directory.CreateDirectory(strDest);

          // The final true allows an existing DLL of the same name to be replaced, so running the
          // install again overwrites the earlier copy.
          File.Copy(Path.Combine(strSource, "rF1-PlatformOutput.dll"), Path.Combine(strDest, "rF1-PlatformOutput.dll"),
            true);

          PlatformCommon.Controls.BetterDialog.ShowDialog("Success", "Plugin installed successfully", "", "", "OK", ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
        }
        catch (Exception ex)
        {
          PlatformCommon.Controls.BetterDialog.ShowDialog("Failed", ex.Message, "", "", "OK", ResourceCommon.Security_Shields_Critical_32xLG_color);
        }
      }
    }

    /// <summary>
    /// Installs both the 32-bit and the 64-bit rFactor2 DLLs. Here strDest is the chosen root
    /// itself, and each file goes into Bin32\Plugins or Bin64\Plugins beneath it. Only the root is
    /// created, so File.Copy throws if a target subfolder is absent, and the message ends up in the
    /// Failed dialog. The copies run in order, so a failure on the second leaves the first
    /// installed.
    /// </summary>
    private void button2_Click(object sender, EventArgs e)
    {
      FolderBrowserDialog browser = new FolderBrowserDialog();
      browser.Description = "Select rFactor2 Root Folder";
      if (browser.ShowDialog() == DialogResult.OK)
      {
        try
        {
          string strSource = Path.Combine(Application.StartupPath, "Support Plugins", "rFactor2_Plugin");
          string strDest = Path.Combine(new string[] { browser.SelectedPath });

          Directory.CreateDirectory(strDest);

          if (!Directory.Exists(strDest))
            Directory.CreateDirectory(strDest);

          File.Copy(Path.Combine(strSource, "Bin32", "Plugins", "rF2x86-PlatformOutput.dll"),
            Path.Combine(strDest, "Bin32", "Plugins", "rF2x86-PlatformOutput.dll"), true);
          File.Copy(Path.Combine(strSource, "Bin64", "Plugins", "rF2x64-PlatformOutput.dll"),
            Path.Combine(strDest, "Bin64", "Plugins", "rF2x64-PlatformOutput.dll"), true);

          PlatformCommon.Controls.BetterDialog.ShowDialog("Success", "Plugin installed successfully", "", "", "OK", ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
        }
        catch (Exception ex)
        {
          PlatformCommon.Controls.BetterDialog.ShowDialog("Failed", ex.Message, "", "", "OK", ResourceCommon.Security_Shields_Critical_32xLG_color);
        }
      }
    }

    #region Component Designer generated code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // Disposes the container only when called from Dispose() and a container exists.
      // base.Dispose runs in every case.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// checkPatch is hidden and sits at button1's position, so only the two install buttons can be
    /// seen and clicked.
    /// </summary>
    private void InitializeComponent()
    {
      this.checkPatch = new System.Windows.Forms.CheckBox();
      this.button1 = new System.Windows.Forms.Button();
      this.button2 = new System.Windows.Forms.Button();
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
      this.button1.Text = "Install rFactor Plugin...";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.button1_Click);
      // 
      // button2
      // 
      this.button2.Location = new System.Drawing.Point(3, 47);
      this.button2.Name = "button2";
      this.button2.Size = new System.Drawing.Size(168, 38);
      this.button2.TabIndex = 2;
      this.button2.Text = "Install rFactor2 Plugin...";
      this.button2.UseVisualStyleBackColor = true;
      this.button2.Click += new System.EventHandler(this.button2_Click);
      // 
      // Options
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.Controls.Add(this.button2);
      this.Controls.Add(this.button1);
      this.Controls.Add(this.checkPatch);
      this.Name = "Options";
      this.Size = new System.Drawing.Size(386, 248);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    private System.Windows.Forms.CheckBox checkPatch;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.Button button2;

    #endregion

  }
}
