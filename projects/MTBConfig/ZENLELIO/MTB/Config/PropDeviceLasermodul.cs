/*
 * Edits the configuration of a laser module device. The port choices depend on the stand device
 * found next to this configuration node. On save, the chosen port is written to StandPort, and a
 * port suffix is appended to the MTBId and LightPathLocation values of the module's components and
 * of the slave device configurations chained to it. When the user environment variable
 * MTB_CONFIG_LABOR is "TRUE", a checkbox per linked CAN node device is shown; initFromConfig fills
 * these and prepareSave writes them back. The port combo box is filled by whichever of Load,
 * initFromConfig or prepareSave first finds it empty.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config {
    public partial class PropDeviceLasermodul : PropSimulation {
        /// <summary>
        /// Set only in the constructors; it controls whether the CAN node group box is visible and
        /// whether the CAN node simulation methods do anything.
        /// </summary>
        private bool m_AllowUnsupportedConfig = false;

        #region Constructors

        public PropDeviceLasermodul() {
            InitializeComponent();

            // Reads the user-level environment variable. Because of ToUpper, "true" and "True"
            // also turn the flag on; any other value or a missing variable leaves it false.
            if (System.Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User).Contains("MTB_CONFIG_LABOR")){
                if (System.Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User)["MTB_CONFIG_LABOR"].ToString().ToUpper() == "TRUE"){
                    m_AllowUnsupportedConfig = true;
                }
            }
            grBoxCanSim.Visible = m_AllowUnsupportedConfig;
        }

        public PropDeviceLasermodul(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration) {
            InitializeComponent();

            // An empty list makes FillComboBox run on the first initFromConfig, prepareSave or
            // Load, since each of them fills only when Count is zero.
            cmbBoxPort.Items.Clear();

            if (System.Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User).Contains("MTB_CONFIG_LABOR")) {
                if (System.Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User)["MTB_CONFIG_LABOR"].ToString().ToUpper() == "TRUE") {
                    m_AllowUnsupportedConfig = true;
                }
            }
            grBoxCanSim.Visible = m_AllowUnsupportedConfig;
        }

        #endregion Constructors

        #region ConfigBase

        public override void initFromConfig(XmlNode config) {
            base.initFromConfig(config);

            // Filling only an empty list keeps repeated calls from adding the port names twice.
            if (cmbBoxPort.Items.Count == 0) {
                FillComboBox(config);
            }

            initFromConfig_CanNodeSim(config);
        }

        public override void prepareSave() {
            base.prepareSave();

            if (cmbBoxPort.Items.Count == 0) {
                FillComboBox(configurationXmlNode);
            }

            // FillComboBox selects index 0 whenever it adds items, so a non-empty list always has
            // a selection here; an empty list, from an unknown stand, stores an empty port.
            string port = cmbBoxPort.Items.Count == 0 ? "" : cmbBoxPort.SelectedItem.ToString();
            MTBConfigUtil.SetElement(configurationXmlNode, "StandPort", port);

            string portSuffix = "";
            string stand = "";

            // Only the first Device under the parent whose Name contains ".Stand" decides the
            // stand; with none, stand stays empty and no case below matches.
            var nodes = configurationXmlNode.ParentNode.SelectNodes(".//Device[contains(@Name,'.Stand')]");
            if (nodes != null && nodes.Count > 0) {
                stand = nodes[0].Attributes["Name"].InnerText;
            }

            // Example: on AquilaZ.Stand with port "Right" the suffix is "_Right"; with an empty
            // port it falls back to "_Left" (or "_Top" on the Imager and Aurora stands). Any other
            // stand gives an empty suffix, so the appends below change nothing.
            switch (stand) {
                case "ImagerZ2.Stand":
                case "ImagerM2.Stand":
                case "ImagerZ2Vario.Stand":
                case "ImagerA2Vario.Stand":
                case "Aurora.Stand":
                    portSuffix = "_" + port;
                    if (portSuffix == "_") {
                        portSuffix = "_Top";
                    }
                    break;
                case "AquilaZ.Stand":
                case "AquilaD.Stand":
                    portSuffix = "_" + port;
                    if (portSuffix == "_") {
                        portSuffix = "_Left";
                    }
                    break;
            }

            // Update the id of the children (the components section) since they are using the same id
            XmlNode component = configurationXmlNode.SelectSingleNode("./Components/Component");
            if (component != null) {
                // Values that already contain an underscore are left as they are, so saving a
                // second time does not append the suffix again.
                if (!component.Attributes["MTBId"].InnerText.Contains("_")) {
                    component.Attributes["MTBId"].InnerText += portSuffix;
                }
                if (component["LightPathLocation"] != null && !component["LightPathLocation"].InnerText.Contains("_")) {
                    component["LightPathLocation"].InnerText += portSuffix;
                }
            }

            // Update all the daisy chained Laser-module device configurations with their Device IDs (MTBld)
            foreach (XmlNode slave in configurationXmlNode.SelectNodes(".//Component[not(contains(@MTBId,'_'))]")) {
                // The XPath also matches Component elements that have no MTBId at all, because
                // contains() on a missing attribute is false; SetPrefixToAllChildNodes checks for
                // the attribute before changing it.
                SetPrefixToAllChildNodes(slave, portSuffix);
            }

            // Update the Slave objects: add the port suffix to the config of the slaves.
            foreach (XmlNode node in configurationXmlNode.ChildNodes) {
                // A Slave element names its target device by inner text and ChildId. The device is
                // looked up anywhere in the enclosing MTBConfiguration and is accepted only if its
                // MyChildId equals that ChildId.
                if (node.Name == "Slave") {
                    var name = node.InnerText;
                    var childid = node.Attributes["ChildId"].Value;
                    var slaveNode = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='" + name + "']");
                    if (slaveNode != null && slaveNode.Attributes["MyChildId"].Value == childid) { // indeed the device-config the slave links to
                        SetPrefixToAllChildNodes(slaveNode, portSuffix);
                    }
                }
            }

            // Runs after the suffix updates; it only changes SimulationMode values, not ids.
            prepareSave_CanNodeSim();
        }

        /// <summary>
        /// Appends the given string (the port suffix) with the same underscore rule as prepareSave.
        /// Recursion goes only into the listed container element names, and Slave elements are
        /// followed to the linked Device through the same Name and MyChildId match used in
        /// prepareSave.
        /// </summary>
        private void SetPrefixToAllChildNodes(XmlNode node, string prefix) {
            if (node == null) {
                return;
            }

            // Update the attributes of the device nodes
            if (node.Attributes != null && node.Attributes["MTBId"] != null && !node.Attributes["MTBId"].InnerText.Contains("_")) {
                node.Attributes["MTBId"].InnerText += prefix;
            }
            if (node["LightPathLocation"] != null && !node["LightPathLocation"].InnerText.Contains("_")) {
                node["LightPathLocation"].InnerText += prefix;
            }

            // Continue recursive with Pseudo Nodes
            for (int i = 0; i < node.ChildNodes.Count; i++) {
                if (node.ChildNodes[i].Name == "Component" ||
                    node.ChildNodes[i].Name == "Components" ||
                    node.ChildNodes[i].Name == "AOTFs" ||
                    node.ChildNodes[i].Name == "AOTF" ||
                    node.ChildNodes[i].Name == "AOTFChannels" ||
                    node.ChildNodes[i].Name == "AOTFChannel" ||
                    node.ChildNodes[i].Name == "Beam" ||
                    node.ChildNodes[i].Name == "Device" ||
                    node.ChildNodes[i].Name == "HealthStatusDevices") {
                    SetPrefixToAllChildNodes(node.ChildNodes[i], prefix);
                }
                else if (node.ChildNodes[i].Name == "Slave") { // iterate over subsequent Slaves
                    var name = node.ChildNodes[i].InnerText;
                    var childid = node.ChildNodes[i].Attributes["ChildId"].Value;
                    var slaveNode = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='" + name + "']");
                    if (slaveNode != null && slaveNode.Attributes["MyChildId"].Value == childid) { // indeed the device-config the slave links to
                        SetPrefixToAllChildNodes(slaveNode, prefix);
                    }
                }
            }
        }

        private void FillComboBox(XmlNode config) {
            // The stored port is read from the passed config and is used only to choose the
            // initial selection.
            string port = MTBConfigUtil.GetInnerText(config["StandPort"]);
            string stand = "";

            var nodes = configurationXmlNode.ParentNode.SelectNodes(".//Device[contains(@Name,'.Stand')]");
            if (nodes != null && nodes.Count > 0) {
                stand = nodes[0].Attributes["Name"].InnerText;
            }

            switch (stand) {
                case "ImagerZ2.Stand":
                case "ImagerM2.Stand":
                case "ImagerZ2Vario.Stand":
                case "ImagerA2Vario.Stand":
                case "Aurora.Stand":
                    cmbBoxPort.Items.Add("Top");
                    cmbBoxPort.Items.Add("TopMuSPIM");
                    break;
                case "AquilaZ.Stand":
                case "AquilaD.Stand":
                    cmbBoxPort.Items.Add("Left");
                    cmbBoxPort.Items.Add("Right");
                    cmbBoxPort.Items.Add("Rear");
                    break;
            }

            // An unknown or missing stand leaves the list empty and nothing selected.
            if (cmbBoxPort.Items.Count == 0) {
                return;
            }

            // Index 0 is the default; an exact, case-sensitive match on the stored port replaces
            // it.
            cmbBoxPort.SelectedIndex = 0;
            for (int i = 0; i < cmbBoxPort.Items.Count; i++) {
                if (cmbBoxPort.Items[i].ToString() == port) {
                    cmbBoxPort.SelectedIndex = i;
                    return;
                }
            }
        }

        #endregion ConfigBase

        /// <summary>
        /// Fills the list when the page loads, in case neither initFromConfig nor prepareSave has
        /// run yet.
        /// </summary>
        private void PropDeviceLasermodul_Load(object sender, EventArgs e) {
            if (cmbBoxPort.Items.Count == 0) {
                FillComboBox(configurationXmlNode);
            }
        }

        #region simulate CAN-Nodes

        /// <summary>
        /// Writes the checkboxes back only when the flag is on and this module's own SimulationMode
        /// parses as false. For each checkbox the device name is cut from its text: "Laser Unit
        /// (0x1A)" has '(' at index 11, so Substring(0, 10) gives "Laser Unit" without the trailing
        /// space. This is then matched with contains() on DisplayName.
        /// </summary>
        private void prepareSave_CanNodeSim() {
            if (m_AllowUnsupportedConfig) {
                if (configurationXmlNode["SimulationMode"] != null) {
                    bool b_SimulationMode;
                    if (bool.TryParse(configurationXmlNode["SimulationMode"].InnerText, out b_SimulationMode)) {
                        if (!b_SimulationMode) {
                            foreach (Control item in flowPanelCanNodes.Controls) {
                                if (item is CheckBox) {
                                    var deviceName = item.Text.Substring(0, item.Text.IndexOf('(') - 1);
                                    var node = configurationXmlNode.ParentNode.SelectSingleNode(".//Device[contains(@DisplayName,'" + deviceName + "')]");
                                    if (node != null) {
                                        // bool.ToString stores "True" or "False".
                                        node["SimulationMode"].InnerText = ((item as CheckBox).Checked).ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the ChildId of every Slave below this config. A checkbox is then created for
        /// each CAN device of the three listed classes under the parent whose MyChildId is in that
        /// list.
        /// </summary>
        private void initFromConfig_CanNodeSim(XmlNode config) {
            if (m_AllowUnsupportedConfig) {
                List<string> slaveList = new List<string>();
                var slaveNodes = config.SelectNodes("descendant::Slave");
                if (slaveNodes != null) {
                    foreach (XmlNode item in slaveNodes) {
                        if (item.Attributes["ChildId"] != null) {
                            slaveList.Add(item.Attributes["ChildId"].Value.ToString());
                        }
                    }
                }
                var deviceNodes = config.ParentNode.SelectNodes(".//Device[contains(@Class,'MTBRTCtrlDeviceCan29LSM') or contains(@Class,'MTBRTCtrlDeviceMainCan29LSM') or contains(@Class,'MTBRTCtrlDeviceCan29HardwareTask')]");
                if (deviceNodes != null) {
                    foreach (XmlNode item in deviceNodes) {
                        if (item.Attributes["MyChildId"] != null) {
                            if (slaveList.Contains(item.Attributes["MyChildId"].Value.ToString())) {
                                CheckBox chkBox = new CheckBox();
                                // The text is DisplayName plus the CanNode value, parsed as a
                                // decimal string and shown as two-digit hex, e.g. "26" becomes "
                                // (0x1A)". prepareSave_CanNodeSim relies on this " (" format to
                                // get the name back.
                                var name = item.Attributes["DisplayName"].Value.ToString() + " (0x" + Convert.ToInt32(item.Attributes["CanNode"].Value).ToString("X2") + ")";
                                chkBox.AutoSize = true;
                                chkBox.Text = name;
                                chkBox.Anchor = AnchorStyles.Left | AnchorStyles.Top;
                                flowPanelCanNodes.Controls.Add(chkBox);

                                // A missing or unparseable SimulationMode leaves the checkbox
                                // unchecked.
                                if (item["SimulationMode"] != null) {
                                    bool b_SimulationMode;
                                    if (bool.TryParse(item["SimulationMode"].InnerText, out b_SimulationMode)) {
                                        chkBox.Checked = b_SimulationMode;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        //Special for LSMs
        //When simulationMode the laserlines are only available if a Canmodul is available.
        //In the normal case the PC-Server gets the informations that the canmodul is free.
        //Therefore the user has the possibility to simulate each single canmodul.
        internal override void simulateHardware_CheckedChanged(object sender, EventArgs e) {
            // When the whole module is simulated, the node panel is disabled and every node
            // checkbox is checked. Unchecking enables the panel again and clears every checkbox,
            // so earlier per-node choices are lost.
            base.simulateHardware_CheckedChanged(sender, e);

            if (m_AllowUnsupportedConfig) {
                flowPanelCanNodes.Enabled = (!simulateHardware.Checked);

                foreach (var item in flowPanelCanNodes.Controls) {
                    if (item is CheckBox) {
                        (item as CheckBox).Checked = simulateHardware.Checked;
                    }
                }
            }
        }

        #endregion simulate CAN-Nodes
    }
}
