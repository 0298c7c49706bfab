/*
 * Extends a simulation property page so that saving a device's configuration XML also rewrites
 * related entries. It suffixes grabber and slave device IDs with a location prefix, taken from the
 * stand device or from the page's position in the tree, and it writes simulation flags for each
 * CAN node. initFromConfig lets the base class load first. When the user variable MTB_CONFIG_LABOR
 * is TRUE, it then builds one checkbox per slave CAN device, and it ends by calling prepareSave,
 * so loading the page already rewrites the XML. The simulate-hardware checkbox drives all CAN
 * checkboxes at once, and every step reads the inherited configurationXmlNode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
   public class PropDeviceLsm880Quasar : PropSimulation
   {
      /// <summary>
      /// Set only by the constructors, from the user environment. It decides whether the CAN group
      /// box is visible, whether checkboxes are built, whether they follow simulateHardware, and
      /// whether their states are written back.
      /// </summary>
      private bool m_AllowUnsupportedConfig;
      private System.ComponentModel.IContainer components;
      private System.Windows.Forms.ComboBox comboBoxFocalDistance;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.GroupBox grBoxCanSim;
      private System.Windows.Forms.FlowLayoutPanel flowPanelCanNodes;

      public PropDeviceLsm880Quasar()
      {
         InitializeComponent();

         // Only the user-level variable is read. ToUpper lets "true" or "True" count too, while a
         // missing variable or any other value leaves the flag false.
         IDictionary envs = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
         if (envs.Contains("MTB_CONFIG_LABOR") && envs["MTB_CONFIG_LABOR"].ToString().ToUpper() == "TRUE")
         {
            m_AllowUnsupportedConfig = true;
         }

         grBoxCanSim.Visible = m_AllowUnsupportedConfig;
      }

      public PropDeviceLsm880Quasar(TreeNode configTreeNode, XmlNode configurationXmlNode, System.Xml.XPath.XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
         : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
      {
         InitializeComponent();
         
         // Same check as the parameterless constructor. It must run after InitializeComponent,
         // because grBoxCanSim is created there.
         IDictionary envs = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
         if (envs.Contains("MTB_CONFIG_LABOR") && envs["MTB_CONFIG_LABOR"].ToString().ToUpper() == "TRUE")
         {
            m_AllowUnsupportedConfig = true;
         }

         grBoxCanSim.Visible = m_AllowUnsupportedConfig;
      }
      
      public override void initFromConfig(XmlNode config)
      {
         base.initFromConfig(config);
         // Runs after the base load so that the inherited fields are already populated.
         initFromConfig_CanNodeSim(config);
      }

      public override void prepareSave()
      {
         base.prepareSave();

         string namePrefix = "";
         string deviceName = "";
         // Takes the first Device anywhere under the parent whose Name contains ".Stand". With no
         // match, deviceName stays empty, no case applies and the prefix is "".
         XmlNodeList nodeList = configurationXmlNode.ParentNode.SelectNodes(".//Device[contains(@Name,'.Stand')]");
         if (nodeList != null && nodeList.Count > 0)
         {
            deviceName = nodeList[0].Attributes["Name"].InnerText;
         }

         // For example, "ImagerM2.Stand" gives "_Top", while an unlisted stand leaves the prefix
         // empty, so the appends below add nothing.
         switch (deviceName)
         {
            case "ImagerZ2.Stand":
            case "ImagerM2.Stand":
            case "ImagerZ2Vario.Stand":
            case "ImagerA2Vario.Stand":
            case "Aurora.Stand":
               {
                  namePrefix = "_Top";
                  break;
               }
            case "AquilaZ.Stand":
            case "AquilaD.Stand":
               // Aquila stands get "_Left", "_Right", "_Rear" or "" from this page's position in
               // the tree.
               namePrefix = FindPrefix(configTreeNode);
               break;
         }

         // Searches the whole enclosing MTBConfiguration, not just this device, for the
         // Grabber36Ch component.
         XmlNode grabberNode = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='Grabber36Ch']");

         if (grabberNode != null)
         {
            // An existing "_" marks an ID as already suffixed, so a second save turns neither
            // "Grabber" into "Grabber_Top_Top" nor changes "Grabber_Top".
            if (grabberNode.Attributes["MTBId"] != null && !grabberNode.Attributes["MTBId"].InnerText.Contains("_"))
            {
               grabberNode.Attributes["MTBId"].InnerText += namePrefix;
            }
            if (grabberNode["LightPathLocation"] != null && !grabberNode["LightPathLocation"].InnerText.Contains("_"))
            {
               grabberNode["LightPathLocation"].InnerText += namePrefix;
            }
         }
         foreach (XmlNode node in configurationXmlNode.ChildNodes)
         {
            if (node.Name == "Slave")
            {
               string slaveDeviceName = node.InnerText;
               // A Slave without ChildId yields null, which never equals an existing MyChildId
               // value, so that slave is skipped.
               string slaveChildId = node.Attributes["ChildId"] != null ? node.Attributes["ChildId"].Value : null;
               XmlNode grabberSlaveNode = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Device[@Name=" + ToXPathLiteral(slaveDeviceName) + "]");

               // The device must match both by name and by MyChildId before its subtree receives
               // the prefix.
               if (grabberSlaveNode != null && grabberSlaveNode.Attributes["MyChildId"] != null && grabberSlaveNode.Attributes["MyChildId"].Value == slaveChildId)
               {
                  SetPrefixToAllChildNodes(grabberSlaveNode, namePrefix);
               }
            }
         }

         // Runs last, after the prefix work, and changes only SimulationMode elements.
         prepareSave_CanNodeSim();
      }

      /// <summary>
      /// Builds an XPath string literal for any text. For O'Brien the result is
      /// concat('O',"'",'Brien'), because XPath 1.0 literals have no escape for their own quote
      /// character.
      /// </summary>
      private static string ToXPathLiteral(string value)
      {
         if (value == null) { value = ""; }
         if (!value.Contains("'"))
         {
            return "'" + value + "'";
         }
         if (!value.Contains("\""))
         {
            return "\"" + value + "\"";
         }
         return "concat('" + value.Replace("'", "',\"'\",'") + "')";
      }

      /// <summary>
      /// Suffixes MTBId and LightPathLocation on this node using the same "_" guard as prepareSave,
      /// then recurses depth-first.
      /// </summary>
      private void SetPrefixToAllChildNodes(XmlNode node, String prefix)
      {
         if (node == null) { return; }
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
            // Only these element names are descended into. Other children, and anything below
            // them, keep their IDs.
            if (node.ChildNodes[i].Name == "Component" || node.ChildNodes[i].Name == "Components" || node.ChildNodes[i].Name == "AOTFs" || node.ChildNodes[i].Name == "AOTF" ||
               node.ChildNodes[i].Name == "AOTFChannels" || node.ChildNodes[i].Name == "AOTFChannel" || node.ChildNodes[i].Name == "Beam" || node.ChildNodes[i].Name == "Device" || node.ChildNodes[i].Name == "HealthStatusDevices")
            {
               SetPrefixToAllChildNodes(node.ChildNodes[i], prefix);
            }
         }
      }

      /// <summary>
      /// Checks this node's text first and then walks up through its parents, returning "" once the
      /// root is passed without a match.
      /// </summary>
      private string FindPrefix(TreeNode treeNode)
      {
         if (treeNode == null) { return ""; }

         // The left check comes first, so text that contains both "left" and "right" yields
         // "_Left". The comparison ignores case.
         if (treeNode.Text.ToLower().Contains("left") || treeNode.Text.ToLower().Contains("links"))
         {
            return "_Left";
         }
         else if (treeNode.Text.ToLower().Contains("right") || treeNode.Text.ToLower().Contains("rechts"))
         {
            return "_Right";
         }

         // Reached only if the text names no side. A tree node whose tag is a PropBase of type
         // AquilaZ_ReflectedLight gives "_Rear".
         PropBase base_node = treeNode.Tag as PropBase;
         if(base_node != null && base_node.myType == "AquilaZ_ReflectedLight")
         {
            return "_Rear";
         }

         if (treeNode.Parent != null)
         {
            return FindPrefix(treeNode.Parent);
         }

         return "";
      }

      private void prepareSave_CanNodeSim()
      {
         if (m_AllowUnsupportedConfig && configurationXmlNode["SimulationMode"] != null)
         {
            bool simulation = false;
            // Checkbox states are written only when this device's own SimulationMode parses as
            // false. An unparsable value also skips the write.
            if (bool.TryParse(configurationXmlNode["SimulationMode"].InnerText, out simulation) && !simulation)
            {
               foreach (var elem in this.flowPanelCanNodes.Controls)
               {
                  if (elem is CheckBox)
                  {
                     // Removes the " (0x..)" suffix added at load time. For "Scanner (0x1A)",
                     // IndexOf('(') is 8, so Substring(0, 7) gives "Scanner".
                     string nameWithoutLabel = (elem as CheckBox).Text.Substring(0, (elem as CheckBox).Text.IndexOf('(') - 1);

                     // Matches on DisplayName containing the text and updates only the first
                     // matching device.
                     XmlNode devceNode = this.configurationXmlNode.ParentNode.SelectSingleNode(".//Device[contains(@DisplayName," + ToXPathLiteral(nameWithoutLabel) + ")]");
                     if (devceNode != null && devceNode["SimulationMode"] != null)
                     {
                        // bool.ToString writes "True" or "False", which bool.TryParse reads back
                        // at the next load.
                        devceNode["SimulationMode"].InnerText = (elem as CheckBox).Checked.ToString();
                     }
                  }
               }
            }
         }
      }

      private void initFromConfig_CanNodeSim(XmlNode config)
      {
         if (m_AllowUnsupportedConfig)
         {
            // Gathers the ChildId of every Slave anywhere below config. Slaves without that
            // attribute are ignored.
            List<string> slaveChildIds = new List<string>();
            
            XmlNodeList slaveChildIdConfigNode = config.SelectNodes("descendant::Slave");
            if (slaveChildIdConfigNode != null)
            {
               foreach (XmlNode node in slaveChildIdConfigNode)
               {
                  if (node.Attributes["ChildId"] != null)
                  {
                     slaveChildIds.Add(node.Attributes["ChildId"].Value.ToString());
                  }
               }
            }

            // Only CAN devices that also appear in slaveChildIds, matched through MyChildId, get a
            // checkbox.
            XmlNodeList deviceNodes = config.ParentNode.SelectNodes(".//Device[contains(@Class,'MTBRTCtrlDeviceCan29LSM') or contains(@Class,'MTBRTCtrlDeviceMainCan29LSM')]");

            if (deviceNodes != null)
            {
               foreach (XmlNode deviceNode in deviceNodes)
               {
                  if(deviceNode.Attributes["MyChildId"] != null && slaveChildIds.Contains(deviceNode.Attributes["MyChildId"].Value.ToString()))
                  {
                     CheckBox cb = new CheckBox();
                     string cbText;
                     if (deviceNode.Attributes["DisplayName"] != null)
                     {
                        // CanNode is parsed as a decimal integer and shown as hex with at least
                        // two digits. For example, 26 gives "Name (0x1A)" and 5 gives "(0x05)".
                        cbText = deviceNode.Attributes["DisplayName"].Value.ToString() + " (0x" + Convert.ToInt32(deviceNode.Attributes["CanNode"].Value).ToString("X2") + ")";
                     }
                     else
                     {
                        cbText = "CAN (0x" + Convert.ToInt32(deviceNode.Attributes["CanNode"].Value).ToString("X2") + ")";
                     }

                     cb.AutoSize = true;
                     cb.Text = cbText;
                     cb.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                     flowPanelCanNodes.Controls.Add(cb);

                     if (deviceNode["SimulationMode"] != null)
                     {
                        bool simulation = false;
                        // A missing or unparsable SimulationMode leaves the new checkbox
                        // unchecked.
                        if (bool.TryParse(deviceNode["SimulationMode"].InnerText, out simulation))
                        {
                           cb.Checked = simulation;
                        }
                     }
                  }
               }
            }
         }

         // Called even when the flag is false, so every load applies the prefixes and may write
         // SimulationMode values.
         prepareSave();
      }

      internal override void simulateHardware_CheckedChanged(object sender, EventArgs e)
      {
         base.simulateHardware_CheckedChanged(sender, e);

         if (m_AllowUnsupportedConfig)
         {
            // While the whole device is simulated, the CAN checkboxes are locked and all checked.
            // Clearing simulateHardware enables them and unchecks them all.
            flowPanelCanNodes.Enabled = !simulateHardware.Checked;

            foreach (var elem in this.flowPanelCanNodes.Controls)
            {
               if (elem is CheckBox)
               {
                  (elem as CheckBox).Checked = simulateHardware.Checked;
               }
            }
         }
      }

      /// <summary> 
      /// Clean up any resources being used.
      /// </summary>
      /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code

      /// <summary> 
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.label1 = new System.Windows.Forms.Label();
         this.comboBoxFocalDistance = new System.Windows.Forms.ComboBox();
         this.grBoxCanSim = new System.Windows.Forms.GroupBox();
         this.flowPanelCanNodes = new System.Windows.Forms.FlowLayoutPanel();
         this.groupBoxBase.SuspendLayout();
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
         this.label1.Location = new System.Drawing.Point(21, 72);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(69, 13);
         this.label1.TabIndex = 4;
         this.label1.Text = "Configuration";
         // 
         // comboBoxFocalDistance
         // 
         this.comboBoxFocalDistance.FormattingEnabled = true;
         this.comboBoxFocalDistance.Location = new System.Drawing.Point(24, 88);
         this.comboBoxFocalDistance.Name = "comboBoxFocalDistance";
         this.comboBoxFocalDistance.Size = new System.Drawing.Size(148, 21);
         this.comboBoxFocalDistance.TabIndex = 5;
         // 
         // grBoxCanSim
         // 
         this.grBoxCanSim.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
         this.grBoxCanSim.AutoSize = true;
         this.grBoxCanSim.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.grBoxCanSim.Controls.Add(this.flowPanelCanNodes);
         this.grBoxCanSim.Location = new System.Drawing.Point(24, 115);
         this.grBoxCanSim.MinimumSize = new System.Drawing.Size(150, 0);
         this.grBoxCanSim.Name = "grBoxCanSim";
         this.grBoxCanSim.Size = new System.Drawing.Size(150, 38);
         this.grBoxCanSim.TabIndex = 10;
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
         // PropDeviceLsmSR
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Name = "PropDeviceLsmSR";
         this.groupBoxBase.ResumeLayout(false);
         this.groupBoxBase.PerformLayout();
         this.grBoxCanSim.ResumeLayout(false);
         this.grBoxCanSim.PerformLayout();
         this.ResumeLayout(false);

      }

      #endregion
   }
}
