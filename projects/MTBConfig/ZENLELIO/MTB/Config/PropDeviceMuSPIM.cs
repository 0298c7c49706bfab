/*
 * Builds a settings panel for one scanner-head device in a microscope configuration tree and keeps
 * its XML node and the nearby XML in step with the panel's check boxes. The constructors read a
 * user environment flag and preset the image-flip boxes from the stand found among sibling
 * devices. initFromConfig loads each group (piezo, image flip, CAN-node simulation) from the XML
 * and writes it straight back, then appends an id suffix. prepareSave writes every group back to
 * the XML, appends the suffix, and checks and prunes the LSM800 detector layout. Any check that
 * fails throws, and the steps after it are skipped.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZENLELIO.MTB.Api;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.ComponentModel;

namespace ZENLELIO.MTB.Config
{
    public class PropDeviceMuSPIM : PropSimulation
    {
        /// <summary>
        /// Set only when the user-level variable MTB_CONFIG_LABOR equals "TRUE" in any letter case.
        /// It shows the CAN simulation group, turns CAN-node loading and saving on, and loosens the
        /// detector pairing checks in prepareSave_AllowedConfig.
        /// </summary>
        private bool m_AllowUnsupportedConfig;

        public PropDeviceMuSPIM()
        {
            // The designer controls must exist before the flag below can show or hide grBoxCanSim.
            InitializeComponent();

            // Only the user scope is read, so a machine-wide or process-only MTB_CONFIG_LABOR
            // leaves the flag false.
            IDictionary myDict = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);

            if (myDict.Contains("MTB_CONFIG_LABOR"))
            {
                if (myDict["MTB_CONFIG_LABOR"].ToString().ToUpper() == "TRUE")
                {
                    m_AllowUnsupportedConfig = true;
                }
            }

            grBoxCanSim.Visible = m_AllowUnsupportedConfig;
        }




        /// <summary>
        /// Same flag handling as the default constructor, plus image-flip defaults chosen from the
        /// stand model found next to this device.
        /// </summary>
        public PropDeviceMuSPIM(TreeNode configTreeNode,

                                   XmlNode configurationXmlNode,
                                   XPathNavigator componentsXmlNode,
                                   XmlNode userComponentsXmlNode,
                                   IMTBConfiguration MTBConfiguration)
            : base(configTreeNode,
                   configurationXmlNode,
                   componentsXmlNode,
                   userComponentsXmlNode,
                   MTBConfiguration)
        {
            InitializeComponent();

            IDictionary myDict = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);

            if (myDict.Contains("MTB_CONFIG_LABOR"))
            {
                if (myDict["MTB_CONFIG_LABOR"].ToString().ToUpper() == "TRUE")
                {
                    m_AllowUnsupportedConfig = true;
                }
            }

            grBoxCanSim.Visible = m_AllowUnsupportedConfig;

            // Stays empty when no stand device is found, so no switch case matches and all three
            // flip boxes stay unchecked.
            string stand_name = "";
            // The search runs over all descendants of the parent node, and the first Device whose
            // Name contains ".Stand" in document order wins.
            XmlNodeList xmlNo_Stand = configurationXmlNode.ParentNode.SelectNodes(".//Device[contains(@Name,'.Stand')]");
            if (xmlNo_Stand != null && xmlNo_Stand.Count > 0)
            {
                stand_name = xmlNo_Stand[0].Attributes["Name"].InnerText;
            }
            // These are only starting values. initFromConfig_XChange clears all three boxes and
            // reloads them from the scanner component whenever it runs.
            switch (stand_name)
            {
                case "ImagerZ2.Stand":
                case "ImagerM2.Stand":
                case "ImagerZ2Vario.Stand":
                case "ImagerA2Vario.Stand":
                case "Aurora.Stand":
                    {
                        chckBxMirrorX.Checked = true;
                        chckBxMirrorY.Checked = true;
                        break;
                    }
                case "AquilaZ.Stand":
                case "AquilaD.Stand":
                    {
                        chckBxExchangeXY.Checked = true;
                        break;
                    }
                case "Castor.Stand":
                    {
                        chckBxMirrorY.Checked = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Each loader fills its controls and then calls its own prepareSave step, so values that
        /// are missing or unparsable in the XML are written back as the panel's current state at
        /// once. Prefixing runs at load time too, so ids are already suffixed before any save.
        /// </summary>
        public override void initFromConfig(XmlNode config)
        {
            base.initFromConfig(config);
            initFromConfig_Piezo(config);
            initFromConfig_XChange(config);
            initFromConfig_CanNodeSim(config);
            prepareSave_Prefix();
        }

        /// <summary>
        /// The order matters: prepareSave_AllowedConfig can throw, and then the image-flip and
        /// CAN-node values are not written for this save.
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

        /// <summary>
        /// Runs only for a device whose Name contains "LSM800". Otherwise the check box is just
        /// disabled and the XML is left alone.
        /// </summary>
        private void prepareSave_Piezo()
        {
            if (configurationXmlNode.Attributes["Name"].Value.Contains("LSM800"))
            {
                chckBxUsePiezo.Enabled = true;
                // The scanner component is searched among all descendants of the parent by a Class
                // substring, and only its first UseZPiezoAxis descendant is updated.
                XmlNode xmlNo_Scanner = configurationXmlNode.ParentNode.SelectSingleNode(".//Component[contains(@Class,'MTBRTCtrlScannerDevice')]");
                if (xmlNo_Scanner != null)
                {
                    XmlNode xmlNo_Propertie = xmlNo_Scanner.SelectSingleNode("descendant::UseZPiezoAxis");
                    if (xmlNo_Propertie != null)
                    {
                        // bool.ToString writes "True" or "False", which bool.TryParse in
                        // initFromConfig_Piezo reads back without regard to case.
                        xmlNo_Propertie.InnerText = chckBxUsePiezo.Checked.ToString();
                    }
                }

                // Set property in MTBLSMScannerZ

                if (chckBxUsePiezo.Checked)
                {
                    // When the piezo is chosen, the ScannerRtID of the Z-scanner component is
                    // pointed at the RtId of the piezo focus real-time object. Both must be
                    // present, or nothing changes.
                    XmlNode xmlNo_z_comp = configurationXmlNode.ParentNode.SelectSingleNode(".//Component[contains(@MTBId,'MTBLSMScannerZ')]");
                    XmlNode xmlNo_z_scanner = configurationXmlNode.ParentNode.SelectSingleNode(".//RtObject[contains(@RtId,'PiezoFocusScanner')]");
                    if (xmlNo_z_comp != null && xmlNo_z_scanner != null)
                    {
                        // The Z component is assumed to have a ScannerRtID descendant, since its
                        // result is used without a null check.
                        XmlNode xmlN0_ScannerRtId = xmlNo_z_comp.SelectSingleNode("descendant::ScannerRtID");
                        xmlN0_ScannerRtId.InnerText = xmlNo_z_scanner.Attributes["RtId"].InnerText;
                    }
                }
            }
            else
            {
                chckBxUsePiezo.Enabled = false;
            }
        }

        /// <summary>
        /// The scanner lookup happens before the LSM800 test so that a missing scanner just leaves
        /// the box at its current state.
        /// </summary>
        private void initFromConfig_Piezo(XmlNode config)
        {
            XmlNode xmlNo_Scanner = config.ParentNode.SelectSingleNode(".//Component[contains(@Class,'MTBRTCtrlScannerDevice')]");
            if (config.Attributes["Name"].Value.Contains("LSM800"))
            {
                chckBxUsePiezo.Enabled = true;
                XmlNode xmlNo_Propertie = xmlNo_Scanner == null ? null : xmlNo_Scanner.SelectSingleNode("descendant::UseZPiezoAxis");
                if (xmlNo_Propertie != null)
                {
                    bool useZPiezo_flag = false;
                    // An unparsable value leaves the flag false, so the box is unchecked rather
                    // than kept at its old state.
                    bool.TryParse(xmlNo_Propertie.InnerText, out useZPiezo_flag);
                    chckBxUsePiezo.Checked = useZPiezo_flag;
                }
            }
            else
            {
                chckBxUsePiezo.Enabled = false;
            }
            // Writes the loaded state straight back, and also copies the piezo RtId into the Z
            // scanner when the box is checked.
            prepareSave_Piezo();
        }

        /// <summary>
        /// Writes the three image-flip boxes into the matching descendants of the first scanner
        /// component. Missing elements are skipped and none are created.
        /// </summary>
        private void prepareSave_XChange()
        {
            XmlNode xmlNo_Scanner = configurationXmlNode.ParentNode.SelectSingleNode(".//Component[contains(@Class,'MTBRTCtrlScannerDevice')]");
            if (xmlNo_Scanner != null)
            {
                XmlNode xmlNo_Propertie = xmlNo_Scanner.SelectSingleNode("descendant::ExchangeXY");
                if (xmlNo_Propertie != null)
                {
                    xmlNo_Propertie.InnerText = chckBxExchangeXY.Checked.ToString();
                }

                xmlNo_Propertie = xmlNo_Scanner.SelectSingleNode("descendant::MirrorX");
                if (xmlNo_Propertie != null)
                {
                    xmlNo_Propertie.InnerText = chckBxMirrorX.Checked.ToString();
                }

                xmlNo_Propertie = xmlNo_Scanner.SelectSingleNode("descendant::MirrorY");
                if (xmlNo_Propertie != null)
                {
                    xmlNo_Propertie.InnerText = chckBxMirrorY.Checked.ToString();
                }
            }
        }

        /// <summary>
        /// All three boxes are cleared first, so a config with no scanner component or without some
        /// of the elements loads them as unchecked.
        /// </summary>
        private void initFromConfig_XChange(XmlNode config)
        {
            XmlNode xmlNo_Scanner = config.ParentNode.SelectSingleNode(".//Component[contains(@Class,'MTBRTCtrlScannerDevice')]");
            chckBxExchangeXY.Checked = false;
            chckBxMirrorX.Checked = false;
            chckBxMirrorY.Checked = false;
            if (xmlNo_Scanner == null)
                return;

            XmlNode xmlNo_Propertie = xmlNo_Scanner.SelectSingleNode("descendant::ExchangeXY");
            if (xmlNo_Propertie != null)
            {
                bool exchange_flag = false;
                bool.TryParse(xmlNo_Propertie.InnerText, out exchange_flag);
                chckBxExchangeXY.Checked = exchange_flag;
            }

            xmlNo_Propertie = xmlNo_Scanner.SelectSingleNode("descendant::MirrorX");
            if (xmlNo_Propertie != null)
            {
                bool mirrorX_flag = false;
                bool.TryParse(xmlNo_Propertie.InnerText, out mirrorX_flag);
                chckBxMirrorX.Checked = mirrorX_flag;
            }

            xmlNo_Propertie = xmlNo_Scanner.SelectSingleNode("descendant::MirrorY");
            if (xmlNo_Propertie != null)
            {
                bool mirrorY_flag = false;
                bool.TryParse(xmlNo_Propertie.InnerText, out mirrorY_flag);
                chckBxMirrorY.Checked = mirrorY_flag;
            }
            // This write-back runs only when a scanner component exists, because the early return
            // above skips it.
            prepareSave_XChange();
        }

        /// <summary>
        /// Runs only in lab mode and only if this device has its own SimulationMode element.
        /// </summary>
        private void prepareSave_CanNodeSim()
        {
            if (m_AllowUnsupportedConfig && configurationXmlNode["SimulationMode"] != null)
            {
                bool isSimulation = false;
                if (bool.TryParse(configurationXmlNode["SimulationMode"].InnerText, out isSimulation) && !isSimulation)// Careful sim mode must be false
                {// has to be set to false
                    // Each CAN-node box is matched back to its device by the display name in the
                    // box text. The device's SimulationMode is set to the box state.
                    foreach (Control control in flowPanelCanNodes.Controls)
                    {
                        if (control is CheckBox)
                        {
                            // The text has the form built in initFromConfig_CanNodeSim,
                            // "<DisplayName> (0xNN)". For "Dev (0x0A)", IndexOf('(') is 4, and the
                            // substring of length 3 gives "Dev", which drops the space before the
                            // bracket.
                            string devname = control.Text.Substring(0, control.Text.IndexOf('(') - 1);
                            // A contains() match, so the first device whose DisplayName merely
                            // includes devname is the one updated.
                            XmlNode xmlNo_Dev = configurationXmlNode.ParentNode.SelectSingleNode(".//Device[contains(@DisplayName,'" + devname + "')]");
                            if (xmlNo_Dev != null && xmlNo_Dev["SimulationMode"] != null)
                            {
                                xmlNo_Dev["SimulationMode"].InnerText = (control as CheckBox).Checked.ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In lab mode, builds one check box per CAN device that is a child of this device. A child
        /// is linked when its MyChildId equals the ChildId of one of this node's Slave descendants.
        /// </summary>
        private void initFromConfig_CanNodeSim(XmlNode config)
        {
            if (m_AllowUnsupportedConfig)
            {
                List<string> mychildIDList = new List<string>();
                XmlNodeList myChildNodes = config.SelectNodes("descendant::Slave");
                if (myChildNodes != null)
                {
                    foreach (XmlNode my_child in myChildNodes)
                    {
                        if (my_child.Attributes["ChildId"] != null)
                        {
                            mychildIDList.Add(my_child.Attributes["ChildId"].Value.ToString());
                        }
                    }
                }

                // Only the two CAN device classes named here are offered for per-node simulation.
                XmlNodeList xmlNo_devices = config.ParentNode.SelectNodes(".//Device[contains(@Class,'MTBRTCtrlDeviceCan29LSM') or contains(@Class,'MTBRTCtrlDeviceMainCan29LSM')]");
                if (xmlNo_devices != null)
                {
                    foreach (XmlNode xmlNo_dev in xmlNo_devices)
                    {
                        // Devices without MyChildId, or with an id not listed by a Slave, get no
                        // box.
                        if (xmlNo_dev.Attributes["MyChildId"] != null && mychildIDList.Contains(xmlNo_dev.Attributes["MyChildId"].Value.ToString()))
                        {
                            // create a checkbox
                            CheckBox chcBx = new CheckBox();
                            // DisplayName and CanNode are required here. CanNode is parsed as a
                            // decimal integer and shown as two upper-case hex digits, so "26"
                            // becomes "0x1A". A non-numeric CanNode throws.
                            string text_disp = xmlNo_dev.Attributes["DisplayName"].Value.ToString() + " (0x" + Convert.ToInt32(xmlNo_dev.Attributes["CanNode"].Value).ToString("X2") + ")";
                            chcBx.AutoSize = true;
                            chcBx.Text = text_disp;
                            chcBx.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                            flowPanelCanNodes.Controls.Add(chcBx);

                            // check if xmonode exits
                            if (xmlNo_dev["SimulationMode"] != null)
                            {
                                bool SimMode_flag = false;
                                // The box stays unchecked if the device has no SimulationMode
                                // element or its text is not a boolean.
                                if (bool.TryParse(xmlNo_dev["SimulationMode"].InnerText, out SimMode_flag))
                                {
                                    chcBx.Checked = SimMode_flag;
                                }
                            }
                        }
                    }
                }

                // Pushes the loaded box states back to the devices, which only takes effect when
                // this device is not simulated.
                prepareSave_CanNodeSim();
            }
        }

        /// <summary>
        /// Appends a location suffix to this device's MTBIds and light-path locations, to its
        /// nested components, and to each linked slave device.
        /// </summary>
        private void prepareSave_Prefix()
        {
            string prefix = "";
            string stand_name = "";
            XmlNodeList xmlNo_Stand = configurationXmlNode.ParentNode.SelectNodes(".//Device[contains(@Name,'.Stand')]");
            if (xmlNo_Stand != null && xmlNo_Stand.Count > 0)
            {
                stand_name = xmlNo_Stand[0].Attributes["Name"].InnerText;
            }
            switch (stand_name)
            {
                case "ImagerZ1.Stand":
                case "ImagerZ2.Stand":
                case "ImagerM1.Stand":
                case "ImagerM2.Stand":
                case "ImagerZ2Vario.Stand":
                case "ImagerA2Vario.Stand":
                case "Aurora.Stand":
                    {
                        prefix = "_Top";
                    }
                    break;
                case "AquilaZ.Stand":
                case "AquilaD.Stand":
                    prefix = FindPrefix(configTreeNode);
                    break;
                case "Castor.Stand":
                    break;
            }

            // Every MTBId and light-path location suffixed below receives this fixed value.
            prefix = "_TopMuSPIM";

            // This needs a Components element whose first Component has an MTBId attribute, and it
            // throws otherwise. The underscore test keeps repeated loads and saves from adding the
            // suffix twice: "Abc" becomes "Abc_TopMuSPIM" once, and later runs skip it.
            if (!configurationXmlNode["Components"]["Component"].Attributes["MTBId"].InnerText.Contains("_"))
            {
                configurationXmlNode["Components"]["Component"].Attributes["MTBId"].InnerText += prefix;
            }


            if (configurationXmlNode["LightPathLocation"] != null && !configurationXmlNode["LightPathLocation"].InnerText.Contains("_"))
            {
                configurationXmlNode["LightPathLocation"].InnerText += prefix;
            }

            // The search also returns nested components that the recursive call reaches a second
            // time. The underscore test makes those repeat visits change nothing.
            foreach (XmlNode node in configurationXmlNode.SelectNodes(".//Component"))
            {
                SetPrefixToAllChildNodes(node, prefix);
            }
            // Only direct Slave children are followed. The device named by the Slave text is
            // suffixed only if its MyChildId equals the Slave's ChildId, so a device with the same
            // name that belongs to another parent is left alone.
            foreach (XmlNode childNode in configurationXmlNode.ChildNodes)
            {
                if (childNode.Name == "Slave")
                {
                    string slavename = childNode.InnerText;
                    string chidlId = childNode.Attributes["ChildId"] != null ? childNode.Attributes["ChildId"].Value : null;
                    XmlNode xmlNo_Can29Dev = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='" + slavename + "']");
                    if (xmlNo_Can29Dev != null && xmlNo_Can29Dev.Attributes["MyChildId"] != null && xmlNo_Can29Dev.Attributes["MyChildId"].Value == chidlId)
                    {
                        // Check childId
                        SetPrefixToAllChildNodes(xmlNo_Can29Dev, prefix);
                    }
                }
            }
        }

        /// <summary>
        /// Suffixes the MTBId and the light-path location of a node, then recurses only into
        /// children with the listed element names. Other subtrees keep their ids.
        /// </summary>
        private void SetPrefixToAllChildNodes(XmlNode node, String prefix)
        {
            if (node == null) return;

            if (node.Attributes != null && node.Attributes["MTBId"] != null &&
                            !node.Attributes["MTBId"].InnerText.Contains("_"))
            {
                node.Attributes["MTBId"].InnerText += prefix;
            }

            // Light-path locations containing "TransmittedLight" never get the suffix, and neither
            // does any value that already contains an underscore.
            if (node["LightPathLocation"] != null && !node["LightPathLocation"].InnerText.Contains("TransmittedLight") && !node["LightPathLocation"].InnerText.Contains("_"))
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
        /// Walks from the given tree node up through its parents and returns the first match. Text
        /// containing "left" or "links" gives "_Left", "right" or "rechts" gives "_Right", and a
        /// property tag of type AquilaZ_ReflectedLight gives "_Rear". At the root it returns "".
        /// </summary>
        private string FindPrefix(TreeNode treeNode)
        {
            if (treeNode == null) return "";

            // The text tests come before the tag test on the same node, so a node whose text names
            // a side wins over its own tag.
            if (treeNode.Text.ToLower().Contains("left") || treeNode.Text.ToLower().Contains("links"))
            {
                return "_Left";
            }

            if (treeNode.Text.ToLower().Contains("right") || treeNode.Text.ToLower().Contains("rechts"))
            {
                return "_Right";
            }

            PropBase myPropNode = (treeNode.Tag as PropBase);
            if (myPropNode != null && myPropNode.myType == "AquilaZ_ReflectedLight")
            {
                return "_Rear";
            }

            if (treeNode.Parent != null)
            {
                return FindPrefix(treeNode.Parent);
            }

            return "";
        }

        /// <summary>
        /// For LSM800 devices, validates the detector set and prunes or reroutes the related
        /// devices so the light path only names parts that are present. The lookups search the
        /// whole MTBConfiguration ancestor, while removals use this node's parent, so removed
        /// devices are expected to be siblings of this device; RemoveChild throws for a node with
        /// another parent.
        /// </summary>
        private void prepareSave_AllowedConfig()
        {
            if (configurationXmlNode.Attributes["Name"].Value.Contains("LSM800"))
            {

                // Each detector slot prefers the Pmt component and falls back to GaAsP. Slot 3
                // also accepts the SR module device.
                XmlNode xmlNo_Det1 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.Pmt1']");
                if (xmlNo_Det1 == null)
                {
                    xmlNo_Det1 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.GaAsP1']");
                }
                XmlNode xmlNo_Det2 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.Pmt2']");
                if (xmlNo_Det2 == null)
                {
                    xmlNo_Det2 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.GaAsP2']");
                }
                XmlNode xmlNo_Det3 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.Pmt3']");
                if (xmlNo_Det3 == null)
                {
                    xmlNo_Det3 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.GaAsP3']");

                    if (xmlNo_Det3 == null) // No Pmt3 or GaAsP3, try SRModuleDevice
                    {
                        xmlNo_Det3 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='LSM.SRModuleDevice']");
                    }
                }

                string det1_type = null;
                if (xmlNo_Det1 != null)
                {
                    det1_type = xmlNo_Det1.Attributes["Name"].Value;
                }
                string det2_type = null;
                if (xmlNo_Det2 != null)
                {
                    det2_type = xmlNo_Det2.Attributes["Name"].Value;
                }
                string det3_type = null;
                if (xmlNo_Det3 != null)
                {
                    det3_type = xmlNo_Det3.Attributes["Name"].Value;
                }

                // Detctor sanity check
                if (det1_type == null)
                {
                    throw new Exception("Configuration error!\nDetector 1 of LSM800 must be configured!");
                }
                // A Pmt first detector allows detector 1 alone. If a third detector is present, a
                // second one is required, and outside lab mode the second must also be a Pmt. By
                // the time the Pmt test on det2_type runs, det2_type is known to be non-null.
                if (det1_type.Contains("Pmt"))
                {
                    if (det2_type != null || det3_type != null)
                    {
                        if (det2_type == null && det3_type != null)
                        {
                            throw new Exception("Configuration error!\nIf Detector 3 of LSM800 is configured also Detector 2 of LSM800 must be configured!");
                        }

                        if (!det2_type.Contains("Pmt") && !m_AllowUnsupportedConfig)
                        {
                            throw new Exception("Configuration error!\nIf Detector 1 of LSM800 is MA-Pmt also Detector 2 of LSM800 must be MA-Pmt!");
                        }
                    }
                }
                // A GaAsP first detector always needs a second detector, and outside lab mode the
                // second must also be GaAsP.
                if (det1_type.Contains("GaAsP"))
                {
                    if (det2_type == null)
                    {
                        throw new Exception("Configuration error!\nIf Detector 1 of LSM800 is GaAsP-Pmt also Detector 2 of LSM800 must be GaAsP-Pmt!");
                    }

                    if (!det2_type.Contains("GaAsP") && !m_AllowUnsupportedConfig)
                    {
                        throw new Exception("Configuration error!\nIf Detector 1 of LSM800 is GaAsP-Pmt also Detector 2 of LSM800 must be GaAsP-Pmt!");
                    }
                }

                // Det3 = SR, LAM1 emission filter, new transmission successor
                if (det3_type == null)
                {
                    // With no third detector, the EF3 and SR CAN devices are removed and VSBS1
                    // transmits to EF2. If EF2 is also absent, the emission-filter step at the end
                    // redirects VSBS1 to DetectorLine2.
                    XmlNode xmlNo_SR_Can29 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='LSM800.Can29DeviceEF3']");
                    if (xmlNo_SR_Can29 != null) configurationXmlNode.ParentNode.RemoveChild(xmlNo_SR_Can29);

                    xmlNo_SR_Can29 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='LSM800.Can29DeviceSR']");
                    if (xmlNo_SR_Can29 != null) configurationXmlNode.ParentNode.RemoveChild(xmlNo_SR_Can29);

                    XmlNode xmlNo_VSBS1_Det3 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.VSBS1']");
                    if (xmlNo_VSBS1_Det3 != null)
                    {
                        xmlNo_VSBS1_Det3["TransmissionSuccessor"].InnerText = "MTBLSMEF2";
                    }
                }
                else if (!det3_type.Contains("SR"))
                {
                    // A third detector that is not SR keeps the EF3 CAN device but drops the SR
                    // one.
                    XmlNode xmlNo_SR_Can29 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='LSM800.Can29DeviceSR']");
                    if (xmlNo_SR_Can29 != null) configurationXmlNode.ParentNode.RemoveChild(xmlNo_SR_Can29);
                }

                // Note Det1 = SR not needed because Det1 could only be PMT then

                // No Det2, remove its emission filter device
                if (det2_type == null)
                {
                    // The matching EF2 CAN device is removed whenever the second detector is
                    // missing.
                    XmlNode xmlNo_SR_Can29 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='LSM800.Can29DeviceEF2']");
                    if (xmlNo_SR_Can29 != null) configurationXmlNode.ParentNode.RemoveChild(xmlNo_SR_Can29);
                }

                // Attenuator not available
                XmlNode xmlNo_Att = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.Attenuator.Shutter']");
                if (xmlNo_Att == null)
                {
                    // The attenuator CAN device is removed when no attenuator shutter component
                    // exists.
                    XmlNode xmlNo_SRAtt_Can29 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='LSM800.Can29DeviceAttenuator']");
                    if (xmlNo_SRAtt_Can29 != null) configurationXmlNode.ParentNode.RemoveChild(xmlNo_SRAtt_Can29);
                }

                // SR not available
                if (det3_type != null && configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.NTEF.EF3']") == null)
                {
                    // This applies only when a third detector exists but no EF3 filter component
                    // does. VSBS2 then transmits directly to the SR pinhole, or else to the
                    // detector's MTBId with any suffix removed. For example, "Abc_TopMuSPIM"
                    // becomes "Abc".
                    XmlNode xmlNo_VSBS2_Det3 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.VSBS2']");
                    if (xmlNo_VSBS2_Det3 != null)
                    {
                        // The lower-case test means any detector name containing "sr" in any
                        // letter case takes the pinhole route.
                        if (det3_type.ToLower().Contains("sr"))
                        {
                            xmlNo_VSBS2_Det3["TransmissionSuccessor"].InnerText = "MTBLSMPinholeSR";
                        }
                        else
                        {
                            string temp_part_Id = xmlNo_Det3.Attributes["MTBId"].Value;
                            if (temp_part_Id.Contains("_"))
                            {
                                temp_part_Id = temp_part_Id.Substring(0, temp_part_Id.IndexOf('_'));
                            }
                            xmlNo_VSBS2_Det3["TransmissionSuccessor"].InnerText = temp_part_Id;
                        }
                    }
                }

                // LAM Emission Filters
                XmlNode xmlNo_EF1 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.NTEF.EF1']");
                XmlNode xmlNo_EF2 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.NTEF.EF2']");
                XmlNode xmlNo_VSBS1 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.VSBS1']");
                XmlNode xmlNo_VSBS2 = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM800.VSBS2']");
                // Any beam-splitter successor that names a missing emission filter is redirected
                // to that filter's detector line. EF1 is handled before EF2, and each splitter's
                // transmission and reflection successors are checked separately. These elements
                // must exist on a splitter that is present.
                if (xmlNo_EF1 == null)
                {
                    if (xmlNo_VSBS1 != null)
                    {
                        if (xmlNo_VSBS1["TransmissionSuccessor"].InnerText == "MTBLSMEF1")
                        {
                            xmlNo_VSBS1["TransmissionSuccessor"].InnerText = "MTBLSMDetectorLine1";
                        }
                        if (xmlNo_VSBS1["ReflectionSuccessor"].InnerText == "MTBLSMEF1")
                        {
                            xmlNo_VSBS1["ReflectionSuccessor"].InnerText = "MTBLSMDetectorLine1";
                        }
                    }
                    if (xmlNo_VSBS2 != null)
                    {
                        if (xmlNo_VSBS2["TransmissionSuccessor"].InnerText == "MTBLSMEF1")
                        {
                            xmlNo_VSBS2["TransmissionSuccessor"].InnerText = "MTBLSMDetectorLine1";
                        }
                        if (xmlNo_VSBS2["ReflectionSuccessor"].InnerText == "MTBLSMEF1")
                        {
                            xmlNo_VSBS2["ReflectionSuccessor"].InnerText = "MTBLSMDetectorLine1";
                        }
                    }
                }
                if (xmlNo_EF2 == null)
                {
                    if (xmlNo_VSBS1 != null)
                    {
                        if (xmlNo_VSBS1["TransmissionSuccessor"].InnerText == "MTBLSMEF2")
                        {
                            xmlNo_VSBS1["TransmissionSuccessor"].InnerText = "MTBLSMDetectorLine2";
                        }
                        if (xmlNo_VSBS1["ReflectionSuccessor"].InnerText == "MTBLSMEF2")
                        {
                            xmlNo_VSBS1["ReflectionSuccessor"].InnerText = "MTBLSMDetectorLine2";
                        }
                    }
                    if (xmlNo_VSBS2 != null)
                    {
                        if (xmlNo_VSBS2["TransmissionSuccessor"].InnerText == "MTBLSMEF2")
                        {
                            xmlNo_VSBS2["TransmissionSuccessor"].InnerText = "MTBLSMDetectorLine2";
                        }
                        if (xmlNo_VSBS2["ReflectionSuccessor"].InnerText == "MTBLSMEF2")
                        {
                            xmlNo_VSBS2["ReflectionSuccessor"].InnerText = "MTBLSMDetectorLine2";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In lab mode, turning on whole-device simulation disables the per-node panel and sets
        /// every node box to match. Turning it off clears them all and makes them editable again.
        /// </summary>
        internal override void simulateHardware_CheckedChanged(object sender, EventArgs e)
        {
            base.simulateHardware_CheckedChanged(sender, e);
            if (m_AllowUnsupportedConfig)
            {
                flowPanelCanNodes.Enabled = !simulateHardware.Checked;
                foreach (Control control in flowPanelCanNodes.Controls)
                {
                    if (control is CheckBox)
                    {
                        (control as CheckBox).Checked = simulateHardware.Checked;
                    }
                }
            }
        }


        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Frees designer-held components before the base control releases its own resources.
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

        /// <summary>
        /// Designer-created controls. The boxes are read and written by the load and save steps
        /// above, and the flow panel holds the CAN-node boxes that are added at run time.
        /// </summary>
        private CheckBox chckBxUsePiezo;
        private CheckBox chckBxMirrorY;
        private CheckBox chckBxMirrorX;
        private CheckBox chckBxExchangeXY;
        private GroupBox groupBox1;
        private GroupBox grBoxCanSim;
        private FlowLayoutPanel flowPanelCanNodes;

        #endregion
    }
}
