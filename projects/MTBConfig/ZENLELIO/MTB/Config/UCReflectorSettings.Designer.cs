namespace ZENLELIO.MTB.Config
{
    partial class UCReflectorSettings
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UCReflectorSettings));
            this.labelPos = new System.Windows.Forms.Label();
            this.panelColibri = new System.Windows.Forms.Panel();
            this.panelLED1 = new System.Windows.Forms.Panel();
            this.checkBoxLED4_1 = new System.Windows.Forms.CheckBox();
            this.checkBoxLED3_1 = new System.Windows.Forms.CheckBox();
            this.checkBoxLED2_1 = new System.Windows.Forms.CheckBox();
            this.checkBoxLED1_1 = new System.Windows.Forms.CheckBox();
            this.radioButtonLED1 = new System.Windows.Forms.RadioButton();
            this.radioButtonHXP1 = new System.Windows.Forms.RadioButton();
            this.panelMirror = new System.Windows.Forms.Panel();
            this.radioButtonNone1 = new System.Windows.Forms.RadioButton();
            this.radioButtonRight1 = new System.Windows.Forms.RadioButton();
            this.radioButtonLeft1 = new System.Windows.Forms.RadioButton();
            this.checkBoxLED6 = new System.Windows.Forms.CheckBox();
            this.checkBoxLED5 = new System.Windows.Forms.CheckBox();
            this.panelColibri.SuspendLayout();
            this.panelLED1.SuspendLayout();
            this.panelMirror.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelPos
            // 
            resources.ApplyResources(this.labelPos, "labelPos");
            this.labelPos.Name = "labelPos";
            // 
            // panelColibri
            // 
            this.panelColibri.Controls.Add(this.panelLED1);
            this.panelColibri.Controls.Add(this.radioButtonLED1);
            this.panelColibri.Controls.Add(this.radioButtonHXP1);
            resources.ApplyResources(this.panelColibri, "panelColibri");
            this.panelColibri.Name = "panelColibri";
            // 
            // panelLED1
            // 
            this.panelLED1.Controls.Add(this.checkBoxLED6);
            this.panelLED1.Controls.Add(this.checkBoxLED5);
            this.panelLED1.Controls.Add(this.checkBoxLED4_1);
            this.panelLED1.Controls.Add(this.checkBoxLED3_1);
            this.panelLED1.Controls.Add(this.checkBoxLED2_1);
            this.panelLED1.Controls.Add(this.checkBoxLED1_1);
            resources.ApplyResources(this.panelLED1, "panelLED1");
            this.panelLED1.Name = "panelLED1";
            // 
            // checkBoxLED4_1
            // 
            resources.ApplyResources(this.checkBoxLED4_1, "checkBoxLED4_1");
            this.checkBoxLED4_1.Name = "checkBoxLED4_1";
            this.checkBoxLED4_1.UseVisualStyleBackColor = true;
            // 
            // checkBoxLED3_1
            // 
            resources.ApplyResources(this.checkBoxLED3_1, "checkBoxLED3_1");
            this.checkBoxLED3_1.Name = "checkBoxLED3_1";
            this.checkBoxLED3_1.UseVisualStyleBackColor = true;
            // 
            // checkBoxLED2_1
            // 
            resources.ApplyResources(this.checkBoxLED2_1, "checkBoxLED2_1");
            this.checkBoxLED2_1.Name = "checkBoxLED2_1";
            this.checkBoxLED2_1.UseVisualStyleBackColor = true;
            // 
            // checkBoxLED1_1
            // 
            resources.ApplyResources(this.checkBoxLED1_1, "checkBoxLED1_1");
            this.checkBoxLED1_1.Name = "checkBoxLED1_1";
            this.checkBoxLED1_1.UseVisualStyleBackColor = true;
            // 
            // radioButtonLED1
            // 
            resources.ApplyResources(this.radioButtonLED1, "radioButtonLED1");
            this.radioButtonLED1.Checked = true;
            this.radioButtonLED1.Name = "radioButtonLED1";
            this.radioButtonLED1.TabStop = true;
            this.radioButtonLED1.UseVisualStyleBackColor = true;
            this.radioButtonLED1.CheckedChanged += new System.EventHandler(this.radioButtonLED1_CheckedChanged);
            // 
            // radioButtonHXP1
            // 
            resources.ApplyResources(this.radioButtonHXP1, "radioButtonHXP1");
            this.radioButtonHXP1.Name = "radioButtonHXP1";
            this.radioButtonHXP1.TabStop = true;
            this.radioButtonHXP1.UseVisualStyleBackColor = true;
            // 
            // panelMirror
            // 
            this.panelMirror.Controls.Add(this.radioButtonNone1);
            this.panelMirror.Controls.Add(this.radioButtonRight1);
            this.panelMirror.Controls.Add(this.radioButtonLeft1);
            resources.ApplyResources(this.panelMirror, "panelMirror");
            this.panelMirror.Name = "panelMirror";
            // 
            // radioButtonNone1
            // 
            resources.ApplyResources(this.radioButtonNone1, "radioButtonNone1");
            this.radioButtonNone1.Checked = true;
            this.radioButtonNone1.Name = "radioButtonNone1";
            this.radioButtonNone1.TabStop = true;
            this.radioButtonNone1.UseVisualStyleBackColor = true;
            // 
            // radioButtonRight1
            // 
            resources.ApplyResources(this.radioButtonRight1, "radioButtonRight1");
            this.radioButtonRight1.Name = "radioButtonRight1";
            this.radioButtonRight1.TabStop = true;
            this.radioButtonRight1.UseVisualStyleBackColor = true;
            // 
            // radioButtonLeft1
            // 
            resources.ApplyResources(this.radioButtonLeft1, "radioButtonLeft1");
            this.radioButtonLeft1.Name = "radioButtonLeft1";
            this.radioButtonLeft1.TabStop = true;
            this.radioButtonLeft1.UseVisualStyleBackColor = true;
            // 
            // checkBoxLED6
            // 
            resources.ApplyResources(this.checkBoxLED6, "checkBoxLED6");
            this.checkBoxLED6.Name = "checkBoxLED6";
            this.checkBoxLED6.UseVisualStyleBackColor = true;
            // 
            // checkBoxLED5
            // 
            resources.ApplyResources(this.checkBoxLED5, "checkBoxLED5");
            this.checkBoxLED5.Name = "checkBoxLED5";
            this.checkBoxLED5.UseVisualStyleBackColor = true;
            // 
            // UCReflectorSettings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelMirror);
            this.Controls.Add(this.panelColibri);
            this.Controls.Add(this.labelPos);
            this.Name = "UCReflectorSettings";
            this.panelColibri.ResumeLayout(false);
            this.panelColibri.PerformLayout();
            this.panelLED1.ResumeLayout(false);
            this.panelLED1.PerformLayout();
            this.panelMirror.ResumeLayout(false);
            this.panelMirror.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelPos;
        private System.Windows.Forms.Panel panelColibri;
        private System.Windows.Forms.Panel panelLED1;
        private System.Windows.Forms.CheckBox checkBoxLED4_1;
        private System.Windows.Forms.CheckBox checkBoxLED3_1;
        private System.Windows.Forms.CheckBox checkBoxLED2_1;
        private System.Windows.Forms.CheckBox checkBoxLED1_1;
        private System.Windows.Forms.RadioButton radioButtonLED1;
        private System.Windows.Forms.RadioButton radioButtonHXP1;
        private System.Windows.Forms.Panel panelMirror;
        private System.Windows.Forms.RadioButton radioButtonNone1;
        private System.Windows.Forms.RadioButton radioButtonRight1;
        private System.Windows.Forms.RadioButton radioButtonLeft1;
        private System.Windows.Forms.CheckBox checkBoxLED6;
        private System.Windows.Forms.CheckBox checkBoxLED5;
    }
}
