namespace ZENLELIO.MTB.Config
{
    partial class PropWelratoSingleWheel
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropWelratoSingleWheel));
            this.ucLightPathLocationEx1 = new UCLightPathLocationEx();
            this.groupBoxBase.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxBase
            // 
            this.groupBoxBase.Controls.Add(this.ucLightPathLocationEx1);
            // 
            // ucLightPathLocationEx1
            // 
            resources.ApplyResources(this.ucLightPathLocationEx1, "ucLightPathLocationEx1");
            this.ucLightPathLocationEx1.Name = "ucLightPathLocationEx1";
            // 
            // PropWelratoSingleWheel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Name = "PropWelratoSingleWheel";
            this.groupBoxBase.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private UCLightPathLocationEx ucLightPathLocationEx1;
    }
}
