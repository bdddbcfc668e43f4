namespace Platforms.Base.TurnBox.Pages
{
    partial class pageMonitor
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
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
            this.components = new System.ComponentModel.Container();
            this.labelDescription = new System.Windows.Forms.Label();
            this.flowCharts = new System.Windows.Forms.FlowLayoutPanel();
            this.timerGUI = new System.Windows.Forms.Timer(this.components);
            this.trackTime = new System.Windows.Forms.TrackBar();
            this.labelTime = new System.Windows.Forms.Label();
            this.buttonRecordStop = new System.Windows.Forms.Button();
            this.timerRescale = new System.Windows.Forms.Timer(this.components);
            this.splitContainer1 = new PlatformCommon.Controls.SplitContainerEx();
            this.label1 = new System.Windows.Forms.Label();
            this.treeCategory = new System.Windows.Forms.TreeView();
            this.timerNodeHeight = new System.Windows.Forms.Timer(this.components);
            this.timerStopOnDisable = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.trackTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelDescription
            // 
            this.labelDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDescription.Location = new System.Drawing.Point(13, 0);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(500, 40);
            this.labelDescription.TabIndex = 16;
            this.labelDescription.Tag = ".";
            this.labelDescription.Text = "Data Monitor";
            this.labelDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // flowCharts
            // 
            this.flowCharts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowCharts.AutoScroll = true;
            this.flowCharts.BackColor = System.Drawing.Color.Transparent;
            this.flowCharts.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowCharts.Location = new System.Drawing.Point(0, 16);
            this.flowCharts.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.flowCharts.Name = "flowCharts";
            this.flowCharts.Size = new System.Drawing.Size(443, 266);
            this.flowCharts.TabIndex = 15;
            this.flowCharts.WrapContents = false;
            this.flowCharts.Resize += new System.EventHandler(this.flowCharts_Resize);
            // 
            // timerGUI
            // 
            this.timerGUI.Enabled = true;
            this.timerGUI.Interval = 16;
            this.timerGUI.Tick += new System.EventHandler(this.timerGUI_Tick);
            // 
            // trackTime
            // 
            this.trackTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trackTime.LargeChange = 100;
            this.trackTime.Location = new System.Drawing.Point(94, 331);
            this.trackTime.Maximum = 1000;
            this.trackTime.Minimum = 200;
            this.trackTime.Name = "trackTime";
            this.trackTime.Size = new System.Drawing.Size(404, 45);
            this.trackTime.SmallChange = 10;
            this.trackTime.TabIndex = 20;
            this.trackTime.TickFrequency = 100;
            this.trackTime.Value = 200;
            this.trackTime.Scroll += new System.EventHandler(this.trackTime_Scroll);
            this.trackTime.ValueChanged += new System.EventHandler(this.trackTime_ValueChanged);
            // 
            // labelTime
            // 
            this.labelTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelTime.AutoSize = true;
            this.labelTime.Location = new System.Drawing.Point(10, 338);
            this.labelTime.Name = "labelTime";
            this.labelTime.Size = new System.Drawing.Size(78, 13);
            this.labelTime.TabIndex = 21;
            this.labelTime.Text = "TimeSpan: 10s";
            // 
            // buttonRecordStop
            // 
            this.buttonRecordStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRecordStop.Location = new System.Drawing.Point(504, 331);
            this.buttonRecordStop.Name = "buttonRecordStop";
            this.buttonRecordStop.Size = new System.Drawing.Size(86, 26);
            this.buttonRecordStop.TabIndex = 23;
            this.buttonRecordStop.Text = "Pause";
            this.buttonRecordStop.UseVisualStyleBackColor = true;
            this.buttonRecordStop.Click += new System.EventHandler(this.buttonRecordStop_Click);
            // 
            // timerRescale
            // 
            this.timerRescale.Tick += new System.EventHandler(this.timerRescale_Tick);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(13, 43);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.label1);
            this.splitContainer1.Panel1.Controls.Add(this.treeCategory);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.flowCharts);
            this.splitContainer1.Size = new System.Drawing.Size(577, 282);
            this.splitContainer1.SplitterBorderWidth = 0;
            this.splitContainer1.SplitterColor = System.Drawing.SystemColors.ControlDark;
            this.splitContainer1.SplitterDisabled = false;
            this.splitContainer1.SplitterDistance = 130;
            this.splitContainer1.SplitterMargin = new System.Windows.Forms.Padding(0, 10, 0, 10);
            this.splitContainer1.TabIndex = 24;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(-3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(49, 13);
            this.label1.TabIndex = 15;
            this.label1.Text = "Category";
            // 
            // treeCategory
            // 
            this.treeCategory.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeCategory.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.treeCategory.FullRowSelect = true;
            this.treeCategory.HideSelection = false;
            this.treeCategory.HotTracking = true;
            this.treeCategory.ItemHeight = 44;
            this.treeCategory.Location = new System.Drawing.Point(0, 16);
            this.treeCategory.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.treeCategory.Name = "treeCategory";
            this.treeCategory.ShowLines = false;
            this.treeCategory.ShowPlusMinus = false;
            this.treeCategory.ShowRootLines = false;
            this.treeCategory.Size = new System.Drawing.Size(130, 266);
            this.treeCategory.TabIndex = 14;
            this.treeCategory.Tag = ".";
            this.treeCategory.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeCategory_AfterSelect);
            this.treeCategory.Resize += new System.EventHandler(this.treeCategory_Resize);
            // 
            // timerNodeHeight
            // 
            this.timerNodeHeight.Tick += new System.EventHandler(this.timerNodeHeight_Tick);
            // 
            // timerStopOnDisable
            // 
            this.timerStopOnDisable.Enabled = true;
            this.timerStopOnDisable.Tick += new System.EventHandler(this.timerStopOnDisable_Tick);
            // 
            // pageMonitor
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.buttonRecordStop);
            this.Controls.Add(this.labelTime);
            this.Controls.Add(this.trackTime);
            this.Controls.Add(this.labelDescription);
            this.Name = "pageMonitor";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.Size = new System.Drawing.Size(603, 370);
            this.Load += new System.EventHandler(this.pageMonitor_Load);
            this.EnabledChanged += new System.EventHandler(this.pageMonitor_EnabledChanged);
            ((System.ComponentModel.ISupportInitialize)(this.trackTime)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.FlowLayoutPanel flowCharts;
        private System.Windows.Forms.Timer timerGUI;
        private System.Windows.Forms.TrackBar trackTime;
        private System.Windows.Forms.Label labelTime;
        private System.Windows.Forms.Button buttonRecordStop;
        private System.Windows.Forms.Timer timerRescale;
        private System.Windows.Forms.TreeView treeCategory;
        private System.Windows.Forms.Timer timerNodeHeight;
        private System.Windows.Forms.Timer timerStopOnDisable;
        private PlatformCommon.Controls.SplitContainerEx splitContainer1;
        private System.Windows.Forms.Label label1;
    }
}
