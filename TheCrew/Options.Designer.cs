namespace TheCrew
{
    partial class Options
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

        #region Component Designer generated code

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
            this.button1.Text = "Auto Configure...";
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

        #endregion

        private System.Windows.Forms.CheckBox checkPatch;
        private System.Windows.Forms.Button button1;
    }
}
