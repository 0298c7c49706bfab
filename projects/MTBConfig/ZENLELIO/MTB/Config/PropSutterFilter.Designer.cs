namespace ZENLELIO.MTB.Config
{
    partial class PropSutterFilter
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropSutterFilter));
            this.label1 = new System.Windows.Forms.Label();
            this.trackBarSpeed = new System.Windows.Forms.TrackBar();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.ucLightPathLocation1 = new UCLightPathLocation();
            this.groupBoxBase.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxBase
            // 
            this.groupBoxBase.Controls.Add(this.ucLightPathLocation1);
            this.groupBoxBase.Controls.Add(this.label3);
            this.groupBoxBase.Controls.Add(this.label2);
            this.groupBoxBase.Controls.Add(this.trackBarSpeed);
            this.groupBoxBase.Controls.Add(this.label1);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // trackBarSpeed
            // 
            resources.ApplyResources(this.trackBarSpeed, "trackBarSpeed");
            this.trackBarSpeed.LargeChange = 1;
            this.trackBarSpeed.Maximum = 7;
            this.trackBarSpeed.Name = "trackBarSpeed";
            this.trackBarSpeed.Scroll += new System.EventHandler(this.trackBarSpeed_Scroll);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // ucLightPathLocation1
            // 
            resources.ApplyResources(this.ucLightPathLocation1, "ucLightPathLocation1");
            this.ucLightPathLocation1.Name = "ucLightPathLocation1";
            // 
            // PropSutterFilter
            // 
            this.Name = "PropSutterFilter";
            this.groupBoxBase.ResumeLayout(false);
            this.groupBoxBase.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TrackBar trackBarSpeed;
        private UCLightPathLocation ucLightPathLocation1;
    }
}
