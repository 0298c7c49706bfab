/*
 * Provides a configuration page for a fast filter wheel, whose single setting is shown as a
 * three-position track bar. Init chooses the CAN node from the CanNode attribute of the enclosing
 * Device element. ReadSettings reads one unsigned descriptor entry from that node and maps it to
 * position 0, 1 or 2 using thresholds that depend on the node. SaveSettings maps the position back
 * to a fixed value and writes it under a descriptor lock. Both depend on m_CanAdr, which Init
 * sets.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;


namespace ZENLELIO.MTB.Config
{
  /// <summary>
  /// Fast-Filterwheels config dialogue.
  /// </summary>
  public class PropCfgFastFilterwheels : PropCfg
  {
    #region Private Fields

    /// <summary>
    /// All descriptor reads and writes go to this node; Init sets it.
    /// </summary>
    private AquNode m_CanAdr;

    #endregion Private Fields

  
    #region Constructors

    /// <summary>
    /// Creates and instance of the main config class.
    /// </summary>
    public PropCfgFastFilterwheels()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Creates and instance of the main config class.
    /// </summary>
    public PropCfgFastFilterwheels(System.Windows.Forms.TreeNode configTreeNode,
      System.Xml.XmlNode configurationXmlNode,
      System.Xml.XPath.XPathNavigator componentsXmlNode,
      System.Xml.XmlNode userComponentsXmlNode,
      ZENLELIO.MTB.Api.IMTBConfiguration MTBConfiguration) :
      base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
    {
      InitializeComponent();
    }

    #endregion Constructors


    #region Private Methods

    protected override void Init()
    {
      base.Init();
      // Only the exact text "83" selects the external excitation wheel; any other result selects
      // the combi wheel.
      if (MTBConfigUtil.GetInnerText(configurationXmlNode, "ancestor-or-self::Device/@CanNode") == "83")
        m_CanAdr = AquNode.ExtExcitationWheel;
      else
        m_CanAdr = AquNode.CombiWheel;
    }

    protected override void ReadSettings()
    {
      base.ReadSettings();

      MTBConfigIOAquila io = new MTBConfigIOAquila(m_port, m_procID);
      // The same node, descriptor and entry are written back by SaveSettings.
      uint value = io.ReadULongDescriptorEntry((short) m_CanAdr, 8192, 22);

      // Position 1 is kept whenever the value falls inside the node's middle band.
      int radioID = 1; // middle
      if (m_CanAdr == AquNode.ExtExcitationWheel)
      {
        // For the external excitation wheel, the values that SaveSettings writes (0, 50, 200) read
        // back as positions 2, 1 and 0.
        if (value < 25)
          radioID = 2; // left
        else if (value > 125)
          radioID = 0; // right
      }
      else
      {
        // For the combi wheel, 0 reads back as 2, 40 as 1 and 160 as 0, so a save followed by a
        // read keeps the position.
        if (value < 20)
          radioID = 2; // left
        else if (value > 100)
          radioID = 0; // right
      }
      // 0 to 2 matches the track bar range set in InitializeComponent.
      trackBar1.Value = radioID;   
    }

    protected override void SaveSettings()
    {
      base.SaveSettings();

      // Each case overwrites this value, because the track bar can only hold 0, 1 or 2.
      uint value = 1;
      if (m_CanAdr == AquNode.ExtExcitationWheel)
      {
        switch (trackBar1.Value)
        {
          case 0: value = 200; break;
          case 1: value = 50; break;
          case 2: value = 0; break;
        }
      }
      else
      {
        switch (trackBar1.Value)
        {
          case 0: value = 160; break;
          case 1: value = 40; break;
          case 2: value = 0; break;
        }
      }

      MTBConfigIOAquila io = new MTBConfigIOAquila(m_port, m_procID);
      // The connection is checked before the lock is taken, so an absent device fails without
      // locking.
      io.CheckConnection(m_CanAdr);
      io.LockDescriptor(m_CanAdr);
      try
      {
        ((MTBConfigIOCAN29) io).WriteDescriptorEntry((short) m_CanAdr, 8192, 22, Can29DescriptorEntryDataFormat.ULong, value);
        io.UpdateDescriptor(m_CanAdr);
      }
      catch(Exception)
      {
        // On failure the lock is released before rethrowing; on success this method does not call
        // unlock.
        io.UnlockDescriptor(m_CanAdr);
        throw;
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Designer components are released only on an explicit Dispose.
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZENLELIO.MTB.Config.PropCfgFastFilterwheels));
      this.label2 = new System.Windows.Forms.Label();
      this.trackBar1 = new System.Windows.Forms.TrackBar();
      this.label1 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.panelCfgControls.SuspendLayout();
      this.groupBoxBase.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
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
      this.panelCfgControls.Controls.Add(this.label5);
      this.panelCfgControls.Controls.Add(this.label4);
      this.panelCfgControls.Controls.Add(this.label3);
      this.panelCfgControls.Controls.Add(this.label1);
      this.panelCfgControls.Controls.Add(this.trackBar1);
      this.panelCfgControls.Controls.Add(this.label2);
      // 
      // groupBoxBase
      // 
      resources.ApplyResources(this.groupBoxBase, "groupBoxBase");
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // trackBar1
      // 
      resources.ApplyResources(this.trackBar1, "trackBar1");
      this.trackBar1.LargeChange = 1;
      this.trackBar1.Maximum = 2;
      this.trackBar1.Name = "trackBar1";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // label5
      // 
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      // 
      // PropCfgFastFilterwheels
      // 
      resources.ApplyResources(this, "$this");
      this.Name = "PropCfgFastFilterwheels";
      this.panelCfgControls.ResumeLayout(false);
      this.panelCfgControls.PerformLayout();
      this.groupBoxBase.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
      this.ResumeLayout(false);

    }


    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TrackBar trackBar1;
    private System.Windows.Forms.Label label5;

    #endregion Private Methods
  }
}
