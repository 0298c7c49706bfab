/*
 * Provides a configuration page, derived from PropCfg, for an autofocus device reached over CAN.
 * Init reads the device's firmware identifier and throws if it is not exactly "AutoFocus", so the
 * page is only set up for the right device. Three button handlers each open a fresh
 * MTBConfigIOCAN29 on the m_port and m_procID held by the base class: one sends a reset request,
 * one sends a focus-position calibration after the user confirms, and one uploads an objective
 * data file and then finishes the download. The handlers show errors in a message box instead of
 * throwing them.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;
using System.Globalization;


namespace ZENLELIO.MTB.Config
{
  /// <summary>
  /// AutoFocus config dialogue.
  /// </summary>
  public class PropCfgAutoFocus : PropCfg
  {
    #region Constructors

    /// <summary>
    /// Creates and instance of the main config class.
    /// </summary>
    public PropCfgAutoFocus()
    {
      // Builds only the controls; no configuration nodes are handed to the base class.
      InitializeComponent();
    }

    /// <summary>
    /// Creates and instance of the main config class.
    /// </summary>
    public PropCfgAutoFocus(System.Windows.Forms.TreeNode configTreeNode,
      System.Xml.XmlNode configurationXmlNode,
      System.Xml.XPath.XPathNavigator componentsXmlNode,
      System.Xml.XmlNode userComponentsXmlNode,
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
      // The base initialisation runs before the device I/O below, which relies on m_port and
      // m_procID from PropCfg.
      base.Init();

      MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);
      string firmwareVersion;
      // The comparison below is exact, so a longer or differently cased identifier counts as a
      // wrong device.
      io.GetFirmwareVersion((short)PhxNode.AutoFocus, out firmwareVersion);
      if (firmwareVersion != "AutoFocus")
      {
        // The resource string is a format with one placeholder, which is filled with the expected
        // device name; throwing aborts initialisation.
        throw new Exception(string.Format(CultureInfo.InvariantCulture, 
          MTBConfigResource.GetResString("Exception.WrongDevice"), "AutoFocus"));
      }

    }

    
    private void buttonReset_Click(object sender, EventArgs e)
    {
      // The finally block restores the cursor whether or not the request succeeds.
      Cursor.Current = Cursors.WaitCursor;
      try
      {
        MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);
        // Sends a two-byte zero payload with a timeout argument of 3000; the reply is discarded,
        // so success only means that no exception was raised.
        io.SendRead((short)PhxNode.AutoFocus, 0x19, 179, 0x18, new byte[] { 0x00, 0x00 }, 3000, 0x02);
      }
      catch (Exception ex)
      {
        // Wraps the failure in a new exception with a localised message and keeps the original as
        // the inner exception.
        ErrorMessageBox.Show(new Exception(MTBConfigResource.GetResString("Exception.ObjectiveResetFailed"), ex));
      }
      finally
      {
        Cursor.Current = Cursors.Default;
      }
    }

    private void buttonCalibrateFocusPosition_Click(object sender, EventArgs e)
    {
      // Cancel returns before any device access; the caption is taken from the clicked button, so
      // sender must be a Button.
      if (MessageBox.Show(MTBConfigResource.GetResString("AutoFocusIsFocused"), ((Button) sender).Text,
        MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
        return;

      Cursor.Current = Cursors.WaitCursor;
      try
      {
        MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);
        // Uses the same call shape as the reset, but with a different command value and a one-byte
        // zero payload.
        io.SendRead((short)PhxNode.AutoFocus, 0x19, 179, 0x17, new byte[] { 0x00 }, 3000, 0x01);
      }
      catch (Exception ex)
      {
        ErrorMessageBox.Show(new Exception(MTBConfigResource.GetResString("Exception.CalibrateFocusPositionFailed"), ex));
      }
      finally
      {
        Cursor.Current = Cursors.Default;
      }
    }

    private void buttonUpdateObjectiveList_Click(object sender, EventArgs e)
    {
      // Answering No returns before the cursor changes or the device is contacted.
      if( MessageBox.Show( MTBConfigResource.GetResString("UpdateComponentListAreYouSure"), 
        ((Button) sender).Text, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No) return;

      MTBConfigCAN29FileDownload download = null;
      Cursor.Current = Cursors.WaitCursor;
      try
      {
        download = new MTBConfigCAN29FileDownload(new MTBConfigIOCAN29(m_port, m_procID));
        // Reads the objective list as text through the configuration interface.
        string components = MTBConfiguration.ReadComponentsFile("AutoFocus_Objective_Data.xml");

        // ASCIIEncoding replaces characters outside ASCII with '?', so only ASCII content reaches
        // the device unchanged.
        ASCIIEncoding asciiEncoding = new ASCIIEncoding();
        // Stores the bytes on the AutoFocus node under the given device path.
        download.SingleFileDownload((short)PhxNode.AutoFocus, asciiEncoding.GetBytes(components),
          @"\AutoFocus\AutoFocus_Objective_Data.xml");
      }
      catch(Exception ex)
      {
        ErrorMessageBox.Show(ex);
      }

      try
      {
        // This has its own try block, so it is attempted even after a failed download, and its
        // errors are shown separately.
        download.FinishDownload((short)PhxNode.AutoFocus);
      }
      catch (Exception ex)
      {
        ErrorMessageBox.Show(ex);
      }
      Cursor.Current = Cursors.Default;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Designer components are released only on an explicit Dispose, not from a finalizer.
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZENLELIO.MTB.Config.PropCfgAutoFocus));
      this.groupBoxObjectiveData = new System.Windows.Forms.GroupBox();
      this.buttonCalibrateFocusPosition = new System.Windows.Forms.Button();
      this.buttonUpdateObjectiveList = new System.Windows.Forms.Button();
      this.buttonReset = new System.Windows.Forms.Button();
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.panelCfgControls.SuspendLayout();
      this.groupBoxBase.SuspendLayout();
      this.groupBoxObjectiveData.SuspendLayout();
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
      this.panelCfgControls.Controls.Add(this.groupBoxObjectiveData);
      // 
      // groupBoxObjectiveData
      // 
      this.groupBoxObjectiveData.Controls.Add(this.buttonCalibrateFocusPosition);
      this.groupBoxObjectiveData.Controls.Add(this.buttonUpdateObjectiveList);
      this.groupBoxObjectiveData.Controls.Add(this.buttonReset);
      this.groupBoxObjectiveData.Controls.Add(this.label2);
      this.groupBoxObjectiveData.Controls.Add(this.label1);
      resources.ApplyResources(this.groupBoxObjectiveData, "groupBoxObjectiveData");
      this.groupBoxObjectiveData.Name = "groupBoxObjectiveData";
      this.groupBoxObjectiveData.TabStop = false;
      // 
      // buttonCalibrateFocusPosition
      // 
      resources.ApplyResources(this.buttonCalibrateFocusPosition, "buttonCalibrateFocusPosition");
      this.buttonCalibrateFocusPosition.Name = "buttonCalibrateFocusPosition";
      this.buttonCalibrateFocusPosition.UseVisualStyleBackColor = true;
      this.buttonCalibrateFocusPosition.Click += new System.EventHandler(this.buttonCalibrateFocusPosition_Click);
      // 
      // buttonUpdateObjectiveList
      // 
      resources.ApplyResources(this.buttonUpdateObjectiveList, "buttonUpdateObjectiveList");
      this.buttonUpdateObjectiveList.Name = "buttonUpdateObjectiveList";
      this.buttonUpdateObjectiveList.UseVisualStyleBackColor = true;
      this.buttonUpdateObjectiveList.Click += new System.EventHandler(this.buttonUpdateObjectiveList_Click);
      // 
      // buttonReset
      // 
      resources.ApplyResources(this.buttonReset, "buttonReset");
      this.buttonReset.Name = "buttonReset";
      this.buttonReset.UseVisualStyleBackColor = true;
      this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // PropCfgAutoFocus
      // 
      this.Name = "PropCfgAutoFocus";
      this.panelCfgControls.ResumeLayout(false);
      this.groupBoxBase.ResumeLayout(false);
      this.groupBoxObjectiveData.ResumeLayout(false);
      this.groupBoxObjectiveData.PerformLayout();
      this.ResumeLayout(false);

    }

    
    /// <summary>
    /// InitializeComponent never assigns this container, which is why Dispose checks it for null.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button buttonCalibrateFocusPosition;
    private System.Windows.Forms.GroupBox groupBoxObjectiveData;
    private System.Windows.Forms.Button buttonUpdateObjectiveList;
    private System.Windows.Forms.Button buttonReset;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label1;

    #endregion Private Methods
  }
}
