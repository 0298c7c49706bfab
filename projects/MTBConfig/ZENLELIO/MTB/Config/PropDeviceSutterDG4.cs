/*
 * Adds an attenuator filter text box to the device property page and keeps it in step with the
 * AttenuatorFilter element under Components/Component of the configuration node. init and
 * initFromConfig fill the box, and the TextChanged handler wired in InitializeComponent writes
 * each edit back into that element.
 */
using System; 
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Resources;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
  public class PropDeviceSutterDG4 : PropDevice
  {
    /// <summary>
    /// Contructor
    /// </summary>
    public PropDeviceSutterDG4()
    : base()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Contructor
    /// </summary>
    /// <param name="configTreeNode">The tree node</param>
    /// <param name="configurationXmlNode">The XMl node of configuration</param>
    /// <param name="componentsXmlNode">The respective component XML node</param>
    /// <param name="userComponentsXmlNode">The referenced component XML node</param>
    /// <param name="MTBConfiguration">The system object</param>
    public PropDeviceSutterDG4(TreeNode configTreeNode,
                       XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode,
                       IMTBConfiguration MTBConfiguration)
      : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
    {
      InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PropDeviceSutterDG4));
      this.textBoxAttenuatorFilter = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.groupBoxBase.SuspendLayout();
      // 
      // simulateHardware
      // 
      this.simulateHardware.Name = "simulateHardware";
      // 
      // connection
      // 
      this.connection.Name = "connection";
      // 
      // baudrate
      // 
      this.baudrate.Name = "baudrate";
      this.baudrate.Size = ((System.Drawing.Size)(resources.GetObject("baudrate.Size")));
      // 
      // port
      // 
      this.port.Name = "port";
      this.port.Size = ((System.Drawing.Size)(resources.GetObject("port.Size")));
      // 
      // handshake
      // 
      this.handshake.Name = "handshake";
      this.handshake.Size = ((System.Drawing.Size)(resources.GetObject("handshake.Size")));
      // 
      // label4
      // 
      this.label4.Name = "label4";
      // 
      // groupBoxConnection
      // 
      this.groupBoxConnection.Name = "groupBoxConnection";
      // 
      // labelBaudrate
      // 
      this.labelBaudrate.Name = "labelBaudrate";
      // 
      // labelPort
      // 
      this.labelPort.Name = "labelPort";
      // 
      // labelHandshake
      // 
      this.labelHandshake.Name = "labelHandshake";
      // 
      // labelIpAddress
      // 
      this.labelIpAddress.Name = "labelIpAddress";
      // 
      // ipAddress
      // 
      this.ipAddress.Name = "ipAddress";
      // 
      // ipPort
      // 
      this.ipPort.Name = "ipPort";
      // 
      // labelIpPort
      // 
      this.labelIpPort.Name = "labelIpPort";
      // 
      // comboBoxCANConnectetTo
      // 
      this.comboBoxCANConnectetTo.Name = "comboBoxCANConnectetTo";
      this.comboBoxCANConnectetTo.Size = ((System.Drawing.Size)(resources.GetObject("comboBoxCANConnectetTo.Size")));
      // 
      // labelCANConnectetTo
      // 
      this.labelCANConnectetTo.Name = "labelCANConnectetTo";
      // 
      // labelCAN
      // 
      this.labelCAN.Name = "labelCAN";
      // 
      // groupBoxBase
      // 
      this.groupBoxBase.Controls.Add(this.label1);
      this.groupBoxBase.Controls.Add(this.textBoxAttenuatorFilter);
      this.groupBoxBase.Name = "groupBoxBase";
      this.groupBoxBase.Controls.SetChildIndex(this.textBoxAttenuatorFilter, 0);
      this.groupBoxBase.Controls.SetChildIndex(this.label1, 0);
      this.groupBoxBase.Controls.SetChildIndex(this.simulateHardware, 0);
      this.groupBoxBase.Controls.SetChildIndex(this.groupBoxConnection, 0);
      // 
      // textBoxAttenuatorFilter
      // 
      this.textBoxAttenuatorFilter.AccessibleDescription = resources.GetString("textBoxAttenuatorFilter.AccessibleDescription");
      this.textBoxAttenuatorFilter.AccessibleName = resources.GetString("textBoxAttenuatorFilter.AccessibleName");
      this.textBoxAttenuatorFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("textBoxAttenuatorFilter.Anchor")));
      this.textBoxAttenuatorFilter.AutoSize = ((bool)(resources.GetObject("textBoxAttenuatorFilter.AutoSize")));
      this.textBoxAttenuatorFilter.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("textBoxAttenuatorFilter.BackgroundImage")));
      this.textBoxAttenuatorFilter.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("textBoxAttenuatorFilter.Dock")));
      this.textBoxAttenuatorFilter.Enabled = ((bool)(resources.GetObject("textBoxAttenuatorFilter.Enabled")));
      this.textBoxAttenuatorFilter.Font = ((System.Drawing.Font)(resources.GetObject("textBoxAttenuatorFilter.Font")));
      this.textBoxAttenuatorFilter.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("textBoxAttenuatorFilter.ImeMode")));
      this.textBoxAttenuatorFilter.Location = ((System.Drawing.Point)(resources.GetObject("textBoxAttenuatorFilter.Location")));
      this.textBoxAttenuatorFilter.MaxLength = ((int)(resources.GetObject("textBoxAttenuatorFilter.MaxLength")));
      this.textBoxAttenuatorFilter.Multiline = ((bool)(resources.GetObject("textBoxAttenuatorFilter.Multiline")));
      this.textBoxAttenuatorFilter.Name = "textBoxAttenuatorFilter";
      this.textBoxAttenuatorFilter.PasswordChar = ((char)(resources.GetObject("textBoxAttenuatorFilter.PasswordChar")));
      this.textBoxAttenuatorFilter.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("textBoxAttenuatorFilter.RightToLeft")));
      this.textBoxAttenuatorFilter.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("textBoxAttenuatorFilter.ScrollBars")));
      this.textBoxAttenuatorFilter.Size = ((System.Drawing.Size)(resources.GetObject("textBoxAttenuatorFilter.Size")));
      this.textBoxAttenuatorFilter.TabIndex = ((int)(resources.GetObject("textBoxAttenuatorFilter.TabIndex")));
      this.textBoxAttenuatorFilter.Text = resources.GetString("textBoxAttenuatorFilter.Text");
      this.textBoxAttenuatorFilter.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("textBoxAttenuatorFilter.TextAlign")));
      this.textBoxAttenuatorFilter.Visible = ((bool)(resources.GetObject("textBoxAttenuatorFilter.Visible")));
      this.textBoxAttenuatorFilter.WordWrap = ((bool)(resources.GetObject("textBoxAttenuatorFilter.WordWrap")));
      this.textBoxAttenuatorFilter.TextChanged += new System.EventHandler(this.textBoxAttenuatorFilter_TextChanged);
      // 
      // label1
      // 
      this.label1.AccessibleDescription = resources.GetString("label1.AccessibleDescription");
      this.label1.AccessibleName = resources.GetString("label1.AccessibleName");
      this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label1.Anchor")));
      this.label1.AutoSize = ((bool)(resources.GetObject("label1.AutoSize")));
      this.label1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label1.Dock")));
      this.label1.Enabled = ((bool)(resources.GetObject("label1.Enabled")));
      this.label1.Font = ((System.Drawing.Font)(resources.GetObject("label1.Font")));
      this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
      this.label1.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.ImageAlign")));
      this.label1.ImageIndex = ((int)(resources.GetObject("label1.ImageIndex")));
      this.label1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label1.ImeMode")));
      this.label1.Location = ((System.Drawing.Point)(resources.GetObject("label1.Location")));
      this.label1.Name = "label1";
      this.label1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label1.RightToLeft")));
      this.label1.Size = ((System.Drawing.Size)(resources.GetObject("label1.Size")));
      this.label1.TabIndex = ((int)(resources.GetObject("label1.TabIndex")));
      this.label1.Text = resources.GetString("label1.Text");
      this.label1.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.TextAlign")));
      this.label1.Visible = ((bool)(resources.GetObject("label1.Visible")));
      // 
      // PropDeviceSutterDG4
      // 
      this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
      this.AccessibleName = resources.GetString("$this.AccessibleName");
      this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
      this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
      this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
      this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
      this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
      this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
      this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
      this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
      this.Name = "PropDeviceSutterDG4";
      this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
      this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
      this.groupBoxBase.ResumeLayout(false);

    }

    /// <summary>
    /// Initialize the control.
    /// Overwrite this method to intialize your control with depemdence to the configuration data
    /// </summary>
    public override void init()
    {
      base.init();

      XmlNode attFilter = configurationXmlNode.SelectSingleNode("Components/Component/AttenuatorFilter");
      // Assigning Text raises textBoxAttenuatorFilter_TextChanged when the value differs, which
      // writes the same value straight back to the node it was read from.
      textBoxAttenuatorFilter.Text = MTBConfigUtil.GetInnerText(attFilter);
    }

    public override void initFromConfig(XmlNode config)
    {
      // The value comes from the passed config, but the TextChanged handler stores it into
      // configurationXmlNode's own AttenuatorFilter element, so it is carried into this
      // configuration before base.initFromConfig runs.
      XmlNode attFilterNode = config.SelectSingleNode("Components/Component/AttenuatorFilter");
      textBoxAttenuatorFilter.Text = MTBConfigUtil.GetInnerText(attFilterNode);

      base.initFromConfig(config);
    }

    /// <summary>
    /// Event for attenuator filter text change
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">The event</param>
    private void textBoxAttenuatorFilter_TextChanged(object sender, EventArgs e)
    {
      XmlNode attFilter = configurationXmlNode.SelectSingleNode("Components/Component/AttenuatorFilter");
      // Without an AttenuatorFilter element in the configuration, edits only change the text box
      // and are not kept.
      if (attFilter != null)
      {
        attFilter.InnerText = textBoxAttenuatorFilter.Text;
      }
    }

    private Label label1;
    private TextBox textBoxAttenuatorFilter;
    private IContainer components;
  }
}
