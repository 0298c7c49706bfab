namespace ZENLELIO.MTB.Config
{
	partial class PropCfgAutoFunctions_Aurora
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropCfgAutoFunctions_Aurora));
			this.radioButtonLMOff = new System.Windows.Forms.RadioButton();
			this.radioButtonLMOn = new System.Windows.Forms.RadioButton();
			this.groupBoxLightManager = new System.Windows.Forms.GroupBox();
			this.panelCfgControls.SuspendLayout();
			this.groupBoxBase.SuspendLayout();
			this.groupBoxLightManager.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelCfgControls
			// 
			this.panelCfgControls.Controls.Add(this.groupBoxLightManager);
			// 
			// radioButtonLMOff
			// 
			resources.ApplyResources(this.radioButtonLMOff, "radioButtonLMOff");
			this.radioButtonLMOff.Name = "radioButtonLMOff";
			// 
			// radioButtonLMOn
			// 
			resources.ApplyResources(this.radioButtonLMOn, "radioButtonLMOn");
			this.radioButtonLMOn.Name = "radioButtonLMOn";
			// 
			// groupBoxLightManager
			// 
			this.groupBoxLightManager.Controls.Add(this.radioButtonLMOn);
			this.groupBoxLightManager.Controls.Add(this.radioButtonLMOff);
			this.groupBoxLightManager.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.groupBoxLightManager, "groupBoxLightManager");
			this.groupBoxLightManager.Name = "groupBoxLightManager";
			this.groupBoxLightManager.TabStop = false;
			// 
			// PropCfgAutoFunctions_Aurora
			// 
			this.Name = "PropCfgAutoFunctions_Aur";
			this.panelCfgControls.ResumeLayout(false);
			this.groupBoxBase.ResumeLayout(false);
			this.groupBoxLightManager.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.GroupBox groupBoxLightManager;
		private System.Windows.Forms.RadioButton radioButtonLMOn;
		private System.Windows.Forms.RadioButton radioButtonLMOff;
	}
}
