/*
 * Provides a focus settings page that loads values from, and writes them back to, the Focus
 * descriptor on the main node of the device reached through MTBConfigIOPhoenix. ReadSettings first
 * checks the connection and the firmware ID. It then reads how many objectives there are, shows
 * one speed panel per objective, and fills the parfocal, quickdrop and per-objective speed
 * controls. SaveSettings writes the same descriptor entries back while the descriptor is locked,
 * then commits them with UpdateDescriptor. The objective count stored by ReadSettings limits both
 * speed loops.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;
using System.Globalization;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Summary description for PropCfgFocus_Phoenix.
    /// </summary>
    public class PropCfgFocus_Phoenix : PropCfgFocus
    {
        /// <summary>
        /// Objective count, from 0 to 8, set by ReadSettings. SaveSettings writes only this many
        /// speeds, so if ReadSettings has not run first, no speeds are saved.
        /// </summary>
        int m_numObjectives;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Constructor for use by the forms designer.
        /// </summary>
        public PropCfgFocus_Phoenix()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        public PropCfgFocus_Phoenix(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // the speed tracks start with 1
            foreach (TrackBar tb in m_speeds)
            {
                // Each speed track bar gets the range 1 to 10, so any value read into it in
                // ReadSettings must fall in that range.
                tb.Minimum = 1;
                tb.Maximum = 10;
            }

            m_SpeedOffset = 0.0;
            m_SpeedGain = 1.0;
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

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropCfgFocus_Phoenix));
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
            resources.ApplyResources(this.checkBoxHandwheel, "checkBoxHandwheel");
            // 
            // checkBoxSoftwareLimits
            // 
            resources.ApplyResources(this.checkBoxSoftwareLimits, "checkBoxSoftwareLimits");
            // 
            // numericUpDownQuickdrop
            // 
            this.numericUpDownQuickdrop.Maximum = new decimal(new int[] {
            20,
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
            resources.ApplyResources(this.panelLoadWorkQuickdrop, "panelLoadWorkQuickdrop");
            // 
            // PropCfgFocus_Phoenix
            // 
            this.Name = "PropCfgFocus_Phoenix";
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

        protected override void ReadSettings()
        {
            base.ReadSettings();

            MTBConfigIOPhoenix ioHelper = new MTBConfigIOPhoenix(m_port, m_procID);
            ioHelper.CheckConnection(PhxNode.Main);

            string fwVersion;
            ioHelper.GetFirmwareVersion(PhxNode.Main, out fwVersion);
            if (fwVersion != "PHX_MasterControl")
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "Axio Imager.Z1/M1"));
            }

            byte[] xfer = new byte[] { 2 };
            // A returned program ID of 0 or 1 counts as no valid objective program, which leaves
            // the objective count at 0.
            int numObjectivesProgram = ioHelper.ReadByte(PhxNode.Main, 0x18, 0xa0, 0xfe, xfer, 0, 1, 2);
            m_numObjectives = 0;

            if (numObjectivesProgram > 1) // valid objective program id
            {
                m_numObjectives = ioHelper.ReadShort(PhxNode.Main, 0x18, 0xa1, 0x05, xfer, 0, 1, 3);
                // More than 8 is rejected, so m_speeds indices
                // stay below 8.
                if (m_numObjectives > 8)
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.InvalidChangerPos"), MTBConfigResource.GetResString("Comp.Nosepiece")));
                }
            }

            // Panels are shown by count, so 3 objectives show panels 1 to 3 and hide panels 4 to
            // 8.
            panelObj1.Visible = (m_numObjectives > 0);
            panelObj2.Visible = (m_numObjectives > 1);
            panelObj3.Visible = (m_numObjectives > 2);
            panelObj4.Visible = (m_numObjectives > 3);
            panelObj5.Visible = (m_numObjectives > 4);
            panelObj6.Visible = (m_numObjectives > 5);
            panelObj7.Visible = (m_numObjectives > 6);
            panelObj8.Visible = (m_numObjectives > 7);

            // The parfocal option is shown only when there are at least two objectives.
            checkBoxParfocal.Visible = (m_numObjectives > 1);
            checkBoxParfocal.Checked = (ioHelper.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Focus, 0x40) > 0);

            checkBoxQuickdrop.Checked = (ioHelper.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Focus, 0x10) > 0);

            // The stored long is divided by 1,000,000, so a stored 2500000 becomes 2.5.
            decimal quickdrop = ((decimal)ioHelper.ReadLongDescriptorEntry(PhxNode.Main, PhxDescriptorID.Focus, 0x11)) / 1000000m;
            // The limits are widened before Value is set, because NumericUpDown throws if Value is
            // outside Minimum..Maximum.
            if (quickdrop > numericUpDownQuickdrop.Maximum)
                numericUpDownQuickdrop.Maximum = quickdrop;
            if (quickdrop < numericUpDownQuickdrop.Minimum)
                numericUpDownQuickdrop.Minimum = quickdrop;
            numericUpDownQuickdrop.Value = quickdrop;

            for (int i = 0; i < m_numObjectives; ++i)
            {
                // Entry IDs run from 0x51 upward, one per objective, so the eighth objective (i =
                // 7) reads 0x58.
                m_speeds[i].Value = ioHelper.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Focus, (byte)(0x51 + i));
            }
        }

        protected override void SaveSettings()
        {
            base.SaveSettings();

            MTBConfigIOPhoenix ioHelper = new MTBConfigIOPhoenix(m_port, m_procID);
            ioHelper.CheckConnection(PhxNode.Main);

            // The descriptor is locked before any entry is written. If any write fails, the catch
            // below unlocks it and rethrows the error.
            ioHelper.LockDescriptor(PhxNode.Main);
            try
            {
                byte data = (byte)(checkBoxParfocal.Checked ? 1 : 0);
                ioHelper.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Focus, 0x40, Can29DescriptorEntryDataFormat.UByte, data);

                data = (byte)(checkBoxQuickdrop.Checked ? 1 : 0);
                ioHelper.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Focus, 0x10, Can29DescriptorEntryDataFormat.UByte, data);

                // Reverses the scaling from ReadSettings, so 2.5 is written as 2500000.
                int quickdrop = (int)(numericUpDownQuickdrop.Value * 1000000m);
                ioHelper.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Focus, 0x11, Can29DescriptorEntryDataFormat.Long, quickdrop);

                for (int i = 0; i < m_numObjectives; ++i)
                {
                    data = (byte)m_speeds[i].Value;
                    ioHelper.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Focus, (byte)(0x51 + i), Can29DescriptorEntryDataFormat.UByte, data);
                }

                // Commits the written entries only after every write has succeeded.
                ioHelper.UpdateDescriptor(PhxNode.Main);
            }
            catch (Exception)
            {
                ioHelper.UnlockDescriptor(PhxNode.Main);
                throw;
            }
        }
    }
}
