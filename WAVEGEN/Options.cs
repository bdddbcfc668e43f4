/*
 * Holds the settings for a test-signal generator. The user chooses waveform, frequency, magnitude
 * and which motion channels receive the signal, then presses Play or Stop. Each control's event
 * handler copies its value into a private field, and read-only properties expose those fields to
 * the WAVEGEN poller, which reads them on every poll. The period is kept in milliseconds and is
 * derived non-linearly from the frequency slider, with the equivalent Hz shown in label1.
 */
using PlatformCommon;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WAVEGEN
{
    [DesignTimeVisible(false)]
    public class Options : UserControl
    {
        /// <summary>
        /// Period in milliseconds. The default of 31 equals the slider minimum, which shows as
        /// 32.26Hz.
        /// </summary>
        private double period = 31;
        /// <summary>
        /// Ranges from 1 to 100, the same range as trackBar2, and starts at the slider's initial
        /// value.
        /// </summary>
        private int mMagnitude = 50;
        /// <summary>
        /// Index into the combo list, 0 Sine through 4 Sawtooth Down. The poller casts it straight
        /// to SignalGenerator.EffectType, so the list order has to line up with that enum.
        /// </summary>
        private int mSignalType;
        /// <summary>
        /// Set by Play and cleared by Stop. While it is false the poller drives no channel and
        /// reports off track.
        /// </summary>
        private bool mPlaying;
        private bool mOutputPitch;
        private bool mOutputRoll;
        private bool mOutputVertical;
        private bool mOutputLongitudinal;
        private bool mOutputLateral;
        private bool mOutputVerticalRate;
        private bool mOutputYaw;
        private bool mOutputVerticalPosition;

        private IContainer components = null;
        private Button button2;
        private Button button1;
        private CheckBox checkBox3;
        private CheckBox checkBox2;
        private Label label3;
        private ComboBox comboBox1;
        private TrackBar trackBar2;
        private CheckBox checkBox1;
        private TrackBar trackBar1;
        private CheckBox checkBox4;
        private CheckBox checkBox5;
        private Label label1;
        private Label label2;
        private CheckBox checkBox6;
        private CheckBox checkBox7;
        private CheckBox checkBox8;

        public double Period
        {
            get
            {
                return period;
            }
        }

        public int Magnitude
        {
            get
            {
                return mMagnitude;
            }
        }

        public int SignalType
        {
            get
            {
                return mSignalType;
            }
        }

        public bool IsPlaying
        {
            get
            {
                return mPlaying;
            }
        }

        public bool OutputPitch
        {
            get { return mOutputPitch; }
        }

        public bool OutputRoll
        {
            get { return mOutputRoll; }
        }

        public bool OutputVertical
        {
            get { return mOutputVertical; }
        }

        public bool OutputLongitudinal
        {
            get { return mOutputLongitudinal; }
        }

        public bool OutputLateral
        {
            get { return mOutputLateral; }
        }

        public bool OutputVerticalRate
        {
            get { return mOutputVerticalRate; }
        }

        public bool OutputVerticalPosition
        {
            get { return mOutputVerticalPosition; }
        }

        public bool OutputYaw
        {
            get { return mOutputYaw; }
        }

        /// <summary>
        /// Uses Invoke so that it can be called from a non-UI thread. The call blocks until label1
        /// changes and throws if the control's handle has not been created. It overwrites the same
        /// label that shows the frequency.
        /// </summary>
        public void SetDebugStr(string msg)
        {
            this.Invoke((MethodInvoker)delegate
            {
                label1.Text = msg;
            });
        }

        public Options()
        {
            InitializeComponent();

            // Setting the index fires SelectedIndexChanged, which sets mSignalType to 0.
            // updateFrequency then replaces the default period with the scaled slider value and
            // fills in the label.
            comboBox1.SelectedIndex = 0;
            updateFrequency();
        }

        private void trackBar2_Scroll(object sender, EventArgs e)
        {
            mMagnitude = trackBar2.Value;
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            mSignalType = comboBox1.SelectedIndex;
        }

        private void trackBar1_ValueChanged(object sender, EventArgs e)
        {
            period = trackBar1.Value;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            mPlaying = true;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            mPlaying = false;
        }

        private void Config_Load(object sender, EventArgs e)
        {

        }

        private void checkBox5_CheckedChanged(object sender, EventArgs e)
        {
            mOutputYaw = checkBox5.Checked;
        }

        /// <summary>
        /// Measures the slider's distance from Maximum, so the mapping runs in reverse, and passes
        /// it with the full range to Filter.NonLinearScale. Minimum (31) is added back to give the
        /// period in ms. The label shows 1000 / period; for example, a period of 100 shows 10.00Hz.
        /// </summary>
        private void updateFrequency()
        {
            period = Filter.NonLinearScale(Math.Abs(trackBar1.Maximum - trackBar1.Value), Math.Abs(trackBar1.Maximum - trackBar1.Minimum), -47, 0, 0) + trackBar1.Minimum;
            label1.Text = "Frequency: " + ((1000 / period)).ToString("0.00") + "Hz";
        }

        /// <summary>
        /// Only Scroll is wired on trackBar1, so setting its Value from code does not change the
        /// period or the label.
        /// </summary>
        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            updateFrequency();
        }

        /// <summary>
        /// Both Scroll and ValueChanged store the magnitude, so changes from code land as well as
        /// changes made by the user.
        /// </summary>
        private void trackBar2_ValueChanged(object sender, EventArgs e)
        {
            mMagnitude = trackBar2.Value;
        }

        /// <summary>
        /// Each check-box handler copies Checked into one flag: 1 Pitch, 2 Roll, 3 Vertical Accel,
        /// 4 Vertical Rate, 5 Yaw, 6 Vertical Position, 7 Longitudinal Accel, 8 Lateral Accel. All
        /// start unchecked, so no channel is driven until one is ticked.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            mOutputPitch = checkBox1.Checked;
        }

        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            mOutputRoll = checkBox2.Checked;
        }

        private void checkBox3_CheckedChanged(object sender, EventArgs e)
        {
            mOutputVertical = checkBox3.Checked;
        }

        private void checkBox4_CheckedChanged(object sender, EventArgs e)
        {
            mOutputVerticalRate = checkBox4.Checked;
        }

        private void checkBox6_CheckedChanged(object sender, EventArgs e)
        {
            mOutputVerticalPosition = checkBox6.Checked;
        }

        private void checkBox7_CheckedChanged(object sender, EventArgs e)
        {
            mOutputLongitudinal = checkBox7.Checked;
        }

        private void checkBox8_CheckedChanged(object sender, EventArgs e)
        {
            mOutputLateral = checkBox8.Checked;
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
        /// trackBar1 sets the period range from 31 to 10000 ms, and trackBar2 sets the magnitude
        /// range from 1 to 100. BeginInit and EndInit bracket the track bars so their range and
        /// value are applied together.
        /// </summary>
        private void InitializeComponent()
        {
            this.button2 = new Button();
            this.button1 = new Button();
            this.checkBox3 = new CheckBox();
            this.checkBox2 = new CheckBox();
            this.label3 = new Label();
            this.comboBox1 = new ComboBox();
            this.trackBar2 = new TrackBar();
            this.checkBox1 = new CheckBox();
            this.trackBar1 = new TrackBar();
            this.checkBox4 = new CheckBox();
            this.checkBox5 = new CheckBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.checkBox6 = new CheckBox();
            this.checkBox7 = new CheckBox();
            this.checkBox8 = new CheckBox();
            ((ISupportInitialize)(this.trackBar2)).BeginInit();
            ((ISupportInitialize)(this.trackBar1)).BeginInit();
            this.SuspendLayout();
            // 
            // button2
            // 
            this.button2.Location = new Point(389, 151);
            this.button2.Name = "button2";
            this.button2.Size = new Size(88, 26);
            this.button2.TabIndex = 20;
            this.button2.Text = "Stop";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.Location = new Point(295, 151);
            this.button1.Name = "button1";
            this.button1.Size = new Size(88, 26);
            this.button1.TabIndex = 19;
            this.button1.Text = "Play";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // checkBox3
            // 
            this.checkBox3.AutoSize = true;
            this.checkBox3.Location = new Point(267, 72);
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.Size = new Size(91, 17);
            this.checkBox3.TabIndex = 18;
            this.checkBox3.Text = "Vertical Accel";
            this.checkBox3.UseVisualStyleBackColor = true;
            this.checkBox3.CheckedChanged += new EventHandler(this.checkBox3_CheckedChanged);
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new Point(267, 26);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new Size(44, 17);
            this.checkBox2.TabIndex = 17;
            this.checkBox2.Text = "Roll";
            this.checkBox2.UseVisualStyleBackColor = true;
            this.checkBox2.CheckedChanged += new EventHandler(this.checkBox2_CheckedChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(3, 0);
            this.label3.Name = "label3";
            this.label3.Size = new Size(63, 13);
            this.label3.TabIndex = 16;
            this.label3.Text = "Signal Type";
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "Sine",
            "Square",
            "Triangle",
            "Sawtooth Up",
            "Sawtooth Down"});
            this.comboBox1.Location = new Point(6, 16);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(148, 21);
            this.comboBox1.TabIndex = 15;
            this.comboBox1.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // trackBar2
            // 
            this.trackBar2.Location = new Point(14, 111);
            this.trackBar2.Maximum = 100;
            this.trackBar2.Minimum = 1;
            this.trackBar2.Name = "trackBar2";
            this.trackBar2.Size = new Size(218, 45);
            this.trackBar2.TabIndex = 14;
            this.trackBar2.TickFrequency = 10;
            this.trackBar2.Value = 50;
            this.trackBar2.Scroll += new EventHandler(this.trackBar2_Scroll);
            this.trackBar2.ValueChanged += new EventHandler(this.trackBar2_ValueChanged);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(267, 3);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(50, 17);
            this.checkBox1.TabIndex = 13;
            this.checkBox1.Text = "Pitch";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new EventHandler(this.checkBox1_CheckedChanged);
            // 
            // trackBar1
            // 
            this.trackBar1.LargeChange = 100;
            this.trackBar1.Location = new Point(6, 58);
            this.trackBar1.Maximum = 10000;
            this.trackBar1.Minimum = 31;
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.Size = new Size(226, 45);
            this.trackBar1.TabIndex = 12;
            this.trackBar1.TickFrequency = 1000;
            this.trackBar1.Value = 31;
            this.trackBar1.Scroll += new EventHandler(this.trackBar1_Scroll);
            // 
            // checkBox4
            // 
            this.checkBox4.AutoSize = true;
            this.checkBox4.Location = new Point(267, 95);
            this.checkBox4.Name = "checkBox4";
            this.checkBox4.Size = new Size(87, 17);
            this.checkBox4.TabIndex = 21;
            this.checkBox4.Text = "Vertical Rate";
            this.checkBox4.UseVisualStyleBackColor = true;
            this.checkBox4.CheckedChanged += new EventHandler(this.checkBox4_CheckedChanged);
            // 
            // checkBox5
            // 
            this.checkBox5.AutoSize = true;
            this.checkBox5.Location = new Point(267, 49);
            this.checkBox5.Name = "checkBox5";
            this.checkBox5.Size = new Size(47, 17);
            this.checkBox5.TabIndex = 22;
            this.checkBox5.Text = "Yaw";
            this.checkBox5.UseVisualStyleBackColor = true;
            this.checkBox5.CheckedChanged += new EventHandler(this.checkBox5_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(3, 40);
            this.label1.Name = "label1";
            this.label1.Size = new Size(57, 13);
            this.label1.TabIndex = 23;
            this.label1.Text = "Frequency";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(3, 95);
            this.label2.Name = "label2";
            this.label2.Size = new Size(57, 13);
            this.label2.TabIndex = 24;
            this.label2.Text = "Magnitude";
            // 
            // checkBox6
            // 
            this.checkBox6.AutoSize = true;
            this.checkBox6.Location = new Point(267, 118);
            this.checkBox6.Name = "checkBox6";
            this.checkBox6.Size = new Size(101, 17);
            this.checkBox6.TabIndex = 25;
            this.checkBox6.Text = "Vertical Position";
            this.checkBox6.UseVisualStyleBackColor = true;
            this.checkBox6.CheckedChanged += new EventHandler(this.checkBox6_CheckedChanged);
            // 
            // checkBox7
            // 
            this.checkBox7.AutoSize = true;
            this.checkBox7.Location = new Point(364, 3);
            this.checkBox7.Name = "checkBox7";
            this.checkBox7.Size = new Size(113, 17);
            this.checkBox7.TabIndex = 26;
            this.checkBox7.Text = "Longitudinal Accel";
            this.checkBox7.UseVisualStyleBackColor = true;
            this.checkBox7.CheckedChanged += new EventHandler(this.checkBox7_CheckedChanged);
            // 
            // checkBox8
            // 
            this.checkBox8.AutoSize = true;
            this.checkBox8.Location = new Point(364, 26);
            this.checkBox8.Name = "checkBox8";
            this.checkBox8.Size = new Size(88, 17);
            this.checkBox8.TabIndex = 27;
            this.checkBox8.Text = "Lateral Accel";
            this.checkBox8.UseVisualStyleBackColor = true;
            this.checkBox8.CheckedChanged += new EventHandler(this.checkBox8_CheckedChanged);
            // 
            // Options
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Controls.Add(this.checkBox8);
            this.Controls.Add(this.checkBox7);
            this.Controls.Add(this.checkBox6);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.checkBox5);
            this.Controls.Add(this.checkBox4);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.checkBox3);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.trackBar2);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.trackBar1);
            this.Name = "Options";
            this.Size = new Size(485, 196);
            this.Load += new EventHandler(this.Config_Load);
            ((ISupportInitialize)(this.trackBar2)).EndInit();
            ((ISupportInitialize)(this.trackBar1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
