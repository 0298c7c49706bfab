/*
 * Shows and edits one Aurora setting, the light manager mode, as an Off/On radio pair on a
 * configuration page. Init checks that the main node reports firmware AUR_MasterControl and fails
 * otherwise. ReadSettings loads the LightManager descriptor entry into the radio buttons, and
 * SaveSettings writes the choice back inside a descriptor lock. Each step builds its own
 * MTBConfigIOAurora over the inherited m_port and m_procID, so no connection object is kept
 * between calls.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    public partial class PropCfgAutoFunctions_Aurora : PropCfg
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PropCfgAutoFunctions_Aurora"/> class.
		/// </summary>
		public PropCfgAutoFunctions_Aurora()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="PropCfgAutoFunctions_Aurora"/> class.
        /// </summary>
        /// <param name="configTreeNode">The configuration tree node.</param>
        /// <param name="configurationXmlNode">The configuration XML node.</param>
        /// <param name="componentsXmlNode">The components XML node.</param>
        /// <param name="userComponentsXmlNode">The user components XML node.</param>
        public PropCfgAutoFunctions_Aurora(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
		{
            InitializeComponent();
		}
        
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Init()
        {
            // Base initialisation runs before the device is queried; a firmware name other than
            // AUR_MasterControl stops setup with a wrong-device error naming Aurora.
            base.Init();

            MTBConfigIOAurora io = new MTBConfigIOAurora(m_port, m_procID);

            string firmware;
            m_firmwareVersion = io.GetFirmwareVersion(AurNode.Main, out firmware);
            if (firmware != "AUR_MasterControl")
                throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "Aurora"));
        }

        /// <summary>
        /// Reads the device settings.
        /// </summary>
        protected override void ReadSettings()
        {
            base.ReadSettings();

            MTBConfigIOAurora io = new MTBConfigIOAurora(m_port, m_procID);
            io.CheckConnection(AurNode.Main);

            // Entry 0x20 holds the mode: 0x00 checks Off, 0x02 checks On, and any other value
            // leaves both buttons unchecked.
            byte LMValue = io.ReadByteDescriptorEntry(AurNode.Main, AurDescriptorID.LightManager, 0x20);
            radioButtonLMOff.Checked = LMValue == 0x00;
            radioButtonLMOn.Checked = LMValue == 0x02;
            m_ResetNecessary = false;
        }

        /// <summary>
        /// Writes the device settings.
        /// </summary>
        protected override void SaveSettings()
        {
            base.SaveSettings();

            MTBConfigIOAurora io = new MTBConfigIOAurora(m_port, m_procID);
            io.CheckConnection(AurNode.Main);

            io.LockDescriptor(AurNode.Main);

            try
            {
                byte LMValue = 0;

                // Anything but On saves 0x00, so a page with neither button checked writes Off.
                LMValue = radioButtonLMOn.Checked ? (byte)0x02 : (byte)0x00;

                io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.LightManager, 0x20, Can29DescriptorEntryDataFormat.UByte, LMValue);

                io.UpdateDescriptor(AurNode.Main);
                // The reset notice appears only when m_ResetNecessary is set, and ReadSettings
                // clears that flag.
                if (m_ResetNecessary)
                {
                    MessageBox.Show(MTBConfigResource.GetResString("PropCfg.ResetMicroscope"), PropertyPageName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception)
            {
                // The descriptor is unlocked here only when a step has failed, and the exception
                // then goes back to the caller.
                io.UnlockDescriptor(AurNode.Main);
                throw;
            }
        }

		protected double m_firmwareVersion = 0;
        protected bool m_ResetNecessary;
    }
}
