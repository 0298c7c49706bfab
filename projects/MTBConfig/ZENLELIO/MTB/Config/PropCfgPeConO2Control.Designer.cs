namespace ZENLELIO.MTB.Config
{
    partial class PropCfgPeConO2Control
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode muss nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropCfgPeConO2Control));
            this.ucPeconParameterSet1 = new ZENLELIO.MTB.Config.UCPeconParameterSet();
            this.buttonCalibrate = new System.Windows.Forms.Button();
            this.panelCfgControls.SuspendLayout();
            this.groupBoxBase.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelCfgControls
            // 
            this.panelCfgControls.Controls.Add(this.buttonCalibrate);
            this.panelCfgControls.Controls.Add(this.ucPeconParameterSet1);
            // 
            // ucPeconParameterSet1
            // 
            resources.ApplyResources(this.ucPeconParameterSet1, "ucPeconParameterSet1");
            this.ucPeconParameterSet1.Name = "ucPeconParameterSet1";
            // 
            // buttonCalibrate
            // 
            resources.ApplyResources(this.buttonCalibrate, "buttonCalibrate");
            this.buttonCalibrate.Name = "buttonCalibrate";
            this.buttonCalibrate.UseVisualStyleBackColor = true;
            this.buttonCalibrate.Click += new System.EventHandler(this.buttonCalibrate_Click);
            // 
            // PropCfgPeConO2Control
            // 
            this.Name = "PropCfgPeConO2Control";
            this.panelCfgControls.ResumeLayout(false);
            this.groupBoxBase.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private UCPeconParameterSet ucPeconParameterSet1;
        private System.Windows.Forms.Button buttonCalibrate;
    }
}
