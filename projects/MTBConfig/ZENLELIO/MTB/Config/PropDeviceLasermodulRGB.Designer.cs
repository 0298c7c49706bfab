namespace ZENLELIO.MTB.Config
{
	partial class PropDeviceLasermodulRGB
	{
		#region Component Designer generated code

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.CheckBox checkBoxHeNe633;
		private System.Windows.Forms.CheckBox checkBoxHeNe594;
		private System.Windows.Forms.CheckBox checkBoxDPSS561;
		private System.Windows.Forms.CheckBox checkBoxHeNe543;
		private System.Windows.Forms.CheckBox checkBoxArgon;
		private System.Windows.Forms.CheckBox checkBoxArgonRemoteControl;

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
			this.checkBoxArgon = new System.Windows.Forms.CheckBox();
			this.checkBoxHeNe543 = new System.Windows.Forms.CheckBox();
			this.checkBoxDPSS561 = new System.Windows.Forms.CheckBox();
			this.checkBoxHeNe594 = new System.Windows.Forms.CheckBox();
			this.checkBoxHeNe633 = new System.Windows.Forms.CheckBox();
			this.checkBoxArgonRemoteControl = new System.Windows.Forms.CheckBox();
			this.groupBoxBase.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxBase
			// 
			this.groupBoxBase.Controls.Add(this.checkBoxHeNe633);
			this.groupBoxBase.Controls.Add(this.checkBoxHeNe594);
			this.groupBoxBase.Controls.Add(this.checkBoxDPSS561);
			this.groupBoxBase.Controls.Add(this.checkBoxHeNe543);
			this.groupBoxBase.Controls.Add(this.checkBoxArgonRemoteControl);
			this.groupBoxBase.Controls.Add(this.checkBoxArgon);
			this.groupBoxBase.Controls.SetChildIndex(this.checkBoxArgon, 0);
			this.groupBoxBase.Controls.SetChildIndex(this.checkBoxArgonRemoteControl, 0);
			this.groupBoxBase.Controls.SetChildIndex(this.checkBoxHeNe543, 0);
			this.groupBoxBase.Controls.SetChildIndex(this.checkBoxDPSS561, 0);
			this.groupBoxBase.Controls.SetChildIndex(this.checkBoxHeNe594, 0);
			this.groupBoxBase.Controls.SetChildIndex(this.checkBoxHeNe633, 0);
			// 
			// checkBoxArgon
			// 
			this.checkBoxArgon.AutoSize = true;
			this.checkBoxArgon.Location = new System.Drawing.Point(49, 116);
			this.checkBoxArgon.Name = "checkBoxArgon";
			this.checkBoxArgon.Size = new System.Drawing.Size(83, 17);
			this.checkBoxArgon.TabIndex = 4;
			this.checkBoxArgon.Text = "Argon Laser";
			this.checkBoxArgon.UseVisualStyleBackColor = true;
			// 
			// checkBoxHeNe543
			// 
			this.checkBoxHeNe543.AutoSize = true;
			this.checkBoxHeNe543.Location = new System.Drawing.Point(49, 151);
			this.checkBoxHeNe543.Name = "checkBoxHeNe543";
			this.checkBoxHeNe543.Size = new System.Drawing.Size(75, 17);
			this.checkBoxHeNe543.TabIndex = 5;
			this.checkBoxHeNe543.Text = "HeNe 543";
			this.checkBoxHeNe543.UseVisualStyleBackColor = true;
			this.checkBoxHeNe543.CheckedChanged += new System.EventHandler(this.checkBoxHeNe543_CheckedChanged);
			// 
			// checkBoxDPSS561
			// 
			this.checkBoxDPSS561.AutoSize = true;
			this.checkBoxDPSS561.Location = new System.Drawing.Point(49, 186);
			this.checkBoxDPSS561.Name = "checkBoxDPSS561";
			this.checkBoxDPSS561.Size = new System.Drawing.Size(76, 17);
			this.checkBoxDPSS561.TabIndex = 5;
			this.checkBoxDPSS561.Text = "DPSS 561";
			this.checkBoxDPSS561.UseVisualStyleBackColor = true;
			this.checkBoxDPSS561.CheckedChanged += new System.EventHandler(this.checkBoxDPSS561_CheckedChanged);
			// 
			// checkBoxHeNe594
			// 
			this.checkBoxHeNe594.AutoSize = true;
			this.checkBoxHeNe594.Location = new System.Drawing.Point(49, 222);
			this.checkBoxHeNe594.Name = "checkBoxHeNe594";
			this.checkBoxHeNe594.Size = new System.Drawing.Size(75, 17);
			this.checkBoxHeNe594.TabIndex = 5;
			this.checkBoxHeNe594.Text = "HeNe 594";
			this.checkBoxHeNe594.UseVisualStyleBackColor = true;
			// 
			// checkBoxHeNe633
			// 
			this.checkBoxHeNe633.AutoSize = true;
			this.checkBoxHeNe633.Location = new System.Drawing.Point(49, 258);
			this.checkBoxHeNe633.Name = "checkBoxHeNe633";
			this.checkBoxHeNe633.Size = new System.Drawing.Size(75, 17);
			this.checkBoxHeNe633.TabIndex = 5;
			this.checkBoxHeNe633.Text = "HeNe 633";
			this.checkBoxHeNe633.UseVisualStyleBackColor = true;
			// 
			// checkBoxArgonRemoteControl
			// 
			this.checkBoxArgonRemoteControl.AutoSize = true;
			this.checkBoxArgonRemoteControl.Location = new System.Drawing.Point(170, 116);
			this.checkBoxArgonRemoteControl.Name = "checkBoxArgonRemoteControl";
			this.checkBoxArgonRemoteControl.Size = new System.Drawing.Size(99, 17);
			this.checkBoxArgonRemoteControl.TabIndex = 4;
			this.checkBoxArgonRemoteControl.Text = "Remote Control";
			this.checkBoxArgonRemoteControl.UseVisualStyleBackColor = true;
			// 
			// PropDeviceLasermodulRGB
			// 
			this.Name = "PropDeviceLasermodulRGB";
			this.groupBoxBase.ResumeLayout(false);
			this.groupBoxBase.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
