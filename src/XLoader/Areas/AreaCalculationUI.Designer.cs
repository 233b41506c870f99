#pragma warning disable CA1416 // Validate platform compatibility

namespace XLoader.Areas
{
    partial class AreaCalculationUI
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AreaCalculationUI));
            cmbAreaSchedules = new System.Windows.Forms.ComboBox();
            label1 = new System.Windows.Forms.Label();
            chkFilled = new System.Windows.Forms.CheckBox();
            chkLinks = new System.Windows.Forms.CheckBox();
            btRun = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // cmbAreaSchedules
            // 
            cmbAreaSchedules.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            cmbAreaSchedules.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbAreaSchedules.FormattingEnabled = true;
            cmbAreaSchedules.Location = new System.Drawing.Point(12, 41);
            cmbAreaSchedules.Name = "cmbAreaSchedules";
            cmbAreaSchedules.Size = new System.Drawing.Size(310, 21);
            cmbAreaSchedules.TabIndex = 0;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 19);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(77, 13);
            label1.TabIndex = 1;
            label1.Text = "Area Schedule";
            // 
            // chkFilled
            // 
            chkFilled.AutoSize = true;
            chkFilled.Location = new System.Drawing.Point(11, 70);
            chkFilled.Name = "chkFilled";
            chkFilled.Size = new System.Drawing.Size(136, 17);
            chkFilled.TabIndex = 2;
            chkFilled.Text = "Consider Filled Regions";
            chkFilled.UseVisualStyleBackColor = true;
            // 
            // chkLinks
            // 
            chkLinks.AutoSize = true;
            chkLinks.Location = new System.Drawing.Point(11, 94);
            chkLinks.Name = "chkLinks";
            chkLinks.Size = new System.Drawing.Size(132, 17);
            chkLinks.TabIndex = 2;
            chkLinks.Text = "Include Linked Rooms";
            chkLinks.UseVisualStyleBackColor = true;
            // 
            // btRun
            // 
            btRun.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btRun.Location = new System.Drawing.Point(248, 127);
            btRun.Name = "btRun";
            btRun.Size = new System.Drawing.Size(75, 23);
            btRun.TabIndex = 3;
            btRun.Text = "Run";
            btRun.UseVisualStyleBackColor = true;
            btRun.Click += btRun_Click;
            // 
            // AreaCalculationUI
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(335, 162);
            Controls.Add(btRun);
            Controls.Add(chkLinks);
            Controls.Add(chkFilled);
            Controls.Add(label1);
            Controls.Add(cmbAreaSchedules);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AreaCalculationUI";
            Text = "NS3940 Bolig";
            FormClosing += AreaCalculationUI_FormClosing;
            Load += AreaCalculationUI_Load;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ComboBox cmbAreaSchedules;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkFilled;
        private System.Windows.Forms.CheckBox chkLinks;
        private System.Windows.Forms.Button btRun;
    }
}
