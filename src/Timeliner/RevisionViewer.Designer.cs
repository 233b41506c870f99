namespace Timeliner
{
    partial class RevisionViewer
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.buttonClose = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.checkBoxIssued = new System.Windows.Forms.CheckBox();
            this.Month = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.radioButtonbyDate = new System.Windows.Forms.RadioButton();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.radioButtonBySheet = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.Month.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.Location = new System.Drawing.Point(673, 471);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dataGridView1.Location = new System.Drawing.Point(3, 3);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dataGridView1.Size = new System.Drawing.Size(717, 421);
            this.dataGridView1.TabIndex = 8;
            this.dataGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellContentClick);
            this.dataGridView1.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView1_CellMouseDown);
            this.dataGridView1.CurrentCellDirtyStateChanged += new System.EventHandler(this.dataGridView1_CurrentCellDirtyStateChanged);
            this.dataGridView1.SelectionChanged += new System.EventHandler(this.dataGridView1_SelectionChanged);
            // 
            // checkBoxIssued
            // 
            this.checkBoxIssued.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxIssued.AutoSize = true;
            this.checkBoxIssued.Location = new System.Drawing.Point(24, 477);
            this.checkBoxIssued.Name = "checkBoxIssued";
            this.checkBoxIssued.Size = new System.Drawing.Size(82, 17);
            this.checkBoxIssued.TabIndex = 9;
            this.checkBoxIssued.Text = "Hide Issued";
            this.checkBoxIssued.UseVisualStyleBackColor = true;
            this.checkBoxIssued.CheckedChanged += new System.EventHandler(this.checkBoxIssued_CheckedChanged);
            // 
            // Month
            // 
            this.Month.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Month.Controls.Add(this.tabPage1);
            this.Month.Controls.Add(this.tabPage2);
            this.Month.Location = new System.Drawing.Point(17, 12);
            this.Month.Name = "Month";
            this.Month.SelectedIndex = 0;
            this.Month.Size = new System.Drawing.Size(731, 453);
            this.Month.TabIndex = 14;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.dataGridView1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(723, 427);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Grid";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.radioButtonbyDate);
            this.tabPage2.Controls.Add(this.treeView1);
            this.tabPage2.Controls.Add(this.radioButtonBySheet);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(723, 427);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Tree";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // radioButtonbyDate
            // 
            this.radioButtonbyDate.AutoSize = true;
            this.radioButtonbyDate.Location = new System.Drawing.Point(83, 6);
            this.radioButtonbyDate.Name = "radioButtonbyDate";
            this.radioButtonbyDate.Size = new System.Drawing.Size(62, 17);
            this.radioButtonbyDate.TabIndex = 1;
            this.radioButtonbyDate.TabStop = true;
            this.radioButtonbyDate.Text = "by Date";
            this.radioButtonbyDate.UseVisualStyleBackColor = true;
            this.radioButtonbyDate.Visible = false;
            // 
            // treeView1
            // 
            this.treeView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeView1.Location = new System.Drawing.Point(3, 29);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(714, 392);
            this.treeView1.TabIndex = 0;
            // 
            // radioButtonBySheet
            // 
            this.radioButtonBySheet.AutoSize = true;
            this.radioButtonBySheet.Location = new System.Drawing.Point(10, 6);
            this.radioButtonBySheet.Name = "radioButtonBySheet";
            this.radioButtonBySheet.Size = new System.Drawing.Size(67, 17);
            this.radioButtonBySheet.TabIndex = 0;
            this.radioButtonBySheet.TabStop = true;
            this.radioButtonBySheet.Text = "by Sheet";
            this.radioButtonBySheet.UseVisualStyleBackColor = true;
            this.radioButtonBySheet.Visible = false;
            // 
            // RevisionViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(760, 506);
            this.Controls.Add(this.Month);
            this.Controls.Add(this.checkBoxIssued);
            this.Controls.Add(this.buttonClose);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RevisionViewer";
            this.Text = "Revisions";
            this.Activated += new System.EventHandler(this.RevisionViewer_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RevisionViewer_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RevisionViewer_FormClosed);
            this.Load += new System.EventHandler(this.RevisionViewer_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.Month.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.CheckBox checkBoxIssued;
        private System.Windows.Forms.TabControl Month;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.RadioButton radioButtonbyDate;
        private System.Windows.Forms.RadioButton radioButtonBySheet;
    }
}
