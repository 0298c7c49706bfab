namespace ZENLELIO.MTB.Config
{
    partial class PropDeviceMDS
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropDeviceMDS));
            this.simulateHardware = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxAOTFPort = new System.Windows.Forms.ComboBox();
            this.pictureBoxCheckConnect = new System.Windows.Forms.PictureBox();
            this.buttonCheckConnection = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.groupBoxBase.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCheckConnect)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxBase
            // 
            this.groupBoxBase.Controls.Add(this.pictureBoxCheckConnect);
            this.groupBoxBase.Controls.Add(this.buttonCheckConnection);
            this.groupBoxBase.Controls.Add(this.simulateHardware);
            this.groupBoxBase.Controls.Add(this.label1);
            this.groupBoxBase.Controls.Add(this.comboBoxAOTFPort);
            // 
            // simulateHardware
            // 
            resources.ApplyResources(this.simulateHardware, "simulateHardware");
            this.simulateHardware.Name = "simulateHardware";
            this.simulateHardware.CheckedChanged += new System.EventHandler(this.simulateHardware_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // comboBoxAOTFPort
            // 
            this.comboBoxAOTFPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAOTFPort.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxAOTFPort, "comboBoxAOTFPort");
            this.comboBoxAOTFPort.Name = "comboBoxAOTFPort";
            this.comboBoxAOTFPort.SelectedIndexChanged += new System.EventHandler(this.comboBoxAOTFPort_SelectedIndexChanged);
            // 
            // pictureBoxCheckConnect
            // 
            resources.ApplyResources(this.pictureBoxCheckConnect, "pictureBoxCheckConnect");
            this.pictureBoxCheckConnect.Name = "pictureBoxCheckConnect";
            this.pictureBoxCheckConnect.TabStop = false;
            // 
            // buttonCheckConnection
            // 
            resources.ApplyResources(this.buttonCheckConnection, "buttonCheckConnection");
            this.buttonCheckConnection.Name = "buttonCheckConnection";
            this.buttonCheckConnection.Click += new System.EventHandler(this.buttonCheckConnection_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "");
            this.imageList1.Images.SetKeyName(1, "");
            this.imageList1.Images.SetKeyName(2, "");
            // 
            // PropDeviceMDS
            // 
            this.Name = "PropDeviceMDS";
            this.groupBoxBase.ResumeLayout(false);
            this.groupBoxBase.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCheckConnect)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        protected System.Windows.Forms.CheckBox simulateHardware;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBoxAOTFPort;
        private System.Windows.Forms.PictureBox pictureBoxCheckConnect;
        private System.Windows.Forms.Button buttonCheckConnection;
        private System.Windows.Forms.ImageList imageList1;
    }
}
