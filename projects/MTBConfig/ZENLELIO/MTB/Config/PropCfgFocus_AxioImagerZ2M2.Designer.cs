namespace ZENLELIO.MTB.Config
{
    partial class PropCfgFocus_AxioImagerZ2M2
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropCfgFocus_AxioImagerZ2M2));
            this.panelQuickdropDistance.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownQuickdrop)).BeginInit();
            this.panelLoadWorkQuickdrop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLoadWorkQuickdrop)).BeginInit();
            this.groupBoxFocusSpeed.SuspendLayout();
            this.panelObj1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed1)).BeginInit();
            this.panelObj2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed2)).BeginInit();
            this.panelObj3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed3)).BeginInit();
            this.panelObj4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed4)).BeginInit();
            this.panelObj5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed5)).BeginInit();
            this.panelObj6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed6)).BeginInit();
            this.panelObj7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed7)).BeginInit();
            this.panelObj8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed8)).BeginInit();
            this.panelCfgControls.SuspendLayout();
            this.groupBoxBase.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBoxHandwheel
            // 
            resources.ApplyResources(this.checkBoxHandwheel, "checkBoxHandwheel");
            // 
            // checkBoxSoftwareLimits
            // 
            resources.ApplyResources(this.checkBoxSoftwareLimits, "checkBoxSoftwareLimits");
            // 
            // numericUpDownQuickdrop
            // 
            this.numericUpDownQuickdrop.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.numericUpDownQuickdrop.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownQuickdrop.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // panelLoadWorkQuickdrop
            // 
            resources.ApplyResources(this.panelLoadWorkQuickdrop, "panelLoadWorkQuickdrop");
            // 
            // PropCfgFocus_AxioImagerZ2M2
            // 
            this.Name = "PropCfgFocus_AxioImagerZ2M2";
            this.panelQuickdropDistance.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownQuickdrop)).EndInit();
            this.panelLoadWorkQuickdrop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLoadWorkQuickdrop)).EndInit();
            this.groupBoxFocusSpeed.ResumeLayout(false);
            this.panelObj1.ResumeLayout(false);
            this.panelObj1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed1)).EndInit();
            this.panelObj2.ResumeLayout(false);
            this.panelObj2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed2)).EndInit();
            this.panelObj3.ResumeLayout(false);
            this.panelObj3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed3)).EndInit();
            this.panelObj4.ResumeLayout(false);
            this.panelObj4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed4)).EndInit();
            this.panelObj5.ResumeLayout(false);
            this.panelObj5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed5)).EndInit();
            this.panelObj6.ResumeLayout(false);
            this.panelObj6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed6)).EndInit();
            this.panelObj7.ResumeLayout(false);
            this.panelObj7.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed7)).EndInit();
            this.panelObj8.ResumeLayout(false);
            this.panelObj8.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed8)).EndInit();
            this.panelCfgControls.ResumeLayout(false);
            this.groupBoxBase.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
