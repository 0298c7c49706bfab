namespace ZENLELIO.MTB.Config
{
    using System.Windows.Forms;

    partial class PropCfgPeConAirHeaterControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropCfgPeConAirHeaterControl));
            this.ucPeconParameterSet1 = new ZENLELIO.MTB.Config.UCPeconParameterSet();
            this.label1 = new System.Windows.Forms.Label();
            this.trackBarFanSpeed = new System.Windows.Forms.TrackBar();
            this.label5 = new System.Windows.Forms.Label();
            this.labelPumpLevel = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.panelCfgControls.SuspendLayout();
            this.groupBoxBase.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarFanSpeed)).BeginInit();
            this.SuspendLayout();
            // 
            // panelCfgControls
            // 
            this.panelCfgControls.Controls.Add(this.label5);
            this.panelCfgControls.Controls.Add(this.labelPumpLevel);
            this.panelCfgControls.Controls.Add(this.label4);
            this.panelCfgControls.Controls.Add(this.label3);
            this.panelCfgControls.Controls.Add(this.trackBarFanSpeed);
            this.panelCfgControls.Controls.Add(this.label1);
            this.panelCfgControls.Controls.Add(this.ucPeconParameterSet1);
            // 
            // ucPeconParameterSet1
            // 
            resources.ApplyResources(this.ucPeconParameterSet1, "ucPeconParameterSet1");
            this.ucPeconParameterSet1.Name = "ucPeconParameterSet1";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // trackBarFanSpeed
            // 
            resources.ApplyResources(this.trackBarFanSpeed, "trackBarFanSpeed");
            this.trackBarFanSpeed.Maximum = 9;
            this.trackBarFanSpeed.Name = "trackBarFanSpeed";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // labelPumpLevel
            // 
            resources.ApplyResources(this.labelPumpLevel, "labelPumpLevel");
            this.labelPumpLevel.Name = "labelPumpLevel";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // PropCfgPeConAirHeaterControl
            // 
            this.Name = "PropCfgPeConAirHeaterControl";
            this.panelCfgControls.ResumeLayout(false);
            this.panelCfgControls.PerformLayout();
            this.groupBoxBase.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarFanSpeed)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private UCPeconParameterSet ucPeconParameterSet1;
        private TrackBar trackBarFanSpeed;
        private Label label1;
        private Label label5;
        private Label labelPumpLevel;
        private Label label4;
        private Label label3;

    }
}
