namespace ZENLELIO.MTB.Config
{
    partial class PropTirfSlider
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropTirfSlider));
            this.comboBoxInterface = new System.Windows.Forms.ComboBox();
            this.radioButtonMan = new System.Windows.Forms.RadioButton();
            this.radioButtonAnalog = new System.Windows.Forms.RadioButton();
            this.radioButtonRS232 = new System.Windows.Forms.RadioButton();
            this.groupBoxBase.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxBase
            // 
            this.groupBoxBase.Controls.Add(this.radioButtonRS232);
            this.groupBoxBase.Controls.Add(this.radioButtonAnalog);
            this.groupBoxBase.Controls.Add(this.radioButtonMan);
            this.groupBoxBase.Controls.Add(this.comboBoxInterface);
            // 
            // comboBoxInterface
            // 
            this.comboBoxInterface.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxInterface.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxInterface, "comboBoxInterface");
            this.comboBoxInterface.Name = "comboBoxInterface";
            this.comboBoxInterface.SelectedIndexChanged += new System.EventHandler(this.comboBoxInterface_SelectedIndexChanged);
            // 
            // radioButtonMan
            // 
            resources.ApplyResources(this.radioButtonMan, "radioButtonMan");
            this.radioButtonMan.Name = "radioButtonMan";
            this.radioButtonMan.TabStop = true;
            this.radioButtonMan.Tag = "";
            this.radioButtonMan.UseVisualStyleBackColor = true;
            this.radioButtonMan.CheckedChanged += new System.EventHandler(this.radioButtonMan_CheckedChanged);
            // 
            // radioButtonAnalog
            // 
            resources.ApplyResources(this.radioButtonAnalog, "radioButtonAnalog");
            this.radioButtonAnalog.Name = "radioButtonAnalog";
            this.radioButtonAnalog.TabStop = true;
            this.radioButtonAnalog.Tag = "";
            this.radioButtonAnalog.UseVisualStyleBackColor = true;
            this.radioButtonAnalog.CheckedChanged += new System.EventHandler(this.radioButtonAnalog_CheckedChanged);
            // 
            // radioButtonRS232
            // 
            resources.ApplyResources(this.radioButtonRS232, "radioButtonRS232");
            this.radioButtonRS232.Name = "radioButtonRS232";
            this.radioButtonRS232.TabStop = true;
            this.radioButtonRS232.Tag = "";
            this.radioButtonRS232.UseVisualStyleBackColor = true;
            this.radioButtonRS232.CheckedChanged += new System.EventHandler(this.radioButtonRS232_CheckedChanged);
            // 
            // PropTirfSlider
            // 
            this.Name = "PropTirfSlider";
            this.groupBoxBase.ResumeLayout(false);
            this.groupBoxBase.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ComboBox comboBoxInterface;
        private System.Windows.Forms.RadioButton radioButtonRS232;
        private System.Windows.Forms.RadioButton radioButtonAnalog;
        private System.Windows.Forms.RadioButton radioButtonMan;
    }
}
