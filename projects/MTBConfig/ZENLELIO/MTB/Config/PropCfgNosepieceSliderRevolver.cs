using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;
using System.Globalization;
using System.Collections.Generic;


namespace ZENLELIO.MTB.Config
{
  /// <summary>
  /// Dialogue for configuring the nosepiece as slider or revolver.
  /// </summary>
  public class PropCfgNosepieceSliderRevolver : PropCfg
  {
    /// <summary>
    /// Creates and instance of the main config class.
    /// </summary>
    public PropCfgNosepieceSliderRevolver()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Creates and instance of the main config class.
    /// </summary>
    public PropCfgNosepieceSliderRevolver(System.Windows.Forms.TreeNode configTreeNode,
      System.Xml.XmlNode configurationXmlNode,
      System.Xml.XPath.XPathNavigator componentsXmlNode,
      System.Xml.XmlNode userComponentsXmlNode,
      ZENLELIO.MTB.Api.IMTBConfiguration MTBConfiguration) :
      base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
    {
      InitializeComponent();
    }


    #region Private Fields

    // if true, Observer is connected to MTB and not Imager
    private bool m_IsObserver;

    #endregion Private Fields


    #region Private Methods

    /// <summary>
    /// Accepts only main firmware starting with "IM2_" or "AQU_" and remembers which one it found,
    /// because the two stands keep the nosepiece setting in different places.
    /// </summary>
    protected override void Init()
    {
      base.Init();

      MTBConfigIOPhoenix io = new MTBConfigIOPhoenix(m_port, m_procID);
      string firmwareVersion;
      io.GetFirmwareVersion(PhxNode.Main, out firmwareVersion);
      if ((!firmwareVersion.StartsWith("IM2_")) && (!firmwareVersion.StartsWith("AQU_")))
      {
        throw new Exception(string.Format(CultureInfo.InvariantCulture, 
          MTBConfigResource.GetResString("Exception.WrongDevice"), "Axio Imager.Z2/M2 / Axio Observer.Z1"));
      }

      // Once the check above passes, an "AQU" prefix means the Observer; otherwise the stand is
      // the Imager.
      m_IsObserver = firmwareVersion.StartsWith("AQU");
    }

    protected override void ReadSettings()
    {
      base.ReadSettings();
      MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);

      // The Observer keeps the identifier in main-node entry 32/18, and the Imager keeps it in
      // nosepiece-node entry 16/18. SaveSettings writes the same entries.
      if (m_IsObserver)
      {
        byte cValue = io.ReadByteDescriptorEntry((short) AquNode.Main, 32, 18);

        // Only the exact byte 81 reads as revolver. Anything else, including the 49 written for
        // slider, shows as slider.
        if (cValue == 81 /*Q = QuaReMot-Serie 03 mit Revolvergrundplatte*/)
          radioButtonRevolver.Checked = true;
        else
          radioButtonSlider.Checked = true;
      }
      else
      {
        // On the Imager only 80 reads as revolver, and every other byte shows as slider.
        byte cValue = io.ReadByteDescriptorEntry((short) PhxNode.NosePiece, 16, 18);

        if (cValue == 80 /*P = PhoReMot-Serie 03 mit Revolvergrundplatte*/)
          radioButtonRevolver.Checked = true;
        else
          radioButtonSlider.Checked = true;
      }

      //ATTENTION: Workaround for old PhoReRev. For versions with revolver ident.(0x50) we use special CAN nodes.
      //Try these CAN nodes and disable Revolver RadioButton if a drive responds to at least one node.
      List<short> nodeList = new List<short>();
      nodeList.Add(59);       //Miniaturlampenrevolver 8x12V/20W
      nodeList.Add(60);       //Lampenrevolver 4x100W QH
      nodeList.Add(61);       //Used for Fluarc Mirror drive unit.
      nodeList.Add(62);       //Lampenrevolver 2x100W XO          
      nodeList.Add(67);       //N.A.
      nodeList.Add(68);       //N.A.

