using System.Windows.Forms;

namespace ZENLELIO.MTB.Config {
    partial class PropDeviceLasermodul {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            cmbBoxPort = new ComboBox();
            lblPortTxt = new Label();
            grBoxCanSim = new GroupBox();
            flowPanelCanNodes = new FlowLayoutPanel();
            this.groupBoxBase.SuspendLayout();
            grBoxCanSim.SuspendLayout();
            SuspendLayout();
            //
            // simulateHardware
            //
            this.simulateHardware.CheckedChanged += new System.EventHandler(this.simulateHardware_CheckedChanged);
            //
            // groupBoxBase
            //
            this.groupBoxBase.Controls.Add(grBoxCanSim);
            this.groupBoxBase.Controls.Add(lblPortTxt);
            this.groupBoxBase.Controls.Add(cmbBoxPort);
            this.groupBoxBase.Controls.SetChildIndex(this.simulateHardware, 0);
            this.groupBoxBase.Controls.SetChildIndex(this.cmbBoxPort, 0);
            this.groupBoxBase.Controls.SetChildIndex(this.lblPortTxt, 0);
            this.groupBoxBase.Controls.SetChildIndex(this.grBoxCanSim, 0);
            //
            // cmbBoxPort
            //
            cmbBoxPort.FormattingEnabled = true;
            cmbBoxPort.Location = new System.Drawing.Point(24, 100);
            cmbBoxPort.Name = "cmbBoxPort";
            cmbBoxPort.Size = new System.Drawing.Size(172, 21);
            cmbBoxPort.TabIndex = 4;
            //
            // lblPortTxt
            //
            lblPortTxt.AutoSize = true;
            lblPortTxt.Location = new System.Drawing.Point(21, 84);
            lblPortTxt.Name = "lblPortTxt";
            lblPortTxt.Size = new System.Drawing.Size(26, 13);
            lblPortTxt.TabIndex = 5;
            lblPortTxt.Text = "Port";
            //
            // grBoxCanSim
            //
            grBoxCanSim.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            grBoxCanSim.AutoSize = true;
            grBoxCanSim.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            grBoxCanSim.Controls.Add(flowPanelCanNodes);
            grBoxCanSim.Location = new System.Drawing.Point(24, 127);
            grBoxCanSim.MinimumSize = new System.Drawing.Size(150, 0);
            grBoxCanSim.Name = "grBoxCanSim";
            grBoxCanSim.Size = new System.Drawing.Size(150, 38);
            grBoxCanSim.TabIndex = 10;
            grBoxCanSim.TabStop = false;
            grBoxCanSim.Text = "Simulate CAN nodes";
            //
            // flowPanelCanNodes
            //
            flowPanelCanNodes.AutoSize = true;
            flowPanelCanNodes.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowPanelCanNodes.FlowDirection = FlowDirection.TopDown;
            flowPanelCanNodes.Location = new System.Drawing.Point(6, 19);
            flowPanelCanNodes.Name = "flowPanelCanNodes";
            flowPanelCanNodes.Size = new System.Drawing.Size(0, 0);
            flowPanelCanNodes.TabIndex = 0;
            //
            // PropDeviceLasermodul
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "PropDeviceLasermodul";
            Load += new System.EventHandler(this.PropDeviceLasermodul_Load);
            this.groupBoxBase.ResumeLayout(false);
            this.groupBoxBase.PerformLayout();
            grBoxCanSim.ResumeLayout(false);
            grBoxCanSim.PerformLayout();
            ResumeLayout(false);
        }

        private Label lblPortTxt;
        private ComboBox cmbBoxPort;
        private GroupBox grBoxCanSim;
        private FlowLayoutPanel flowPanelCanNodes;
    }
}
