/*
 * Presents an IO card device's settings from its XML configuration node: a UseResync flag shown as
 * a check box, a grid of scanjob trigger timings, and DataMode attributes computed for detector
 * groups. initFromConfig copies values from another configuration into configurationXmlNode,
 * activate loads that node into the controls, and prepareSave writes the controls back into it.
 * The grid rows must stay in the same order as the non-grabbing ScanjobTrigger elements, because
 * saving matches them by position. Changing the simulation check box also sets the same simulation
 * state on the other property pages under the main stage tree node.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

using ZENLELIO.MTB.Api;
using System.Globalization;
using System.Linq;

namespace ZENLELIO.MTB.Config {
    public partial class PropDeviceIoCard : PropSimulation {
        /// <summary>
        /// Builds only the controls; no tree node or XML nodes are handed to the base class.
        /// </summary>
        public PropDeviceIoCard() {
            InitializeComponent();
        }

        public PropDeviceIoCard(TreeNode configTreeNode,
                                XmlNode configurationXmlNode,
                                XPathNavigator componentsXmlNode,
                                XmlNode userComponentsXmlNode,
                                IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration) {
            InitializeComponent();
        }

        /// <summary>
        /// The UseResync text is copied only when both the incoming and the current configuration
        /// have that element; if either lacks it, the current value stays. Controls are not updated
        /// here; activate does that.
        /// </summary>
        public override void initFromConfig(XmlNode config) {
            base.initFromConfig(config);
            XmlNode UseRsyncXml = configurationXmlNode["UseResync"];
            XmlNode UseRsyncNewCfg = config["UseResync"];
            if (UseRsyncNewCfg != null) {
                if (UseRsyncXml != null) {
                    UseRsyncXml.InnerText = UseRsyncNewCfg.InnerText;
                }
            }
            initScanjobTriggersFromCfg(config);
            SetLvdsDataModes();
        }

        public override void activate() {
            base.activate();
            XmlNode UseRsyncXml = configurationXmlNode["UseResync"];
            if (null != UseRsyncXml) {
                // Only the exact lowercase text "true" checks the box, so "True" or "1" leaves it
                // unchecked.
                chckBox_UseResync.Checked = (null != UseRsyncXml.InnerText && UseRsyncXml.InnerText == "true");
            }
            InitializeScanjobTriggers();
        }

        /// <summary>
        /// DataMode attributes are recomputed before saving, then the check box and the grid are
        /// written into the XML.
        /// </summary>
        public override void prepareSave() {
            base.prepareSave();
            SetLvdsDataModes();
            XmlNode UseRsyncXml = configurationXmlNode["UseResync"];
            if (null != UseRsyncXml) {
                if (chckBox_UseResync.Checked) {
                    UseRsyncXml.InnerText = "true";
                } else {
                    UseRsyncXml.InnerText = "false";
                }
            }
            PrepareSaveScanjobTriggers();
        }

        // Disable Datamodes XYBNull for Sp, Qua1.4 DetectorGroups
        private void SetLvdsDataModes() {
            // RtId values whose groups may get the extra LVDS data mode.
            string[] resriticitDetectorGroups = new string[] {
                "MetaDetectorSR",
                "DetGrp_LSM_HS_a",
                "DetGrp_LSM_HS_b",
            };

            // Component names, at least one of which the owning Device must contain for that extra
            // mode.
            string[] componentsOfSrDetectors = new string[] {
                "LSM880.Quasar36Ch.PmtCenter",
                "LSM880.SR.MetaDetector"
            };

            // Goes through every detector group RtObject in the whole enclosing MTBConfiguration,
            // not just this card's subtree. Each must have an RtId attribute, or the indexer
            // returns null and the access throws.
            foreach (XmlNode node in configurationXmlNode.SelectNodes("ancestor::MTBConfiguration//DetectorGroups/RtObject")) {
                string detGroupId = node.Attributes["RtId"].InnerText;
                XmlAttribute dataModeNode = node.OwnerDocument.CreateAttribute("DataMode");
                // Example: RtId "DetGrp_LSM_HS_a" on card type "IOCard_MicoIF_HS" inside a Device
                // with component "LSM880.SR.MetaDetector" gets XYB_Null combined with Yes. The
                // same group on any other card type gets XYB_Null alone.
                if (myType == "IOCard_MicoIF_HS" && resriticitDetectorGroups.Contains(detGroupId) && componentsOfSrDetectors.Any(d => node.SelectSingleNode("ancestor::Device/Components/Component[@Name='" + d + "']") != null)) {
                    // detgrp sr
                    dataModeNode.Value = (MTBRTDetectorLvdsDataModes.MtbRtDlmXYB_Null | MTBRTDetectorLvdsDataModes.MtbRtDlmYes).ToString();
                } else {
                    dataModeNode.Value = (MTBRTDetectorLvdsDataModes.MtbRtDlmXYB_Null).ToString();
                }
                // SetNamedItem replaces any existing DataMode attribute, so running this
                // repeatedly does not add duplicates.
                node.Attributes.SetNamedItem(dataModeNode);
            }
        }

        /// <summary>
        /// Writes to the XML as soon as the box changes. It also runs when activate sets Checked
        /// and the value differs, which writes back the value just read.
        /// </summary>
        private void chckBox_UseResync_CheckedChanged(object sender, EventArgs e) {
            XmlNode UseRsyncXml = configurationXmlNode["UseResync"];
            if (null != UseRsyncXml) {
                if (chckBox_UseResync.Checked) {
                    UseRsyncXml.InnerText = "true";
                } else {
                    UseRsyncXml.InnerText = "false";
                }
            }
        }

        /// <summary>
        /// Once the base handling is done, the new state goes to every PropSimulation page below
        /// the main stage node. No pages are changed if no such node is found.
        /// </summary>
        internal override void simulateHardware_CheckedChanged(object sender, EventArgs e) {
            base.simulateHardware_CheckedChanged(sender, e);

            bool newMode = simulateHardware.Checked;

            // base functionality
            TreeNode mainStageNode;
            if (GetMainStageNode(configTreeNode, out mainStageNode)) {
                if (mainStageNode != null) {
                    SetSimulationModeToChilds(mainStageNode, newMode);
                }
            }
        }

        /// <summary>
        /// Depth first over all descendants. The walk goes on below nodes whose Tag is not a
        /// PropSimulation, and this page is skipped so its own setting is not set again.
        /// </summary>
        private void SetSimulationModeToChilds(TreeNode me, bool simulation) {
            foreach (TreeNode child in me.Nodes) {
                if (child.Tag is PropSimulation) {
                    if (child.Tag != this) {
                        (child.Tag as PropSimulation).simulateHardware.Checked = simulation;
                    }
                }
                SetSimulationModeToChilds(child, simulation);
            }
        }

        /// <summary>
        /// Walks up from me, never testing me itself. It returns the first ancestor tagged
        /// PropDeviceUpdateComponents, or one whose parent is tagged PropConfiguration. Example:
        /// Configuration &gt; Stage &gt; Card, starting at Card, returns Stage. It returns false
        /// with parent null when it reaches the root.
        /// </summary>
        private bool GetMainStageNode(TreeNode me, out TreeNode parent) {
            parent = null;
            TreeNode parentNode = me.Parent;
            if (parentNode != null) {
                if (parentNode.Tag is PropDeviceUpdateComponents) {
                    parent = parentNode;
                    return true;
                }
                if ((parentNode.Parent != null) && (parentNode.Parent.Tag is PropConfiguration)) {
                    parent = parentNode;
                    return true;
                }
                return GetMainStageNode(parentNode, out parent);
            }
            return false;
        }

        /// <summary>
        /// The group box is hidden only when ScanjobTriggers is absent or empty. If every child is
        /// a grabbing trigger or some other element, the box shows an empty grid.
        /// </summary>
        private void InitializeScanjobTriggers() {
            XmlNode scanjobXmlNode = configurationXmlNode.SelectSingleNode("ScanjobTriggers");
            if (scanjobXmlNode == null) {
                groupBox1.Visible = false;
                return;
            }
            if (scanjobXmlNode.ChildNodes.Count == 0) {
                groupBox1.Visible = false;
                return;
            }

            // Clearing first keeps repeated activations from adding the same rows again.
            dataGridView1.Rows.Clear();
            groupBox1.Visible = true;
            foreach (XmlNode trigger in scanjobXmlNode) {
                if (trigger.Name != "ScanjobTrigger") {
                    continue;
                }

                // we do not want to configure grabbing trigger
                string name = trigger.Attributes["Name"].InnerXml;
                // A case-insensitive substring test, so a name like "GrabbingStart" is skipped.
                if (name.ToLower().Contains("grabbing")) {
                    continue;
                }
                // Numbers are stored with the invariant culture, and every listed attribute must
                // exist. bool.Parse accepts "true" or "false" in any letter case and throws on
                // anything else.
                double pulseLength = double.Parse(trigger.Attributes["TriggerPulseLength"].InnerXml, System.Globalization.CultureInfo.InvariantCulture);
                bool isPulseLengthInPixel = bool.Parse(trigger.Attributes["TriggerPulseLengthInPixel"].InnerXml);

                double spacing = double.Parse(trigger.Attributes["TriggerMinSpacing"].InnerXml, System.Globalization.CultureInfo.InvariantCulture);
                bool isSpacingInPixel = bool.Parse(trigger.Attributes["TriggerMinSpacingInPixel"].InnerXml);

                double positionToFirstPixel = double.Parse(trigger.Attributes["PositionToFirstPixel"].InnerXml, System.Globalization.CultureInfo.InvariantCulture);

                // Cell order must match the column order, because PrepareSaveScanjobTriggers reads
                // cells 1 to 5 by index.
                dataGridView1.Rows.Add(new object[] { 
                    name, 
                    pulseLength, 
                    isPulseLengthInPixel? "Pixel":"Seconds", 
                    spacing, 
                    isSpacingInPixel? "Pixel":"Seconds", 
                    positionToFirstPixel 
                });
            }
        }

        /// <summary>
        /// Copies trigger values by name from the incoming configuration into the current one.
        /// Current triggers with no match keep their values. If there are several matches, the
        /// first source with that name wins.
        /// </summary>
        private void initScanjobTriggersFromCfg(XmlNode config) {

            XmlNode scanjobXmlNodeTarget = configurationXmlNode.SelectSingleNode("ScanjobTriggers");
            if (scanjobXmlNodeTarget == null) {
                return;
            }
            XmlNode scanjobXmlNodeSource = config.SelectSingleNode("ScanjobTriggers");
            if (scanjobXmlNodeSource == null) {
                return;
            }

            foreach (XmlNode trigger in scanjobXmlNodeTarget) {
                if (trigger.Name != "ScanjobTrigger") {
                    continue;
                }

                string name = trigger.Attributes["Name"].InnerXml;

                // try to find the source
                foreach (XmlNode source in scanjobXmlNodeSource) {
                    if (source.Attributes["Name"].InnerXml != name) {
                        continue;
                    }
                    trigger.Attributes["TriggerPulseLength"].InnerText = source.Attributes["TriggerPulseLength"].InnerText;
                    trigger.Attributes["TriggerPulseLengthInPixel"].InnerText = source.Attributes["TriggerPulseLengthInPixel"].InnerText;
                    trigger.Attributes["TriggerMinSpacing"].InnerText = source.Attributes["TriggerMinSpacing"].InnerText;
                    trigger.Attributes["TriggerMinSpacingInPixel"].InnerText = source.Attributes["TriggerMinSpacingInPixel"].InnerText;
                    trigger.Attributes["PositionToFirstPixel"].InnerText = source.Attributes["PositionToFirstPixel"].InnerText;
                    break;
                }
            }
        }

        /// <summary>
        /// Rows are matched by position to the non-grabbing ScanjobTrigger elements, in the order
        /// InitializeScanjobTriggers added them. Example: triggers A, GrabbingX, B give rows 0 = A
        /// and 1 = B. GrabbingX is skipped without moving the row index.
        /// </summary>
        private void PrepareSaveScanjobTriggers() {

            XmlNode scanjobXmlNode = configurationXmlNode.SelectSingleNode("ScanjobTriggers");
            if (scanjobXmlNode == null) {
                return;
            }
            int index = 0;
            foreach (XmlNode trigger in scanjobXmlNode) {
                // When the grid has fewer rows, as it does if it was never filled, the remaining
                // triggers keep their stored values.
                if (trigger.Name != "ScanjobTrigger" || dataGridView1.Rows.Count <= index) {
                    continue;
                }
                // grabbing triggers are not shown in the grid
                if (trigger.Attributes["Name"].InnerXml.ToLower().Contains("grabbing")) {
                    continue;
                }
                DataGridViewRow row = dataGridView1.Rows[index++];

                // get customized triggers parameter
                double value;
                // A cell that does not parse leaves the stored value untouched; the grid text is
                // parsed in the user's culture it was formatted with, and written with the
                // invariant culture so the stored value is locale independent.
                if (double.TryParse(row.Cells[1].FormattedValue as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out value)) {
                    trigger.Attributes["TriggerPulseLength"].InnerText = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                // Any combo text other than "Pixel", including an empty cell, is stored as
                // "false".
                trigger.Attributes["TriggerPulseLengthInPixel"].InnerText = ((row.Cells[2].FormattedValue as string) == "Pixel") ? "true" : "false";

                if (double.TryParse(row.Cells[3].FormattedValue as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out value)) {
                    trigger.Attributes["TriggerMinSpacing"].InnerText = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                trigger.Attributes["TriggerMinSpacingInPixel"].InnerText = ((row.Cells[4].FormattedValue as string) == "Pixel") ? "true" : "false";

                if (double.TryParse(row.Cells[5].FormattedValue as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out value)) {
                    trigger.Attributes["PositionToFirstPixel"].InnerText = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
