/*
 * Connects the host's IModule interface to one Telemetry instance and adds an options panel that
 * installs the DCS export script. The constructor builds Telemetry with Key, Init opens its UDP
 * listener, Poll forwards each tick and Close shuts it down. Info and NewInfo both hand out the
 * TelemetryInfo that Telemetry keeps updating. GetObject("OPTIONS") builds a new Options control
 * and also stores it on Telemetry. The control's install button copies export.lua from the
 * application's startup folder into the user's Saved Games DCS Scripts folder.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace DCS
{
    /// <summary>
    /// Exposes Telemetry through IModule. Key is passed to TelemetryInfo, and the same string is
    /// the window class.
    /// </summary>
    class Module : PlatformCommon.Interface.IModule
    {
        public string Key { get { return @"DCS"; } }

        public string Name
        {
            get
            {
                return "DCS Series";
            }
        }

        public string Description
        {
            get
            {
                return "==Supported Games==\r\n\r\n" +
                        "DCS World, DCS Flaming Cliffs 3, etc.\r\n\r\n" +
                        "==Instructions==\r\n\r\n" +
                        "Requires supplied script files from 'DCS_Plugin' folder.\r\n\r\n" +
                        "==Automatic Method==\r\n\r\nUse Install DCS Plugin button below.\r\n\r\n" +
                        "==Manual Method==\r\n\r\n" +
                        "Install supplied script file (export.lua) into \r\n" +
                        @"'C:\Users\[username]\Saved Games\DCS\Scripts' folder." + "\r\n\r\n";
            }
        }

        /// <summary>
        /// Null here and in WindowTitle leaves WindowClass as the only non-null match list this
        /// module offers.
        /// </summary>
        public string[] ProcessName { get { return null; } }

        public string[] WindowClass { get { return new string[] { @"DCS" }; } }

        public string[] WindowTitle { get { return null; } }

        Telemetry mTelemetry;

        /// <summary>
        /// This is the same object as Info, not a fresh snapshot, so the caller sees every later
        /// update made by Poll.
        /// </summary>
        public PlatformCommon.TelemetryInfo NewInfo { get { return Info; } }
        public PlatformCommon.TelemetryInfo Info { get { return mTelemetry.Info; } }

        /// <summary>
        /// This stays false until Init binds the socket, and it goes back to false if Poll catches
        /// an exception.
        /// </summary>
        public bool IsInitialized { get { return mTelemetry.IsInitialized; } }

        public Module()
        {
            // Telemetry is built here so that Info and IsInitialized work before Init. The socket
            // is only opened by Init.
            mTelemetry = new Telemetry(Key);
        }

        /// <summary>
        /// Binding errors are caught inside StartUp and never thrown, so callers must check
        /// IsInitialized after this call.
        /// </summary>
        public void Init(IntPtr hWnd)
        {
            mTelemetry.StartUp();
        }

        public void Close()
        {
            // This is safe to call before Init, because ShutDown skips a null client.
            mTelemetry.ShutDown();
        }

        public void Poll()
        {
            // If Init never ran or binding failed, the client is null and the exception is caught
            // inside Telemetry.Poll, which clears IsOnTrack.
            mTelemetry.Poll();
        }

        /// <summary>
        /// Returns the requested object, e.g. the options control
        /// </summary>
        /// <param name="strObject"></param>
        /// <returns></returns>
        public object GetObject(string strObject)
        {
            if (strObject == "OPTIONS")
            {
                // Each request builds a new control and replaces the reference stored on
                // Telemetry.
                mTelemetry.Options = new Options();

                return mTelemetry.Options;
            }

            // Any key other than "OPTIONS" returns null.
            return null;
        }
    }

    public class Options : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// InitializeComponent never assigns this field, so Dispose only reaches the base disposal.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox checkPatch;
        private System.Windows.Forms.Button button1;

        public Options()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handler wired to the "Install DCS Plugin..." button; it shows a success or failure
        /// dialog and never throws.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                // The source folder is relative to the application's startup folder. The target
                // sits under the user profile.
                string dcsPluginSourcePath = System.IO.Path.Combine(Application.StartupPath, "Support Plugins", "DCS_Plugin");
                string dcsPluginTargetPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Saved Games", "DCS", "Scripts");

                // CreateDirectory also creates any missing parent folders.
                if (!System.IO.Directory.Exists(dcsPluginTargetPath))
                    System.IO.Directory.CreateDirectory(dcsPluginTargetPath);

                // Copy is called with overwrite true, so an existing export.lua in the Scripts
                // folder is replaced.
                if (System.IO.Directory.Exists(dcsPluginTargetPath))
                    System.IO.File.Copy(System.IO.Path.Combine(dcsPluginSourcePath, "export.lua"), System.IO.Path.Combine(dcsPluginTargetPath, "export.lua"), true);

                PlatformCommon.Controls.BetterDialog.ShowDialog("Success", "Plugin installed successfully", "", "", "OK", PlatformCommon.ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);

            }
            catch (Exception ex)
            {
                // Any failure, such as a missing source file or denied access, is reported through
                // the exception message. Nothing is rethrown.
                PlatformCommon.Controls.BetterDialog.ShowDialog("Failed", ex.Message, "", "", "OK", PlatformCommon.ResourceCommon.Security_Shields_Critical_32xLG_color);
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Lets the user pick a root folder, then copies the 32-bit and 64-bit plugin DLLs into
            // its Bin32\Plugins and Bin64\Plugins subfolders.
            System.Windows.Forms.FolderBrowserDialog form = new System.Windows.Forms.FolderBrowserDialog();
            form.Description = "Select rFactor2 Root Folder";

            if (form.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    string rfactor2PluginSourcePath = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "Support Plugins", "rFactor2_Plugin");

                    string rfactor2PluginTargetPath = System.IO.Path.Combine(new string[] { form.SelectedPath });
                    System.IO.Directory.CreateDirectory(rfactor2PluginTargetPath);

                    if (!System.IO.Directory.Exists(rfactor2PluginTargetPath))
                        System.IO.Directory.CreateDirectory(rfactor2PluginTargetPath);

                    // Only the chosen root folder is created, so if a Plugins subfolder is
                    // missing, File.Copy throws and the failure dialog shows the message.
                    System.IO.File.Copy(System.IO.Path.Combine(rfactor2PluginSourcePath, @"Bin32\Plugins", "rF2x86-PlatformOutput.dll"), System.IO.Path.Combine(rfactor2PluginTargetPath, @"Bin32\Plugins", "rF2x86-PlatformOutput.dll"), true);
                    System.IO.File.Copy(System.IO.Path.Combine(rfactor2PluginSourcePath, @"Bin64\Plugins", "rF2x64-PlatformOutput.dll"), System.IO.Path.Combine(rfactor2PluginTargetPath, @"Bin64\Plugins", "rF2x64-PlatformOutput.dll"), true);

                    PlatformCommon.Controls.BetterDialog.ShowDialog("Success", "Plugin installed successfully", "", "", "OK", PlatformCommon.ResourceCommon.StatusAnnotations_Complete_and_ok_32xLG_color);
                }
                catch (Exception ex)
                {
                    PlatformCommon.Controls.BetterDialog.ShowDialog("Failed", ex.Message, "", "", "OK", PlatformCommon.ResourceCommon.Security_Shields_Critical_32xLG_color);
                }
            }
        }

        /// <summary>
        /// Standard designer disposal: the owned components are disposed only for an explicit
        /// Dispose, and the base class always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The checkbox and the button share location (3,3), but the checkbox is hidden, so only
        /// the install button shows.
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
            this.button1.Text = "Install DCS Plugin...";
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
