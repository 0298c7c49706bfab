namespace ZENLELIO.MTB.Config
{
    partial class PropLightPathLocation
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

        private void InitializeComponent()
        {
            this.ucLightPathLocation1 = new UCLightPathLocation();
            this.groupBoxBase.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxBase
            // 
            this.groupBoxBase.Controls.Add(this.ucLightPathLocation1);
            // 
            // ucLightPathLocation1
            // 
            this.ucLightPathLocation1.Location = new System.Drawing.Point(25, 45);
            this.ucLightPathLocation1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ucLightPathLocation1.Name = "ucLightPathLocation1";
            this.ucLightPathLocation1.Size = new System.Drawing.Size(655, 33);
            this.ucLightPathLocation1.TabIndex = 0;
            // 
            // PropLightPathLocation
            // 
            this.Name = "PropLightPathLocation";
            this.groupBoxBase.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private UCLightPathLocation ucLightPathLocation1;
    }
}
