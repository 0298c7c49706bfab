/*
 * Adds a stage page on top of PropDeviceStage with editable X and Y step sizes and three speed
 * percentages. Values are read from the device configuration XML by XPath, both in the constructor
 * and in initFromConfig. Each text box's TextChanged handler writes its text back into the
 * matching element of configurationXmlNode, with commas turned into dots. The handlers are wired
 * inside InitializeComponent, so any text assigned afterwards is already pushed back into the XML.
 * PropDeviceStage's own InitializeComponent runs first, from the base constructor, and this one
 * then adds two group boxes to the inherited groupBoxBase.
 */
namespace ZENLELIO.MTB.Config
{
    using System;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.XPath;
    using System.Resources;
    using ZENLELIO.MTB.Api;
    using System.Drawing.Printing;
    using System.ComponentModel;


    /// <summary>
    /// This is the default MTBConfig device properties control. 
    /// If there is not a more specific properties control for a device the system will search for 
    /// a static properties control and take the next but one existing of the following list
    /// - here the list for an example:
    /// 
    ///   MTBConfig.PropDeviceStageGenericMAC5000_MyUserId
    ///   MTBConfig.PropDeviceStageGenericMAC5000_TableTop
    ///   MTBConfig.PropDeviceStageGenericMAC5000
    /// 
    /// 
    /// If anyone wants to implement something special for a device, he can create a specific control.
    /// </summary>
    public class PropDeviceStageGenericMAC5000 : PropDeviceStage
    {
        /// <summary>
        /// Holds the two step size fields and their labels. The group box is placed in the
        /// inherited groupBoxBase.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBoxStepSize;
        private System.Windows.Forms.GroupBox groupBoxSpeed;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Step size inputs use a pattern with an optional sign and either an integer or a decimal
        /// with a dot or comma, such as "+12" or "0,25".
        /// </summary>
        private RegularExpressionTextbox textBoxStepSizeX;
        private RegularExpressionTextbox textBoxStepSizeY;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
	    /// <summary>
	    /// Speed inputs share one pattern whose alternatives start with 100, with two digits or
	    /// with one digit, each allowing a dot or a comma.
	    /// </summary>
	    private RegularExpressionTextbox textBoxStartSpeed;
	    private RegularExpressionTextbox textBoxAcceleration;
        private System.Windows.Forms.Label label5;
        private RegularExpressionTextbox textBoxMaxSpeed;
        private System.Windows.Forms.Label label6;
        private System.ComponentModel.Container components;


        /// <summary>
        /// Default constructor.
        /// </summary>
        public PropDeviceStageGenericMAC5000()
        {
            InitializeComponent();
        }

        /// <summary>
        /// constructor.
        /// </summary>
        public PropDeviceStageGenericMAC5000(System.Windows.Forms.TreeNode configTreeNode, System.Xml.XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, System.Xml.XmlNode userComponentsXmlNode, ZENLELIO.MTB.Api.IMTBConfiguration MTBConfiguration) : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // This runs after InitializeComponent has wired the TextChanged handlers, so each
            // assignment also writes the text back to the matching element if that element exists.
            // For example, a value read as "0,5" is stored back as "0.5".
            textBoxStepSizeX.Text= MTBConfigUtil.GetStringFromNode(configurationXmlNode, ".//XAxis/StepSize", "0.1");
            textBoxStepSizeY.Text = MTBConfigUtil.GetStringFromNode(configurationXmlNode, ".//YAxis/StepSize", "0.1");

            // These are the same XPath strings as in initFromConfig; keep both lists in step when
            // adding a field.
            textBoxStartSpeed.Text = MTBConfigUtil.GetStringFromNode(configurationXmlNode, ".//StartSpeedPercent", "4");
            textBoxAcceleration.Text = MTBConfigUtil.GetStringFromNode(configurationXmlNode, ".//AccelerationPercent", "80");
            textBoxMaxSpeed.Text = MTBConfigUtil.GetStringFromNode(configurationXmlNode, ".//MaxSpeedPercent", "40");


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
            // Values are read from the passed node, but the TextChanged handlers write into
            // configurationXmlNode. When config is a different node, the texts therefore land in
            // the field's XML, not in config.
            textBoxStepSizeX.Text = MTBConfigUtil.GetStringFromNode(config, ".//XAxis/StepSize", "0.1");
            textBoxStepSizeY.Text = MTBConfigUtil.GetStringFromNode(config, ".//YAxis/StepSize", "0.1");
            textBoxStartSpeed.Text = MTBConfigUtil.GetStringFromNode(config, ".//StartSpeedPercent", "4");
            textBoxAcceleration.Text = MTBConfigUtil.GetStringFromNode(config, ".//AccelerationPercent", "80");
            textBoxMaxSpeed.Text = MTBConfigUtil.GetStringFromNode(config, ".//MaxSpeedPercent", "40");

