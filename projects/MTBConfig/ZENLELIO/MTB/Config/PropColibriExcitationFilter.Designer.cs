namespace ZENLELIO.MTB.Config
{
    partial class PropColibriExcitationFilter
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Vom Komponenten-Designer generierter Code
        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropColibriExcitationFilter));
            this.labelArea1 = new System.Windows.Forms.Label();
            this.lblVal1 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBoxBase.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxBase
            // 
            this.groupBoxBase.Controls.Add(this.labelArea1);
            this.groupBoxBase.Controls.Add(this.lblVal1);
            this.groupBoxBase.Controls.Add(this.label1);
            // 
            // labelArea1
            // 
            this.labelArea1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.labelArea1, "labelArea1");
            this.labelArea1.Name = "labelArea1";
            // 
            // lblVal1
            // 
            this.lblVal1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.lblVal1, "lblVal1");
            this.lblVal1.Name = "lblVal1";
            // 
            // label1
            // 
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // PropColibriExcitationFilter
            // 
            this.Name = "PropColibriExcitationFilter";
            this.groupBoxBase.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        private System.Windows.Forms.Label labelArea1;
        private System.Windows.Forms.Label lblVal1;
        private System.Windows.Forms.Label label1;
    }
}
