using System.ComponentModel;

namespace XLoader.RoomSchedules
{
    partial class ScheduleSheets
    {
        private IContainer components = null;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox cbParameter;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btCreate;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lbSheetStart;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ScheduleSheets));
            label6 = new System.Windows.Forms.Label();
            cbParameter = new System.Windows.Forms.ComboBox();
            btCancel = new System.Windows.Forms.Button();
            btCreate = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            lbSheetStart = new System.Windows.Forms.Label();
            base.SuspendLayout();
            label6.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(161, 12);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(140, 13);
            label6.TabIndex = 24;
            label6.Text = "Schedules filter by value on:";
            cbParameter.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            cbParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cbParameter.FormattingEnabled = true;
            cbParameter.Location = new System.Drawing.Point(164, 35);
            cbParameter.Name = "cbParameter";
            cbParameter.Size = new System.Drawing.Size(263, 21);
            cbParameter.TabIndex = 23;
            btCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            btCancel.Location = new System.Drawing.Point(357, 83);
            btCancel.Name = "btCancel";
            btCancel.Size = new System.Drawing.Size(70, 23);
            btCancel.TabIndex = 29;
            btCancel.Text = "Close";
            btCancel.UseVisualStyleBackColor = true;
            btCancel.Click += new System.EventHandler(btCancel_Click);
            btCreate.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            btCreate.Location = new System.Drawing.Point(281, 83);
            btCreate.Name = "btCreate";
            btCreate.Size = new System.Drawing.Size(70, 23);
            btCreate.TabIndex = 30;
            btCreate.Text = "Create";
            btCreate.UseVisualStyleBackColor = true;
            btCreate.Click += new System.EventHandler(btCreate_Click);
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 12);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(119, 13);
            label1.TabIndex = 31;
            label1.Text = "Sheet numbers start on:";
            lbSheetStart.AutoSize = true;
            lbSheetStart.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lbSheetStart.Location = new System.Drawing.Point(12, 38);
            lbSheetStart.Name = "lbSheetStart";
            lbSheetStart.Size = new System.Drawing.Size(11, 13);
            lbSheetStart.TabIndex = 32;
            lbSheetStart.Text = "-";
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(439, 118);
            base.Controls.Add(lbSheetStart);
            base.Controls.Add(label1);
            base.Controls.Add(btCreate);
            base.Controls.Add(btCancel);
            base.Controls.Add(label6);
            base.Controls.Add(cbParameter);
            base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "ScheduleSheets";
            Text = "Create Schedule Sheets";
            base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(ScheduleSheets_FormClosing);
            base.Load += new System.EventHandler(ScheduleSheets_Load);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
