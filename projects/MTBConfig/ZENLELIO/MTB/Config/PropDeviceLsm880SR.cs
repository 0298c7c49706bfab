/*
 * Edits the XML configuration node of an SR device shown in a WinForms configuration tree, and on
 * save appends a light-path suffix to the identifiers of related components. prepareSave picks the
 * suffix from the stand type. It then appends it to the SR meta detector component and,
 * recursively, to each Slave device whose MyChildId matches the Slave's ChildId. When the
 * MTB_CONFIG_LABOR user environment variable is TRUE, a group of checkboxes lets individual CAN
 * nodes keep their own SimulationMode. initFromConfig builds those boxes and then calls
 * prepareSave.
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
  public class PropDeviceLsm880SR : PropSimulation
  {
    /// <summary>
    /// True only when the user-scope variable MTB_CONFIG_LABOR equals TRUE in any letter case. It
    /// controls whether the CAN node group is visible and whether both CAN simulation steps run.
    /// </summary>
    private bool m_AllowUnsupportedConfig;
    private IContainer components;
    private GroupBox grBoxCanSim;
    private FlowLayoutPanel flowPanelCanNodes;

    public PropDeviceLsm880SR()
    {
      InitializeComponent();
      // The flag is read after InitializeComponent because grBoxCanSim only exists once the
      // controls are built.
      IDictionary variables = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
      if (variables.Contains("MTB_CONFIG_LABOR") && variables["MTB_CONFIG_LABOR"].ToString().ToUpper() == "TRUE")
      {
        m_AllowUnsupportedConfig = true;
      }
      grBoxCanSim.Visible = m_AllowUnsupportedConfig;
    }

    /// <summary>
    /// The base constructor runs before InitializeComponent, so nothing it does can reach
    /// grBoxCanSim or flowPanelCanNodes yet.
    /// </summary>
    public PropDeviceLsm880SR(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration) :
      base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
    {
      InitializeComponent();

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
      // initFromConfig_CanNodeSim ends by calling prepareSave, so loading already writes the
      // suffixes into the XML.
      base.initFromConfig(config);
      initFromConfig_CanNodeSim(config);
    }
    //////////////////////////////////////////////////////////////////////////
    public override void prepareSave()
    {
      base.prepareSave();
      string prefix = "";
      string hardwareName = "";

      // Only the first Device under the parent whose Name contains .Stand decides the suffix. With
      // none found, hardwareName stays empty, prefix stays empty, and the appends below change
      // nothing.
      XmlNodeList stands = configurationXmlNode.ParentNode.SelectNodes(".//Device[contains(@Name,'.Stand')]");
      if (stands != null && stands.Count > 0)
      {
        hardwareName = stands[0].Attributes["Name"].InnerText;
      }
      switch (hardwareName)
      {
        // These stands get the fixed suffix _Top. The AquilaZ and AquilaD stands derive it from
        // the tree position through FindPrefix.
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

      // add in the selected META_SR_LSM880 node the MTBId and LightPathLocation prefix
      XmlNode lsmSRMetaDetector = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='LSM880.SR.MetaDetector']");
      if (lsmSRMetaDetector != null)
      {
        // An MTBId that already contains an underscore is treated as suffixed and left alone, so
        // repeated saves add nothing: M becomes M_Top on the first save and stays M_Top. An ID
        // with an underscore of its own never gets a suffix.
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
          // A Slave without ChildId yields null, which never equals an existing MyChildId value,
          // so that Slave's device is skipped.
          string childIdValue = childNode.Attributes["ChildId"] != null ? childNode.Attributes["ChildId"].Value : null;
          // The Slave's text is the Name of a Device looked up anywhere under the MTBConfiguration
          // ancestor; only the first match is used.
          XmlNode myDeviceNode = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name='" + slaveDevice + "']");
          // check, if slave node is a direct child node from the selected META_SR_LSM880 node
          if (myDeviceNode != null && myDeviceNode.Attributes["MyChildId"] != null && myDeviceNode.Attributes["MyChildId"].Value == childIdValue)
          {
            SetPrefixToAllChildNodes(myDeviceNode, prefix);
          }
        }
      }
      prepareSave_CanNodeSim();
    }

    //////////////////////////////////////////////////////////////////////////
    private void SetPrefixToAllChildNodes(XmlNode node, string prefix)
    {
      // Applies the same underscore rule to this node's MTBId and LightPathLocation. It then
      // recurses only into children with one of the listed element names, so the walk reaches
      // nested devices, components and AOTF channels but no other children.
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
        if (node.ChildNodes[i].Name == "Component" || node.ChildNodes[i].Name == "Components" ||
            node.ChildNodes[i].Name == "AOTFs" || node.ChildNodes[i].Name == "AOTF" ||
            node.ChildNodes[i].Name == "AOTFChannels" || node.ChildNodes[i].Name == "AOTFChannel" ||
            node.ChildNodes[i].Name == "Beam" || node.ChildNodes[i].Name == "Device" || node.ChildNodes[i].Name == "HealthStatusDevices")
        {
          SetPrefixToAllChildNodes(node.ChildNodes[i], prefix);
        }
      }
    }

    /// <summary>
    /// Walks from the given tree node toward the root and returns the suffix of the nearest node
    /// that decides one, matching text in any case. At each level left/links is tested before
    /// right/rechts, then a PropBase tag of type AquilaZ_ReflectedLight gives _Rear. Example: a
    /// node titled Right port under a parent titled Left side returns _Right, because the node
    /// itself is tested first. No match up to the root gives an empty string.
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
      if(treeNode.Text.ToLower().Contains("left") || treeNode.Text.ToLower().Contains("links"))
      {
        return "_Left";
      }
      else if(treeNode.Text.ToLower().Contains("right") || treeNode.Text.ToLower().Contains("rechts"))
      {
        return "_Right";
      }
      // is this the aquila reflection side?
      PropBase conf = treeNode.Tag as PropBase;
      if (conf != null && conf.myType == "AquilaZ_ReflectedLight")
      {
        return "_Rear";
      }

      if(treeNode.Parent != null)
      {
        return FindPrefix(treeNode.Parent);
      }
      else
      {
        return "";
      }
    }

    //////////////////////////////////////////////////////////////////////////
    private void prepareSave_CanNodeSim()
    {
      // Acts only in labor mode, and only when this device's own SimulationMode parses as false.
      // If the whole device is simulated, or the text is not a boolean, the CAN devices keep their
      // values.
      if (m_AllowUnsupportedConfig && configurationXmlNode["SimulationMode"] != null)
      {
        bool val = false;
        // if LSM SR STD Sim is set to false, then set all child nodes - selected in m_AllowUnsupportedConfig 
        // - to false. We have to find all devices and set the SimulationMode = false
        if (bool.TryParse(configurationXmlNode["SimulationMode"].InnerText, out val) && val == false)
        {
          foreach (Control ctrl in flowPanelCanNodes.Controls)
          {
            if (ctrl is CheckBox)
            {
              // The name is the checkbox text up to the parenthesis, minus the space before it:
              // Stand Board (0x38) gives Stand Board.
              string devName = ctrl.Text.Substring(0, ctrl.Text.IndexOf('(') - 1);
              // Matching is by substring of DisplayName and takes the first Device in document
              // order; it receives True or False from Checked.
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
                // A missing or non-boolean SimulationMode leaves the box unchecked.
                if (bool.TryParse(node["SimulationMode"].InnerText, out val))
                {
                  chBoxTemp.Checked = val;
                }
              }
            }
          }
        }
      }
      // This call runs whether or not labor mode is on, so every load applies the suffixes.
      this.prepareSave();
    }
    //////////////////////////////////////////////////////////////////////////
    internal override void simulateHardware_CheckedChanged(object sender, EventArgs e)
    {
      base.simulateHardware_CheckedChanged(sender, e);
      if (m_AllowUnsupportedConfig)
      {
        // Simulating the whole device disables the panel and checks every CAN box. Switching
        // simulation off enables the panel and unchecks every box, discarding earlier per-node
        // choices.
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

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// grBoxCanSim is placed inside groupBoxBase, which comes from the base class, and moved to
    /// child index 0 so it is in front in z-order. flowPanelCanNodes grows top-down as checkboxes
    /// are added.
    /// </summary>
    private void InitializeComponent()
    {
      this.grBoxCanSim = new GroupBox();
      this.flowPanelCanNodes = new FlowLayoutPanel();
      this.groupBoxBase.SuspendLayout();
      this.grBoxCanSim.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBoxBase
      // 
      this.groupBoxBase.Controls.Add(this.grBoxCanSim);
      this.groupBoxBase.Controls.SetChildIndex(this.grBoxCanSim, 0);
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
      // PropDeviceLsm880SR
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Name = "PropDeviceLsm880SR";
      this.groupBoxBase.ResumeLayout(false);
      this.groupBoxBase.PerformLayout();
      this.grBoxCanSim.ResumeLayout(false);
      this.grBoxCanSim.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
