/*
 * A WinForms property panel that edits one laser scan head device node inside an XML configuration
 * tree. initFromConfig copies the piezo, image flip and CAN node simulation settings from the XML
 * into checkboxes. Each of those load steps then calls its matching prepareSave step, so loading
 * also rewrites the XML in normalized form, and stand-dependent suffixes get appended to MTBId and
 * LightPathLocation values. prepareSave writes the checkbox state back and, for LSM800 heads,
 * checks detector combinations and removes or rewires related devices. The steps share
 * configurationXmlNode from the base class, the checkboxes, and m_AllowUnsupportedConfig, which
 * shows the CAN simulation group and loosens two detector rules.
 */
namespace ZENLELIO.MTB.Config
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.XPath;
    using ZENLELIO.MTB.Api;

    public class PropDeviceLsmScanHead : PropSimulation
    {
        /// <summary>
        /// Becomes true only when the user-scope environment variable MTB_CONFIG_LABOR equals
        /// "TRUE" in any letter case. It shows grBoxCanSim, turns on the per-CAN-node simulation
        /// logic, and lets detector 2 differ in type from detector 1.
        /// </summary>
        private bool m_AllowUnsupportedConfig;
        private System.ComponentModel.IContainer components;
        private CheckBox chckBxUsePiezo;
        private CheckBox chckBxMirrorY;
        private CheckBox chckBxMirrorX;
        private CheckBox chckBxExchangeXY;
        private GroupBox groupBox1;
        private GroupBox grBoxCanSim;
        private FlowLayoutPanel flowPanelCanNodes;

        /// <summary>
        /// Reads the lab flag and sets group visibility, but binds no configuration nodes, so the
        /// XML-based methods have nothing to work on from this constructor alone.
        /// </summary>
        public PropDeviceLsmScanHead()
        {
            InitializeComponent();

            //Check for Enviroment Parameter MTB_CONFIG_LABOR to allow unsopported Configurations
            IDictionary environmentVariables = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
            // Only the User environment target is read, so a variable set only for the process or
            // the machine leaves the flag false. ToUpper makes "true" and "True" match as well.
            if (environmentVariables.Contains("MTB_CONFIG_LABOR") && environmentVariables["MTB_CONFIG_LABOR"].ToString().ToUpper() == "TRUE")
            {
                m_AllowUnsupportedConfig = true;
            }

            grBoxCanSim.Visible = m_AllowUnsupportedConfig;
        }

        /// <summary>
        /// After the base class binds the XML nodes, the image flip checkboxes get presets based on
        /// the stand. initFromConfig_XChange clears all three before reading the XML, so if
        /// initFromConfig runs afterwards, these presets are replaced.
        /// </summary>
        public PropDeviceLsmScanHead(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();

            //Check for Enviroment Parameter MTB_CONFIG_LABOR to allow unsopported Configurations
            IDictionary environmentVariables = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
            if (environmentVariables.Contains("MTB_CONFIG_LABOR") && environmentVariables["MTB_CONFIG_LABOR"].ToString().ToUpper() == "TRUE")
            {
                m_AllowUnsupportedConfig = true;
            }

            grBoxCanSim.Visible = m_AllowUnsupportedConfig;

            string nextNode = string.Empty;

            // The search covers every descendant of the parent of the scan head node, and only the
            // first Device in document order whose Name contains ".Stand" counts. If there is no
            // such device, nextNode stays empty, no case matches, and all flips stay unchecked.
            XmlNodeList stands = configurationXmlNode.ParentNode.SelectNodes(".//Device[contains(@Name,'.Stand')]");
            if (stands != null && stands.Count > 0)
            {
                nextNode = stands[0].Attributes["Name"].InnerText;
            }
            // For example, "Castor.Stand" checks only Mirror Y, "AquilaD.Stand" checks only
            // Exchange XY, and "ImagerM2.Stand" checks both mirrors.
            switch (nextNode)
            {
                case "ImagerZ2.Stand":
                case "ImagerM2.Stand":
                case "ImagerZ2Vario.Stand":
                case "ImagerA2Vario.Stand":
                case "Aurora.Stand":
                    {
                        chckBxMirrorX.Checked = true;
                        chckBxMirrorY.Checked = true;
                    }
                    break;
                case "AquilaZ.Stand":
                case "AquilaD.Stand":
                    {
                        chckBxExchangeXY.Checked = true;
                    }
                    break;
                case "Castor.Stand":
                    {
                        chckBxMirrorY.Checked = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// The init steps after the base call each end by calling their own prepareSave
        /// counterpart, so the XML is normalized during loading. The final prepareSave_Prefix call
        /// means suffixes are also added at load time, not only on save.
        /// </summary>
        public override void initFromConfig(XmlNode config)
        {
            base.initFromConfig(config);
            initFromConfig_Piezo(config);   // init the Piezo after the other init calls to be sure it stays overridden
            initFromConfig_XChange(config);
            // Does nothing unless the lab flag is set. When it is set, it fills flowPanelCanNodes
            // with one checkbox per matching CAN device.
            initFromConfig_CanNodeSim(config);
            prepareSave_Prefix();
        }

        /// <summary>
        /// Order matters here. The prefix is applied before prepareSave_AllowedConfig, which strips
        /// the part after "_" from the detector 3 MTBId. prepareSave_AllowedConfig can throw; if it
        /// does, the piezo and prefix changes are already in the XML but the flip and CAN node
        /// steps are not run.
        /// </summary>
        public override void prepareSave()
        {
            base.prepareSave();
            prepareSave_Piezo();
            prepareSave_Prefix();
            prepareSave_AllowedConfig();
            prepareSave_XChange();
            prepareSave_CanNodeSim();
        }

        #region Normgerechte ScanHeads
        /// <summary>
        /// Applies only when the scan head Name contains "LSM800"; for any other name, the checkbox
        /// is just disabled. The checkbox state is written as "True" or "False" to the first
        /// UseZPiezoAxis under the first scanner device Component. When it is checked, the RtId of
        /// the first piezo focus RtObject is also copied into ScannerRtID of the LSMScannerZ
        /// component.
        /// </summary>
        private void prepareSave_Piezo()
        {
            if (configurationXmlNode.Attributes["Name"].Value.Contains("LSM800"))
            {
                chckBxUsePiezo.Enabled = true;
                // component stand MTBRTCtrlLSMDevice
                XmlNode rtCtrlLSMDeviceNode = configurationXmlNode.ParentNode.SelectSingleNode(".//Component[contains(@Class,'MTBRTCtrlScannerDevice')]");
                // check if rtCtrlLSMDevice and uselens exists
                if (rtCtrlLSMDeviceNode != null)
                {
                    // Both lookups are optional: if the scanner device component or its
                    // UseZPiezoAxis element is missing, the flag is simply not written.
                    XmlNode useZPiezoAxisNode = rtCtrlLSMDeviceNode.SelectSingleNode("descendant::UseZPiezoAxis");
                    if (useZPiezoAxisNode != null)
                    {
                        useZPiezoAxisNode.InnerText = chckBxUsePiezo.Checked.ToString();
                    }
                }
                // ScannerRtID is written only when the box is checked, and only when both the Z
                // scanner component and the piezo RtObject exist.
                if (chckBxUsePiezo.Checked)
                {
                    XmlNode componentMTBLSMScannerZNode = configurationXmlNode.ParentNode.SelectSingleNode(".//Component[contains(@MTBId,'MTBLSMScannerZ')]");
                    XmlNode rtObjectPiezoFocusScanner = configurationXmlNode.ParentNode.SelectSingleNode(".//RtObject[contains(@RtId,'PiezoFocusScanner')]");
                    if (componentMTBLSMScannerZNode != null && rtObjectPiezoFocusScanner != null)
                    {
                        XmlNode rtIdNode = componentMTBLSMScannerZNode.SelectSingleNode("descendant::ScannerRtID");
                        rtIdNode.InnerText = rtObjectPiezoFocusScanner.Attributes["RtId"].InnerText;
                    }
                }
            }
            else
            {
                chckBxUsePiezo.Enabled = false;
            }
        }

        /// <summary>
        /// bool.Parse accepts "True" and "False" in any case, with surrounding whitespace. Any
        /// other text gives false. If the UseZPiezoAxis element is missing, the checkbox keeps its
        /// current state.
        /// </summary>
        private void initFromConfig_Piezo(XmlNode config)
        {
            XmlNode rtCtrlLSMDeviceNode = config.ParentNode.SelectSingleNode(".//Component[contains(@Class,'MTBRTCtrlScannerDevice')]");
            if (config.Attributes["Name"].Value.Contains("LSM800"))
            {
                chckBxUsePiezo.Enabled = true;
                XmlNode useZPiezoAxisNode = rtCtrlLSMDeviceNode == null ? null : rtCtrlLSMDeviceNode.SelectSingleNode("descendant::UseZPiezoAxis");
                if (useZPiezoAxisNode != null)
                {
                    bool checkBoxStatus = false;
                    try
                    {
                        checkBoxStatus = bool.Parse(useZPiezoAxisNode.InnerText);
                    }
                    catch (FormatException)
                    {
                        checkBoxStatus = false;
                    }

                    chckBxUsePiezo.Checked = checkBoxStatus;
                }
            }
            else
            {
                chckBxUsePiezo.Enabled = false;
            }

            // Writing back right away normalizes the stored text. For example, "true" becomes
            // "True", and unparsable text becomes "False".
            prepareSave_Piezo();
        }

        /// <summary>
        /// The same scanner device component holds three optional flags. Each one is written only
        /// if its element exists; a missing element is never created.
        /// </summary>
        private void prepareSave_XChange()
        {
            // component stand MTBRTCtrlLSMDevice
            XmlNode rtCtrlLSMDeviceNode = configurationXmlNode.ParentNode.SelectSingleNode(".//Component[contains(@Class,'MTBRTCtrlScannerDevice')]");
            // check if rtCtrlLSMDevice and flipping exists
            if (rtCtrlLSMDeviceNode != null)
            {
                XmlNode exchangeXYNode = rtCtrlLSMDeviceNode.SelectSingleNode("descendant::ExchangeXY");
                if (exchangeXYNode != null)
                {
                    exchangeXYNode.InnerText = chckBxExchangeXY.Checked.ToString();
                }

                exchangeXYNode = rtCtrlLSMDeviceNode.SelectSingleNode("descendant::MirrorX");
                if (exchangeXYNode != null)
                {
                    exchangeXYNode.InnerText = chckBxMirrorX.Checked.ToString();
                }

                exchangeXYNode = rtCtrlLSMDeviceNode.SelectSingleNode("descendant::MirrorY");
                if (exchangeXYNode != null)
                {
                    exchangeXYNode.InnerText = chckBxMirrorY.Checked.ToString();
                }
            }
        }

        /// <summary>
        /// Loads the three flip flags from the first scanner device component, parsing each with
        /// the same fallback to false used for the piezo flag.
        /// </summary>
        private void initFromConfig_XChange(XmlNode config)
        {
            // component stand MTBRTCtrlLSMDevice
            XmlNode rtCtrlLSMDeviceNode = config.ParentNode.SelectSingleNode(".//Component[contains(@Class,'MTBRTCtrlScannerDevice')]");

            // These resets come before any reading, so a missing element means unchecked rather
            // than keeping the stand presets set in the constructor.
            chckBxExchangeXY.Checked = false;
            chckBxMirrorX.Checked = false;
            chckBxMirrorY.Checked = false;
            // If there is no scanner device component, all flips stay false and nothing is written
            // back.
            if (rtCtrlLSMDeviceNode == null)
                return;

            XmlNode exchangeNode = rtCtrlLSMDeviceNode.SelectSingleNode("descendant::ExchangeXY");
            if (exchangeNode != null)
            {
                bool checkBoxStatus = false;
                try
                {
                    checkBoxStatus = bool.Parse(exchangeNode.InnerText);
                }
                catch (FormatException)
                {
                    checkBoxStatus = false;
                }

                chckBxExchangeXY.Checked = checkBoxStatus;
            }

            exchangeNode = rtCtrlLSMDeviceNode.SelectSingleNode("descendant::MirrorX");
            if (exchangeNode != null)
            {
                bool checkBoxStatus = false;
                try
                {
                    checkBoxStatus = bool.Parse(exchangeNode.InnerText);
                }
                catch (FormatException)
                {
                    checkBoxStatus = false;
                }

                chckBxMirrorX.Checked = checkBoxStatus;
            }

            exchangeNode = rtCtrlLSMDeviceNode.SelectSingleNode("descendant::MirrorY");
            if (exchangeNode != null)
            {
                bool checkBoxStatus = false;
                try
                {
                    checkBoxStatus = bool.Parse(exchangeNode.InnerText);
                }
                catch (FormatException)
                {
                    checkBoxStatus = false;
                }

                chckBxMirrorY.Checked = checkBoxStatus;
            }

            // Writes the parsed values back, turning unparsable flag text into "False".
            prepareSave_XChange();
        }

        /// <summary>
        /// Per-node values are written only when the lab flag is set and the scan head's own
        /// SimulationMode parses as false. If the whole device is simulated, or its SimulationMode
        /// does not parse, the per-node settings in the XML stay as they are.
        /// </summary>
        private void prepareSave_CanNodeSim()
        {
            if (m_AllowUnsupportedConfig)
            {
                if (configurationXmlNode["SimulationMode"] != null)
                {
                    bool simulateHardwareValue = false;
                    if (bool.TryParse(configurationXmlNode["SimulationMode"].InnerText, out simulateHardwareValue))
                    {
                        if (!simulateHardwareValue)
                        {
                            foreach (Control ctrl in flowPanelCanNodes.Controls)
                            {
                                if (ctrl as CheckBox != null)
                                {
                                    // Recovers the display name from the label built in
                                    // initFromConfig_CanNodeSim. It cuts at the character before
                                    // "(", removing the " (0xNN)" part, so "EF2 Node (0x1A)"
                                    // becomes "EF2 Node".
                                    string displayName = ctrl.Text.Substring(0, ctrl.Text.IndexOf('(') - 1);
                                    // The match uses contains on DisplayName, so the value goes to
                                    // the first device in document order whose DisplayName
                                    // includes the label text.
                                    XmlNode canNodeSimulationMode = configurationXmlNode.ParentNode.SelectSingleNode(".//Device[contains(@DisplayName,'" + displayName + "')]");
                                    if (canNodeSimulationMode != null && canNodeSimulationMode["SimulationMode"] != null)
                                    {
                                        canNodeSimulationMode["SimulationMode"].InnerText = (ctrl as CheckBox).Checked.ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First collects the ChildId of every Slave under the scan head. Then, for each CAN device
        /// whose Class contains Can29LSM or MainCan29LSM and whose MyChildId is in that list, it
        /// adds one checkbox to the panel. Each checkbox's state comes from that device's
        /// SimulationMode when the text parses, and stays unchecked otherwise.
        /// </summary>
        private void initFromConfig_CanNodeSim(XmlNode config)
        {
            if (m_AllowUnsupportedConfig)
            {
                List<string> myChildIdSimulationList = new List<string>();
                XmlNodeList conSimulationModeNodes = config.SelectNodes("descendant::Slave");
                if (conSimulationModeNodes != null)
                {
                    foreach (XmlNode node in conSimulationModeNodes)
                    {
                        if (node.Attributes["ChildId"] != null)
                        {
                            myChildIdSimulationList.Add(node.Attributes["ChildId"].Value.ToString());
                        }
                    }
                }

                XmlNodeList canNodeSimulationModes = config.ParentNode.SelectNodes(".//Device[contains(@Class,'MTBRTCtrlDeviceCan29LSM') or contains(@Class,'MTBRTCtrlDeviceMainCan29LSM')]");
                if (canNodeSimulationModes != null)
                {
                    foreach (XmlNode node in canNodeSimulationModes)
                    {
                        if (node.Attributes["MyChildId"] != null && myChildIdSimulationList.Contains(node.Attributes["MyChildId"].Value.ToString()))
                        {
                            CheckBox chck = new CheckBox();
                            // CanNode is parsed as a decimal integer and shown as at least two hex
                            // digits. For example, "26" gives "(0x1A)" and "5" gives "(0x05)".
                            string chckLbl = node.Attributes["DisplayName"].Value.ToString() + " (0x" + Convert.ToInt32(node.Attributes["CanNode"].Value).ToString("X2") + ")";
                            chck.AutoSize = true;
                            chck.Text = chckLbl;
                            chck.Anchor = AnchorStyles.Top | AnchorStyles.Left;

                            flowPanelCanNodes.Controls.Add(chck);

                            if (node["SimulationMode"] != null)
                            {
                                bool simulateHardwareValue = false;
                                if (bool.TryParse(node["SimulationMode"].InnerText, out simulateHardwareValue))
                                {
                                    chck.Checked = simulateHardwareValue;
                                }
                            }
                        }
                    }
                }

                // Writes the loaded per-node states straight back, so the XML agrees with the
                // checkboxes right after loading.
                prepareSave_CanNodeSim();
            }
        }

        /// <summary>
        /// Picks a suffix from the first stand device. Imager and Aurora stands give "_Top", Aquila
        /// stands take it from the tree position through FindPrefix, and Castor or any unknown
        /// stand gives "", which changes nothing. A value is suffixed only if it has no "_" yet, so
        /// repeated calls add it once: an MTBId "X" becomes "X_Top" and then stays that way. An id
        /// that already contains "_" never gets a suffix.
        /// </summary>
        private void prepareSave_Prefix()
        {
            string prefix = "";
            string stand = "";

            // find the stand from the list of children
            XmlNodeList standNodes = configurationXmlNode.ParentNode.SelectNodes(".//Device[contains(@Name,'.Stand')]");
            if (standNodes != null && standNodes.Count > 0)
            {
                stand = standNodes[0].Attributes["Name"].InnerText;
            }
            switch (stand)
            {
                case "ImagerZ1.Stand":
                case "ImagerZ2.Stand":
                case "ImagerM1.Stand":
                case "ImagerM2.Stand":
                case "ImagerZ2Vario.Stand":
                case "ImagerA2Vario.Stand":
                case "Aurora.Stand":
                    {
                        // normal top port always gets the "_Top" suffix
                        prefix = "_Top";
                    }
                    break;
                case "AquilaZ.Stand":
                case "AquilaD.Stand":
                    // will be found
                    prefix = FindPrefix(configTreeNode);
                    break;
                case "Castor.Stand":
                    break;
            }
            // Only the first Component under the scan head's Components element is handled here.
            // That element path is expected to exist.
            if (!configurationXmlNode["Components"]["Component"].Attributes["MTBId"].InnerText.Contains("_"))
            {
                configurationXmlNode["Components"]["Component"].Attributes["MTBId"].InnerText += prefix;
            }

            if (configurationXmlNode["LightPathLocation"] != null && !configurationXmlNode["LightPathLocation"].InnerText.Contains("_"))
            {
                configurationXmlNode["LightPathLocation"].InnerText += prefix;
            }

            // Nested components are reached both by this descendant search and by the recursion.
            // The underscore check keeps the suffix from being appended twice.
            foreach (XmlNode node in configurationXmlNode.SelectNodes(".//Component"))
            {
                SetPrefixToAllChildNodes(node, prefix);
            }

            // Slave elements name a device by text and ChildId. That device gets the suffix only
            // if a Device with exactly that Name exists anywhere in the configuration and its
            // MyChildId equals the ChildId. A Slave with no ChildId compares null against a string
            // and is skipped.
            foreach (XmlNode node in configurationXmlNode.ChildNodes)
            {
                if (node.Name == "Slave")
                {
                    string ChildName = node.InnerText;
                    string ChildId = node.Attributes["ChildId"] != null ? node.Attributes["ChildId"].Value : null;

                    XmlNode child = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='" + ChildName + "']");

                    if (child != null && child.Attributes["MyChildId"] != null && child.Attributes["MyChildId"].Value == ChildId)
                    {
                        SetPrefixToAllChildNodes(child, prefix);
                    }
                }
            }
        }

        /// <summary>
        /// Recursively appends the suffix to the MTBId attribute and the LightPathLocation child of
        /// a node. LightPathLocation values containing "TransmittedLight" are skipped. The
        /// recursion follows only children with the listed element names, so other subtrees are
        /// left untouched.
        /// </summary>
        private void SetPrefixToAllChildNodes(XmlNode node, string prefix)
        {
            if (node == null)
            {
                return;
            }

            // Attributes is null for non-element nodes, so this guard lets the method accept any
            // node passed in.
            if (node.Attributes != null && node.Attributes["MTBId"] != null && !node.Attributes["MTBId"].InnerText.Contains("_"))
            {
                node.Attributes["MTBId"].InnerText += prefix;
            }

            if (node["LightPathLocation"] != null && !node["LightPathLocation"].InnerText.Contains("TransmittedLight") && !node["LightPathLocation"].InnerText.Contains("_"))
            {
                node["LightPathLocation"].InnerText += prefix;
            }

            // The name filter limits descent to component, device, AOTF, beam and health status
            // containers.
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
        /// Walks from the given tree node up through its parents and returns the first match found.
        /// Text containing left or links gives "_Left", right or rights gives "_Right", and a
        /// PropBase tag with myType AquilaZ_ReflectedLight gives "_Rear". At each level the text
        /// checks come before the tag check, and left is checked before right. For example, a node
        /// under a parent named "Port links" yields "_Left". Reaching the root with no match yields
        /// "".
        /// </summary>
        private string FindPrefix(TreeNode treeNode)
        {
            if (treeNode == null)
            {
                return "";
            }
            if (treeNode.Text.ToLower().Contains("left") || treeNode.Text.ToLower().Contains("links"))
            {
                return "_Left";
            }
            else if (treeNode.Text.ToLower().Contains("right") || treeNode.Text.ToLower().Contains("rechts"))
            {
                return "_Right";
            }
            PropBase prop = treeNode.Tag as PropBase;
            if (prop != null && prop.myType == "AquilaZ_ReflectedLight")
            {
                return "_Rear";
            }
            if (treeNode.Parent != null)
            {
                return FindPrefix(treeNode.Parent);
            }
            return "";
        }
        #endregion

        /// <summary>
        /// For LSM800 heads, fills three detector slots by searching the whole configuration for
        /// exact names. Slot 1 is Pmt1, else GaAsP1. Slot 2 is Pmt2, else GaAsP2. Slot 3 is Pmt3,
        /// else GaAsP3, else the SR module device. It then enforces the combination rules by
        /// throwing, removes CAN devices that have no detector, and redirects beam splitter
        /// successors to match the detectors and emission filters present.
        /// </summary>
        private void prepareSave_AllowedConfig()
        {
            if (configurationXmlNode.Attributes["Name"].Value.Contains("LSM800"))
            {
                XmlNode Det1 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.Pmt1']");
                if (Det1 == null)
                {
                    Det1 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.GaAsP1']");
                }
                XmlNode Det2 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.Pmt2']");
                if (Det2 == null)
                {
                    Det2 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.GaAsP2']");
                }
                XmlNode Det3 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.Pmt3']");
                if (Det3 == null)
                {
                    Det3 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.GaAsP3']");
                    if (Det3 == null)
                    {
                        Det3 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='LSM.SRModuleDevice']");
                    }
                }

                string det1Name = null;
                if (Det1 != null)
                {
                    det1Name = Det1.Attributes["Name"].Value;
                }

                string det2Name = null;
                if (Det2 != null)
                {
                    det2Name = Det2.Attributes["Name"].Value;
                }

                string det3Name = null;
                if (Det3 != null)
                {
                    det3Name = Det3.Attributes["Name"].Value;
                }

                // Rules: detector 1 is always required. With a Pmt detector 1, detector 3 needs
                // detector 2, and detector 2 must be a Pmt. With a GaAsP detector 1, detector 2 is
                // required and must be GaAsP. The type rules are relaxed when the lab flag is set.
                // For example, GaAsP1 plus Pmt2 throws without the flag and passes with it.
                if (det1Name == null)
                {
                    throw new Exception("Configuration error!\nDetector 1 of LSM800 must be configured!");
                }

                if ((det1Name.Contains("Pmt")))
                {
                    if (det2Name != null || det3Name != null)
                    {
                        // The case where detector 2 is missing but detector 3 is present throws
                        // here, so the following check never sees a null det2Name.
                        if (det2Name == null && det3Name != null)
                        {
                            throw new Exception("Configuration error!\nIf Detector 3 of LSM800 is configured also Detector 2 of LSM800 must be configured!");
                        }
                        else if (!det2Name.Contains("Pmt") && !m_AllowUnsupportedConfig)
                        {
                            throw new Exception("Configuration error!\nIf Detector 1 of LSM800 is MA-Pmt also Detector 2 of LSM800 must be MA-Pmt!");
                        }
                    }
                }
                if ((det1Name.Contains("GaAsP")))
                {
                    if (det2Name == null)
                    {
                        throw new Exception("Configuration error!\nIf Detector 1 of LSM800 is GaAsP-Pmt also Detector 2 of LSM800 must be GaAsP-Pmt!");
                    }
                    else if (!det2Name.Contains("GaAsP") && !m_AllowUnsupportedConfig)
                    {
                        throw new Exception("Configuration error!\nIf Detector 1 of LSM800 is GaAsP-Pmt also Detector 2 of LSM800 must be GaAsP-Pmt!");
                    }
                }

                // Remove EF3 Can-Node if no detector is connected to it (EF3 is only delivered with Det3)
                if (det3Name == null)
                {
                    XmlNode Can3DevicesEF = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='LSM800.Can29DeviceEF3']");
                    if (Can3DevicesEF != null)
                    {
                        // RemoveChild works only when the found device is a direct child of the
                        // scan head's parent; otherwise it throws ArgumentException.
                        configurationXmlNode.ParentNode.RemoveChild(Can3DevicesEF);
                    }

                    // Remove CAN-Node for SR detector if not connected
                    XmlNode Can3DevicesSR = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='LSM800.Can29DeviceSR']");
                    if (Can3DevicesSR != null)
                    {
                        configurationXmlNode.ParentNode.RemoveChild(Can3DevicesSR);
                    }

                    // if Det3 is missing VSBS1 transmission successor must in any cases be MTBLSMEF2
                    XmlNode vsbs1 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.VSBS1']");
                    if (vsbs1 != null)
                    {
                        // Overwritten unconditionally. If EF2 is also missing, the rewiring below
                        // later turns this value into MTBLSMDetectorLine2.
                        vsbs1["TransmissionSuccessor"].InnerText = "MTBLSMEF2";
                    }
                }
                else if (!det3Name.Contains("SR"))
                {
                    // Remove CAN-Node for SR detector if not connected
                    XmlNode Can3DevicesSR = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='LSM800.Can29DeviceSR']");
                    // A third detector that is not the SR module does not need the SR CAN device.
                    // This check uses the case-sensitive text "SR", while the pinhole step below
                    // compares in lower case.
                    if (Can3DevicesSR != null)
                    {
                        configurationXmlNode.ParentNode.RemoveChild(Can3DevicesSR);
                    }
                }

                // Remove EF2 Can-Node if no detector is connected to it (EF2 is only delivered with Det2)
                if (det2Name == null)
                {
                    XmlNode Can2DevicesEF = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='LSM800.Can29DeviceEF2']");
                    if (Can2DevicesEF != null)
                    {
                        configurationXmlNode.ParentNode.RemoveChild(Can2DevicesEF);
                    }
                }

                // Remove Attenuator Can-Node if no Transmitted Light Attenuator is connected to it
                if (configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.Attenuator.Shutter']") == null)
                {
                    XmlNode CanAttenuator = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='LSM800.Can29DeviceAttenuator']");
                    if (CanAttenuator != null)
                    {
                        configurationXmlNode.ParentNode.RemoveChild(CanAttenuator);
                    }
                }

                // Set Pinhole transmission successor to SR or TheScanHead depending if SR detector is connected or not
                if (det3Name != null)
                {
                    // Runs only when there is a third detector and no EF3 component. An SR
                    // detector makes VSBS2 transmit to MTBLSMPinholeSR. Otherwise VSBS2 transmits
                    // to the detector's MTBId with any suffix removed, so "Y_Top" becomes "Y".
                    if (configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.NTEF.EF3']") == null)
                    {
                        XmlNode vsbs2 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.VSBS2']");
                        if (vsbs2 != null)
                        {
                            if (det3Name.ToLower().Contains("sr"))
                            {
                                vsbs2["TransmissionSuccessor"].InnerText = "MTBLSMPinholeSR";
                            }
                            else
                            {
                                string lsmName = Det3.Attributes["MTBId"].Value;
                                if (lsmName.Contains("_"))
                                {
                                    lsmName = lsmName.Substring(0, lsmName.IndexOf('_'));
                                }
                                vsbs2["TransmissionSuccessor"].InnerText = lsmName;
                            }
                        }
                    }
                }

                // When an emission filter component is missing, any VSBS1 or VSBS2 successor that
                // points to it is redirected to the matching detector line: EF1 to
                // MTBLSMDetectorLine1, EF2 to MTBLSMDetectorLine2. Successors pointing elsewhere
                // are left unchanged.
                XmlNode EF1 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.NTEF.EF1']");
                XmlNode EF2 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.NTEF.EF2']");
                XmlNode VSBS1 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.VSBS1']");
                XmlNode VSBS2 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.VSBS2']");

                if (EF1 == null)
                {
                    if (VSBS1 != null)
                    {
                        if (VSBS1["TransmissionSuccessor"].InnerText == "MTBLSMEF1")
                        {
                            VSBS1["TransmissionSuccessor"].InnerText = "MTBLSMDetectorLine1";
                        }

                        if (VSBS1["ReflectionSuccessor"].InnerText == "MTBLSMEF1")
                        {
                            VSBS1["ReflectionSuccessor"].InnerText = "MTBLSMDetectorLine1";
                        }
                    }

                    if (VSBS2 != null)
                    {
                        if (VSBS2["TransmissionSuccessor"].InnerText == "MTBLSMEF1")
                        {
                            VSBS2["TransmissionSuccessor"].InnerText = "MTBLSMDetectorLine1";
                        }

                        if (VSBS2["ReflectionSuccessor"].InnerText == "MTBLSMEF1")
                        {
                            VSBS2["ReflectionSuccessor"].InnerText = "MTBLSMDetectorLine1";
                        }
                    }
                }

                if (EF2 == null)
                {
                    if (VSBS1 != null)
                    {
                        if (VSBS1["TransmissionSuccessor"].InnerText == "MTBLSMEF2")
                        {
                            VSBS1["TransmissionSuccessor"].InnerText = "MTBLSMDetectorLine2";
                        }

                        if (VSBS1["ReflectionSuccessor"].InnerText == "MTBLSMEF2")
                        {
                            VSBS1["ReflectionSuccessor"].InnerText = "MTBLSMDetectorLine2";
                        }
                    }

                    if (VSBS2 != null)
                    {
                        if (VSBS2["TransmissionSuccessor"].InnerText == "MTBLSMEF2")
                        {
                            VSBS2["TransmissionSuccessor"].InnerText = "MTBLSMDetectorLine2";
                        }

                        if (VSBS2["ReflectionSuccessor"].InnerText == "MTBLSMEF2")
                        {
                            VSBS2["ReflectionSuccessor"].InnerText = "MTBLSMDetectorLine2";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the base handler first. With the lab flag set, the per-node panel is locked while
        /// the whole device is simulated, and every node checkbox is made to match. Turning
        /// simulation off therefore unchecks all nodes, and the user can then pick individual ones.
        /// </summary>
        internal override void simulateHardware_CheckedChanged(object sender, EventArgs e)
        {
            base.simulateHardware_CheckedChanged(sender, e);

            if (m_AllowUnsupportedConfig)
            {
                flowPanelCanNodes.Enabled = !simulateHardware.Checked;
                foreach (Control ctrl in flowPanelCanNodes.Controls)
                {
                    if (ctrl as CheckBox != null)
                    {
                        (ctrl as CheckBox).Checked = simulateHardware.Checked;
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the designer container, if one was created, before the base class disposes the
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
            this.chckBxUsePiezo = new System.Windows.Forms.CheckBox();
            this.chckBxExchangeXY = new System.Windows.Forms.CheckBox();
            this.chckBxMirrorX = new System.Windows.Forms.CheckBox();
            this.chckBxMirrorY = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.grBoxCanSim = new System.Windows.Forms.GroupBox();
            this.flowPanelCanNodes = new System.Windows.Forms.FlowLayoutPanel();
            this.groupBoxBase.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.grBoxCanSim.SuspendLayout();
            this.SuspendLayout();
            // 
            // simulateHardware
            // 
            this.simulateHardware.CheckedChanged += new System.EventHandler(this.simulateHardware_CheckedChanged);
            // 
            // groupBoxBase
            // 
            this.groupBoxBase.Controls.Add(this.grBoxCanSim);
            this.groupBoxBase.Controls.Add(this.groupBox1);
            this.groupBoxBase.Controls.Add(this.chckBxUsePiezo);
            this.groupBoxBase.Controls.SetChildIndex(this.simulateHardware, 0);
            this.groupBoxBase.Controls.SetChildIndex(this.chckBxUsePiezo, 0);
            this.groupBoxBase.Controls.SetChildIndex(this.groupBox1, 0);
            this.groupBoxBase.Controls.SetChildIndex(this.grBoxCanSim, 0);
            // 
            // chckBxUsePiezo
            // 
            this.chckBxUsePiezo.AutoSize = true;
            this.chckBxUsePiezo.Location = new System.Drawing.Point(24, 72);
            this.chckBxUsePiezo.Name = "chckBxUsePiezo";
            this.chckBxUsePiezo.Size = new System.Drawing.Size(173, 17);
            this.chckBxUsePiezo.TabIndex = 4;
            this.chckBxUsePiezo.Text = "Use Piezo-Fokus as Z-Scanner";
            this.chckBxUsePiezo.UseVisualStyleBackColor = true;
            // 
            // chckBxExchangeXY
            // 
            this.chckBxExchangeXY.AutoSize = true;
            this.chckBxExchangeXY.Location = new System.Drawing.Point(6, 19);
            this.chckBxExchangeXY.Name = "chckBxExchangeXY";
            this.chckBxExchangeXY.Size = new System.Drawing.Size(91, 17);
            this.chckBxExchangeXY.TabIndex = 5;
            this.chckBxExchangeXY.Text = "Exchange XY";
            this.chckBxExchangeXY.UseVisualStyleBackColor = true;
            // 
            // chckBxMirrorX
            // 
            this.chckBxMirrorX.AutoSize = true;
            this.chckBxMirrorX.Location = new System.Drawing.Point(6, 42);
            this.chckBxMirrorX.Name = "chckBxMirrorX";
            this.chckBxMirrorX.Size = new System.Drawing.Size(84, 17);
            this.chckBxMirrorX.TabIndex = 6;
            this.chckBxMirrorX.Text = "Mirror X-Axis";
            this.chckBxMirrorX.UseVisualStyleBackColor = true;
            // 
            // chckBxMirrorY
            // 
            this.chckBxMirrorY.AutoSize = true;
            this.chckBxMirrorY.Location = new System.Drawing.Point(6, 65);
            this.chckBxMirrorY.Name = "chckBxMirrorY";
            this.chckBxMirrorY.Size = new System.Drawing.Size(84, 17);
            this.chckBxMirrorY.TabIndex = 7;
            this.chckBxMirrorY.Text = "Mirror Y-Axis";
            this.chckBxMirrorY.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.chckBxExchangeXY);
            this.groupBox1.Controls.Add(this.chckBxMirrorY);
            this.groupBox1.Controls.Add(this.chckBxMirrorX);
            this.groupBox1.Location = new System.Drawing.Point(19, 104);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(675, 100);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Image Flip";
            // 
            // grBoxCanSim
            // 
            this.grBoxCanSim.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grBoxCanSim.AutoSize = true;
            this.grBoxCanSim.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.grBoxCanSim.Controls.Add(this.flowPanelCanNodes);
            this.grBoxCanSim.Location = new System.Drawing.Point(19, 210);
            this.grBoxCanSim.MinimumSize = new System.Drawing.Size(150, 0);
            this.grBoxCanSim.Name = "grBoxCanSim";
            this.grBoxCanSim.Size = new System.Drawing.Size(150, 38);
            this.grBoxCanSim.TabIndex = 9;
            this.grBoxCanSim.TabStop = false;
            this.grBoxCanSim.Text = "Simulate CAN nodes";
            // 
            // flowPanelCanNodes
            // 
            this.flowPanelCanNodes.AutoSize = true;
            this.flowPanelCanNodes.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowPanelCanNodes.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowPanelCanNodes.Location = new System.Drawing.Point(6, 19);
            this.flowPanelCanNodes.Name = "flowPanelCanNodes";
            this.flowPanelCanNodes.Size = new System.Drawing.Size(0, 0);
            this.flowPanelCanNodes.TabIndex = 0;
            // 
            // PropDeviceLsmScanHead
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "PropDeviceLsmScanHead";
            this.groupBoxBase.ResumeLayout(false);
            this.groupBoxBase.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.grBoxCanSim.ResumeLayout(false);
            this.grBoxCanSim.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
