using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZENLELIO.MTB.Config
{
    partial class PropCfgButtons_AquD
    {
        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode muss nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropCfgButtons_AquD));
            this.groupBoxSettings = new System.Windows.Forms.GroupBox();
            this.ButtonSettingsUser = new System.Windows.Forms.RadioButton();
            this.ButtonSettingsDefault = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.panelButtonSettings = new System.Windows.Forms.Panel();
            this.groupBoxRight = new System.Windows.Forms.GroupBox();
            this.comboBoxRightBack = new System.Windows.Forms.ComboBox();
            this.comboBoxRightMid = new System.Windows.Forms.ComboBox();
            this.comboBoxRightUp = new System.Windows.Forms.ComboBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.phxAdminPriviledges1 = new ZENLELIO.MTB.Config.PhxAdminPriviledges();
            this.panelCfgControls.SuspendLayout();
            this.groupBoxBase.SuspendLayout();
            this.groupBoxSettings.SuspendLayout();
            this.panelButtonSettings.SuspendLayout();
            this.groupBoxRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // panelCfgControls
            // 
            this.panelCfgControls.Controls.Add(this.label1);
            this.panelCfgControls.Controls.Add(this.phxAdminPriviledges1);
            this.panelCfgControls.Controls.Add(this.groupBoxSettings);
            this.panelCfgControls.Controls.Add(this.panelButtonSettings);
            resources.ApplyResources(this.panelCfgControls, "panelCfgControls");
            // 
            // groupBoxSettings
            // 
            this.groupBoxSettings.Controls.Add(this.ButtonSettingsUser);
            this.groupBoxSettings.Controls.Add(this.ButtonSettingsDefault);
            resources.ApplyResources(this.groupBoxSettings, "groupBoxSettings");
            this.groupBoxSettings.Name = "groupBoxSettings";
            this.groupBoxSettings.TabStop = false;
            // 
            // ButtonSettingsUser
            // 
            resources.ApplyResources(this.ButtonSettingsUser, "ButtonSettingsUser");
            this.ButtonSettingsUser.Name = "ButtonSettingsUser";
            this.ButtonSettingsUser.CheckedChanged += new System.EventHandler(this.OnButtonSettingChanged);
            // 
            // ButtonSettingsDefault
            // 
            resources.ApplyResources(this.ButtonSettingsDefault, "ButtonSettingsDefault");
            this.ButtonSettingsDefault.Name = "ButtonSettingsDefault";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panelButtonSettings
            // 
            this.panelButtonSettings.Controls.Add(this.groupBoxRight);
            resources.ApplyResources(this.panelButtonSettings, "panelButtonSettings");
            this.panelButtonSettings.Name = "panelButtonSettings";
            // 
            // groupBoxRight
            // 
            this.groupBoxRight.Controls.Add(this.comboBoxRightBack);
            this.groupBoxRight.Controls.Add(this.comboBoxRightMid);
            this.groupBoxRight.Controls.Add(this.comboBoxRightUp);
            this.groupBoxRight.Controls.Add(this.pictureBox1);
            resources.ApplyResources(this.groupBoxRight, "groupBoxRight");
            this.groupBoxRight.Name = "groupBoxRight";
            this.groupBoxRight.TabStop = false;
            // 
            // comboBoxRightBack
            // 
            this.comboBoxRightBack.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxRightBack, "comboBoxRightBack");
            this.comboBoxRightBack.Name = "comboBoxRightBack";
            // 
            // comboBoxRightMid
            // 
            this.comboBoxRightMid.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxRightMid, "comboBoxRightMid");
            this.comboBoxRightMid.Name = "comboBoxRightMid";
            // 
            // comboBoxRightUp
            // 
            this.comboBoxRightUp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxRightUp, "comboBoxRightUp");
            this.comboBoxRightUp.Name = "comboBoxRightUp";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // phxAdminPriviledges1
            // 
            resources.ApplyResources(this.phxAdminPriviledges1, "phxAdminPriviledges1");
            this.phxAdminPriviledges1.Name = "phxAdminPriviledges1";
            // 
            // PropCfgButtons_AquD
            // 
            this.Name = "PropCfgButtons_AquD";
            this.panelCfgControls.ResumeLayout(false);
            this.groupBoxBase.ResumeLayout(false);
            this.groupBoxSettings.ResumeLayout(false);
            this.panelButtonSettings.ResumeLayout(false);
            this.groupBoxRight.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private RadioButton ButtonSettingsDefault;
        private RadioButton ButtonSettingsUser;
        private Label label1;

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        #endregion

        private GroupBox groupBoxSettings;
        private GroupBox groupBoxRight;
        private PictureBox pictureBox1;
        private Panel panelButtonSettings;
        private ComboBox comboBoxRightBack;
        private ComboBox comboBoxRightMid;
        private ComboBox comboBoxRightUp;
        private PhxAdminPriviledges phxAdminPriviledges1;
    }
}
