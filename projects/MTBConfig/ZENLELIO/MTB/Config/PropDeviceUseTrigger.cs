/*
 * Extends the device property page with a checkbox tied to the Components/Component/UseTrigger
 * element of the configuration. init and initFromConfig set the box from that element's text. Each
 * change of the box writes "true" or "false" back into the element, but only if the element
 * already exists.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
  public class PropDeviceUseTrigger : PropDevice
  {
    #region designer section

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.CheckBox checkBoxUseTrigger;

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropDeviceUseTrigger));
      this.checkBoxUseTrigger = new System.Windows.Forms.CheckBox();
      this.groupBoxConnection.SuspendLayout();
      this.groupBoxBase.SuspendLayout();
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
      this.groupBoxBase.Controls.Add(this.checkBoxUseTrigger);
      this.groupBoxBase.Controls.SetChildIndex(this.simulateHardware, 0);
      this.groupBoxBase.Controls.SetChildIndex(this.groupBoxConnection, 0);
      this.groupBoxBase.Controls.SetChildIndex(this.checkBoxUseTrigger, 0);
      // 
      // checkBoxUseTrigger
      // 
      resources.ApplyResources(this.checkBoxUseTrigger, "checkBoxUseTrigger");
      this.checkBoxUseTrigger.Name = "checkBoxUseTrigger";
      this.checkBoxUseTrigger.UseVisualStyleBackColor = true;
      this.checkBoxUseTrigger.CheckedChanged += new System.EventHandler(this.checkBoxUseTrigger_CheckedChanged);
      // 
      // PropDeviceUseTrigger
      // 
      resources.ApplyResources(this, "$this");
      this.Name = "PropDeviceUseTrigger";
      this.groupBoxConnection.ResumeLayout(false);
      this.groupBoxConnection.PerformLayout();
      this.groupBoxBase.ResumeLayout(false);
      this.groupBoxBase.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion designer section

    public PropDeviceUseTrigger()
    {
      InitializeComponent();
    }

    public PropDeviceUseTrigger(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
      : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
    {
      InitializeComponent();
    }

    public override void init()
    {
      base.init();
      // Only the exact text "true" checks the box; if this changes Checked, CheckedChanged writes
      // the normalised "true" or "false" back to configurationXmlNode.
      checkBoxUseTrigger.Checked = MTBConfigUtil.GetInnerText(configurationXmlNode, @"Components/Component/UseTrigger") == @"true";
    }

    public override void initFromConfig(XmlNode config)
    {
      checkBoxUseTrigger.Checked = MTBConfigUtil.GetInnerText(config, @"Components/Component/UseTrigger") == @"true";
      base.initFromConfig(config);
    }

    private void checkBoxUseTrigger_CheckedChanged(object sender, EventArgs e)
    {
      // search for the node UseTrigger because the node Components/Component exist in the UserComponents
      XmlNode deviceNode = configurationXmlNode.SelectSingleNode("Components/Component/UseTrigger");
      // Without an existing UseTrigger element the change is not stored, because no element is
      // created here.
      if (deviceNode != null)
      {
        deviceNode.InnerText = checkBoxUseTrigger.Checked ? @"true" : @"false";
      }
    }
  }
}