            // The base call comes last, so PropDeviceStage then refreshes its stage control and
            // PropDevice reads its own fields.
            base.initFromConfig(config);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container is released only on the managed path; PropDeviceStage's cleanup runs
            // afterwards in either case.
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
            
		    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropDeviceStageGenericMAC5000));
		    this.groupBoxStepSize = new System.Windows.Forms.GroupBox();
		    this.textBoxStepSizeY = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
		    this.label2 = new System.Windows.Forms.Label();
		    this.textBoxStepSizeX = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
		    this.label1 = new System.Windows.Forms.Label();
            this.groupBoxSpeed = new System.Windows.Forms.GroupBox();
		    this.textBoxMaxSpeed = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
		    this.label6 = new System.Windows.Forms.Label();
		    this.textBoxAcceleration = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
		    this.label5 = new System.Windows.Forms.Label();
		    this.textBoxStartSpeed = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
		    this.label3 = new System.Windows.Forms.Label();
			this.groupBoxConnection.SuspendLayout();
			this.groupBoxBase.SuspendLayout();
			this.groupBoxStepSize.SuspendLayout();
		    this.groupBoxSpeed.SuspendLayout();
		    this.SuspendLayout();
		    // 
			// simulateHardware
			// 
            resources.ApplyResources(this.simulateHardware, "simulateHardware");
            // 
			// connection
			// 
            resources.ApplyResources(this.connection, "connection");
            // 
			// baudrate
			// 
            resources.ApplyResources(this.baudrate, "baudrate");
            // 
			// port
			// 
            resources.ApplyResources(this.port, "port");
            // 
			// handshake
			// 
            resources.ApplyResources(this.handshake, "handshake");
            // 
			// label4
			// 
            resources.ApplyResources(this.label4, "label4");
            // 
			// groupBoxConnection
			// 
            resources.ApplyResources(this.groupBoxConnection, "groupBoxConnection");
            // 
			// labelBaudrate
			// 
            resources.ApplyResources(this.labelBaudrate, "labelBaudrate");
            // 
			// labelPort
			// 
            resources.ApplyResources(this.labelPort, "labelPort");
            // 
			// labelHandshake
			// 
            resources.ApplyResources(this.labelHandshake, "labelHandshake");
            // 
			// labelIpAddress
			// 
            resources.ApplyResources(this.labelIpAddress, "labelIpAddress");
            // 
			// ipAddress
			// 
            resources.ApplyResources(this.ipAddress, "ipAddress");
            // 
			// ipPort
			// 
            resources.ApplyResources(this.ipPort, "ipPort");
            // 
			// labelIpPort
			// 
            resources.ApplyResources(this.labelIpPort, "labelIpPort");
            // 
			// comboBoxCANConnectetTo
			// 
            resources.ApplyResources(this.comboBoxCANConnectetTo, "comboBoxCANConnectetTo");
            // 
			// labelCANConnectetTo
			// 
            resources.ApplyResources(this.labelCANConnectetTo, "labelCANConnectetTo");
            // 
			// labelCAN
			// 
            resources.ApplyResources(this.labelCAN, "labelCAN");
            // 
			// groupBoxBase
			// 
            resources.ApplyResources(this.groupBoxBase, "groupBoxBase");
		    this.groupBoxBase.Controls.Add(this.groupBoxStepSize);
		    this.groupBoxBase.Controls.Add(this.groupBoxSpeed);
            this.groupBoxBase.Controls.SetChildIndex(this.groupBoxSpeed, 0);
		    this.groupBoxBase.Controls.SetChildIndex(this.groupBoxStepSize, 0);
		    this.groupBoxBase.Controls.SetChildIndex(this.simulateHardware, 0);
		    this.groupBoxBase.Controls.SetChildIndex(this.groupBoxConnection, 0);
            // 
			// groupBoxStepSize
			// 
            resources.ApplyResources(this.groupBoxStepSize, "groupBoxStepSize");
		    this.groupBoxStepSize.Controls.Add(this.textBoxStepSizeY);
		    this.groupBoxStepSize.Controls.Add(this.label2);
		    this.groupBoxStepSize.Controls.Add(this.textBoxStepSizeX);
		    this.groupBoxStepSize.Controls.Add(this.label1);
		    this.groupBoxStepSize.FlatStyle = System.Windows.Forms.FlatStyle.System;
		    this.groupBoxStepSize.Name = "groupBoxStepSize";
		    this.groupBoxStepSize.TabStop = false;
		    // 
			// textBoxStepSizeY
			// 
            resources.ApplyResources(this.textBoxStepSizeY, "textBoxStepSizeY");
		    this.textBoxStepSizeY.Name = "textBoxStepSizeY";
		    this.textBoxStepSizeY.RegularExpression = "[-+]?([0-9]*[\\.\\,][0-9]+|[0-9]+)";
		    this.textBoxStepSizeY.TextChanged += new System.EventHandler(this.textBoxStepSizeY_TextChanged);
		    // 
			// label2
			// 
            resources.ApplyResources(this.label2, "label2");
		    this.label2.Name = "label2";
		    // 
			// textBoxStepSizeX
			// 
            resources.ApplyResources(this.textBoxStepSizeX, "textBoxStepSizeX");
		    this.textBoxStepSizeX.Name = "textBoxStepSizeX";
		    this.textBoxStepSizeX.RegularExpression = "[-+]?([0-9]*[\\.\\,][0-9]+|[0-9]+)";
		    this.textBoxStepSizeX.TextChanged += new System.EventHandler(this.textBoxStepSizeX_TextChanged);
		    // 
			// label1
			// 
            resources.ApplyResources(this.label1, "label1");
		    this.label1.Name = "label1";
		    // 
	        // groupBoxSpeed
			// 
            resources.ApplyResources(this.groupBoxSpeed, "groupBoxSpeed");
		    this.groupBoxSpeed.Controls.Add(this.textBoxMaxSpeed);
		    this.groupBoxSpeed.Controls.Add(this.label6);
		    this.groupBoxSpeed.Controls.Add(this.textBoxAcceleration);
		    this.groupBoxSpeed.Controls.Add(this.label5);
		    this.groupBoxSpeed.Controls.Add(this.textBoxStartSpeed);
		    this.groupBoxSpeed.Controls.Add(this.label3);
		    this.groupBoxSpeed.FlatStyle = System.Windows.Forms.FlatStyle.System;
		    this.groupBoxSpeed.Name = "groupBoxSpeed";
		    this.groupBoxSpeed.TabStop = false;
		    // 
		    // textBoxMaxSpeed
			// 
            resources.ApplyResources(this.textBoxMaxSpeed, "textBoxMaxSpeed");
		    this.textBoxMaxSpeed.Name = "textBoxMaxSpeed";
		    this.textBoxMaxSpeed.RegularExpression = "(100[\\.\\,]?[0]+|[0-9][0-9][\\.\\,]?[0-9]+|[0-9][\\.\\,]?[0-9]+)";
		    this.textBoxMaxSpeed.TextChanged += new System.EventHandler(this.textBoxMaxSpeed_TextChanged);
		    // 
		    // label6
			// 
            resources.ApplyResources(this.label6, "label6");
		    this.label6.Name = "label6";
		    // 
		    // textBoxAcceleration
			// 
            resources.ApplyResources(this.textBoxAcceleration, "textBoxAcceleration");
		    this.textBoxAcceleration.Name = "textBoxAcceleration";
		    this.textBoxAcceleration.RegularExpression = "(100[\\.\\,]?[0]+|[0-9][0-9][\\.\\,]?[0-9]+|[0-9][\\.\\,]?[0-9]+)";
		    this.textBoxAcceleration.TextChanged += new System.EventHandler(this.textBoxAcceleration_TextChanged);
		    // 
		    // label5
			// 
            resources.ApplyResources(this.label5, "label5");
		    this.label5.Name = "label5";
		    // 
		    // textBoxStartSpeed
			// 
            resources.ApplyResources(this.textBoxStartSpeed, "textBoxStartSpeed");
		    this.textBoxStartSpeed.Name = "textBoxStartSpeed";
		    this.textBoxStartSpeed.RegularExpression = "(100[\\.\\,]?[0]+|[0-9][0-9][\\.\\,]?[0-9]+|[0-9][\\.\\,]?[0-9]+)";
		    this.textBoxStartSpeed.TextChanged += new System.EventHandler(this.textBoxStartSpeed_TextChanged);
		    // 
		    // label3
			// 
            resources.ApplyResources(this.label3, "label3");
		    this.label3.Name = "label3";
		    // 
		    // PropDeviceStageGenericMAC5000
			// 
            resources.ApplyResources(this, "$this");
		    this.Name = "PropDeviceStageGenericMAC5000";
		    this.groupBoxConnection.ResumeLayout(false);
		    this.groupBoxConnection.PerformLayout();
		    this.groupBoxBase.ResumeLayout(false);
		    this.groupBoxStepSize.ResumeLayout(false);
		    this.groupBoxStepSize.PerformLayout();
            this.groupBoxSpeed.ResumeLayout(false);
		    this.groupBoxSpeed.PerformLayout();
            this.ResumeLayout(false);
		}
        #endregion

        /// <summary>
        /// Fires on every edit, including assignments made in code. The XPath takes the first
        /// descendant XAxis/StepSize. When there is none, nothing is written and no element is
        /// created.
        /// </summary>
        private void textBoxStepSizeX_TextChanged(object sender, EventArgs e)
        {

            XmlNode stepsizeX;
            stepsizeX= configurationXmlNode.SelectSingleNode(".//XAxis/StepSize");
            if (stepsizeX != null)
            {
                // Replacing commas normalizes the decimal separator; "0,25" is stored as "0.25".
                stepsizeX.InnerText= (textBoxStepSizeX.Text.Replace(',', '.'));
            }

        }

        /// <summary>
        /// Mirrors the X handler for the first YAxis/StepSize element.
        /// </summary>
        private void textBoxStepSizeY_TextChanged(object sender, EventArgs e)
        {

            XmlNode stepsizeY;
            stepsizeY = configurationXmlNode.SelectSingleNode(".//YAxis/StepSize");
            if (stepsizeY != null)
            {
                stepsizeY.InnerText= (textBoxStepSizeY.Text.Replace(',', '.'));
            }

        }

        /// <summary>
        /// Writes the start speed percent with the same separator rule; "4,5" is stored as "4.5".
        /// </summary>
        private void textBoxStartSpeed_TextChanged(object sender, EventArgs e)
        {
            XmlNode startspeed;
            startspeed = configurationXmlNode.SelectSingleNode(".//StartSpeedPercent"); 
            if (startspeed != null)
            {
                    startspeed.InnerText= (textBoxStartSpeed.Text.Replace(',', '.'));
            }
        }

        /// <summary>
        /// Does the same write-back for AccelerationPercent; a missing element leaves the XML
        /// untouched.
        /// </summary>
        private void textBoxAcceleration_TextChanged(object sender, EventArgs e)
        {
            XmlNode acceleration;
            acceleration = configurationXmlNode.SelectSingleNode(".//AccelerationPercent");
            if (acceleration != null)
            {
                acceleration.InnerText= (textBoxAcceleration.Text.Replace(',', '.'));
            }
        }

        /// <summary>
        /// Does the same write-back for MaxSpeedPercent.
        /// </summary>
        private void textBoxMaxSpeed_TextChanged(object sender, EventArgs e)
        {
            XmlNode maxspeed;
            maxspeed = configurationXmlNode.SelectSingleNode(".//MaxSpeedPercent");
            if (maxspeed != null)
            {
                    maxspeed.InnerText= (textBoxMaxSpeed.Text.Replace(',', '.'));
                    
            }
        }
    }
}
