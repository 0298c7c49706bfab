namespace ZENLELIO.MTB.Config
{
    partial class PropCfgIM2AdminSettings
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private ZENLELIO.MTB.Config.IM2Priviledges iM2Priviledges1;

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

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.iM2Priviledges1 = new ZENLELIO.MTB.Config.IM2Priviledges();
            this.panelAdminSettings = new System.Windows.Forms.Panel();
            this.panelLanguage = new System.Windows.Forms.Panel();
            this.panelStartPage = new System.Windows.Forms.Panel();
            this.panelAcr = new System.Windows.Forms.Panel();
            this.panelLamp = new System.Windows.Forms.Panel();
            this.buttonRestore = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.radioButton5 = new System.Windows.Forms.RadioButton();
            this.radioButton6 = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.panelLampSettings = new System.Windows.Forms.Panel();
            this.radioButton3200 = new System.Windows.Forms.RadioButton();
            this.radioButtonOn = new System.Windows.Forms.RadioButton();
            this.radioButtonOff = new System.Windows.Forms.RadioButton();
            this.radioButtonTL = new System.Windows.Forms.RadioButton();
            this.radioButtonRL = new System.Windows.Forms.RadioButton();
            this.radioButtonLampFixed = new System.Windows.Forms.RadioButton();
            this.radioButtonLampOldState = new System.Windows.Forms.RadioButton();
            this.label3 = new System.Windows.Forms.Label();
            this.radioButtonStartPageLast = new System.Windows.Forms.RadioButton();
            this.radioButtonStartPageSelect = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.radioButtonDe = new System.Windows.Forms.RadioButton();
            this.radioButtonEn = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBoxUser = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.buttonPassword = new System.Windows.Forms.Button();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.buttonChange = new System.Windows.Forms.Button();
            this.buttonNew = new System.Windows.Forms.Button();
            this.listBoxUser = new System.Windows.Forms.ListBox();
            this.buttonChangeAdminPassword = new System.Windows.Forms.Button();
            this.panelCfgControls.SuspendLayout();
            this.groupBoxBase.SuspendLayout();
            this.panelAdminSettings.SuspendLayout();
            this.panelLampSettings.SuspendLayout();
            this.groupBoxUser.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelCfgControls
            // 
            this.panelCfgControls.Controls.Add(this.buttonChangeAdminPassword);
            this.panelCfgControls.Controls.Add(this.panelAdminSettings);
            this.panelCfgControls.Controls.Add(this.iM2Priviledges1);
            // 
            // iM2Priviledges1
            // 
            this.iM2Priviledges1.AsAdmin = true;
            this.iM2Priviledges1.Location = new System.Drawing.Point(4, -5);
            this.iM2Priviledges1.Name = "iM2Priviledges1";
            this.iM2Priviledges1.Size = new System.Drawing.Size(180, 40);
            this.iM2Priviledges1.TabIndex = 0;
            this.iM2Priviledges1.PriviledgesChangedEvent += new ZENLELIO.MTB.Config.PriviledgesChangedHandler(this.iM2Priviledges1_PriviledgesChangedEvent);
            // 
            // panelAdminSettings
            // 
            this.panelAdminSettings.Controls.Add(this.buttonRestore);
            this.panelAdminSettings.Controls.Add(this.buttonSave);
            this.panelAdminSettings.Controls.Add(this.panelAcr);
            this.panelAdminSettings.Controls.Add(this.label4);
            this.panelAdminSettings.Controls.Add(this.panelLampSettings);
            this.panelAdminSettings.Controls.Add(this.radioButtonLampFixed);
            this.panelAdminSettings.Controls.Add(this.radioButtonLampOldState);
            this.panelAdminSettings.Controls.Add(this.label3);
            this.panelAdminSettings.Controls.Add(this.panelStartPage);
            this.panelAdminSettings.Controls.Add(this.label2);
            this.panelAdminSettings.Controls.Add(this.panelLanguage);
            this.panelAdminSettings.Controls.Add(this.label1);
            this.panelAdminSettings.Controls.Add(this.groupBoxUser);
            this.panelAdminSettings.Location = new System.Drawing.Point(0, 32);
            this.panelAdminSettings.Name = "panelAdminSettings";
            this.panelAdminSettings.Size = new System.Drawing.Size(692, 344);
            this.panelAdminSettings.TabIndex = 1;
            // 
            // buttonRestore
            // 
            this.buttonRestore.Location = new System.Drawing.Point(560, 47);
            this.buttonRestore.Name = "buttonRestore";
            this.buttonRestore.Size = new System.Drawing.Size(120, 23);
            this.buttonRestore.TabIndex = 15;
            this.buttonRestore.Text = "Restore User Settings";
            this.buttonRestore.UseVisualStyleBackColor = true;
            this.buttonRestore.Click += new System.EventHandler(this.buttonRestore_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(560, 18);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(120, 23);
            this.buttonSave.TabIndex = 14;
            this.buttonSave.Text = "Save User Settings";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // panelAcr
            // 
            this.panelAcr.Controls.Add(this.radioButton5);
            this.panelAcr.Controls.Add(this.radioButton6);
            this.panelAcr.Location = new System.Drawing.Point(137, 290);
            this.panelAcr.Name = "panelAcr";
            this.panelAcr.Size = new System.Drawing.Size(160, 21);
            this.panelAcr.TabIndex = 12;
            // 
            // panelStartPage
            // 
            this.panelStartPage.Controls.Add(this.radioButtonStartPageLast);
            this.panelStartPage.Controls.Add(this.radioButtonStartPageSelect);
            this.panelStartPage.Location = new System.Drawing.Point(137, 204);
            this.panelStartPage.Name = "panelStartPage";
            this.panelStartPage.Size = new System.Drawing.Size(305, 21);
            this.panelStartPage.TabIndex = 5;
            // 
            // panelLanguage
            // 
            this.panelLanguage.Controls.Add(this.radioButtonDe);
            this.panelLanguage.Controls.Add(this.radioButtonEn);
            this.panelLanguage.Location = new System.Drawing.Point(137, 181);
            this.panelLanguage.Name = "panelLanguage";
            this.panelLanguage.Size = new System.Drawing.Size(190, 21);
            this.panelLanguage.TabIndex = 2;
            // 
            // radioButton5
            // 
            this.radioButton5.AutoSize = true;
            this.radioButton5.Location = new System.Drawing.Point(106, 0);
            this.radioButton5.Name = "radioButton5";
            this.radioButton5.Size = new System.Drawing.Size(50, 21);
            this.radioButton5.TabIndex = 13;
            this.radioButton5.TabStop = true;
            this.radioButton5.Text = "yyy";
            this.radioButton5.UseVisualStyleBackColor = true;
            // 
            // radioButton6
            // 
            this.radioButton6.AutoSize = true;
            this.radioButton6.Location = new System.Drawing.Point(0, 0);
            this.radioButton6.Name = "radioButton6";
            this.radioButton6.Size = new System.Drawing.Size(47, 21);
            this.radioButton6.TabIndex = 12;
            this.radioButton6.TabStop = true;
            this.radioButton6.Text = "xxx";
            this.radioButton6.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(16, 294);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(108, 17);
            this.label4.TabIndex = 11;
            this.label4.Text = "ACR Behaviour:";
            // 
            // panelLampSettings
            // 
            this.panelLampSettings.Controls.Add(this.radioButton3200);
            this.panelLampSettings.Controls.Add(this.radioButtonOn);
            this.panelLampSettings.Controls.Add(this.radioButtonOff);
            this.panelLampSettings.Controls.Add(this.panelLamp);
            this.panelLampSettings.Location = new System.Drawing.Point(343, 225);
            this.panelLampSettings.Name = "panelLampSettings";
            this.panelLampSettings.Size = new System.Drawing.Size(337, 64);
            this.panelLampSettings.TabIndex = 10;
            // 
            // panelLamp
            // 
            this.panelLamp.Controls.Add(this.radioButtonTL);
            this.panelLamp.Controls.Add(this.radioButtonRL);
            this.panelLamp.Location = new System.Drawing.Point(32, 9);
            this.panelLamp.Name = "panelLamp";
            this.panelLamp.Size = new System.Drawing.Size(160, 21);
            this.panelLamp.TabIndex = 4;
            // 
            // radioButton3200
            // 
            this.radioButton3200.AutoSize = true;
            this.radioButton3200.Location = new System.Drawing.Point(246, 32);
            this.radioButton3200.Name = "radioButton3200";
            this.radioButton3200.Size = new System.Drawing.Size(74, 21);
            this.radioButton3200.TabIndex = 8;
            this.radioButton3200.TabStop = true;
            this.radioButton3200.Text = "3200 K";
            this.radioButton3200.UseVisualStyleBackColor = true;
            // 
            // radioButtonOn
            // 
            this.radioButtonOn.AutoSize = true;
            this.radioButtonOn.Location = new System.Drawing.Point(138, 32);
            this.radioButtonOn.Name = "radioButtonOn";
            this.radioButtonOn.Size = new System.Drawing.Size(48, 21);
            this.radioButtonOn.TabIndex = 7;
            this.radioButtonOn.TabStop = true;
            this.radioButtonOn.Text = "On";
            this.radioButtonOn.UseVisualStyleBackColor = true;
            // 
            // radioButtonOff
            // 
            this.radioButtonOff.AutoSize = true;
            this.radioButtonOff.Location = new System.Drawing.Point(32, 32);
            this.radioButtonOff.Name = "radioButtonOff";
            this.radioButtonOff.Size = new System.Drawing.Size(48, 21);
            this.radioButtonOff.TabIndex = 6;
            this.radioButtonOff.TabStop = true;
            this.radioButtonOff.Text = "Off";
            this.radioButtonOff.UseVisualStyleBackColor = true;
            // 
            // radioButtonTL
            // 
            this.radioButtonTL.AutoSize = true;
            this.radioButtonTL.Location = new System.Drawing.Point(106, 0);
            this.radioButtonTL.Name = "radioButtonTL";
            this.radioButtonTL.Size = new System.Drawing.Size(46, 21);
            this.radioButtonTL.TabIndex = 5;
            this.radioButtonTL.TabStop = true;
            this.radioButtonTL.Text = "TL";
            this.radioButtonTL.UseVisualStyleBackColor = true;
            // 
            // radioButtonRL
            // 
            this.radioButtonRL.AutoSize = true;
            this.radioButtonRL.Location = new System.Drawing.Point(0, 0);
            this.radioButtonRL.Name = "radioButtonRL";
            this.radioButtonRL.Size = new System.Drawing.Size(47, 21);
            this.radioButtonRL.TabIndex = 4;
            this.radioButtonRL.TabStop = true;
            this.radioButtonRL.Text = "RL";
            this.radioButtonRL.UseVisualStyleBackColor = true;
            // 
            // radioButtonLampFixed
            // 
            this.radioButtonLampFixed.AutoSize = true;
            this.radioButtonLampFixed.Location = new System.Drawing.Point(243, 228);
            this.radioButtonLampFixed.Name = "radioButtonLampFixed";
            this.radioButtonLampFixed.Size = new System.Drawing.Size(121, 21);
            this.radioButtonLampFixed.TabIndex = 9;
            this.radioButtonLampFixed.TabStop = true;
            this.radioButtonLampFixed.Text = "Fixed Settings:";
            this.radioButtonLampFixed.UseVisualStyleBackColor = true;
            this.radioButtonLampFixed.CheckedChanged += new System.EventHandler(this.radioButtonLampFixed_CheckedChanged);
            // 
            // radioButtonLampOldState
            // 
            this.radioButtonLampOldState.AutoSize = true;
            this.radioButtonLampOldState.Location = new System.Drawing.Point(137, 228);
            this.radioButtonLampOldState.Name = "radioButtonLampOldState";
            this.radioButtonLampOldState.Size = new System.Drawing.Size(126, 21);
            this.radioButtonLampOldState.TabIndex = 8;
            this.radioButtonLampOldState.TabStop = true;
            this.radioButtonLampOldState.Text = "Switch off State";
            this.radioButtonLampOldState.UseVisualStyleBackColor = true;
            this.radioButtonLampOldState.CheckedChanged += new System.EventHandler(this.radioButtonLampOldState_CheckedChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(16, 232);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(120, 17);
            this.label3.TabIndex = 7;
            this.label3.Text = "Initial Lamp State:";
            // 
            // radioButtonStartPageLast
            // 
            this.radioButtonStartPageLast.AutoSize = true;
            this.radioButtonStartPageLast.Location = new System.Drawing.Point(106, 0);
            this.radioButtonStartPageLast.Name = "radioButtonStartPageLast";
            this.radioButtonStartPageLast.Size = new System.Drawing.Size(196, 21);
            this.radioButtonStartPageLast.TabIndex = 6;
            this.radioButtonStartPageLast.TabStop = true;
            this.radioButtonStartPageLast.Text = "Start Page of the last User";
            this.radioButtonStartPageLast.UseVisualStyleBackColor = true;
            // 
            // radioButtonStartPageSelect
            // 
            this.radioButtonStartPageSelect.AutoSize = true;
            this.radioButtonStartPageSelect.Location = new System.Drawing.Point(0, 0);
            this.radioButtonStartPageSelect.Name = "radioButtonStartPageSelect";
            this.radioButtonStartPageSelect.Size = new System.Drawing.Size(112, 21);
            this.radioButtonStartPageSelect.TabIndex = 5;
            this.radioButtonStartPageSelect.TabStop = true;
            this.radioButtonStartPageSelect.Text = "\"Select User\"";
            this.radioButtonStartPageSelect.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(16, 208);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(79, 17);
            this.label2.TabIndex = 4;
            this.label2.Text = "Start Page:";
            // 
            // radioButtonDe
            // 
            this.radioButtonDe.AutoSize = true;
            this.radioButtonDe.Location = new System.Drawing.Point(106, 0);
            this.radioButtonDe.Name = "radioButtonDe";
            this.radioButtonDe.Size = new System.Drawing.Size(80, 21);
            this.radioButtonDe.TabIndex = 3;
            this.radioButtonDe.TabStop = true;
            this.radioButtonDe.Text = "German";
            this.radioButtonDe.UseVisualStyleBackColor = true;
            // 
            // radioButtonEn
            // 
            this.radioButtonEn.AutoSize = true;
            this.radioButtonEn.Location = new System.Drawing.Point(0, 0);
            this.radioButtonEn.Name = "radioButtonEn";
            this.radioButtonEn.Size = new System.Drawing.Size(75, 21);
            this.radioButtonEn.TabIndex = 2;
            this.radioButtonEn.TabStop = true;
            this.radioButtonEn.Text = "English";
            this.radioButtonEn.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 183);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(106, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "TFT Language:";
            // 
            // groupBoxUser
            // 
            this.groupBoxUser.Controls.Add(this.label5);
            this.groupBoxUser.Controls.Add(this.button1);
            this.groupBoxUser.Controls.Add(this.buttonPassword);
            this.groupBoxUser.Controls.Add(this.buttonDelete);
            this.groupBoxUser.Controls.Add(this.buttonChange);
            this.groupBoxUser.Controls.Add(this.buttonNew);
            this.groupBoxUser.Controls.Add(this.listBoxUser);
            this.groupBoxUser.Location = new System.Drawing.Point(4, 4);
            this.groupBoxUser.Name = "groupBoxUser";
            this.groupBoxUser.Size = new System.Drawing.Size(532, 156);
            this.groupBoxUser.TabIndex = 0;
            this.groupBoxUser.TabStop = false;
            this.groupBoxUser.Text = "User";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 14);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(110, 17);
            this.label5.TabIndex = 6;
            this.label5.Text = "Available Users:";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(675, 62);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 5;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // buttonPassword
            // 
            this.buttonPassword.Location = new System.Drawing.Point(348, 101);
            this.buttonPassword.Name = "buttonPassword";
            this.buttonPassword.Size = new System.Drawing.Size(110, 23);
            this.buttonPassword.TabIndex = 4;
            this.buttonPassword.Text = "Set Password";
            this.buttonPassword.UseVisualStyleBackColor = true;
            this.buttonPassword.Click += new System.EventHandler(this.buttonPassword_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Location = new System.Drawing.Point(348, 72);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(110, 23);
            this.buttonDelete.TabIndex = 3;
            this.buttonDelete.Text = "Delete User";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // buttonChange
            // 
            this.buttonChange.Location = new System.Drawing.Point(348, 43);
            this.buttonChange.Name = "buttonChange";
            this.buttonChange.Size = new System.Drawing.Size(110, 23);
            this.buttonChange.TabIndex = 2;
            this.buttonChange.Text = "Change User";
            this.buttonChange.UseVisualStyleBackColor = true;
            this.buttonChange.Click += new System.EventHandler(this.buttonChange_Click);
            // 
            // buttonNew
            // 
            this.buttonNew.Location = new System.Drawing.Point(348, 14);
            this.buttonNew.Name = "buttonNew";
            this.buttonNew.Size = new System.Drawing.Size(110, 23);
            this.buttonNew.TabIndex = 1;
            this.buttonNew.Text = "New User";
            this.buttonNew.UseVisualStyleBackColor = true;
            this.buttonNew.Click += new System.EventHandler(this.buttonNew_Click);
            // 
            // listBoxUser
            // 
            this.listBoxUser.FormattingEnabled = true;
            this.listBoxUser.ItemHeight = 16;
            this.listBoxUser.Items.AddRange(new object[] {
            "USer1",
            "User2",
            "User3",
            "USer4",
            "User5",
            "User6",
            "USer7",
            "User8",
            "User9",
            "User10"});
            this.listBoxUser.Location = new System.Drawing.Point(111, 14);
            this.listBoxUser.Name = "listBoxUser";
            this.listBoxUser.Size = new System.Drawing.Size(129, 132);
            this.listBoxUser.TabIndex = 0;
            // 
            // buttonChangeAdminPassword
            // 
            this.buttonChangeAdminPassword.Location = new System.Drawing.Point(560, 3);
            this.buttonChangeAdminPassword.Name = "buttonChangeAdminPassword";
            this.buttonChangeAdminPassword.Size = new System.Drawing.Size(120, 23);
            this.buttonChangeAdminPassword.TabIndex = 16;
            this.buttonChangeAdminPassword.Text = "Change Password";
            this.buttonChangeAdminPassword.UseVisualStyleBackColor = true;
            this.buttonChangeAdminPassword.Click += new System.EventHandler(this.buttonChangeAdminPassword_Click);
            // 
            // PropCfgIM2AdminSettings
            // 
            this.Name = "PropCfgIM2AdminSettings";
            this.panelCfgControls.ResumeLayout(false);
            this.groupBoxBase.ResumeLayout(false);
            this.panelAdminSettings.ResumeLayout(false);
            this.panelAdminSettings.PerformLayout();
            this.panelLampSettings.ResumeLayout(false);
            this.panelLampSettings.PerformLayout();
            this.groupBoxUser.ResumeLayout(false);
            this.groupBoxUser.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panelAdminSettings;
        private System.Windows.Forms.Panel panelLanguage;
        private System.Windows.Forms.Panel panelStartPage;
        private System.Windows.Forms.Panel panelAcr;
        private System.Windows.Forms.Panel panelLamp;
        private System.Windows.Forms.GroupBox groupBoxUser;
        private System.Windows.Forms.ListBox listBoxUser;
        private System.Windows.Forms.Button buttonPassword;
        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.Button buttonChange;
        private System.Windows.Forms.Button buttonNew;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton radioButtonDe;
        private System.Windows.Forms.RadioButton radioButtonEn;
        private System.Windows.Forms.RadioButton radioButtonStartPageLast;
        private System.Windows.Forms.RadioButton radioButtonStartPageSelect;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton radioButtonLampFixed;
        private System.Windows.Forms.RadioButton radioButtonLampOldState;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panelLampSettings;
        private System.Windows.Forms.RadioButton radioButton3200;
        private System.Windows.Forms.RadioButton radioButtonOn;
        private System.Windows.Forms.RadioButton radioButtonOff;
        private System.Windows.Forms.RadioButton radioButtonTL;
        private System.Windows.Forms.RadioButton radioButtonRL;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.RadioButton radioButton5;
        private System.Windows.Forms.RadioButton radioButton6;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button buttonRestore;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button buttonChangeAdminPassword;
    }
}
