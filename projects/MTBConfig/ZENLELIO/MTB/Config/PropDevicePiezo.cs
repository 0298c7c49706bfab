/*
 * Lets the user choose which analog port drives the Z piezo and stores that choice in the device
 * configuration. ZPiezoControlUpdate runs from the constructor and from initFromConfig. It reads
 * the currently stored IOPort PortKey and scans every AnalogPort near the configuration for
 * SupportsZPiezo set to true. For each such port it finds the enclosing Device element to name it,
 * then fills the combo box and the parallel piezoScannerNames list. It selects the stored port,
 * the first port, or a warning placeholder. prepareSave maps the selected text back to its list
 * entry and writes that port's PortKey and RtId into the IOPort node, creating missing child
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using BelbeNia;
using System.Xml.XPath;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
  public class PropDevicePiezo : PropBase
  {
    private System.ComponentModel.IContainer components = null;
    private GroupBox groupBox1;
    private ComboBox cmbBxDacProvider;

    public PropDevicePiezo()
    {
      InitializeComponent();
    }

    public PropDevicePiezo(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
      : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
    {
      InitializeComponent();
      // Fills the drop-down from the configuration straight away, so the page shows the available
      // ports as soon as it is built.
      ZPiezoControlUpdate(configurationXmlNode);
    }


    public override void initFromConfig(XmlNode config)
    {
      base.initFromConfig(config);
      // Rebuilds the port list for the newly supplied configuration after the base class has
      // loaded it.
      ZPiezoControlUpdate(config);
    }

    private void ZPiezoControlUpdate(XmlNode config)
    {
      // The first IOPort below the device node holds the current selection; when it or its PortKey
      // child is missing, "Z-Piezo" is the key looked for.
      XmlNode ioPortNodeZPiezo = config.SelectSingleNode(@"descendant::IOPort");
      String selectedPortKey = "Z-Piezo";
      if (ioPortNodeZPiezo != null)
      {
        if (ioPortNodeZPiezo["PortKey"] != null)
        {
          selectedPortKey = ioPortNodeZPiezo["PortKey"].InnerText;
        }
      }

      cmbBxDacProvider.Items.Clear();
      // The list is rebuilt alongside the combo items so that prepareSave can map the selected
      // text back to its PortKey and RtId; the warning placeholder gets no entry.
      piezoScannerNames = new List<PiezoInfo>();
      // The search starts at the parent of config, so analog ports under sibling nodes are found,
      // not only those under this device.
      XmlNodeList analogIOPortNodes = config.ParentNode.SelectNodes(@"descendant::AnalogPort");
      if (analogIOPortNodes != null)
      {
        foreach (XmlNode analogIOPortNode in analogIOPortNodes)
        {
          String svbPortKey = "";
          String rtIdPortKey = "";

          // Missing PortKey or RtId children leave empty strings, which are still listed and later
          // written back.
          if (analogIOPortNode["PortKey"] != null)
          {
            svbPortKey = analogIOPortNode["PortKey"].InnerText;
          }
          if (analogIOPortNode["RtId"] != null)
          {
            rtIdPortKey = analogIOPortNode["RtId"].InnerText;
          }

          if (analogIOPortNode.Attributes["SupportsZPiezo"] != null)
          {
            bool supportsPortPiezo = false;
            // TryParse accepts "true" in any letter case; unparsable text leaves supportsPortPiezo
            // false, and the port is skipped.
            bool.TryParse(analogIOPortNode.Attributes["SupportsZPiezo"].InnerText, out supportsPortPiezo);
            if (supportsPortPiezo == true)
            {
              // find device node for this AnalogIOPort
              XmlNode deviceNode = analogIOPortNode.ParentNode;
              // Walks up to the nearest enclosing Device element, stopping at the top of the tree
              // if none exists.
              while (deviceNode.Name != @"Device")
              {
                if (deviceNode.ParentNode == null)
                {
                  break;
                }
                deviceNode = deviceNode.ParentNode;
              }
              // Needed because the loop can end at the root without finding a Device; ports
              // outside any Device are not offered.
              if (deviceNode.Name == @"Device")
              {
                String deviceName = "unknown";
                // HardwareName wins over DisplayName; e.g. PortKey AO1 on a device with
                // HardwareName Stage gives "Port 'AO1' on Stage".
                if (deviceNode.Attributes["HardwareName"] != null)
                {
                  deviceName = deviceNode.Attributes["HardwareName"].InnerText;
                }
                else if (deviceNode.Attributes["DisplayName"] != null)
                {
                  deviceName = deviceNode.Attributes["DisplayName"].InnerText;
                }

                cmbBxDacProvider.Items.Add("Port '" + svbPortKey + "' on " + deviceName);

                PiezoInfo piezoinfo = new PiezoInfo();
                piezoinfo.piezoGuiText = "Port '" + svbPortKey + "' on " + deviceName;
                piezoinfo.piezoSvbKey = svbPortKey;
                piezoinfo.piezoRtId = rtIdPortKey;
                piezoScannerNames.Add(piezoinfo);

                // Every matching entry sets the index, so if several ports share the stored key,
                // the last one listed stays selected.
                if (svbPortKey == selectedPortKey)
                {
                  cmbBxDacProvider.SelectedIndex = cmbBxDacProvider.Items.Count - 1;
                }
              }
            }
          }
        }

        if (cmbBxDacProvider.Items.Count > 0)
        {
          // When the stored key matches no listed port, the first one is chosen, and prepareSave
          // then writes it into the configuration.
          if (cmbBxDacProvider.SelectedIndex == -1)
          {
            cmbBxDacProvider.SelectedIndex = 0;
          }
        }
        else
        {
          // The placeholder keeps the combo non-empty; prepareSave recognises its exact text and
          // writes nothing.
          cmbBxDacProvider.Items.Add("Warning! No usable port found!");
          cmbBxDacProvider.SelectedIndex = 0;
        }
      } // if (analogIOPortNodes != null)

      // Saving immediately means a defaulted selection reaches the XML even if the user never
      // touches the combo.
      prepareSave();
    }

    public override void prepareSave()
    {
      // save all settings of the gui into the member of this class..
      base.prepareSave();
      // or in the overridden method
      if (cmbBxDacProvider.SelectedIndex != -1)
      {
        if (cmbBxDacProvider.SelectedItem.ToString() == "Warning! No usable port found!")
        {
          return;
        }
        // Entries are matched by their display text, so two ports with the same key and device
        // name resolve to the first of them.
        foreach (PiezoInfo piezoinfo in piezoScannerNames)
        {
          if (piezoinfo.piezoGuiText == cmbBxDacProvider.SelectedItem.ToString())
          {
            // The target is the first IOPort under configurationXmlNode; without one, the loop
            // ends and nothing is stored.
            XmlNode ioPortNodeZPiezo = configurationXmlNode.SelectSingleNode(@"descendant::IOPort");
            if (ioPortNodeZPiezo == null)
            {
              break;
            }
            if (ioPortNodeZPiezo["PortKey"] != null)
            {
              ioPortNodeZPiezo["PortKey"].InnerText = piezoinfo.piezoSvbKey;
            }
            else
            {
              // A missing PortKey or RtId child is created with no namespace and appended as the
              // last child of the IOPort node.
              XmlNode portKeyNode = ioPortNodeZPiezo.OwnerDocument.CreateNode(XmlNodeType.Element, "PortKey", null);
              portKeyNode.InnerText = piezoinfo.piezoSvbKey;
              ioPortNodeZPiezo.AppendChild(portKeyNode);
            }
            if (ioPortNodeZPiezo["RtId"] != null)
            {
              ioPortNodeZPiezo["RtId"].InnerText = piezoinfo.piezoRtId;
            }
            else
            {
              XmlNode rtIdNode = ioPortNodeZPiezo.OwnerDocument.CreateNode(XmlNodeType.Element, "RtId", null);
              rtIdNode.InnerText = piezoinfo.piezoRtId;
              ioPortNodeZPiezo.AppendChild(rtIdNode);
            }
            return;
          }
        }
      } // if (cmbBxDacProvider.SelectedIndex != -1) 
    }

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
      groupBox1 = new GroupBox();
      cmbBxDacProvider = new ComboBox();
      groupBoxBase.SuspendLayout();
      groupBox1.SuspendLayout();
      SuspendLayout();
      // 
      // groupBoxBase
      // 
      groupBoxBase.Controls.Add(groupBox1);
      // 
      // groupBox1
      // 
      groupBox1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
      groupBox1.Controls.Add(cmbBxDacProvider);
      groupBox1.Location = new Point(6, 19);
      groupBox1.Name = "groupBox1";
      groupBox1.Size = new Size(688, 55);
      groupBox1.TabIndex = 0;
      groupBox1.TabStop = false;
      groupBox1.Text = "Connection";
      // 
      // cmbBxDacProvider
      // 
      cmbBxDacProvider.FormattingEnabled = true;
      cmbBxDacProvider.Location = new Point(6, 19);
      cmbBxDacProvider.Name = "cmbBxDacProvider";
      cmbBxDacProvider.Size = new Size(261, 21);
      cmbBxDacProvider.TabIndex = 1;
      // 
      // PropDevicePiezo
      // 
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Name = "PropDevicePiezo";
      groupBoxBase.ResumeLayout(false);
      groupBox1.ResumeLayout(false);
      ResumeLayout(false);

    }


    #endregion Windows Form Designer generated code

    /// <summary>
    /// a structure which contains informations about the possible piezo sources in the system
    /// </summary>
    private struct PiezoInfo
    {
      /// <summary>
      /// the port name in the drop down list
      /// </summary>
      public string piezoGuiText;
      /// <summary>
      /// the port name in the svb
      /// </summary>
      public string piezoSvbKey;
      /// <summary>
      /// the port name in rtconfiguration.xml (packed together all components)
      /// </summary>
      public string piezoRtId;
    }
    /// <summary>
    /// a list with all possible piezo sources in the system
    /// </summary>
    private List<PiezoInfo> piezoScannerNames;

  }
}