      // A non-null reply from any listed node disables the revolver choice. Exceptions count as no
      // reply. If no node answers, the choice is enabled again, so every read re-evaluates it.
      foreach (short nodeID in nodeList)
      {
        byte[] b = null;
        try
        {
          b = io.SendRead(nodeID, 0x18, 0x02, 0x09, null, 0x012C, -1);
        }
        catch (Exception) {  }

        if (b != null)
        {
          radioButtonRevolver.Enabled = false;
          // The first responding node ends the probe, and the remaining nodes are not queried.
          return;
        }

      }

      //No lamp revolver node respond, enable Revolver selection and leave.
      radioButtonRevolver.Enabled = true;
    }

    protected override void SaveSettings()
    {
      base.SaveSettings();

      MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);

      // Writes the same node and entry that ReadSettings reads for the detected stand, so a save
      // reads back unchanged.
      if (m_IsObserver)
      {
        io.CheckConnection((short) AquNode.Main);
        // Lock first. If the write or update fails, the lock is released and the error rethrown.
        io.LockDescriptor((short) AquNode.Main);
        try
        {
          // Revolver is written as 81 on the Observer and 80 on the Imager. Slider is 49 on both,
          // and ReadSettings shows that value as slider.
          if (radioButtonRevolver.Checked)
            io.WriteDescriptorEntry((short) AquNode.Main, 32, 18,
              Can29DescriptorEntryDataFormat.UByte, (byte)81); // Q = QuaReMot-Serie 03 mit Revolvergrundplatte
          else
            io.WriteDescriptorEntry((short) AquNode.Main, 32, 18,
              Can29DescriptorEntryDataFormat.UByte, (byte)49); // invalid
          io.UpdateDescriptor((short) AquNode.Main);
        }
        catch (Exception)
        {
          io.UnlockDescriptor((short) AquNode.Main);
          throw;
        }
      }
      else
      {
        io.CheckConnection((short) PhxNode.NosePiece);
        io.LockDescriptor((short) PhxNode.NosePiece);
        try
        {
          if (radioButtonRevolver.Checked)
            io.WriteDescriptorEntry((short) PhxNode.NosePiece, 16, 18,
              Can29DescriptorEntryDataFormat.UByte, (byte)80); // P = PhoReMot-Serie 03 mit Revolvergrundplatte
          else
            io.WriteDescriptorEntry((short) PhxNode.NosePiece, 16, 18,
              Can29DescriptorEntryDataFormat.UByte, (byte)49); // invalid
          io.UpdateDescriptor((short) PhxNode.NosePiece);
        }
        catch (Exception)
        {
          io.UnlockDescriptor((short) PhxNode.NosePiece);
          throw;
        }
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZENLELIO.MTB.Config.PropCfgNosepieceSliderRevolver));
      this.radioButtonRevolver = new System.Windows.Forms.RadioButton();
      this.radioButtonSlider = new System.Windows.Forms.RadioButton();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.panelCfgControls.SuspendLayout();
      this.groupBoxBase.SuspendLayout();
      this.SuspendLayout();
      // 
      // panelCfgControls
      // 
      this.panelCfgControls.Controls.Add(this.label2);
      this.panelCfgControls.Controls.Add(this.label1);
      this.panelCfgControls.Controls.Add(this.radioButtonSlider);
      this.panelCfgControls.Controls.Add(this.radioButtonRevolver);
      // 
      // radioButtonRevolver
      // 
      resources.ApplyResources(this.radioButtonRevolver, "radioButtonRevolver");
      this.radioButtonRevolver.Name = "radioButtonRevolver";
      this.radioButtonRevolver.TabStop = true;
      this.radioButtonRevolver.UseVisualStyleBackColor = true;
      // 
      // radioButtonSlider
      // 
      resources.ApplyResources(this.radioButtonSlider, "radioButtonSlider");
      this.radioButtonSlider.Name = "radioButtonSlider";
      this.radioButtonSlider.TabStop = true;
      this.radioButtonSlider.UseVisualStyleBackColor = true;
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // PropCfgNosepieceSliderRevolver
      // 
      this.Name = "PropCfgNosepieceSliderRevolver";
      this.panelCfgControls.ResumeLayout(false);
      this.panelCfgControls.PerformLayout();
      this.groupBoxBase.ResumeLayout(false);
      this.ResumeLayout(false);

    }


    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.RadioButton radioButtonSlider;
    private System.Windows.Forms.RadioButton radioButtonRevolver;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;

    #endregion Private Methods
  }
}
