/*
 * Edits focus-drive settings of an Axio Imager Z2/M2 or Z2 Vario: parfocal mode, quickdrop on/off
 * and distance, and one speed per objective position. ReadSettings confirms the firmware and
 * learns how many objective positions exist. It then shows that many speed panels and fills the
 * controls from UserCurrent descriptor entries. SaveSettings writes the same entries back inside a
 * descriptor lock. m_numObjectives is the state the two share, so SaveSettings relies on an
 * earlier ReadSettings to know how many speeds to write.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using ZENLELIO.MTB.Api;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    public partial class PropCfgFocus_AxioImagerZ2M2 : PropCfgFocus
    {
        /// <summary>
        /// Stays 0 unless the device reports more than one speed-controlled objective. It bounds
        /// the speed loops and panel visibility, and at 0 no speed is read or written.
        /// </summary>
        private int m_numObjectives = 0;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PropCfgFocus_AxioImagerZ2M2"/> class.
        /// </summary>
        public PropCfgFocus_AxioImagerZ2M2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropCfgFocus_AxioImagerZ2M2"/> class.
        /// </summary>
        /// <param name="configTreeNode">The configuration tree node.</param>
        /// <param name="configurationXmlNode">The configuration XML node.</param>
        /// <param name="componentsXmlNode">The components XML node.</param>
        /// <param name="userComponentsXmlNode">The user components XML node.</param>
        public PropCfgFocus_AxioImagerZ2M2(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();

            // Each speed slider is limited to 1..10 after InitializeComponent runs, and offset 0
            // and gain 1 go into the inherited speed fields.
            foreach (TrackBar speed in m_speeds)
            {
                speed.Minimum = 1;
                speed.Maximum = 10;
            }
            m_SpeedOffset = 0;
            m_SpeedGain = 1;
        }
        #endregion

        /// <summary>
        /// Reads the settings.
        /// </summary>
        /// <exception cref="Exception"></exception>
        protected override void ReadSettings()
        {
            base.ReadSettings();

            MTBConfigIOPhoenix configIO = new MTBConfigIOPhoenix(m_port, m_procID);
            configIO.CheckConnection(PhxNode.Main);

            string firmware;
            configIO.GetFirmwareVersion(PhxNode.Main, out firmware);
            if (firmware != "IM2_MasterControl" && firmware != "IVZ_MasterControl")
                throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "Axio Imager.Z2/M2/Z2 Vario"));

            byte[] descriptorDimension = { 2 };
            // Reads the count of speed-controlled objectives as a single byte, using a one-element
            // dimension array.
            byte numSpeedControlledObjs = configIO.ReadByte(PhxNode.Main, 24, 160, 254, descriptorDimension, 0, 1, 2);
            
            m_numObjectives = 0;
            if (numSpeedControlledObjs > 1)
            {
                //read number of objectiv positions
                m_numObjectives = configIO.ReadShort(PhxNode.Main, 24, 161, 5, descriptorDimension, 0, 1, 3);

                // Eight positions pass this check, one per speed panel.
                if (m_numObjectives > 8)
                    throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.InvalidChangerPos"), MTBConfigResource.GetResString("Comp.Nosepiece")));
            }

            // Panel n is visible when at least n positions exist: with 5 positions, panels 1 to 5
            // show and 6 to 8 are hidden.
            panelObj1.Visible = m_numObjectives > 0;
            panelObj2.Visible = m_numObjectives > 1;
            panelObj3.Visible = m_numObjectives > 2;
            panelObj4.Visible = m_numObjectives > 3;
            panelObj5.Visible = m_numObjectives > 4;
            panelObj6.Visible = m_numObjectives > 5;
            panelObj7.Visible = m_numObjectives > 6;
            panelObj8.Visible = m_numObjectives > 7;

            // Parfocal is hidden with fewer than two positions, but its checked state is still
            // read below and saved later.
            checkBoxParfocal.Visible = m_numObjectives > 1;

            checkBoxParfocal.Checked = configIO.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.UserCurrent, 171) > 0;
            checkBoxQuickdrop.Checked = configIO.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.UserCurrent, 136) > 0;

            // The device stores the distance in millionths, so a raw 2500000 becomes 2.5. The
            // range is widened first so that setting Value cannot throw for a stored value outside
            // the designer's 1 to 20.
            decimal quickDrop = (decimal)configIO.ReadLongDescriptorEntry(PhxNode.Main, PhxDescriptorID.UserCurrent, 137) / 1000000;
            if (quickDrop > numericUpDownQuickdrop.Maximum)
                numericUpDownQuickdrop.Maximum = quickDrop;

            if (quickDrop < numericUpDownQuickdrop.Minimum)
                numericUpDownQuickdrop.Minimum = quickDrop;
            
            numericUpDownQuickdrop.Value = quickDrop;

            // Speed entries start at 145, one per position: position 3 (loop 2) reads entry 147. A
            // stored value outside the sliders' 1..10 makes the assignment throw.
            for (int loop = 0; loop < m_numObjectives; loop++)
            {
                m_speeds[loop].Value = (int)configIO.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.UserCurrent, (byte)(145 + loop));
            }
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        /// <exception cref="Exception"></exception>
        protected override void SaveSettings()
        {
            base.SaveSettings();

            MTBConfigIOPhoenix configIO = new MTBConfigIOPhoenix(m_port, m_procID);
            configIO.CheckConnection(PhxNode.Main);

            // Locks the descriptor before any write. A successful run ends with UpdateDescriptor,
            // while a failure unlocks it and rethrows.
            configIO.LockDescriptor(PhxNode.Main);

            try
            {
                //write checkbox parfocal checked to device
                byte parfocal = Convert.ToByte(checkBoxParfocal.Checked);
                configIO.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.UserCurrent, 171, Can29DescriptorEntryDataFormat.UByte, parfocal);

                //write checkbox quickdrop checked to device
                parfocal = Convert.ToByte(checkBoxQuickdrop.Checked);
                configIO.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.UserCurrent, 136, Can29DescriptorEntryDataFormat.UByte, parfocal);

                // Reverses the read scaling and truncates to int: 2.5 becomes 2500000.
                int quickDrop = (int)(numericUpDownQuickdrop.Value * 1000000);
                configIO.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.UserCurrent, 137, Can29DescriptorEntryDataFormat.Long, quickDrop);

                //write speeds
                for (int loop = 0; loop < m_numObjectives; loop++)
                {
                    // Only the first m_numObjectives sliders are written, to the same entries from
                    // 145 onward that ReadSettings used.
                    parfocal = (byte)m_speeds[loop].Value;
                    configIO.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.UserCurrent, (byte)(145 + loop), Can29DescriptorEntryDataFormat.UByte, parfocal);
                }
                configIO.UpdateDescriptor(PhxNode.Main);
            }
            catch (Exception)
            {
                configIO.UnlockDescriptor(PhxNode.Main);
                throw;
            }
        }
    }
}
