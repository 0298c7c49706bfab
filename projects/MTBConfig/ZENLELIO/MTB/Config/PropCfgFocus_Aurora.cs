/*
 * A settings page for the focus drive of an Aurora device, built on the PropCfgFocus base page.
 * The constructor limits the per-objective speed sliders to 1–10. ReadSettings checks the device
 * firmware, reads how many objectives are fitted, shows one speed panel for each and loads the
 * parfocal flag and the speeds from the focus descriptor. SaveSettings writes the same entries
 * back inside a descriptor lock, so ReadSettings must have run first.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using ZENLELIO.MTB.Api;
using System.Globalization;
using System.ComponentModel;

namespace ZENLELIO.MTB.Config
{
  public class PropCfgFocus_Aurora : PropCfgFocus
  {
    /// <summary>
    /// Objective count from the last ReadSettings, between 0 and 8. It sets both which panels are
    /// visible and how many speed entries are read and saved.
    /// </summary>
    private int m_numObjectives;
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Builds only the layout, without the base-class configuration arguments or the slider limits
    /// that the other constructor sets.
    /// </summary>
    public PropCfgFocus_Aurora()
    {
      InitializeComponent();
    }

    public PropCfgFocus_Aurora(
      TreeNode configTreeNode,
      XmlNode configurationXmlNode,
      XPathNavigator componentsXmlNode,
      XmlNode userComponentsXmlNode,
      IMTBConfiguration MTBConfiguration)
      : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
    {
      InitializeComponent();
      // Device speeds are shown on a scale of 1 to 10. A value read from the device outside this
      // range makes TrackBar.Value throw ArgumentOutOfRangeException.
      foreach (TrackBar ctrl in m_speeds)
      {
        ctrl.Minimum = 1;
        ctrl.Maximum = 10;
      }
      // Base-class speed fields, set here to 0 and 1.
      m_SpeedOffset = 0;
      m_SpeedGain = 1;
    }

    #region Methods

    /// <summary>
    /// The base settings are read first, then the device is queried. Any connection, firmware or
    /// range error leaves this method as an exception.
    /// </summary>
    protected override void ReadSettings()
    {
      base.ReadSettings();
      // A new IO object is created on each call, using the port and process id held by the base
      // page.
      MTBConfigIOAurora io = new MTBConfigIOAurora(m_port, m_procID);
      io.CheckConnection(AurNode.Main);

      string firmware;
      io.GetFirmwareVersion(AurNode.Main, out firmware);
      // Only an exact firmware name match is accepted; anything else is reported as the wrong
      // device.
      if (firmware != "AUR_MasterControl")
      {
        throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "Aurora"));
      }

      byte[] offset = new byte[] { 2 };
      byte focus = io.ReadByte(AurNode.Main, 24, 0xA0, 0xFE, offset, 0, 1, 2);
      m_numObjectives = 0;
      // The objective count is only read when the focus byte is above 1; otherwise it stays 0,
      // which hides every speed panel and the parfocal box.
      if (focus > 1)
      {
        m_numObjectives = io.ReadShort(AurNode.Main, 24, 0xA1, 5, offset, 0, 1, 3);
        // Counts above 8 are rejected as an invalid nosepiece position, so at most eight speed
        // sliders are ever filled.
        if (m_numObjectives > 8)
        {
          throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.InvalidChangerPos"), MTBConfigResource.GetResString("Comp.Nosepiece")));
        }
      }

      // Panel n is shown when the count is at least n. For example, with a count of 3, panels 1–3
      // are visible and panels 4–8 are hidden.
      panelObj1.Visible = (m_numObjectives > 0);
      panelObj2.Visible = (m_numObjectives > 1);
      panelObj3.Visible = (m_numObjectives > 2);
      panelObj4.Visible = (m_numObjectives > 3);
      panelObj5.Visible = (m_numObjectives > 4);
      panelObj6.Visible = (m_numObjectives > 5);
      panelObj7.Visible = (m_numObjectives > 6);
      panelObj8.Visible = (m_numObjectives > 7);
      // The parfocal option only applies with two or more objectives.
      checkBoxParfocal.Visible = (m_numObjectives > 1);

      // Any nonzero value in entry 64 counts as checked. SaveSettings writes back only 0x01 or
      // 0x00.
      checkBoxParfocal.Checked = (io.ReadByteDescriptorEntry(AurNode.Main, AurDescriptorID.Focus, 64) > 0x00);

      for (int i = 0; i < m_numObjectives; i++)
      {
        // Objective i uses descriptor entry 81 + i, so the third objective (i = 2) is entry 83.
        // SaveSettings uses the same mapping, and the two must stay in step.
        m_speeds[i].Value = io.ReadByteDescriptorEntry(AurNode.Main, AurDescriptorID.Focus, (byte)(81 + i));
      }
    }

    /// <summary>
    /// The base settings are saved first. The device writes below use the same entry numbers as
    /// ReadSettings.
    /// </summary>
    protected override void SaveSettings()
    {
      base.SaveSettings();
      MTBConfigIOAurora io = new MTBConfigIOAurora(m_port, m_procID);
      io.CheckConnection(AurNode.Main);

      // All writes happen between the lock and UpdateDescriptor. On any failure the descriptor is
      // unlocked and the exception is rethrown.
      io.LockDescriptor(AurNode.Main);
      try
      {
        byte bTmp = (byte)(checkBoxParfocal.Checked ? 0x01 : 0x00);
        io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Focus, 64, Can29DescriptorEntryDataFormat.UByte, bTmp);

        // This uses the objective count from the last ReadSettings, so ReadSettings must run
        // before SaveSettings.
        for (int i = 0; i < m_numObjectives; i++)
        {
          bTmp = (byte)m_speeds[i].Value;
          io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Focus, (byte)(81 + i), Can29DescriptorEntryDataFormat.UByte, bTmp);
        }

       // This is reached only after every write has succeeded. If it throws, the catch below also
       // unlocks.
       io.UpdateDescriptor(AurNode.Main);
      }
      catch (Exception)
      {
        io.UnlockDescriptor(AurNode.Main);
        throw;
      }
    }

    #endregion

    #region IDisposable

    /// <summary>
    /// The designer container is disposed only on an explicit dispose, before the base class cleans
    /// up.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    #endregion

    #region Windows Form Designer generated code

    /// <summary>
    /// Hides the handwheel, software-limit and quickdrop controls inherited from the base page, and
    /// sets the quickdrop range to 1–5 with a start value of 1. Layout is suspended while this runs
    /// and resumed at the end.
    /// </summary>
    private void InitializeComponent()
    {
      this.panelQuickdropDistance.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownQuickdrop)).BeginInit();
      this.panelLoadWorkQuickdrop.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLoadWorkQuickdrop)).BeginInit();
      this.groupBoxFocusSpeed.SuspendLayout();
      this.panelObj1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed1)).BeginInit();
      this.panelObj2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed2)).BeginInit();
      this.panelObj3.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed3)).BeginInit();
      this.panelObj4.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed4)).BeginInit();
      this.panelObj5.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed5)).BeginInit();
      this.panelObj6.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed6)).BeginInit();
      this.panelObj7.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed7)).BeginInit();
      this.panelObj8.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed8)).BeginInit();
      this.panelCfgControls.SuspendLayout();
      this.groupBoxBase.SuspendLayout();
      this.SuspendLayout();
      // 
      // checkBoxHandwheel
      // 
      this.checkBoxHandwheel.Visible = false;
      // 
      // checkBoxSoftwareLimits
      // 
      this.checkBoxSoftwareLimits.Visible = false;
      // 
      // checkBoxQuickdrop
      // 
      this.checkBoxQuickdrop.Visible = false;
      // 
      // panelQuickdropDistance
      // 
      this.panelQuickdropDistance.Visible = false;
      // 
      // numericUpDownQuickdrop
      // 
      this.numericUpDownQuickdrop.Maximum = new decimal(new int[] {
            5,
            0,
            0,
            0});
      this.numericUpDownQuickdrop.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.numericUpDownQuickdrop.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
      // 
      // panelLoadWorkQuickdrop
      // 
      this.panelLoadWorkQuickdrop.Visible = false;
      // 
      // labelLoadWorkQuickdrop
      // 
      this.labelLoadWorkQuickdrop.Visible = false;
      // 
      // PropCfgFocus_Aquila
      // 
      this.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this.Name = "PropCfgFocus_Aquila";
      this.RightToLeft = System.Windows.Forms.RightToLeft.No;
      this.panelQuickdropDistance.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownQuickdrop)).EndInit();
      this.panelLoadWorkQuickdrop.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLoadWorkQuickdrop)).EndInit();
      this.groupBoxFocusSpeed.ResumeLayout(false);
      this.panelObj1.ResumeLayout(false);
      this.panelObj1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed1)).EndInit();
      this.panelObj2.ResumeLayout(false);
      this.panelObj2.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed2)).EndInit();
      this.panelObj3.ResumeLayout(false);
      this.panelObj3.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed3)).EndInit();
      this.panelObj4.ResumeLayout(false);
      this.panelObj4.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed4)).EndInit();
      this.panelObj5.ResumeLayout(false);
      this.panelObj5.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed5)).EndInit();
      this.panelObj6.ResumeLayout(false);
      this.panelObj6.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed6)).EndInit();
      this.panelObj7.ResumeLayout(false);
      this.panelObj7.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed7)).EndInit();
      this.panelObj8.ResumeLayout(false);
      this.panelObj8.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed8)).EndInit();
      this.panelCfgControls.ResumeLayout(false);
      this.groupBoxBase.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion
  }
}
