/*
 * Provides a configuration page for a piezo focus drive, offering two radio buttons, Upright and
 * Inverse, backed by one byte descriptor entry. Init throws unless the drive's firmware identifier
 * starts with the expected prefix. ReadSettings checks Inverse when the byte is 1 and Upright
 * otherwise. SaveSettings writes 2 for Upright and 1 for Inverse after a connection check.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;


namespace ZENLELIO.MTB.Config
{
  /// <summary>
  /// WSB PiezoFocus config dialogue.
  /// </summary>
  public class PropCfgWSBPiezoFocus : PropCfg
  {
    #region Constructors

    /// <summary>
    /// Creates and instance of the main config class.
    /// </summary>
    public PropCfgWSBPiezoFocus()
    {
      // Builds only the controls; no configuration nodes reach the base class.
      InitializeComponent();
    }

    /// <summary>
    /// Creates and instance of the main config class.
    /// </summary>
    public PropCfgWSBPiezoFocus(TreeNode configTreeNode,
      XmlNode configurationXmlNode,
      XPathNavigator componentsXmlNode,
      XmlNode userComponentsXmlNode,
      ZENLELIO.MTB.Api.IMTBConfiguration MTBConfiguration) :
      base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
    {
      // The base class receives the tree node, XML nodes and configuration interface before the
      // controls are built.
      InitializeComponent();
    }

    #endregion Constructors


    #region Private Methods

    protected override void Init()
    {
      base.Init();
      // wrong device connected?
      MTBConfigIOPhoenix io = new MTBConfigIOPhoenix(m_port, m_procID);
      // The Phoenix I/O object is cast to MTBConfigIOCAN29 below to use the overload that takes a
      // short node id.
      string firmwareVersion;
      ((MTBConfigIOCAN29)io).GetFirmwareVersion((short)PhxNode.WSBPiezoFocus, out firmwareVersion);
      // This is a prefix match, so any identifier that begins with this text is accepted.
      if (!firmwareVersion.StartsWith("WSB ZPiezo CAN"))
      {
        // The format's single placeholder receives the expected device name.
        throw new Exception(string.Format(CultureInfo.InvariantCulture, 
          MTBConfigResource.GetResString("Exception.WrongDevice"), "Piezo Focus (WSB 500µm)"));
      }
    }

    protected override void ReadSettings()
    {
      base.ReadSettings();
      MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);
      // The node is given as the literal 95; the descriptor and entry numbers match those written
      // in SaveSettings.
      byte value = io.ReadByteDescriptorEntry(95, 8192, 144);
      // A value of 1 checks Inverse; any other value, including 0 and 2, checks Upright, so
      // exactly one button ends up checked.
      radioButtonInverse.Checked = (value == 1);
      radioButtonUpright.Checked = !(value == 1);
    }

    protected override void SaveSettings()
    {
      base.SaveSettings();
      MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);
      // Only the connection is checked; this method makes no lock or UpdateDescriptor call.
      io.CheckConnection((short)PhxNode.WSBPiezoFocus);
      try
      {
        // Upright writes 2 and Inverse writes 1, which ReadSettings maps back to the same buttons.
        if (radioButtonUpright.Checked)
        {
          io.WriteDescriptorEntry((short)PhxNode.WSBPiezoFocus, 8192, 144,
            Can29DescriptorEntryDataFormat.UByte, (byte)2);
        }
        else
        {
          io.WriteDescriptorEntry((short)PhxNode.WSBPiezoFocus, 8192, 144,
            Can29DescriptorEntryDataFormat.UByte, (byte)1);
        }

      }
      catch (Exception)
      {
        // Write errors reach the caller unchanged.
        throw;
      }
    }
    
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }


    // <summary>
    // Required method for Designer support - do not modify
    // the contents of this method with the code editor.
    // </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZENLELIO.MTB.Config.PropCfgWSBPiezoFocus));
      this.radioButtonUpright = new System.Windows.Forms.RadioButton();
      this.radioButtonInverse = new System.Windows.Forms.RadioButton();
      this.label2 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.panelCfgControls.SuspendLayout();
      this.groupBoxBase.SuspendLayout();
      this.SuspendLayout();
      // 
      // CfgRead
      // 
      resources.ApplyResources(this.CfgRead, "CfgRead");
      // 
      // CfgSave
      // 
      resources.ApplyResources(this.CfgSave, "CfgSave");
      // 
      // panelCfgControls
      // 
      resources.ApplyResources(this.panelCfgControls, "panelCfgControls");
      this.panelCfgControls.Controls.Add(this.label3);
      this.panelCfgControls.Controls.Add(this.label2);
      this.panelCfgControls.Controls.Add(this.radioButtonInverse);
      this.panelCfgControls.Controls.Add(this.radioButtonUpright);
      // 
      // groupBoxBase
      // 
      resources.ApplyResources(this.groupBoxBase, "groupBoxBase");
      // 
      // radioButtonUpright
      // 
      resources.ApplyResources(this.radioButtonUpright, "radioButtonUpright");
      this.radioButtonUpright.Name = "radioButtonUpright";
      this.radioButtonUpright.UseVisualStyleBackColor = true;
      // 
      // radioButtonInverse
      // 
      resources.ApplyResources(this.radioButtonInverse, "radioButtonInverse");
      this.radioButtonInverse.Checked = true;
      this.radioButtonInverse.Name = "radioButtonInverse";
      this.radioButtonInverse.TabStop = true;
      this.radioButtonInverse.UseVisualStyleBackColor = true;
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // PropCfgWSBPiezoFocus
      // 
      resources.ApplyResources(this, "$this");
      this.Name = "PropCfgWSBPiezoFocus";
      this.panelCfgControls.ResumeLayout(false);
      this.panelCfgControls.PerformLayout();
      this.groupBoxBase.ResumeLayout(false);
      this.ResumeLayout(false);

    }


    /// <summary>
    /// InitializeComponent never assigns this container, which is why Dispose checks it for null.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.RadioButton radioButtonInverse;
    private System.Windows.Forms.RadioButton radioButtonUpright;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label3;

    #endregion Private Methods
  }
}
