namespace ZENLELIO.MTB.Config
{
    partial class PropSpectralInfluencer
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
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropSpectralInfluencer));
            this.label4 = new System.Windows.Forms.Label();
            this.labelArea1 = new System.Windows.Forms.Label();
            this.labelArea2 = new System.Windows.Forms.Label();
            this.labelUsage = new System.Windows.Forms.Label();
            this.lblVal1 = new System.Windows.Forms.Label();
            this.lblVal2 = new System.Windows.Forms.Label();
            this.groupBoxBase.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxBase
            // 
            resources.ApplyResources(this.groupBoxBase, "groupBoxBase");
            this.groupBoxBase.Controls.Add(this.labelUsage);
            this.groupBoxBase.Controls.Add(this.label4);
            this.groupBoxBase.Controls.Add(this.labelArea2);
            this.groupBoxBase.Controls.Add(this.lblVal2);
            this.groupBoxBase.Controls.Add(this.labelArea1);
            this.groupBoxBase.Controls.Add(this.lblVal1);
            // 
            // labelArea1
            // 
            resources.ApplyResources(this.labelArea1, "labelArea1");
            this.labelArea1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelArea1.Name = "labelArea1";
            // 
            // lblVal1
            // 
            resources.ApplyResources(this.lblVal1, "lblVal1");
            this.lblVal1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblVal1.Name = "lblVal1";
            // 
            // labelArea2
            // 
            resources.ApplyResources(this.labelArea2, "labelArea2");
            this.labelArea2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelArea2.Name = "labelArea2";
            // 
            // lblVal2
            // 
            resources.ApplyResources(this.lblVal2, "lblVal2");
            this.lblVal2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblVal2.Name = "lblVal2";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // labelUsage
            // 
            resources.ApplyResources(this.labelUsage, "labelUsage");
            this.labelUsage.Name = "labelUsage";
            // 
            // PropSpectralInfluencer
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "PropSpectralInfluencer";
            this.groupBoxBase.ResumeLayout(false);
            this.groupBoxBase.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label labelArea1;
        private System.Windows.Forms.Label labelArea2;
        private System.Windows.Forms.Label labelUsage;
        private System.Windows.Forms.Label lblVal1;
        private System.Windows.Forms.Label lblVal2;
    }
}
