namespace ZENLELIO.MTB.Config
{
    partial class PropBeamSplitter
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropBeamSplitter));
            this.labelArea4 = new System.Windows.Forms.Label();
            this.labelArea3 = new System.Windows.Forms.Label();
            this.labelArea2 = new System.Windows.Forms.Label();
            this.labelArea1 = new System.Windows.Forms.Label();
            this.lblVal4 = new System.Windows.Forms.Label();
            this.lblVal3 = new System.Windows.Forms.Label();
            this.lblVal2 = new System.Windows.Forms.Label();
            this.lblVal1 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBoxBase.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxBase
            // 
            resources.ApplyResources(this.groupBoxBase, "groupBoxBase");
            this.groupBoxBase.Controls.Add(this.labelArea4);
            this.groupBoxBase.Controls.Add(this.labelArea3);
            this.groupBoxBase.Controls.Add(this.labelArea2);
            this.groupBoxBase.Controls.Add(this.labelArea1);
            this.groupBoxBase.Controls.Add(this.lblVal4);
            this.groupBoxBase.Controls.Add(this.lblVal3);
            this.groupBoxBase.Controls.Add(this.lblVal2);
            this.groupBoxBase.Controls.Add(this.lblVal1);
            this.groupBoxBase.Controls.Add(this.label1);
            // 
            // labelArea4
            // 
            resources.ApplyResources(this.labelArea4, "labelArea4");
            this.labelArea4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelArea4.Name = "labelArea4";
            // 
            // labelArea3
            // 
            resources.ApplyResources(this.labelArea3, "labelArea3");
            this.labelArea3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelArea3.Name = "labelArea3";
            // 
            // labelArea2
            // 
            resources.ApplyResources(this.labelArea2, "labelArea2");
            this.labelArea2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelArea2.Name = "labelArea2";
            // 
            // labelArea1
            // 
            resources.ApplyResources(this.labelArea1, "labelArea1");
            this.labelArea1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelArea1.Name = "labelArea1";
            // 
            // lblVal4
            // 
            resources.ApplyResources(this.lblVal4, "lblVal4");
            this.lblVal4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblVal4.Name = "lblVal4";
            // 
            // lblVal3
            // 
            resources.ApplyResources(this.lblVal3, "lblVal3");
            this.lblVal3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblVal3.Name = "lblVal3";
            // 
            // lblVal2
            // 
            resources.ApplyResources(this.lblVal2, "lblVal2");
            this.lblVal2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblVal2.Name = "lblVal2";
            // 
            // lblVal1
            // 
            resources.ApplyResources(this.lblVal1, "lblVal1");
            this.lblVal1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblVal1.Name = "lblVal1";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label1.Name = "label1";
            // 
            // PropBeamSplitter
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "PropBeamSplitter";
            this.groupBoxBase.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        private System.Windows.Forms.Label labelArea4;
        private System.Windows.Forms.Label labelArea3;
        private System.Windows.Forms.Label labelArea2;
        private System.Windows.Forms.Label labelArea1;
        private System.Windows.Forms.Label lblVal4;
        private System.Windows.Forms.Label lblVal3;
        private System.Windows.Forms.Label lblVal2;
        private System.Windows.Forms.Label lblVal1;
        private System.Windows.Forms.Label label1;
    }
}
