/*
 * Shows the stage properties page. It builds on PropDevice's connection controls and places a
 * StageConfigControl inside the inherited groupBoxBase. The configuration constructor first lets
 * the base class run, then builds the layout from resources, then hands the device's configuration
 * node to the stage control through Init. initFromConfig later forwards a node to the same control
 * before the base class reads its own fields. Subclasses rely on this order, because their
 * constructor bodies run only after all of it has finished.
 */
namespace ZENLELIO.MTB.Config
{
    using System.Data;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.XPath;
    using System.Resources;

    using ZENLELIO.MTB.Api;
    using System.Drawing.Printing;

    /// <summary>
    /// This is the default MTBConfig device properties control. 
    /// If there is not a more specific properties control for a device the system will search for 
    /// a static properties control and take the next but one existing of the following list
    /// - here the list for an example:
    /// 
    ///   MTBConfig.PropDeviceStage_MyUserId
    ///   MTBConfig.PropDeviceStage_TableTop
    ///   MTBConfig.PropDeviceStage
    /// 
    /// 
    /// If anyone wants to implement something special for a device, he can create a specific control.
    /// </summary>
    /// 
    public class PropDeviceStage : PropDevice
    {
        /// <summary>
        /// Stage settings editor. It is created in InitializeComponent, so it exists before Init or
        /// InitFromConfig is called on it.
        /// </summary>
        private StageConfigControl stageConfigControl1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PropDeviceStage()
        {
            InitializeComponent();
        }

        public PropDeviceStage(System.Windows.Forms.TreeNode configTreeNode, System.Xml.XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, System.Xml.XmlNode userComponentsXmlNode, ZENLELIO.MTB.Api.IMTBConfiguration MTBConfiguration) : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
           
            // Reads the inherited configurationXmlNode field, not the parameter. The call must
            // follow InitializeComponent, which creates the control it uses.
            this.stageConfigControl1.Init(this.configurationXmlNode);
        }

        /// <summary>
        /// Here init the controls from the values noted in the configuration.
        /// Please call initFromConfig in the base class.
        /// </summary>
        /// <param name="config">The original config node. With this you can access 
        /// values outside the scope of config. 
        /// For most implementations you may like to do nothing in this method.
        /// </param>

        public override void initFromConfig(System.Xml.XmlNode config)
        {
            // The stage control is refreshed from the node before the base class reads its own
            // fields from the same node.
            this.stageConfigControl1.InitFromConfig(config);

            base.initFromConfig(config);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container is released only on the managed dispose path; base.Dispose runs in
            // either case.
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PropDeviceStage));
            this.stageConfigControl1 = new ZENLELIO.MTB.Config.StageConfigControl();
            this.groupBoxBase.SuspendLayout();
            // 
            // simulateHardware
            // 
            this.simulateHardware.Location = ((System.Drawing.Point)(resources.GetObject("simulateHardware.Location")));
            this.simulateHardware.Name = "simulateHardware";
            // 
            // connection
            // 
            this.connection.Name = "connection";
            // 
            // baudrate
            // 
            this.baudrate.Name = "baudrate";
            this.baudrate.Size = ((System.Drawing.Size)(resources.GetObject("baudrate.Size")));
            // 
            // port
            // 
            this.port.Name = "port";
            this.port.Size = ((System.Drawing.Size)(resources.GetObject("port.Size")));
            // 
            // handshake
            // 
            this.handshake.Name = "handshake";
            this.handshake.Size = ((System.Drawing.Size)(resources.GetObject("handshake.Size")));
            // 
            // label4
            // 
            this.label4.Name = "label4";
            // 
            // groupBoxConnection
            // 
            this.groupBoxConnection.Name = "groupBoxConnection";
            // 
            // labelBaudrate
            // 
            this.labelBaudrate.Name = "labelBaudrate";
            // 
            // labelPort
            // 
            this.labelPort.Name = "labelPort";
            // 
            // labelHandshake
            // 
            this.labelHandshake.Name = "labelHandshake";
            // 
            // labelIpAddress
            // 
            this.labelIpAddress.Name = "labelIpAddress";
            // 
            // ipAddress
            // 
            this.ipAddress.Name = "ipAddress";
            // 
            // ipPort
            // 
            this.ipPort.Name = "ipPort";
            // 
            // labelIpPort
            // 
            this.labelIpPort.Name = "labelIpPort";
            // 
            // comboBoxCANConnectetTo
            // 
            this.comboBoxCANConnectetTo.Name = "comboBoxCANConnectetTo";
            this.comboBoxCANConnectetTo.Size = ((System.Drawing.Size)(resources.GetObject("comboBoxCANConnectetTo.Size")));
            // 
            // labelCANConnectetTo
            // 
            this.labelCANConnectetTo.Name = "labelCANConnectetTo";
            // 
            // labelCAN
            // 
            this.labelCAN.Name = "labelCAN";
            // 
            // groupBoxBase
            // 
            this.groupBoxBase.Controls.Add(this.stageConfigControl1);
            this.groupBoxBase.Name = "groupBoxBase";
            this.groupBoxBase.Controls.SetChildIndex(this.stageConfigControl1, 0);
            this.groupBoxBase.Controls.SetChildIndex(this.simulateHardware, 0);
            this.groupBoxBase.Controls.SetChildIndex(this.groupBoxConnection, 0);
            // 
            // stageConfigControl1
            // 
            this.stageConfigControl1.AccessibleDescription = resources.GetString("stageConfigControl1.AccessibleDescription");
            this.stageConfigControl1.AccessibleName = resources.GetString("stageConfigControl1.AccessibleName");
            this.stageConfigControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("stageConfigControl1.Anchor")));
            this.stageConfigControl1.AutoScroll = ((bool)(resources.GetObject("stageConfigControl1.AutoScroll")));
            this.stageConfigControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("stageConfigControl1.AutoScrollMargin")));
            this.stageConfigControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("stageConfigControl1.AutoScrollMinSize")));
            this.stageConfigControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("stageConfigControl1.BackgroundImage")));
            this.stageConfigControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("stageConfigControl1.Dock")));
            this.stageConfigControl1.Enabled = ((bool)(resources.GetObject("stageConfigControl1.Enabled")));
            this.stageConfigControl1.Font = ((System.Drawing.Font)(resources.GetObject("stageConfigControl1.Font")));
            this.stageConfigControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("stageConfigControl1.ImeMode")));
            this.stageConfigControl1.Location = ((System.Drawing.Point)(resources.GetObject("stageConfigControl1.Location")));
            this.stageConfigControl1.Name = "stageConfigControl1";
            this.stageConfigControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("stageConfigControl1.RightToLeft")));
            this.stageConfigControl1.Size = ((System.Drawing.Size)(resources.GetObject("stageConfigControl1.Size")));
            this.stageConfigControl1.TabIndex = ((int)(resources.GetObject("stageConfigControl1.TabIndex")));
            this.stageConfigControl1.Visible = ((bool)(resources.GetObject("stageConfigControl1.Visible")));
            // 
            // PropDeviceStage
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "PropDeviceStage";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            this.groupBoxBase.ResumeLayout(false);
        }
        #endregion
    }
}
