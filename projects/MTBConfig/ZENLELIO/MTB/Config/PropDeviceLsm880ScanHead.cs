/*
 * Property page that binds WinForms check boxes to elements of a scan-head device's XML
 * configuration and writes them back. The constructors build the controls, read a user-level
 * environment flag that unlocks per-node CAN simulation, and preset the image-flip boxes from the
 * first stand device found beside this one. initFromConfig loads each section into its controls
 * and immediately calls the matching prepareSave_ helper, so loading already rewrites the XML. It
 * also appends a light-source suffix to component ids and light-path locations, then copies one
 * slave's simulation mode to the others. prepareSave runs the same slave copy, the base save and
 * every section write-back, sharing configurationXmlNode and the controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
    public class PropDeviceLsm880ScanHead : PropSimulation
    {
        /// <summary>
        /// Designer-path constructor: it sets up the controls and the flag only, with no
        /// stand-based flip defaults because no XML is given.
        /// </summary>
        public PropDeviceLsm880ScanHead() : base()
        {
            InitializeComponent();

            // Only user-scope variables are read. ToUpper makes the test case-insensitive, so
            // "true" or "True" enables the mode; any other value or a missing variable leaves the
            // field at its default false.
            IDictionary environmentVariables = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
            if (environmentVariables.Contains("MTB_CONFIG_LABOR"))
            {
                if (environmentVariables["MTB_CONFIG_LABOR"].ToString().ToUpper() == "TRUE")
                {
                    m_AllowUnsupportedConfig = true;
                }
            }
            // Besides hiding the group, the same flag turns initFromConfig_CanNodeSim,
            // prepareSave_CanNodeSim and the CAN part of simulateHardware_CheckedChanged into
            // no-ops.
            grBoxCanSim.Visible = m_AllowUnsupportedConfig;
        }

        public PropDeviceLsm880ScanHead(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();

            IDictionary environmentVariables = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
            if (environmentVariables.Contains("MTB_CONFIG_LABOR"))
            {
                if (environmentVariables["MTB_CONFIG_LABOR"].ToString().ToUpper() == "TRUE")
                {
                    m_AllowUnsupportedConfig = true;
                }
            }
            grBoxCanSim.Visible = m_AllowUnsupportedConfig;

            //check parent stand for the default image flip
            string parentName = "";
            // The XPath searches every descendant of the parent, siblings included, for a Device
            // whose Name contains ".Stand"; only the first match in document order counts. With no
            // match parentName stays empty, no case applies and all three flip boxes stay
            // unchecked.
            XmlNodeList parentNodeList = configurationXmlNode.ParentNode.SelectNodes(".//Device[contains(@Name,'.Stand')]");
            if ((parentNodeList != null) && (parentNodeList.Count > 0))
            {
                parentName = parentNodeList[0].Attributes["Name"].InnerText;
            }

            // The first stand group gets both mirror boxes and the second gets the axis exchange.
            // These are only presets: initFromConfig_XChange reloads all three boxes from the XML.
            switch (parentName)
            {
                case "ImagerZ2.Stand":
                case "ImagerM2.Stand":
                case "ImagerZ2Vario.Stand":
                case "ImagerA2Vario.Stand":
                case "Aurora.Stand":
                    chckBxMirrorX.Checked = true;
                    chckBxMirrorY.Checked = true;
                    break;

                case "AquilaZ.Stand":
                case "AquilaD.Stand":
                    chckBxExchangeXY.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Each init helper ends by calling its prepareSave_ counterpart, so loading normalises the
        /// stored text. For example, UseZPiezoAxis text "true" parses to true, checks the box and
        /// is written back as "True" by bool.ToString.
        /// </summary>
        public override void initFromConfig(XmlNode config)
        {
            base.initFromConfig(config);

            initFromConfig_Piezo(config);
            initFromConfig_XChange(config);
            initFromConfig_CanNodeSim(config);
            // The prefix step also runs on load. It is guarded by "_" checks, so an MTBId "X"
            // becomes "X_Top" once, and later calls see the underscore and leave it alone.
            prepareSave_Prefix();

            SetSimulationSettingsForAllSlaves();
        }

        public override void prepareSave()
        {
            // Slave simulation modes are synchronised before base.prepareSave and the section
            // write-backs run.
            SetSimulationSettingsForAllSlaves();

            base.prepareSave();

            prepareSave_Piezo();
            prepareSave_Prefix();
            prepareSave_AllowedConfig();
            prepareSave_XChange();
            prepareSave_CanNodeSim();
        }

        /// <summary>
        /// The source is the first node in document order that GetDeviceNodes returns for this
        /// XPath. Its SimulationMode text is copied to every later match that has a SimulationMode
        /// child. The XPath compares attribute text exactly, so only the lowercase value 'true'
        /// counts. With zero or one match nothing changes.
        /// </summary>
        private void SetSimulationSettingsForAllSlaves()
        {
            XmlNode[] slaveNodeArray;
            //if we have multiple slaves of <Slave OwnPropDevice="False"> we need to get the values of the first <Slave OwnPropDevice="True"> node and use them for all other <Slave OwnPropDevice="False">
            slaveNodeArray = GetDeviceNodes(".//Slave [not(@OwnPropDevice='true') or @UseSimulationSettings='true']");
            // The loop starts at 1 because index 0 is the source being copied.
            for (int i = 1; i < slaveNodeArray.Length; i++)
            {
                XmlNode simNode = slaveNodeArray[i]["SimulationMode"];
                if (simNode != null)
                {
                    simNode.InnerText = slaveNodeArray[0]["SimulationMode"].InnerText;
                }
            }
        }

        /// <summary>
        /// The UseZPiezoAxis element in the first scanner-device component under the parent
        /// receives the box state. Only when the box is checked is ScannerRtID pointed at the piezo
        /// RtObject. Unchecking rewrites UseZPiezoAxis but leaves ScannerRtID as it was.
        /// </summary>
        private void prepareSave_Piezo()
        {
            // The box is enabled only when this device's Name contains the checked substring;
            // otherwise it is disabled and nothing is written.
            if (configurationXmlNode.Attributes["Name"].Value.Contains("LSM880"))
            {
                chckBxUsePiezo.Enabled = true;

                XmlNode ndComponent = configurationXmlNode.ParentNode.SelectSingleNode(".//Component[contains(@Class,'MTBRTCtrlScannerDevice')]");
                if (ndComponent != null)
                {
                    XmlNode ndUsePiezo = ndComponent.SelectSingleNode("descendant::UseZPiezoAxis");
                    if (ndUsePiezo != null) ndUsePiezo.InnerText = chckBxUsePiezo.Checked.ToString();
                }

                if (chckBxUsePiezo.Checked == true)
                {
                    XmlNode ndZScannerComponent = configurationXmlNode.ParentNode.SelectSingleNode(".//Component[contains(@MTBId,'MTBLSM880ScannerZ')]");
                    XmlNode ndPiezoFocusScanner = configurationXmlNode.ParentNode.SelectSingleNode(".//RtObject[contains(@RtId,'PiezoFocusScanner')]");
                    // Both nodes must exist; the RtId is then copied verbatim into the component's
                    // ScannerRtID descendant.
                    if (ndZScannerComponent != null && ndPiezoFocusScanner != null)
                    {
                        XmlNode ndScannerRtId = ndZScannerComponent.SelectSingleNode("descendant::ScannerRtID");
                        ndScannerRtId.InnerText = ndPiezoFocusScanner.Attributes["RtId"].InnerText;
                    }
                }
            }
            else //LSM780 stand
            {
                chckBxUsePiezo.Enabled = false;
            }
        }

        /// <summary>
        /// A missing UseZPiezoAxis element leaves the box as it was, not cleared. The write-back at
        /// the end then stores that state.
        /// </summary>
        private void initFromConfig_Piezo(XmlNode config)
        {
            XmlNode ndCtrlDevice = config.ParentNode.SelectSingleNode(".//Component[contains(@Class,'MTBRTCtrlScannerDevice')]");

            //if we have a LSM880 set the Piezo check box
            if (config.Attributes["Name"].Value.Contains("LSM880"))
            {
                chckBxUsePiezo.Enabled = true;

                XmlNode ndUsePiezo = ndCtrlDevice == null ? null : ndCtrlDevice.SelectSingleNode("descendant::UseZPiezoAxis");
                if (ndUsePiezo != null)
                {
                    bool val = false;
                    // TryParse ignores case and surrounding whitespace; any other text sets val to
                    // false, so the box is unchecked.
                    bool.TryParse(ndUsePiezo.InnerText, out val);
                    chckBxUsePiezo.Checked = val;
                }
            }
            else  //LSM780 stand
            {
                chckBxUsePiezo.Enabled = false;
            }

            prepareSave_Piezo();
        }

        /// <summary>
        /// Each of the three elements is looked up separately, so a component that has only some of
        /// them gets only those written.
        /// </summary>
        private void prepareSave_XChange()
        {
            XmlNode ndComponent = configurationXmlNode.ParentNode.SelectSingleNode(".//Component[contains(@Class,'MTBRTCtrlScannerDevice')]");
            if (ndComponent != null)
            {
                XmlNode ndExchangeXY = ndComponent.SelectSingleNode("descendant::ExchangeXY");
                if (ndExchangeXY != null) ndExchangeXY.InnerText = chckBxExchangeXY.Checked.ToString();

                ndExchangeXY = ndComponent.SelectSingleNode("descendant::MirrorX");
                if (ndExchangeXY != null) ndExchangeXY.InnerText = chckBxMirrorX.Checked.ToString();

                ndExchangeXY = ndComponent.SelectSingleNode("descendant::MirrorY");
                if (ndExchangeXY != null) ndExchangeXY.InnerText = chckBxMirrorY.Checked.ToString();
            }
        }

        private void initFromConfig_XChange(XmlNode config)
        {
            XmlNode ndComponent = config.ParentNode.SelectSingleNode(".//Component[contains(@Class,'MTBRTCtrlScannerDevice')]");

            // The boxes are cleared first, so a missing element reads as false and overrides the
            // stand defaults.
            chckBxExchangeXY.Checked = false;
            chckBxMirrorX.Checked = false;
            chckBxMirrorY.Checked = false;
            // Without a scanner-device component the method returns before the write-back, leaving
            // all three boxes false and the XML untouched.
            if (ndComponent == null)
                return;

            XmlNode ndExchangeXY = ndComponent.SelectSingleNode("descendant::ExchangeXY");
            if (ndExchangeXY != null)
            {
                bool val = false;
                bool.TryParse(ndExchangeXY.InnerText, out val);
                chckBxExchangeXY.Checked = val;
            }

            ndExchangeXY = ndComponent.SelectSingleNode("descendant::MirrorX");
            if (ndExchangeXY != null)
            {
                bool val = false;
                bool.TryParse(ndExchangeXY.InnerText, out val);
                chckBxMirrorX.Checked = val;
            }

            ndExchangeXY = ndComponent.SelectSingleNode("descendant::MirrorY");
            if (ndExchangeXY != null)
            {
                bool val = false;
                bool.TryParse(ndExchangeXY.InnerText, out val);
                chckBxMirrorY.Checked = val;
            }

            prepareSave_XChange();
        }

        /// <summary>
        /// Per-node values are written only when this device's own SimulationMode parses as false.
        /// If the whole device is simulated, or its text is unparsable, the CAN devices keep their
        /// stored values.
        /// </summary>
        private void prepareSave_CanNodeSim()
        {
            if (m_AllowUnsupportedConfig)
            {
                if (configurationXmlNode["SimulationMode"] != null)
                {
                    bool v;

                    if (bool.TryParse(configurationXmlNode["SimulationMode"].InnerText, out v))
                    {
                        if (v == false)
                        {
                            foreach (Control ct in flowPanelCanNodes.Controls)
                            {
                                if (ct is CheckBox)
                                {
                                    // The box text has the form "Name (0xNN)". For "Laser (0x1A)",
                                    // IndexOf('(') is 6 and Substring(0, 5) gives "Laser",
                                    // dropping the space before the parenthesis.
                                    string nodeName = ct.Text.Substring(0, ct.Text.IndexOf('(') - 1);

                                    // The match is on DisplayName containing the name, so the
                                    // first device in document order whose display name includes
                                    // it, such as "Laser2" for "Laser", receives the value.
                                    XmlNode nd = configurationXmlNode.ParentNode.SelectSingleNode(".//Device[contains(@DisplayName,'" + nodeName + "')]");
                                    if (nd != null && nd["SimulationMode"] != null)
                                    {
                                        nd["SimulationMode"].InnerText = (ct as CheckBox).Checked.ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check boxes are offered only for CAN devices whose MyChildId equals a ChildId of one of
        /// this device's Slave descendants. The devices are found anywhere under the parent by
        /// class substring, and a box is appended for each in document order.
        /// </summary>
        private void initFromConfig_CanNodeSim(XmlNode config)
        {
            if (m_AllowUnsupportedConfig)
            {
                //Get childID's for CAN boards (29B -defines for Slave-Children)
                List<string> childIds = new List<string>();

                XmlNodeList nodeList = config.SelectNodes("descendant::Slave");
                if (nodeList != null)
                {
                    foreach (XmlNode slave in nodeList)
                    {
                        if (slave.Attributes["ChildId"] != null)
                        {
                            childIds.Add(slave.Attributes["ChildId"].Value.ToString());
                        }
                    }
                }

                //get all needed driver/protocol-handler
                XmlNodeList deviceNodeList = config.ParentNode.SelectNodes(".//Device[contains(@Class,'MTBRTCtrlDeviceCan29LSM') or contains(@Class,'MTBRTCtrlDeviceMainCan29LSM')]");
                if (deviceNodeList != null)
                {
                    foreach (XmlNode device in deviceNodeList)
                    {
                        if (device.Attributes["MyChildId"] != null)
                        {
                            //check MyChildId against childIds
                            if (childIds.Contains(device.Attributes["MyChildId"].Value.ToString()))
                            {
                                CheckBox c = new CheckBox();
                                // Convert.ToInt32 reads CanNode as a decimal string, and X2 writes
                                // it as uppercase hex padded to two digits. For example, "26"
                                // becomes "(0x1A)" and "5" becomes "(0x05)".
                                // prepareSave_CanNodeSim later cuts this text at the '('.
                                string checkBoxText = device.Attributes["DisplayName"].Value.ToString() + " (0x" + Convert.ToInt32(device.Attributes["CanNode"].Value).ToString("X2") + ")";
                                c.AutoSize = true;
                                c.Text = checkBoxText;
                                c.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                                flowPanelCanNodes.Controls.Add(c);

                                //check for SimulationModes
                                if (device["SimulationMode"] != null)
                                {
                                    bool v;

                                    // A missing or unparsable SimulationMode leaves the new box
                                    // unchecked.
                                    if (bool.TryParse(device["SimulationMode"].InnerText, out v))
                                    {
                                        c.Checked = v;
                                    }
                                }
                            }
                        }
                    }
                }

                // Writing back right after building the boxes stores the parsed values in the same
                // "True"/"False" form.
                prepareSave_CanNodeSim();
            }
        }

        /// <summary>
        /// The suffix comes from the first stand device found beside this one: "_Top" for the first
        /// group, a tree-derived side for the second, and an empty string otherwise, in which case
        /// every append below leaves the text unchanged.
        /// </summary>
        private void prepareSave_Prefix()
        {
            //check parent for specification of right & left light source
            string lightSource = "";
            string parentName = "";
            XmlNodeList nodeList = configurationXmlNode.ParentNode.SelectNodes(".//Device[contains(@Name,'.Stand')]");
            if (nodeList != null && nodeList.Count > 0)
            {
                parentName = nodeList[0].Attributes["Name"].InnerText;
            }

            switch (parentName)
            {
                //no prefix but add "_Top" to TransmittedLightSource which was generated in tool:
                case "ImagerZ1.Stand":
                case "ImagerZ2.Stand":
                case "ImagerM1.Stand":
                case "ImagerM2.Stand":
                case "ImagerZ2Vario.Stand":
                case "ImagerA2Vario.Stand":
                case "Aurora.Stand":
                    lightSource = "_Top";
                    break;

                case "AquilaZ.Stand":
                case "AquilaD.Stand":
                    lightSource = FindPrefix(this.configTreeNode);
                    break;
            }

            //modify MTBId of <Component MTBId="MTBLsmScanHeadDevice"> and <Component MTBId="MTBCtrlDeviceLSM880"> to MTBId="MTBLsmScanHeadDevice_Left"
            if (!configurationXmlNode["Components"]["Component"].Attributes["MTBId"].InnerText.Contains("_"))
                configurationXmlNode["Components"]["Component"].Attributes["MTBId"].InnerText += lightSource;

            //change LightPathLocation from <LightPathLocation>TransmittedLightSource</LightPathLocation> to <LightPathLocation>TransmittedLightSource_Left</LightPathLocation>
            if ((configurationXmlNode["LightPathLocation"] != null) && (!configurationXmlNode["LightPathLocation"].InnerText.Contains("_")))
                configurationXmlNode["LightPathLocation"].InnerText += lightSource;

            //associate this prefix to all nodes on this port
            foreach (XmlNode nd in configurationXmlNode.SelectNodes(".//Component"))
            {
                SetPrefixToAllChildNodes(nd, lightSource);
            }

            //associate this prefix to all nodes on slaved ports
            foreach (XmlNode nd in configurationXmlNode.ChildNodes)
            {
                // Only direct Slave children are followed. Their InnerText names a Device anywhere
                // under the MTBConfiguration ancestor, and it gets the suffix only if its
                // MyChildId equals the slave's ChildId. A slave without ChildId gives null, which
                // never equals an existing MyChildId value.
                if (nd.Name == "Slave")
                {
                    string devName = nd.InnerText;
                    string rPlusChildId = nd.Attributes["ChildId"] != null ? nd.Attributes["ChildId"].Value : null;

                    XmlNode ndDevice = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='" + devName + "']");
                    if ((ndDevice != null) && ndDevice.Attributes["MyChildId"] != null && (ndDevice.Attributes["MyChildId"].Value == rPlusChildId))
                    {
                        SetPrefixToAllChildNodes(ndDevice, lightSource);
                    }
                }
            }
        }

        /// <summary>
        /// The recursion suffixes the node's own MTBId and, unless the text contains
        /// "TransmittedLight" or "_", its LightPathLocation. It then descends only into children
        /// whose element name is in the list; other children and their subtrees are skipped. The
        /// attribute null check also covers text nodes.
        /// </summary>
        private void SetPrefixToAllChildNodes(XmlNode node, string prefix)
        {
            if (node == null)
                return;

            //change the MTBIds of the special tree nodes
            if (node.Attributes != null &&
                node.Attributes["MTBId"] != null &&
                !node.Attributes["MTBId"].InnerText.Contains("_"))
            {
                node.Attributes["MTBId"].InnerText += prefix;
            }

            if (node["LightPathLocation"] != null
                && !node["LightPathLocation"].InnerText.Contains("TransmittedLight")
                && !node["LightPathLocation"].InnerText.Contains("_"))
            {
                node["LightPathLocation"].InnerText += prefix;
            }
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                if (node.ChildNodes[i].Name == "Component" ||
                    node.ChildNodes[i].Name == "Components" ||
                    node.ChildNodes[i].Name == "AOTFs" ||
                    node.ChildNodes[i].Name == "AOTF" ||
                    node.ChildNodes[i].Name == "AOTFChannels" ||
                    node.ChildNodes[i].Name == "AOTFChannel" ||
                    node.ChildNodes[i].Name == "Beam" ||
                    node.ChildNodes[i].Name == "Device" ||
                    node.ChildNodes[i].Name == "HealthStatusDevices")
                {
                    SetPrefixToAllChildNodes(node.ChildNodes[i], prefix);
                }
            }
        }

        /// <summary>
        /// The node text is tested case-insensitively: "left"/"links" gives "_Left" and
        /// "right"/"rechts" gives "_Right", with left tested first when both occur. Next, a
        /// PropBase tag of the listed type gives "_Rear"; otherwise the search moves to the parent.
        /// For example, "Scan Head" under "Port Left" yields "_Left", and a root with no match
        /// yields "".
        /// </summary>
        private string FindPrefix(TreeNode treeNode)
        {
            if (treeNode == null)
                return "";

            if (treeNode.Text.ToLower().Contains("left") || treeNode.Text.ToLower().Contains("links"))
                return "_Left";
            else if (treeNode.Text.ToLower().Contains("right") || treeNode.Text.ToLower().Contains("rechts"))
                return "_Right";

            PropBase propBase = treeNode.Tag as PropBase;
            if (propBase != null && propBase.myType == "AquilaZ_ReflectedLight") //own type in AquilaZ
            {
                return "_Rear";
            }

            if (treeNode.Parent != null) //own type in AquilaD
            {
                return FindPrefix(treeNode.Parent);
            }

            return "";
        }

        private void prepareSave_AllowedConfig()
        {
            if (configurationXmlNode.Attributes["Name"].Value.Contains("LSM880"))
            {
            }

        }

        /// <summary>
        /// With global simulation on, the per-node panel is disabled and every node box is checked;
        /// with it off, every box is unchecked and the panel is enabled for individual choices. The
        /// base handler runs first.
        /// </summary>
        internal override void simulateHardware_CheckedChanged(object sender, EventArgs e)
        {
            base.simulateHardware_CheckedChanged(sender, e);
            if (m_AllowUnsupportedConfig)
            {
                flowPanelCanNodes.Enabled = !simulateHardware.Checked;
                foreach (Control ct in flowPanelCanNodes.Controls)
                {
                    if (ct is CheckBox)
                    {
                        (ct as CheckBox).Checked = simulateHardware.Checked;
                    }
                }
            }
        }

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer Support

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            chckBxUsePiezo = new CheckBox();
            chckBxExchangeXY = new CheckBox();
            chckBxMirrorX = new CheckBox();
            chckBxMirrorY = new CheckBox();
            groupBox1 = new GroupBox();
            grBoxCanSim = new GroupBox();
            flowPanelCanNodes = new FlowLayoutPanel();
            groupBoxBase.SuspendLayout();
            groupBox1.SuspendLayout();
            grBoxCanSim.SuspendLayout();
            SuspendLayout();
            // 
            // simulateHardware
            // 
            simulateHardware.CheckedChanged += simulateHardware_CheckedChanged;
            // 
            // groupBoxBase
            // 
            groupBoxBase.Controls.Add(grBoxCanSim);
            groupBoxBase.Controls.Add(groupBox1);
            groupBoxBase.Controls.Add(chckBxUsePiezo);
            groupBoxBase.Controls.SetChildIndex(simulateHardware, 0);
            groupBoxBase.Controls.SetChildIndex(chckBxUsePiezo, 0);
            groupBoxBase.Controls.SetChildIndex(groupBox1, 0);
            groupBoxBase.Controls.SetChildIndex(grBoxCanSim, 0);
            // 
            // chckBxUsePiezo
            // 
            chckBxUsePiezo.AutoSize = true;
            chckBxUsePiezo.Location = new Point(24, 72);
            chckBxUsePiezo.Name = "chckBxUsePiezo";
            chckBxUsePiezo.Size = new Size(173, 17);
            chckBxUsePiezo.TabIndex = 4;
            chckBxUsePiezo.Text = "Use Piezo-Fokus as Z-Scanner";
            chckBxUsePiezo.UseVisualStyleBackColor = true;
            // 
            // chckBxExchangeXY
            // 
            chckBxExchangeXY.AutoSize = true;
            chckBxExchangeXY.Location = new Point(6, 19);
            chckBxExchangeXY.Name = "chckBxExchangeXY";
            chckBxExchangeXY.Size = new Size(91, 17);
            chckBxExchangeXY.TabIndex = 5;
            chckBxExchangeXY.Text = "Exchange XY";
            chckBxExchangeXY.UseVisualStyleBackColor = true;
            // 
            // chckBxMirrorX
            // 
            chckBxMirrorX.AutoSize = true;
            chckBxMirrorX.Location = new Point(6, 42);
            chckBxMirrorX.Name = "chckBxMirrorX";
            chckBxMirrorX.Size = new Size(84, 17);
            chckBxMirrorX.TabIndex = 6;
            chckBxMirrorX.Text = "Mirror X-Axis";
            chckBxMirrorX.UseVisualStyleBackColor = true;
            // 
            // chckBxMirrorY
            // 
            chckBxMirrorY.AutoSize = true;
            chckBxMirrorY.Location = new Point(6, 65);
            chckBxMirrorY.Name = "chckBxMirrorY";
            chckBxMirrorY.Size = new Size(84, 17);
            chckBxMirrorY.TabIndex = 7;
            chckBxMirrorY.Text = "Mirror Y-Axis";
            chckBxMirrorY.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            groupBox1.Controls.Add(chckBxExchangeXY);
            groupBox1.Controls.Add(chckBxMirrorY);
            groupBox1.Controls.Add(chckBxMirrorX);
            groupBox1.Location = new Point(19, 104);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(675, 100);
            groupBox1.TabIndex = 8;
            groupBox1.TabStop = false;
            groupBox1.Text = "Image Flip";
            // 
            // grBoxCanSim
            // 
            grBoxCanSim.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            grBoxCanSim.AutoSize = true;
            grBoxCanSim.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            grBoxCanSim.Controls.Add(flowPanelCanNodes);
            grBoxCanSim.Location = new Point(19, 210);
            grBoxCanSim.MinimumSize = new Size(150, 0);
            grBoxCanSim.Name = "grBoxCanSim";
            grBoxCanSim.Size = new Size(150, 38);
            grBoxCanSim.TabIndex = 9;
            grBoxCanSim.TabStop = false;
            grBoxCanSim.Text = "Simulate CAN nodes";
            // 
            // flowPanelCanNodes
            // 
            flowPanelCanNodes.AutoSize = true;
            flowPanelCanNodes.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowPanelCanNodes.FlowDirection = FlowDirection.TopDown;
            flowPanelCanNodes.Location = new Point(6, 19);
            flowPanelCanNodes.Name = "flowPanelCanNodes";
            flowPanelCanNodes.Size = new Size(0, 0);
            flowPanelCanNodes.TabIndex = 0;
            // 
            // PropDeviceLsm880ScanHead
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "PropDeviceLsmScanHead";
            groupBoxBase.ResumeLayout(false);
            groupBoxBase.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            grBoxCanSim.ResumeLayout(false);
            grBoxCanSim.PerformLayout();
            ResumeLayout(false);
        }
        #endregion
        /// <summary>
        /// Set only in the constructors from the environment variable and never changed afterwards;
        /// it gates all per-node CAN simulation behaviour.
        /// </summary>
        private bool m_AllowUnsupportedConfig;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox chckBxUsePiezo;
        private System.Windows.Forms.CheckBox chckBxMirrorY;
        private System.Windows.Forms.CheckBox chckBxMirrorX;
        private System.Windows.Forms.CheckBox chckBxExchangeXY;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox grBoxCanSim;
        /// <summary>
        /// Holds one check box per matched CAN device, created at runtime by
        /// initFromConfig_CanNodeSim and laid out top-down; the box text is later parsed back into
        /// the device name.
        /// </summary>
        private System.Windows.Forms.FlowLayoutPanel flowPanelCanNodes;
    }
}
