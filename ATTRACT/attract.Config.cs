/*
 * Provides a WinForms options panel for the attract loop, whose settings record (mode, per-axis
 * frequency and magnitude, axis enables and a continuous flag) is kept in step between the
 * controls and a settings file. The constructor reads the record from storage and pushes it into
 * the controls through LoadSettings. Each control change handler then calls SaveSettings, which
 * reads all controls back into Members and rewrites the file. The mIgnoreSave flag, raised only
 * while LoadSettings runs, stops the change events fired by its own assignments from saving a
 * half-updated record. Play and Stop only flip the flag exposed as IsPlaying.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using PlatformCommon;

namespace ATTRACT
{
	[System.ComponentModel.DesignTimeVisible(false)]
	public class Options : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button1;

		/// <summary>
		/// Raised by LoadSettings so that SaveSettings returns at once; without it, checking
		/// radioButton1 would save before the track bars had received their loaded values.
		/// </summary>
		private bool mIgnoreSave = false;

		public bool IsPlaying { get { return _playing; } }
		/// <summary>
		/// Marshals the write onto the UI thread through Invoke, so other threads can call it, and
		/// overwrites label1, the label that otherwise reads Frequency; Invoke needs the control's
		/// window handle to exist.
		/// </summary>
		public void SetDebugStr(string msg) { this.Invoke((MethodInvoker)(() => { label1.Text = msg; })); }
		public MembersATTRACT Members = new MembersATTRACT();
		public SettingsManager Settings = new SettingsManager();

		/// <summary>
		/// Starts true, so IsPlaying reports playing until Stop is pressed.
		/// </summary>
		private bool _playing = true;

		private CheckBox checkBox2;
		private TrackBar trackMagPitch;
		private CheckBox checkBox1;
		private TrackBar trackFreqPitch;
		private CheckBox checkBox4;
		private CheckBox checkBox5;
		private Label label1;
		private Label label2;
		private TrackBar trackMagRoll;
		private TrackBar trackFreqRoll;
		private TrackBar trackMagHeave;
		private TrackBar trackFreqHeave;
		private TrackBar trackMagYaw;
		private TrackBar trackFreqYaw;
		private RadioButton radioButton1;
		private RadioButton radioButton2;
		private RadioButton radioButton3;
		private Button button3;
		private CheckBox checkBox3;

		public Options()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			// Replaces the instance from the field initializer; settings are generated from the
			// SettingsATTRACT keys and both nested types are registered before the file is read
			// and verified.
			Settings = new SettingsManager();
			Settings.GenerateSettings(typeof(SettingsATTRACT));
			Settings.AddExtraType(typeof(MembersATTRACT));
			Settings.AddExtraType(typeof(ModeATTRACT));
			Settings.LoadFromFile("Modules", "ATTRACT");
			Settings.VerifySettings();
			// A null stored record falls back to the class defaults, so LoadSettings always has a
			// record to show.
			Members = (MembersATTRACT)Settings.GetValue(SettingsATTRACT.Members);
			if (Members == null)
				Members = new MembersATTRACT();
			LoadSettings();
		}

		/// <summary>
		/// Rewrites the whole file on every change, so one slider drag can save many times.
		/// </summary>
		private void SaveSettings()
		{
			if (mIgnoreSave)
				return;

			// No checked button maps to None; LoadSettings does the reverse by clearing all three.
			if (radioButton1.Checked)
				Members.Mode = ModeATTRACT.Wave;
			else if (radioButton2.Checked)
				Members.Mode = ModeATTRACT.Sequence;
			else if (radioButton3.Checked)
				Members.Mode = ModeATTRACT.Both;
			else
				Members.Mode = ModeATTRACT.None;

			Members.PitchFrequency = trackFreqPitch.Value;
			Members.PitchMagnitude = trackMagPitch.Value;
			Members.RollFrequency = trackFreqRoll.Value;
			Members.RollMagnitude = trackMagRoll.Value;
			Members.HeaveFrequency = trackFreqHeave.Value;
			Members.HeaveMagnitude = trackMagHeave.Value;
			Members.YawFrequency = trackFreqYaw.Value;
			Members.YawMagnitude = trackMagYaw.Value;

			Members.Pitch = checkBox1.Checked;
			Members.Roll = checkBox2.Checked;
			Members.Heave = checkBox4.Checked;
			Members.Yaw = checkBox5.Checked;
			Members.Continuous = checkBox3.Checked;

			Settings.SetValue(SettingsATTRACT.Members, Members, false);
			Settings.SaveToFile("Modules", "ATTRACT");
		}

		private void LoadSettings()
		{
			mIgnoreSave = true;

			if (Members.Mode.Equals(ModeATTRACT.Wave))
				radioButton1.Checked = true;
			else if (Members.Mode.Equals(ModeATTRACT.Sequence))
				radioButton2.Checked = true;
			else if (Members.Mode.Equals(ModeATTRACT.Both))
				radioButton3.Checked = true;
			else
			{
				radioButton1.Checked = false;
				radioButton2.Checked = false;
				radioButton3.Checked = false;
			}

			// TrackBar.Value throws ArgumentOutOfRangeException outside the bar's Minimum to
			// Maximum, so stored values must fit the ranges set in InitializeComponent, e.g. 10000
			// to 40000 for pitch, roll and heave frequency and 10 to 10000 for yaw.
			trackFreqPitch.Value = Members.PitchFrequency;
			trackMagPitch.Value = Members.PitchMagnitude;
			trackFreqRoll.Value = Members.RollFrequency;
			trackMagRoll.Value = Members.RollMagnitude;
			trackFreqHeave.Value = Members.HeaveFrequency;
			trackMagHeave.Value = Members.HeaveMagnitude;
			trackFreqYaw.Value = Members.YawFrequency;
			trackMagYaw.Value = Members.YawMagnitude;

			checkBox1.Checked = Members.Pitch;
			checkBox2.Checked = Members.Roll;
			checkBox4.Checked = Members.Heave;
			checkBox5.Checked = Members.Yaw;
			checkBox3.Checked = Members.Continuous;

			mIgnoreSave = false;
		}

		private void button1_Click(object sender, EventArgs e)
		{
			_playing = true;
		}

		private void button2_Click(object sender, EventArgs e)
		{
			_playing = false;
		}

		private void Config_Load(object sender, EventArgs e)
		{

		}

		private void checkBox5_CheckedChanged(object sender, EventArgs e)
		{
			SaveSettings();
		}

		private void trackFreqPitch_Scroll(object sender, EventArgs e)
		{
			SaveSettings();
		}

		private void trackFreqRoll_Scroll(object sender, EventArgs e)
		{
			SaveSettings();
		}

		private void trackMagRoll_Scroll(object sender, EventArgs e)
		{
			SaveSettings();
		}

		private void trackMagHeave_Scroll(object sender, EventArgs e)
		{
			SaveSettings();
		}

		private void trackFreqYaw_Scroll(object sender, EventArgs e)
		{
			SaveSettings();
		}

		private void trackMagYaw_Scroll(object sender, EventArgs e)
		{
			SaveSettings();
		}

		private void trackMagPitch_Scroll(object sender, EventArgs e)
		{
			SaveSettings();
		}

		private void trackFreqHeave_Scroll(object sender, EventArgs e)
		{
			SaveSettings();
		}

		/// <summary>
		/// Selecting a radio button unchecks the previous one, so two CheckedChanged events and two
		/// saves follow, both writing the same final state.
		/// </summary>
		private void radioButton1_CheckedChanged(object sender, EventArgs e)
		{
			SaveSettings();
		}

		private void radioButton2_CheckedChanged(object sender, EventArgs e)
		{
			SaveSettings();
		}

		private void radioButton3_CheckedChanged(object sender, EventArgs e)
		{
			SaveSettings();
		}

		/// <summary>
		/// Restores the MembersATTRACT field defaults, not the designer's slider positions: the
		/// pitch frequency bar moves to 28000, not 12500. LoadSettings suppresses saving, so
		/// SaveSettings is called to persist the reset.
		/// </summary>
		private void button3_Click(object sender, EventArgs e)
		{
			Members = new MembersATTRACT();
			LoadSettings();
			SaveSettings();
		}

		private void checkBox1_CheckedChanged(object sender, EventArgs e)
		{
			SaveSettings();
		}

		private void checkBox2_CheckedChanged(object sender, EventArgs e)
		{
			SaveSettings();
		}

		private void checkBox4_CheckedChanged(object sender, EventArgs e)
		{
			SaveSettings();
		}

		private void checkBox3_CheckedChanged(object sender, EventArgs e)
		{
			SaveSettings();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.button2 = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.trackMagPitch = new System.Windows.Forms.TrackBar();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.trackFreqPitch = new System.Windows.Forms.TrackBar();
			this.checkBox4 = new System.Windows.Forms.CheckBox();
			this.checkBox5 = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.trackMagRoll = new System.Windows.Forms.TrackBar();
			this.trackFreqRoll = new System.Windows.Forms.TrackBar();
			this.trackMagHeave = new System.Windows.Forms.TrackBar();
			this.trackFreqHeave = new System.Windows.Forms.TrackBar();
			this.trackMagYaw = new System.Windows.Forms.TrackBar();
			this.trackFreqYaw = new System.Windows.Forms.TrackBar();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.radioButton3 = new System.Windows.Forms.RadioButton();
			this.button3 = new System.Windows.Forms.Button();
			this.checkBox3 = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.trackMagPitch)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackFreqPitch)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackMagRoll)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackFreqRoll)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackMagHeave)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackFreqHeave)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackMagYaw)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackFreqYaw)).BeginInit();
			this.SuspendLayout();
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(389, 151);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(88, 26);
			this.button2.TabIndex = 20;
			this.button2.Text = "Stop";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(295, 151);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(88, 26);
			this.button1.TabIndex = 19;
			this.button1.Text = "Play";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// checkBox2
			// 
			this.checkBox2.AutoSize = true;
			this.checkBox2.Checked = true;
			this.checkBox2.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox2.Location = new System.Drawing.Point(3, 58);
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.Size = new System.Drawing.Size(44, 17);
			this.checkBox2.TabIndex = 17;
			this.checkBox2.Text = "Roll";
			this.checkBox2.UseVisualStyleBackColor = true;
			this.checkBox2.CheckedChanged += new System.EventHandler(this.checkBox2_CheckedChanged);
			// 
			// trackMagPitch
			// 
			this.trackMagPitch.Location = new System.Drawing.Point(162, 21);
			this.trackMagPitch.Maximum = 500;
			this.trackMagPitch.Minimum = 1;
			this.trackMagPitch.Name = "trackMagPitch";
			this.trackMagPitch.Size = new System.Drawing.Size(87, 45);
			this.trackMagPitch.TabIndex = 14;
			this.trackMagPitch.TickFrequency = 100;
			this.trackMagPitch.Value = 150;
			this.trackMagPitch.Scroll += new System.EventHandler(this.trackMagPitch_Scroll);
			// 
			// checkBox1
			// 
			this.checkBox1.AutoSize = true;
			this.checkBox1.Checked = true;
			this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox1.Location = new System.Drawing.Point(3, 21);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(50, 17);
			this.checkBox1.TabIndex = 13;
			this.checkBox1.Text = "Pitch";
			this.checkBox1.UseVisualStyleBackColor = true;
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// trackFreqPitch
			// 
			this.trackFreqPitch.Location = new System.Drawing.Point(69, 21);
			this.trackFreqPitch.Maximum = 40000;
			this.trackFreqPitch.Minimum = 10000;
			this.trackFreqPitch.Name = "trackFreqPitch";
			this.trackFreqPitch.Size = new System.Drawing.Size(87, 45);
			this.trackFreqPitch.TabIndex = 12;
			this.trackFreqPitch.TickFrequency = 1000;
			this.trackFreqPitch.Value = 12500;
			this.trackFreqPitch.Scroll += new System.EventHandler(this.trackFreqPitch_Scroll);
			// 
			// checkBox4
			// 
			this.checkBox4.AutoSize = true;
			this.checkBox4.Checked = true;
			this.checkBox4.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox4.Location = new System.Drawing.Point(3, 96);
			this.checkBox4.Name = "checkBox4";
			this.checkBox4.Size = new System.Drawing.Size(58, 17);
			this.checkBox4.TabIndex = 21;
			this.checkBox4.Text = "Heave";
			this.checkBox4.UseVisualStyleBackColor = true;
			this.checkBox4.CheckedChanged += new System.EventHandler(this.checkBox4_CheckedChanged);
			// 
			// checkBox5
			// 
			this.checkBox5.AutoSize = true;
			this.checkBox5.Checked = true;
			this.checkBox5.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox5.Location = new System.Drawing.Point(3, 132);
			this.checkBox5.Name = "checkBox5";
			this.checkBox5.Size = new System.Drawing.Size(47, 17);
			this.checkBox5.TabIndex = 22;
			this.checkBox5.Text = "Yaw";
			this.checkBox5.UseVisualStyleBackColor = true;
			this.checkBox5.CheckedChanged += new System.EventHandler(this.checkBox5_CheckedChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(70, 3);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(57, 13);
			this.label1.TabIndex = 23;
			this.label1.Text = "Frequency";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(159, 3);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(57, 13);
			this.label2.TabIndex = 24;
			this.label2.Text = "Magnitude";
			// 
			// trackMagRoll
			// 
			this.trackMagRoll.Location = new System.Drawing.Point(162, 58);
			this.trackMagRoll.Maximum = 500;
			this.trackMagRoll.Minimum = 1;
			this.trackMagRoll.Name = "trackMagRoll";
			this.trackMagRoll.Size = new System.Drawing.Size(87, 45);
			this.trackMagRoll.TabIndex = 28;
			this.trackMagRoll.TickFrequency = 100;
			this.trackMagRoll.Value = 150;
			this.trackMagRoll.Scroll += new System.EventHandler(this.trackMagRoll_Scroll);
			// 
			// trackFreqRoll
			// 
			this.trackFreqRoll.Location = new System.Drawing.Point(69, 58);
			this.trackFreqRoll.Maximum = 40000;
			this.trackFreqRoll.Minimum = 10000;
			this.trackFreqRoll.Name = "trackFreqRoll";
			this.trackFreqRoll.Size = new System.Drawing.Size(87, 45);
			this.trackFreqRoll.TabIndex = 27;
			this.trackFreqRoll.TickFrequency = 1000;
			this.trackFreqRoll.Value = 15000;
			this.trackFreqRoll.Scroll += new System.EventHandler(this.trackFreqRoll_Scroll);
			// 
			// trackMagHeave
			// 
			this.trackMagHeave.Location = new System.Drawing.Point(162, 96);
			this.trackMagHeave.Maximum = 500;
			this.trackMagHeave.Minimum = 1;
			this.trackMagHeave.Name = "trackMagHeave";
			this.trackMagHeave.Size = new System.Drawing.Size(87, 45);
			this.trackMagHeave.TabIndex = 31;
			this.trackMagHeave.TickFrequency = 100;
			this.trackMagHeave.Value = 200;
			this.trackMagHeave.Scroll += new System.EventHandler(this.trackMagHeave_Scroll);
			// 
			// trackFreqHeave
			// 
			this.trackFreqHeave.Location = new System.Drawing.Point(69, 96);
			this.trackFreqHeave.Maximum = 40000;
			this.trackFreqHeave.Minimum = 10000;
			this.trackFreqHeave.Name = "trackFreqHeave";
			this.trackFreqHeave.Size = new System.Drawing.Size(87, 45);
			this.trackFreqHeave.TabIndex = 30;
			this.trackFreqHeave.TickFrequency = 1000;
			this.trackFreqHeave.Value = 17500;
			this.trackFreqHeave.Scroll += new System.EventHandler(this.trackFreqHeave_Scroll);
			// 
			// trackMagYaw
			// 
			this.trackMagYaw.Location = new System.Drawing.Point(162, 132);
			this.trackMagYaw.Maximum = 1000;
			this.trackMagYaw.Minimum = 1;
			this.trackMagYaw.Name = "trackMagYaw";
			this.trackMagYaw.Size = new System.Drawing.Size(87, 45);
			this.trackMagYaw.TabIndex = 34;
			this.trackMagYaw.TickFrequency = 100;
			this.trackMagYaw.Value = 500;
			this.trackMagYaw.Scroll += new System.EventHandler(this.trackMagYaw_Scroll);
			// 
			// trackFreqYaw
			// 
			this.trackFreqYaw.Location = new System.Drawing.Point(69, 132);
			this.trackFreqYaw.Maximum = 10000;
			this.trackFreqYaw.Minimum = 10;
			this.trackFreqYaw.Name = "trackFreqYaw";
			this.trackFreqYaw.Size = new System.Drawing.Size(87, 45);
			this.trackFreqYaw.TabIndex = 33;
			this.trackFreqYaw.TickFrequency = 1000;
			this.trackFreqYaw.Value = 1000;
			this.trackFreqYaw.Scroll += new System.EventHandler(this.trackFreqYaw_Scroll);
			// 
			// radioButton1
			// 
			this.radioButton1.AutoSize = true;
			this.radioButton1.Checked = true;
			this.radioButton1.Location = new System.Drawing.Point(295, 10);
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.Size = new System.Drawing.Size(54, 17);
			this.radioButton1.TabIndex = 36;
			this.radioButton1.TabStop = true;
			this.radioButton1.Text = "Wave";
			this.radioButton1.UseVisualStyleBackColor = true;
			this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
			// 
			// radioButton2
			// 
			this.radioButton2.AutoSize = true;
			this.radioButton2.Location = new System.Drawing.Point(295, 33);
			this.radioButton2.Name = "radioButton2";
			this.radioButton2.Size = new System.Drawing.Size(74, 17);
			this.radioButton2.TabIndex = 37;
			this.radioButton2.TabStop = true;
			this.radioButton2.Text = "Sequence";
			this.radioButton2.UseVisualStyleBackColor = true;
			this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
			// 
			// radioButton3
			// 
			this.radioButton3.AutoSize = true;
			this.radioButton3.Location = new System.Drawing.Point(295, 56);
			this.radioButton3.Name = "radioButton3";
			this.radioButton3.Size = new System.Drawing.Size(47, 17);
			this.radioButton3.TabIndex = 38;
			this.radioButton3.TabStop = true;
			this.radioButton3.Text = "Both";
			this.radioButton3.UseVisualStyleBackColor = true;
			this.radioButton3.Visible = false;
			this.radioButton3.CheckedChanged += new System.EventHandler(this.radioButton3_CheckedChanged);
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(389, 5);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(88, 26);
			this.button3.TabIndex = 39;
			this.button3.Text = "Reset";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// checkBox3
			// 
			this.checkBox3.AutoSize = true;
			this.checkBox3.Checked = true;
			this.checkBox3.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox3.Location = new System.Drawing.Point(73, 160);
			this.checkBox3.Name = "checkBox3";
			this.checkBox3.Size = new System.Drawing.Size(122, 17);
			this.checkBox3.TabIndex = 40;
			this.checkBox3.Text = "Continuous Rotation";
			this.checkBox3.UseVisualStyleBackColor = true;
			this.checkBox3.CheckedChanged += new System.EventHandler(this.checkBox3_CheckedChanged);
			// 
			// Options
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.checkBox3);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.radioButton3);
			this.Controls.Add(this.radioButton2);
			this.Controls.Add(this.radioButton1);
			this.Controls.Add(this.trackMagYaw);
			this.Controls.Add(this.trackFreqYaw);
			this.Controls.Add(this.trackMagHeave);
			this.Controls.Add(this.trackFreqHeave);
			this.Controls.Add(this.trackMagRoll);
			this.Controls.Add(this.trackFreqRoll);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.checkBox5);
			this.Controls.Add(this.checkBox4);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.checkBox2);
			this.Controls.Add(this.trackMagPitch);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.trackFreqPitch);
			this.Name = "Options";
			this.Size = new System.Drawing.Size(485, 196);
			this.Load += new System.EventHandler(this.Config_Load);
			((System.ComponentModel.ISupportInitialize)(this.trackMagPitch)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackFreqPitch)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackMagRoll)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackFreqRoll)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackMagHeave)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackFreqHeave)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackMagYaw)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackFreqYaw)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// None has no radio button and stands for none being checked; the Both button is hidden in
		/// the layout.
		/// </summary>
		public enum ModeATTRACT
		{
			None,
			Wave,
			Sequence,
			Both
		}

		/// <summary>
		/// Its single key holds the whole MembersATTRACT record.
		/// </summary>
		public enum SettingsATTRACT
		{
			[SettingsAttributes]
			Members,
		}

		/// <summary>
		/// Defaults for first run and Reset; the numbers are raw track bar values and must lie
		/// inside those bars' ranges.
		/// </summary>
		public class MembersATTRACT
		{
			public ModeATTRACT Mode = ModeATTRACT.Wave;

			public int RollFrequency = 30000;
			public int PitchFrequency = 28000;
			public int HeaveFrequency = 24000;
			public int YawFrequency = 1000;

			public int RollMagnitude = 150;
			public int PitchMagnitude = 150;
			public int HeaveMagnitude = 200;
			public int YawMagnitude = 500;

			public bool Pitch = true;
			public bool Roll = true;
			public bool Heave = true;
			public bool Yaw = true;
			public bool Continuous = true;
		}
	}
}
