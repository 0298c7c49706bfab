namespace ZENLELIO.MTB.Config
{
    partial class PropWelratoDualWheel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropWelratoDualWheel));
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
            // PropWelratoDualWheel
            // 
            this.Name = "PropWelratoDualWheel";
            this.groupBoxBase.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private UCLightPathLocationEx ucLightPathLocationEx1;
    }
}
