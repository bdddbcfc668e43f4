namespace GoPro
{
    partial class Options
    {

        //UserControl overrides dispose to clean up the component list.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //Required by the Windows Form Designer
        private System.ComponentModel.IContainer components = null;

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            trackBar1 = new System.Windows.Forms.TrackBar();
            label1 = new System.Windows.Forms.Label();
            labelFile = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            timerGUI = new System.Windows.Forms.Timer(components);
            labelTime = new System.Windows.Forms.Label();
            labelGoProPosition = new System.Windows.Forms.Label();
            numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            label2 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            buttonOpen = new System.Windows.Forms.Button();
            button1 = new System.Windows.Forms.Button();
            label5 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)trackBar1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDown1).BeginInit();
            SuspendLayout();
            // 
            // trackBar1
            // 
            trackBar1.Enabled = false;
            trackBar1.LargeChange = 1000;
            trackBar1.Location = new System.Drawing.Point(6, 93);
            trackBar1.Maximum = 10000;
            trackBar1.Name = "trackBar1";
            trackBar1.Size = new System.Drawing.Size(351, 45);
            trackBar1.SmallChange = 100;
            trackBar1.TabIndex = 12;
            trackBar1.TickFrequency = 1000;
            trackBar1.Scroll += new System.EventHandler(trackBar1_Scroll);
            trackBar1.MouseDown += new System.Windows.Forms.MouseEventHandler(trackBar1_MouseDown);
            trackBar1.MouseUp += new System.Windows.Forms.MouseEventHandler(trackBar1_MouseUp);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(3, 77);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(44, 13);
            label1.TabIndex = 23;
            label1.Text = "Position";
            // 
            // labelFile
            // 
            labelFile.Location = new System.Drawing.Point(97, 3);
            labelFile.Name = "labelFile";
            labelFile.Size = new System.Drawing.Size(28, 15);
            labelFile.TabIndex = 26;
            labelFile.Text = "File:";
            labelFile.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label3
            // 
            label3.AutoEllipsis = true;
            label3.Location = new System.Drawing.Point(120, 3);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(237, 39);
            label3.TabIndex = 27;
            label3.Text = "null";
            // 
            // timerGUI
            // 
            timerGUI.Enabled = true;
            timerGUI.Tick += new System.EventHandler(timerGUI_Tick);
            // 
            // labelTime
            // 
            labelTime.Location = new System.Drawing.Point(135, 77);
            labelTime.Name = "labelTime";
            labelTime.Size = new System.Drawing.Size(222, 13);
            labelTime.TabIndex = 28;
            labelTime.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelGoProPosition
            // 
            labelGoProPosition.AutoSize = true;
            labelGoProPosition.Location = new System.Drawing.Point(3, 53);
            labelGoProPosition.Name = "labelGoProPosition";
            labelGoProPosition.Size = new System.Drawing.Size(94, 13);
            labelGoProPosition.TabIndex = 29;
            labelGoProPosition.Text = "GoProPositon: null";
            // 
            // numericUpDown1
            // 
            numericUpDown1.DecimalPlaces = 1;
            numericUpDown1.Enabled = false;
            numericUpDown1.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            numericUpDown1.Location = new System.Drawing.Point(83, 132);
            numericUpDown1.Minimum = new decimal(new int[] { 100, 0, 0, -2147483648 });
            numericUpDown1.Name = "numericUpDown1";
            numericUpDown1.Size = new System.Drawing.Size(52, 20);
            numericUpDown1.TabIndex = 30;
            numericUpDown1.ValueChanged += new System.EventHandler(numericUpDown1_ValueChanged);
            // 
            // label2
            // 
            label2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            label2.Location = new System.Drawing.Point(3, 134);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(74, 17);
            label2.TabIndex = 31;
            label2.Text = "Sync Offset:";
            label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(141, 134);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(49, 13);
            label4.TabIndex = 32;
            label4.Text = "Seconds";
            // 
            // buttonOpen
            // 
            buttonOpen.Location = new System.Drawing.Point(3, 3);
            buttonOpen.Name = "buttonOpen";
            buttonOpen.Size = new System.Drawing.Size(88, 26);
            buttonOpen.TabIndex = 25;
            buttonOpen.Text = "Open...";
            buttonOpen.UseVisualStyleBackColor = true;
            buttonOpen.Click += new System.EventHandler(buttonOpen_Click);
            // 
            // button1
            // 
            button1.Enabled = false;
            button1.Location = new System.Drawing.Point(271, 132);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(86, 26);
            button1.TabIndex = 33;
            button1.Text = "Editor...";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new System.EventHandler(button1_Click_1);
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(3, 40);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(89, 13);
            label5.TabIndex = 34;
            label5.Text = "GoProStatus: null";
            // 
            // Options
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            Controls.Add(label5);
            Controls.Add(button1);
            Controls.Add(label4);
            Controls.Add(label2);
            Controls.Add(numericUpDown1);
            Controls.Add(labelGoProPosition);
            Controls.Add(labelTime);
            Controls.Add(label3);
            Controls.Add(labelFile);
            Controls.Add(buttonOpen);
            Controls.Add(label1);
            Controls.Add(trackBar1);
            Name = "Options";
            Size = new System.Drawing.Size(407, 196);
            Load += new System.EventHandler(Config_Load);
            ((System.ComponentModel.ISupportInitialize)trackBar1).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDown1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
        private System.Windows.Forms.TrackBar trackBar1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelFile;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Timer timerGUI;
        private System.Windows.Forms.Label labelTime;
        private System.Windows.Forms.Label labelGoProPosition;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button buttonOpen;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label5;
    }
}
