namespace ZENLELIO.MTB.Config
{
	partial class PropDeviceLasermodulV
	{
		#region Component Designer generated code

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.CheckBox checkBoxDiode440;
		private System.Windows.Forms.CheckBox checkBoxDiode405;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(System.Boolean disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.checkBoxDiode405 = new System.Windows.Forms.CheckBox();
			this.checkBoxDiode440 = new System.Windows.Forms.CheckBox();
			this.groupBoxBase.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxBase
			// 
			this.groupBoxBase.Controls.Add(this.checkBoxDiode440);
			this.groupBoxBase.Controls.Add(this.checkBoxDiode405);
			this.groupBoxBase.Controls.SetChildIndex(this.checkBoxDiode405, 0);
			this.groupBoxBase.Controls.SetChildIndex(this.checkBoxDiode440, 0);
			// 
			// checkBoxDiode405
			// 
			this.checkBoxDiode405.AutoSize = true;
			this.checkBoxDiode405.Location = new System.Drawing.Point(49, 116);
			this.checkBoxDiode405.Name = "checkBoxDiode405";
			this.checkBoxDiode405.Size = new System.Drawing.Size(104, 17);
			this.checkBoxDiode405.TabIndex = 4;
			this.checkBoxDiode405.Text = "Laser Diode 405";
			this.checkBoxDiode405.UseVisualStyleBackColor = true;
			// 
			// checkBoxDiode440
			// 
			this.checkBoxDiode440.AutoSize = true;
			this.checkBoxDiode440.Location = new System.Drawing.Point(49, 151);
			this.checkBoxDiode440.Name = "checkBoxDiode440";
			this.checkBoxDiode440.Size = new System.Drawing.Size(104, 17);
			this.checkBoxDiode440.TabIndex = 5;
			this.checkBoxDiode440.Text = "Laser Diode 440";
			this.checkBoxDiode440.UseVisualStyleBackColor = true;
			// 
			// PropDeviceLasermodulV
			// 
			this.Name = "PropDeviceLasermodulV";
			this.groupBoxBase.ResumeLayout(false);
			this.groupBoxBase.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
