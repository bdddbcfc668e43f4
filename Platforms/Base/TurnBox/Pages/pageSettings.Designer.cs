namespace Platforms.Base.TurnBox.Pages
{
    partial class pageSettings
    {
        private System.ComponentModel.IContainer components = null;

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
            this.labelDescription = new System.Windows.Forms.Label();
            this.tabSettings = new PlatformCommon.Controls.TabControlEx();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.labelTorqueSmooth = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.trackTorqueSmooth = new System.Windows.Forms.TrackBar();
            this.comboPID = new System.Windows.Forms.ComboBox();
            this.labelTuning = new System.Windows.Forms.Label();
            this.labelTorqueBias = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.trackTorqueBias = new System.Windows.Forms.TrackBar();
            this.checkTorqueLimiter = new System.Windows.Forms.CheckBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.checkDisablePedals = new System.Windows.Forms.CheckBox();
            this.buttonDefaults = new System.Windows.Forms.Button();
            this.tabSettings.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackTorqueSmooth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackTorqueBias)).BeginInit();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelDescription
            // 
            this.labelDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDescription.Location = new System.Drawing.Point(13, 0);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(397, 40);
            this.labelDescription.TabIndex = 10;
            this.labelDescription.Tag = ".";
            this.labelDescription.Text = "Platform Settings";
            this.labelDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tabSettings
            // 
            this.tabSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabSettings.Controls.Add(this.tabPage1);
            this.tabSettings.Controls.Add(this.tabPage2);
            this.tabSettings.HotTrack = true;
            this.tabSettings.Location = new System.Drawing.Point(13, 43);
            this.tabSettings.Multiline = true;
            this.tabSettings.Name = "tabSettings";
            this.tabSettings.SelectedIndex = 0;
            this.tabSettings.Size = new System.Drawing.Size(522, 338);
            this.tabSettings.TabIndex = 12;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.labelTorqueSmooth);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.trackTorqueSmooth);
            this.tabPage1.Controls.Add(this.comboPID);
            this.tabPage1.Controls.Add(this.labelTuning);
            this.tabPage1.Controls.Add(this.labelTorqueBias);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.trackTorqueBias);
            this.tabPage1.Controls.Add(this.checkTorqueLimiter);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3, 13, 3, 3);
            this.tabPage1.Size = new System.Drawing.Size(514, 312);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Steering";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // labelTorqueSmooth
            // 
            this.labelTorqueSmooth.Location = new System.Drawing.Point(208, 129);
            this.labelTorqueSmooth.Name = "labelTorqueSmooth";
            this.labelTorqueSmooth.Size = new System.Drawing.Size(45, 13);
            this.labelTorqueSmooth.TabIndex = 25;
            this.labelTorqueSmooth.Text = "0";
            this.labelTorqueSmooth.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 130);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(94, 13);
            this.label3.TabIndex = 24;
            this.label3.Text = "Torque Smoothing";
            // 
            // trackTorqueSmooth
            // 
            this.trackTorqueSmooth.BackColor = System.Drawing.SystemColors.Control;
            this.trackTorqueSmooth.LargeChange = 10;
            this.trackTorqueSmooth.Location = new System.Drawing.Point(6, 145);
            this.trackTorqueSmooth.Maximum = 99;
            this.trackTorqueSmooth.Name = "trackTorqueSmooth";
            this.trackTorqueSmooth.Size = new System.Drawing.Size(250, 45);
            this.trackTorqueSmooth.TabIndex = 23;
            this.trackTorqueSmooth.TickFrequency = 10;
            this.trackTorqueSmooth.Value = 50;
            this.trackTorqueSmooth.Scroll += new System.EventHandler(this.trackTorqueSmooth_Scroll);
            this.trackTorqueSmooth.ValueChanged += new System.EventHandler(this.trackTorqueSmooth_ValueChanged);
            // 
            // comboPID
            // 
            this.comboPID.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboPID.FormattingEnabled = true;
            this.comboPID.Items.AddRange(new object[] {
            "Very Loose",
            "Loose",
            "Normal",
            "Tight",
            "Very Tight"});
            this.comboPID.Location = new System.Drawing.Point(6, 29);
            this.comboPID.Name = "comboPID";
            this.comboPID.Size = new System.Drawing.Size(198, 21);
            this.comboPID.TabIndex = 22;
            this.comboPID.SelectedIndexChanged += new System.EventHandler(this.comboPID_SelectedIndexChanged);
            // 
            // labelTuning
            // 
            this.labelTuning.AutoSize = true;
            this.labelTuning.Location = new System.Drawing.Point(3, 13);
            this.labelTuning.Name = "labelTuning";
            this.labelTuning.Size = new System.Drawing.Size(108, 13);
            this.labelTuning.TabIndex = 21;
            this.labelTuning.Text = "Frequency Response";
            // 
            // labelTorqueBias
            // 
            this.labelTorqueBias.Location = new System.Drawing.Point(208, 66);
            this.labelTorqueBias.Name = "labelTorqueBias";
            this.labelTorqueBias.Size = new System.Drawing.Size(45, 13);
            this.labelTorqueBias.TabIndex = 5;
            this.labelTorqueBias.Text = "0";
            this.labelTorqueBias.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 67);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Torque Bias";
            // 
            // trackTorqueBias
            // 
            this.trackTorqueBias.BackColor = System.Drawing.SystemColors.Control;
            this.trackTorqueBias.LargeChange = 100;
            this.trackTorqueBias.Location = new System.Drawing.Point(6, 82);
            this.trackTorqueBias.Maximum = 1000;
            this.trackTorqueBias.Minimum = -1000;
            this.trackTorqueBias.Name = "trackTorqueBias";
            this.trackTorqueBias.Size = new System.Drawing.Size(250, 45);
            this.trackTorqueBias.TabIndex = 3;
            this.trackTorqueBias.TickFrequency = 200;
            this.trackTorqueBias.Scroll += new System.EventHandler(this.trackTorqueBias_Scroll);
            this.trackTorqueBias.ValueChanged += new System.EventHandler(this.trackTorqueBias_ValueChanged);
            // 
            // checkTorqueLimiter
            // 
            this.checkTorqueLimiter.AutoSize = true;
            this.checkTorqueLimiter.Location = new System.Drawing.Point(3, 218);
            this.checkTorqueLimiter.Name = "checkTorqueLimiter";
            this.checkTorqueLimiter.Size = new System.Drawing.Size(235, 17);
            this.checkTorqueLimiter.TabIndex = 0;
            this.checkTorqueLimiter.Text = "Enable Torque Limiter (Prevents Amp Faults)";
            this.checkTorqueLimiter.UseVisualStyleBackColor = true;
            this.checkTorqueLimiter.CheckedChanged += new System.EventHandler(this.checkTorqueLimiter_CheckedChanged);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.checkDisablePedals);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(514, 312);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Pedals";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // checkDisablePedals
            // 
            this.checkDisablePedals.AutoSize = true;
            this.checkDisablePedals.Location = new System.Drawing.Point(6, 16);
            this.checkDisablePedals.Name = "checkDisablePedals";
            this.checkDisablePedals.Size = new System.Drawing.Size(96, 17);
            this.checkDisablePedals.TabIndex = 2;
            this.checkDisablePedals.Text = "Disable Pedals";
            this.checkDisablePedals.UseVisualStyleBackColor = true;
            this.checkDisablePedals.CheckedChanged += new System.EventHandler(this.checkDisablePedals_CheckedChanged);
            // 
            // buttonDefaults
            // 
            this.buttonDefaults.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDefaults.Location = new System.Drawing.Point(427, 10);
            this.buttonDefaults.Name = "buttonDefaults";
            this.buttonDefaults.Size = new System.Drawing.Size(108, 26);
            this.buttonDefaults.TabIndex = 13;
            this.buttonDefaults.Text = "Reset Defaults";
            this.buttonDefaults.UseVisualStyleBackColor = true;
            this.buttonDefaults.Click += new System.EventHandler(this.buttonDefaults_Click);
            // 
            // pageSettings
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.buttonDefaults);
            this.Controls.Add(this.tabSettings);
            this.Controls.Add(this.labelDescription);
            this.Name = "pageSettings";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.Size = new System.Drawing.Size(548, 394);
            this.Load += new System.EventHandler(this.pageSettings_Load);
            this.tabSettings.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackTorqueSmooth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackTorqueBias)).EndInit();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Button buttonDefaults;
        private System.Windows.Forms.CheckBox checkTorqueLimiter;
        private System.Windows.Forms.Label labelTorqueBias;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TrackBar trackTorqueBias;
        private System.Windows.Forms.ComboBox comboPID;
        private System.Windows.Forms.Label labelTuning;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.CheckBox checkDisablePedals;
        private System.Windows.Forms.Label labelTorqueSmooth;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TrackBar trackTorqueSmooth;
        private PlatformCommon.Controls.TabControlEx tabSettings;
    }
}
