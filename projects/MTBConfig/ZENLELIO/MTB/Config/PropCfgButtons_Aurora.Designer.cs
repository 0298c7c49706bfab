namespace ZENLELIO.MTB.Config
{
	partial class PropCfgButtons_Aurora
	{
		/// <summary> 
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			phxAdminPriviledges1.AdminPriviledgesChangedEvent -= new AdminPriviledgesChangedHandler(phxAdminPriviledges1_AdminPriviledgesChangedEvent);
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code

		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropCfgButtons_Aurora));
			this.groupBoxSettings = new System.Windows.Forms.GroupBox();
			this.ButtonSettingsUser = new System.Windows.Forms.RadioButton();
			this.ButtonSettingsDefault = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.panelButtonSettings = new System.Windows.Forms.Panel();
			this.groupBoxRight = new System.Windows.Forms.GroupBox();
			this.comboBoxLeftBack = new System.Windows.Forms.ComboBox();
			this.comboBoxLeftMid = new System.Windows.Forms.ComboBox();
			this.comboBoxLeftUp = new System.Windows.Forms.ComboBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.comboBoxRightBack = new System.Windows.Forms.ComboBox();
			this.comboBoxRightMid = new System.Windows.Forms.ComboBox();
			this.comboBoxRightUp = new System.Windows.Forms.ComboBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.groupBoxDockingStation = new System.Windows.Forms.GroupBox();
			this.comboBoxDockBack = new System.Windows.Forms.ComboBox();
			this.comboBoxDockMid = new System.Windows.Forms.ComboBox();
			this.comboBoxDockUp = new System.Windows.Forms.ComboBox();
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.phxAdminPriviledges1 = new ZENLELIO.MTB.Config.PhxAdminPriviledges();
			this.panelCfgControls.SuspendLayout();
			this.groupBoxBase.SuspendLayout();
			this.groupBoxSettings.SuspendLayout();
			this.panelButtonSettings.SuspendLayout();
			this.groupBoxRight.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.groupBoxDockingStation.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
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
			this.panelButtonSettings.Controls.Add(this.groupBoxDockingStation);
			resources.ApplyResources(this.panelButtonSettings, "panelButtonSettings");
			this.panelButtonSettings.Name = "panelButtonSettings";
			// 
			// groupBoxRight
			// 
			this.groupBoxRight.Controls.Add(this.comboBoxLeftBack);
			this.groupBoxRight.Controls.Add(this.comboBoxLeftMid);
			this.groupBoxRight.Controls.Add(this.comboBoxLeftUp);
			this.groupBoxRight.Controls.Add(this.pictureBox2);
			this.groupBoxRight.Controls.Add(this.comboBoxRightBack);
			this.groupBoxRight.Controls.Add(this.comboBoxRightMid);
			this.groupBoxRight.Controls.Add(this.comboBoxRightUp);
			this.groupBoxRight.Controls.Add(this.pictureBox1);
			resources.ApplyResources(this.groupBoxRight, "groupBoxRight");
			this.groupBoxRight.Name = "groupBoxRight";
			this.groupBoxRight.TabStop = false;
			// 
			// comboBoxLeftBack
			// 
			this.comboBoxLeftBack.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.comboBoxLeftBack, "comboBoxLeftBack");
			this.comboBoxLeftBack.Name = "comboBoxLeftBack";
			// 
			// comboBoxLeftMid
			// 
			this.comboBoxLeftMid.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.comboBoxLeftMid, "comboBoxLeftMid");
			this.comboBoxLeftMid.Name = "comboBoxLeftMid";
			// 
			// comboBoxLeftUp
			// 
			this.comboBoxLeftUp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.comboBoxLeftUp, "comboBoxLeftUp");
			this.comboBoxLeftUp.Name = "comboBoxLeftUp";
			// 
			// pictureBox2
			// 
			resources.ApplyResources(this.pictureBox2, "pictureBox2");
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.TabStop = false;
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
			// groupBoxDockingStation
			// 
			this.groupBoxDockingStation.Controls.Add(this.comboBoxDockBack);
			this.groupBoxDockingStation.Controls.Add(this.comboBoxDockMid);
			this.groupBoxDockingStation.Controls.Add(this.comboBoxDockUp);
			this.groupBoxDockingStation.Controls.Add(this.pictureBox3);
			resources.ApplyResources(this.groupBoxDockingStation, "groupBoxDockingStation");
			this.groupBoxDockingStation.Name = "groupBoxDockingStation";
			this.groupBoxDockingStation.TabStop = false;
			// 
			// comboBoxDockBack
			// 
			this.comboBoxDockBack.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.comboBoxDockBack, "comboBoxDockBack");
			this.comboBoxDockBack.Name = "comboBoxDockBack";
			// 
			// comboBoxDockMid
			// 
			this.comboBoxDockMid.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.comboBoxDockMid, "comboBoxDockMid");
			this.comboBoxDockMid.Name = "comboBoxDockMid";
			// 
			// comboBoxDockUp
			// 
			this.comboBoxDockUp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.comboBoxDockUp, "comboBoxDockUp");
			this.comboBoxDockUp.Name = "comboBoxDockUp";
			// 
			// pictureBox3
			// 
			resources.ApplyResources(this.pictureBox3, "pictureBox3");
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.TabStop = false;
			// 
			// phxAdminPriviledges1
			// 
			resources.ApplyResources(this.phxAdminPriviledges1, "phxAdminPriviledges1");
			this.phxAdminPriviledges1.Name = "phxAdminPriviledges1";
			// 
			// PropCfgButtons_Aurora
			// 
			this.Name = "PropCfgButtons_Aurora";
			this.panelCfgControls.ResumeLayout(false);
			this.groupBoxBase.ResumeLayout(false);
			this.groupBoxSettings.ResumeLayout(false);
			this.panelButtonSettings.ResumeLayout(false);
			this.groupBoxRight.ResumeLayout(false);
			this.groupBoxRight.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.groupBoxDockingStation.ResumeLayout(false);
			this.groupBoxDockingStation.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.RadioButton ButtonSettingsDefault;
		private System.Windows.Forms.RadioButton ButtonSettingsUser;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBoxSettings;
		private PhxAdminPriviledges phxAdminPriviledges1;
		private System.Windows.Forms.GroupBox groupBoxDockingStation;
		private System.Windows.Forms.ComboBox comboBoxDockBack;
		private System.Windows.Forms.ComboBox comboBoxDockMid;
		private System.Windows.Forms.ComboBox comboBoxDockUp;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.GroupBox groupBoxRight;
		private System.Windows.Forms.ComboBox comboBoxLeftBack;
		private System.Windows.Forms.ComboBox comboBoxLeftMid;
		private System.Windows.Forms.ComboBox comboBoxLeftUp;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.ComboBox comboBoxRightBack;
		private System.Windows.Forms.ComboBox comboBoxRightMid;
		private System.Windows.Forms.ComboBox comboBoxRightUp;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel panelButtonSettings;
	}
}
