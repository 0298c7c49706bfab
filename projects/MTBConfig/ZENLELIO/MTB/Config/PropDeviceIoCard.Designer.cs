namespace ZENLELIO.MTB.Config {
    partial class PropDeviceIoCard {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.chckBox_UseResync = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.ColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnPulseLength = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnPulseLengthPixel = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.ColumnSpacing = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnSpacingType = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.ColumnPosFirstPixel = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupBoxBase.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxBase
            // 
            this.groupBoxBase.Controls.Add(this.groupBox1);
            this.groupBoxBase.Controls.Add(this.chckBox_UseResync);
            this.groupBoxBase.Controls.SetChildIndex(this.chckBox_UseResync, 0);
            this.groupBoxBase.Controls.SetChildIndex(this.groupBox1, 0);
            // 
            // chckBox_UseResync
            // 
            this.chckBox_UseResync.AutoSize = true;
            this.chckBox_UseResync.Checked = true;
            this.chckBox_UseResync.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chckBox_UseResync.Location = new System.Drawing.Point(24, 62);
            this.chckBox_UseResync.Name = "chckBox_UseResync";
            this.chckBox_UseResync.Size = new System.Drawing.Size(86, 17);
            this.chckBox_UseResync.TabIndex = 4;
            this.chckBox_UseResync.Text = "Use ReSync";
            this.chckBox_UseResync.UseVisualStyleBackColor = true;
            this.chckBox_UseResync.CheckedChanged += new System.EventHandler(this.chckBox_UseResync_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.dataGridView1);
            this.groupBox1.Location = new System.Drawing.Point(24, 85);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(649, 318);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Realtime Trigger";
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnName,
            this.ColumnPulseLength,
            this.ColumnPulseLengthPixel,
            this.ColumnSpacing,
            this.ColumnSpacingType,
            this.ColumnPosFirstPixel});
            this.dataGridView1.Location = new System.Drawing.Point(6, 19);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(637, 293);
            this.dataGridView1.TabIndex = 0;
            // 
            // ColumnName
            // 
            this.ColumnName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ColumnName.HeaderText = "Name";
            this.ColumnName.Name = "ColumnName";
            this.ColumnName.ReadOnly = true;
            this.ColumnName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnPulseLength
            // 
            this.ColumnPulseLength.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ColumnPulseLength.HeaderText = "Pulse Length";
            this.ColumnPulseLength.Name = "ColumnPulseLength";
            this.ColumnPulseLength.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnPulseLength.Width = 75;
            // 
            // ColumnPulseLengthPixel
            // 
            this.ColumnPulseLengthPixel.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ColumnPulseLengthPixel.HeaderText = "Pulse Length Type";
            this.ColumnPulseLengthPixel.Items.AddRange(new object[] {
            "Pixel",
            "Seconds"});
            this.ColumnPulseLengthPixel.Name = "ColumnPulseLengthPixel";
            this.ColumnPulseLengthPixel.Width = 92;
            // 
            // ColumnSpacing
            // 
            this.ColumnSpacing.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ColumnSpacing.HeaderText = "Spacing";
            this.ColumnSpacing.Name = "ColumnSpacing";
            this.ColumnSpacing.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnSpacing.Width = 52;
            // 
            // ColumnSpacingType
            // 
            this.ColumnSpacingType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ColumnSpacingType.HeaderText = "Spacing Type";
            this.ColumnSpacingType.Items.AddRange(new object[] {
            "Pixel",
            "Seconds"});
            this.ColumnSpacingType.Name = "ColumnSpacingType";
            this.ColumnSpacingType.Width = 71;
            // 
            // ColumnPosFirstPixel
            // 
            this.ColumnPosFirstPixel.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.ColumnPosFirstPixel.HeaderText = "Position To First Pixel";
            this.ColumnPosFirstPixel.Name = "ColumnPosFirstPixel";
            this.ColumnPosFirstPixel.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnPosFirstPixel.Width = 82;
            // 
            // PropDeviceIoCard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "PropDeviceIoCard";
            this.groupBoxBase.ResumeLayout(false);
            this.groupBoxBase.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.CheckBox chckBox_UseResync;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnPulseLength;
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnPulseLengthPixel;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnSpacing;
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnSpacingType;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnPosFirstPixel;
    }
}
