/*
 * Edits the XML configuration node of an SR device. It shows a focal-distance choice read from the
 * scanhead pinhole component and, in a labor mode, per-CAN-node simulation checkboxes. prepareSave
 * derives a light-path suffix from the stand type and appends it to the SR meta detector, matching
 * Slave devices with their HealthStatusDevices, and the detector's pinhole reference. It then
 * writes the focal distance mapped from the selected magnification into the pinhole.
 * FillMagnificationCombobox builds m_AvailableMagnifications and the combobox items together, and
 * initFromConfig refills them before the CAN step, which ends by calling prepareSave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
  public class PropDeviceLsmSR : PropSimulation
  {
    /// <summary>
    /// Maps each magnification text shown in comboBoxFocalDistance to its FocalDistance value.
    /// prepareSave looks up the selected item here, so every combobox item must be a key; the map
    /// is rebuilt on each fill.
    /// </summary>
    private Dictionary<string, string> m_AvailableMagnifications;
    /// <summary>
    /// True when the user-scope MTB_CONFIG_LABOR equals TRUE in any case. It decides whether the
    /// CAN group is visible and whether the CAN steps run.
    /// </summary>
    private bool m_AllowUnsupportedConfig;
    private IContainer components;
    private ComboBox comboBoxFocalDistance;
    private Label label1;
    private GroupBox grBoxCanSim;
    private FlowLayoutPanel flowPanelCanNodes;

    public PropDeviceLsmSR()
    {
      InitializeComponent();
      IDictionary variables = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
      if (variables.Contains("MTB_CONFIG_LABOR") && variables["MTB_CONFIG_LABOR"].ToString().ToUpper() == "TRUE")
      {
        m_AllowUnsupportedConfig = true;
      }
      grBoxCanSim.Visible = m_AllowUnsupportedConfig;
    }

    public PropDeviceLsmSR(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration) :
      base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
    {
      InitializeComponent();
      // The fill depends only on the XML and the tree node, so it can run before the flag is read.
      FillMagnificationCombobox(configurationXmlNode);

      IDictionary variables = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
      if (variables.Contains("MTB_CONFIG_LABOR") && variables["MTB_CONFIG_LABOR"].ToString().ToUpper() == "TRUE")
      {
        m_AllowUnsupportedConfig = true;
      }
      grBoxCanSim.Visible = m_AllowUnsupportedConfig;
    }
    
    //////////////////////////////////////////////////////////////////////////
    // All Save relevant Code Happens in prepareSave().
    // Save() is called after prepareSave().
    public override void initFromConfig(XmlNode config)
    {
      base.initFromConfig(config);
      // The list must be rebuilt before the CAN step, because that step ends with prepareSave,
      // which reads the combobox selection to write FocalDistance.
      FillMagnificationCombobox(config);
      initFromConfig_CanNodeSim(config);
    }
    //////////////////////////////////////////////////////////////////////////
    public override void prepareSave()
    {
      base.prepareSave();
      string prefix = "";
      string hardwareName = "";

      // The first Device under the parent whose Name contains .Stand decides the suffix. With no
      // stand, the suffix is empty and no ID changes.
      XmlNodeList stands = configurationXmlNode.ParentNode.SelectNodes(".//Device[contains(@Name,'.Stand')]");
      if (stands != null && stands.Count > 0)
      {
        hardwareName = stands[0].Attributes["Name"].InnerText;
      }
      switch (hardwareName)
      {
        case "ImagerZ2.Stand":
        case "ImagerM2.Stand":
        case "ImagerZ2Vario.Stand":
        case "ImagerA2Vario.Stand":
        case "Aurora.Stand":
          prefix = "_Top";
          break;
        case "AquilaZ.Stand":
        case "AquilaD.Stand":
          prefix = FindPrefix(configTreeNode);
          break;
        default:
          break;
      }

      // add in the selected META_SR_LSM node the MTBId and LightPathLocation prefix
      XmlNode lsmSRMetaDetector = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM.SR.MetaDetector']");
      if (lsmSRMetaDetector != null)
      {
        // The underscore test keeps a suffix from being added twice across saves: MTBId M becomes
        // M_Left once and then stays.
        if (lsmSRMetaDetector.Attributes["MTBId"] != null && !lsmSRMetaDetector.Attributes["MTBId"].InnerText.Contains("_"))
        {
          lsmSRMetaDetector.Attributes["MTBId"].InnerText += prefix;
        }
        if (lsmSRMetaDetector["LightPathLocation"] != null && !lsmSRMetaDetector["LightPathLocation"].InnerText.Contains("_"))
        {
          lsmSRMetaDetector["LightPathLocation"].InnerText += prefix;
        }
      }
      // add in all slave nodes the MTBId and LightPathLocation prefix
      foreach (XmlNode childNode in configurationXmlNode.ChildNodes)
      {
        if (childNode.Name == "Slave")
        {
          string slaveDevice = childNode.InnerText;
          // A Slave lacking ChildId gives null here and never matches. Only a device whose
          // MyChildId equals the Slave's ChildId is suffixed.
          string childIdValue = childNode.Attributes["ChildId"] != null ? childNode.Attributes["ChildId"].Value : null;
          XmlNode myDeviceNode = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='" + slaveDevice + "']");
          // check, if slave node is a direct child node from the selected META_SR_LSM node
          if (myDeviceNode != null && myDeviceNode.Attributes["MyChildId"] != null && myDeviceNode.Attributes["MyChildId"].Value == childIdValue)
          {
            SetPrefixToAllChildNodes(myDeviceNode, prefix);
          }
        }
      }

      string scanheadPinholeSnNumber = string.Empty;
      // The meta detector is found by MTBLSMSRMetaDetector plus the suffix; with an empty suffix
      // this is the plain ID.
      XmlNode scanMetaDetector = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@MTBId='MTBLSMSRMetaDetector" + prefix + "']");
      if (scanMetaDetector != null)
      {
        XmlNode scanheadPinholeMtbId = scanMetaDetector["ScanheadPinholeMtbId"];
        if (scanheadPinholeMtbId != null)
        {
          // scanheadPinholeSnNumber keeps the value read before the suffix is appended. With
          // prefix _Left, a reference PH is rewritten to PH_Left in the XML, while the lookup
          // below tries PH first and then PH_Left.
          scanheadPinholeSnNumber = scanheadPinholeMtbId.InnerText;
          if (!scanheadPinholeSnNumber.Contains("_"))
          {
            scanheadPinholeMtbId.InnerText = scanheadPinholeSnNumber + prefix;
          }
        }
        if(scanheadPinholeSnNumber != string.Empty)
        {
          XmlNode scanheadPinhole = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@MTBId='" + scanheadPinholeSnNumber + "']");
          // if we dont find the node, try to find it with a prefix (needed for aquila)
          if(scanheadPinhole == null)
          {
            scanheadPinhole = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@MTBId='" + scanheadPinholeSnNumber + prefix + "']");
          }
          if(scanheadPinhole != null)
          {
            foreach (XmlNode childNode in scanheadPinhole.ChildNodes)
            {
              if (childNode.Name == "FocalDistance")
              {
                // With nothing selected, for example when the pinhole listed no usable
                // PossibleFocalDistance entries, FocalDistance keeps its current text.
                if (comboBoxFocalDistance.SelectedIndex == -1)
                {
                  break;
                }
                // Only the first FocalDistance child is written, with the selected magnification
                // turned back into its focal distance.
                childNode.InnerText = m_AvailableMagnifications[comboBoxFocalDistance.SelectedItem.ToString()];
                break;
              }
            }
          }
        }
      }

      prepareSave_CanNodeSim();
    }
    //////////////////////////////////////////////////////////////////////////
    private void SetPrefixToAllChildNodes(XmlNode node, string prefix)
    {
      // Adds the suffix to this node's MTBId and LightPathLocation under the underscore rule. It
      // descends only into HealthStatusDevices children, so other nested elements of a slave
      // device keep their IDs.
      if (node == null)
      {
        return;
      }
      if (node.Attributes != null && node.Attributes["MTBId"] != null && !node.Attributes["MTBId"].InnerText.Contains("_"))
      {
        node.Attributes["MTBId"].InnerText += prefix;
      }
      if (node["LightPathLocation"] != null && !node["LightPathLocation"].InnerText.Contains("_"))
      {
        node["LightPathLocation"].InnerText += prefix;
      }
      for (int i = 0; i < node.ChildNodes.Count; i++)
      {
        if (node.ChildNodes[i].Name == "HealthStatusDevices")
        {
          SetPrefixToAllChildNodes(node.ChildNodes[i], prefix);
        }
      }
    }

    /// <summary>
    /// Climbs from the given tree node toward the root, matching text in any case. The nearest node
    /// containing left or links gives _Left, and right or rechts gives _Right, with left tested
    /// first at each level. A tag of type AquilaZ_ReflectedLight gives _Rear. Example: a node
    /// titled Detector whose tag is another type has no match, so a parent titled Right side yields
    /// _Right. Reaching the root without a match gives an empty string.
    /// </summary>
    private string FindPrefix(TreeNode treeNode)
    {
      if (treeNode == null)
      {
        return "";
      }

      // Check first if we are on side of a Aquila
      // so we can find it on the left or right branch:
      // - Left and Right
      // - Links und Rechts
      if (treeNode.Text.ToLower().Contains("left") || treeNode.Text.ToLower().Contains("links"))
      {
        return "_Left";
      }
      else if (treeNode.Text.ToLower().Contains("right") || treeNode.Text.ToLower().Contains("rechts"))
      {
        return "_Right";
      }
      // is this the aquila reflection side?
      PropBase conf = treeNode.Tag as PropBase;
      if (conf != null && conf.myType == "AquilaZ_ReflectedLight")
      {
        return "_Rear";
      }

      if (treeNode.Parent != null)
      {
        return FindPrefix(treeNode.Parent);
      }
      else
      {
        return "";
      }
    }
    //////////////////////////////////////////////////////////////////////////
    private void FillMagnificationCombobox(XmlNode config)
    {
      // Both the combobox and the map are cleared here so that they always hold the same entries.
      // The suffix is computed the same way as in prepareSave.
      comboBoxFocalDistance.Items.Clear();
      m_AvailableMagnifications = new Dictionary<string, string>();

      // Receives the pinhole's current FocalDistance. The default 0 is what entries are compared
      // against when no FocalDistance child exists.
      string scanheadPinholeSnNumber = "0";
      string prefix = "";
      string hardwareName = "";
      XmlNodeList stands = config.ParentNode.SelectNodes(".//Device[contains(@Name,'.Stand')]");
      if (stands != null && stands.Count > 0)
      {
        hardwareName = stands[0].Attributes["Name"].InnerText;
      }
      switch (hardwareName)
      {
        case "ImagerZ2.Stand":
        case "ImagerM2.Stand":
        case "ImagerZ2Vario.Stand":
        case "ImagerA2Vario.Stand":
        case "Aurora.Stand":
          prefix = "_Top";
          break;
        case "AquilaZ.Stand":
        case "AquilaD.Stand":
          prefix = FindPrefix(configTreeNode);
          break;
        default:
          break;
      }

      string SerialScanheadPinhole = string.Empty;
      // Unlike prepareSave, the unsuffixed MTBLSMSRMetaDetector is tried first, so the detector is
      // found both before and after a save has appended the suffix.
      XmlNode scanMetaDetector = config.SelectSingleNode("ancestor::MTBConfiguration//Component[@MTBId='MTBLSMSRMetaDetector']");
      if (scanMetaDetector == null)
      {
        scanMetaDetector = config.SelectSingleNode("ancestor::MTBConfiguration//Component[@MTBId='MTBLSMSRMetaDetector" + prefix + "']");
      }
      if (scanMetaDetector != null)
      {

        XmlNode scanheadPinholeMtbId = scanMetaDetector["ScanheadPinholeMtbId"];
        if (scanheadPinholeMtbId != null)
        {
          SerialScanheadPinhole = scanheadPinholeMtbId.InnerText;
        }
      }
      if (SerialScanheadPinhole != string.Empty)
      {
        // The pinhole is searched by the raw reference first, then with the prefix, as in prepareSave.
        XmlNode scanheadPinhole = config.SelectSingleNode("ancestor::MTBConfiguration//Component[@MTBId='" + SerialScanheadPinhole + "']");
        if (scanheadPinhole == null)
        {
          scanheadPinhole = config.SelectSingleNode("ancestor::MTBConfiguration//Component[@MTBId='" + SerialScanheadPinhole + prefix + "']");
        }

        if (scanheadPinhole != null)
        {

          // The current value is read in a separate first pass, so the second pass can select the
          // matching entry wherever FocalDistance sits among the children.
          foreach (XmlNode childNode in scanheadPinhole.ChildNodes)
          {
            if (childNode.Name == "FocalDistance")
            {
              scanheadPinholeSnNumber = childNode.InnerText;
              break;
            }
          }

          foreach (XmlNode childNode in scanheadPinhole.ChildNodes)
          {

            if (childNode.Name == "PossibleFocalDistance")
            {
              string magnification = "0";
              string focalDistance = "0";
              // Entries missing either attribute are skipped. Each Magnification must be unique,
              // since Dictionary.Add throws on a repeated key. Example: entries 10x→20 and 20x→40
              // with a current FocalDistance of 40 give items 10x and 20x, with index 1 selected.
              if (childNode.Attributes["Magnification"] != null && childNode.Attributes["FocalDistance"] != null)
              {
                magnification = childNode.Attributes["Magnification"].InnerText;
                focalDistance = childNode.Attributes["FocalDistance"].InnerText;
                m_AvailableMagnifications.Add(magnification, focalDistance);
                comboBoxFocalDistance.Items.Add(magnification);

                // The comparison is on exact text, so 40 and 40.0 differ. If several entries
                // match, the last one stays selected.
                if (focalDistance == scanheadPinholeSnNumber)
                {
                  comboBoxFocalDistance.SelectedIndex = comboBoxFocalDistance.Items.Count - 1;
                }
              }
            }
          }
          // With no matching entry the first item is selected, so the next save writes that item's
          // focal distance.
          if (comboBoxFocalDistance.SelectedIndex == -1 && comboBoxFocalDistance.Items.Count > 0)
          {
            comboBoxFocalDistance.SelectedIndex = 0;
          }
        }
      }
    }
    //////////////////////////////////////////////////////////////////////////
    private void prepareSave_CanNodeSim()
    {
      // Runs only in labor mode, and only when this device's SimulationMode parses as false. The
      // CAN devices then take the state of their checkboxes.
      if (m_AllowUnsupportedConfig && configurationXmlNode["SimulationMode"] != null)
      {
        bool val = false;
        // if LSM STD Sim is set to false, then set all child nodes - selected in m_AllowUnsupportedConfig 
        // - to false. We have to find all devices and set the SimulationMode = false
        if (bool.TryParse(configurationXmlNode["SimulationMode"].InnerText, out val) && val == false)
        {
          foreach (Control ctrl in flowPanelCanNodes.Controls)
          {
            if (ctrl is CheckBox)
            {
              // Cuts the text at the parenthesis and drops the space before it: Stand Board (0x38)
              // becomes Stand Board.
              string devName = ctrl.Text.Substring(0, ctrl.Text.IndexOf('(') - 1);
              // The first Device in document order whose DisplayName contains that name gets True
              // or False from the checkbox.
              XmlNode DevNodeOfCheckBox = configurationXmlNode.ParentNode.SelectSingleNode(".//Device[contains(@DisplayName,'" + devName + "')]");
              if (DevNodeOfCheckBox != null && DevNodeOfCheckBox["SimulationMode"] != null)
              {
                DevNodeOfCheckBox["SimulationMode"].InnerText = (ctrl as CheckBox).Checked.ToString();
              }
            }
          }
        }
      }
    }

    //////////////////////////////////////////////////////////////////////////
    private void initFromConfig_CanNodeSim(XmlNode config)
    {
      if (m_AllowUnsupportedConfig)
      {
        List<string> ChildIdsOfLSMDevice = new List<string>();
        // The slave nodes contains the child IDs of the CAN devices.
        // Add all child ids to a List
        XmlNodeList slaves = config.SelectNodes("descendant::Slave");
        if (slaves != null)
        {
          foreach (XmlNode node in slaves)
          {
            if (node.Attributes["ChildId"] != null)
            {
              ChildIdsOfLSMDevice.Add(node.Attributes["ChildId"].Value.ToString());
            }
          }
        }
        // search in upper parent for all device nodes who contains the class MTBRTCtrlDeviceCan29LSM or MTBRTCtrlDeviceMainCan29LSM
        XmlNodeList devices = config.ParentNode.SelectNodes(".//Device[contains(@Class,'MTBRTCtrlDeviceCan29LSM') or contains(@Class,'MTBRTCtrlDeviceMainCan29LSM')]");
        if (devices != null)
        {
          foreach (XmlNode node in devices)
          {
            // is the child id of the founded device is in the List of ChildIdsOfLSMDevice, then add the device to the gui
            if (node.Attributes["MyChildId"] != null &&
              ChildIdsOfLSMDevice.Contains(node.Attributes["MyChildId"].Value.ToString()))
            {
              CheckBox chBoxTemp = new CheckBox();
              // e.g. "LSM 880 856 Stand Board (0x38)"
              var text = node.Attributes["DisplayName"].Value.ToString() + " (0x" + Convert.ToInt32(node.Attributes["CanNode"].Value).ToString("X2") + ")";
              chBoxTemp.AutoSize = true;
              chBoxTemp.Text = text;
              chBoxTemp.Anchor = AnchorStyles.Top | AnchorStyles.Left;
              this.flowPanelCanNodes.Controls.Add(chBoxTemp);

              // mark, if SimulationMode is true
              if (node["SimulationMode"] != null)
              {
                bool val;
                if (bool.TryParse(node["SimulationMode"].InnerText, out val))
                {
                  chBoxTemp.Checked = val;
                }
              }
            }
          }
        }
      }
      // Runs regardless of the labor flag, so each load applies the suffixes and writes
      // FocalDistance from the freshly filled combobox.
      this.prepareSave();
    }
    //////////////////////////////////////////////////////////////////////////
    internal override void simulateHardware_CheckedChanged(object sender, EventArgs e)
    {
      base.simulateHardware_CheckedChanged(sender, e);
      if (m_AllowUnsupportedConfig)
      {
        // Whole-device simulation disables the panel and checks every CAN box. Switching it off
        // re-enables the panel and unchecks them all.
        flowPanelCanNodes.Enabled = !simulateHardware.Checked;

        // check all checkboxes
        foreach (Control ctrl in flowPanelCanNodes.Controls)
        {
          if (ctrl is CheckBox)
          {
            (ctrl as CheckBox).Checked = simulateHardware.Checked;
          }
        }
      }
    }

    /// <summary>
    /// The component container is released only on an explicit Dispose, not from a finalizer.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Places label1, comboBoxFocalDistance and grBoxCanSim inside the base class's groupBoxBase
    /// and moves them, together with simulateHardware, to the front of the z-order. The
    /// CheckedChanged handler attached here is this class's override.
    /// </summary>
    private void InitializeComponent()
    {
      this.label1 = new Label();
      this.comboBoxFocalDistance = new ComboBox();
      this.grBoxCanSim = new GroupBox();
      this.flowPanelCanNodes = new FlowLayoutPanel();
      this.groupBoxBase.SuspendLayout();
      this.grBoxCanSim.SuspendLayout();
      this.SuspendLayout();
      // 
      // simulateHardware
      // 
      this.simulateHardware.CheckedChanged += new EventHandler(this.simulateHardware_CheckedChanged);
      // 
      // groupBoxBase
      // 
      this.groupBoxBase.Controls.Add(this.grBoxCanSim);
      this.groupBoxBase.Controls.Add(this.comboBoxFocalDistance);
      this.groupBoxBase.Controls.Add(this.label1);
      this.groupBoxBase.Controls.SetChildIndex(this.label1, 0);
      this.groupBoxBase.Controls.SetChildIndex(this.comboBoxFocalDistance, 0);
      this.groupBoxBase.Controls.SetChildIndex(this.simulateHardware, 0);
      this.groupBoxBase.Controls.SetChildIndex(this.grBoxCanSim, 0);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new Point(21, 72);
      this.label1.Name = "label1";
      this.label1.Size = new Size(69, 13);
      this.label1.TabIndex = 4;
      this.label1.Text = "Configuration";
      // 
      // comboBoxFocalDistance
      // 
      this.comboBoxFocalDistance.FormattingEnabled = true;
      this.comboBoxFocalDistance.Location = new Point(24, 88);
      this.comboBoxFocalDistance.Name = "comboBoxFocalDistance";
      this.comboBoxFocalDistance.Size = new Size(148, 21);
      this.comboBoxFocalDistance.TabIndex = 5;
      // 
      // grBoxCanSim
      // 
      this.grBoxCanSim.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.grBoxCanSim.AutoSize = true;
      this.grBoxCanSim.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.grBoxCanSim.Controls.Add(this.flowPanelCanNodes);
      this.grBoxCanSim.Location = new Point(24, 115);
      this.grBoxCanSim.MinimumSize = new Size(150, 0);
      this.grBoxCanSim.Name = "grBoxCanSim";
      this.grBoxCanSim.Size = new Size(150, 38);
      this.grBoxCanSim.TabIndex = 10;
      this.grBoxCanSim.TabStop = false;
      this.grBoxCanSim.Text = "Simulate CAN nodes";
      // 
      // flowPanelCanNodes
      // 
      this.flowPanelCanNodes.AutoSize = true;
      this.flowPanelCanNodes.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.flowPanelCanNodes.FlowDirection = FlowDirection.TopDown;
      this.flowPanelCanNodes.Location = new Point(6, 19);
      this.flowPanelCanNodes.Name = "flowPanelCanNodes";
      this.flowPanelCanNodes.Size = new Size(0, 0);
      this.flowPanelCanNodes.TabIndex = 0;
      // 
      // PropDeviceLsmSR
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Name = "PropDeviceLsmSR";
      this.groupBoxBase.ResumeLayout(false);
      this.groupBoxBase.PerformLayout();
      this.grBoxCanSim.ResumeLayout(false);
      this.grBoxCanSim.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
