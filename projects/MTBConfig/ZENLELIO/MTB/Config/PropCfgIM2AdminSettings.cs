/*
 * Admin settings page for a device reached through MTBConfigIOPhoenix. Init reads the firmware
 * version, rejects any device whose reported name is not the expected controller, and passes the
 * port and process ID to the privileges control. ReadSettings refreshes that control, enables or
 * disables the admin panel to match, and loads ten user slots plus the stored current-user index
 * into the list. Delete and password edits change the selected UserData in place and set its
 * Changed flag. SaveSettings only defers to the base class.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;


namespace ZENLELIO.MTB.Config
{
    public partial class PropCfgIM2AdminSettings : ZENLELIO.MTB.Config.PropCfg
    {
        /// <summary>
        /// Set by Init from the main node; stays 0.0 until Init runs.
        /// </summary>
        private double m_firmwareVersion = 0.0;

        
        public PropCfgIM2AdminSettings()
        {
            InitializeComponent();
        }

        public PropCfgIM2AdminSettings(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
        }


        protected override void Init()
        {
            base.Init();

            MTBConfigIOPhoenix config = new MTBConfigIOPhoenix(this.m_port, this.m_procID);

            string errorMessage;
            // The out string, not the returned version, decides the device check below.
            this.m_firmwareVersion = config.GetFirmwareVersion(PhxNode.Main, out errorMessage);

            if (errorMessage != "IM2_MasterControl")
            {
                throw new System.Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "Axio Imager.Z2/M2"));
            }

            // The privileges control gets the same port and process ID, so it talks to the same
            // device as this page.
            this.iM2Priviledges1.Init(this.m_port, this.m_procID);
        }


        protected override void ReadSettings()
        {
            base.ReadSettings();

            MTBConfigIOPhoenix config = new MTBConfigIOPhoenix(this.m_port, this.m_procID);

            this.iM2Priviledges1.UpdateState();
            // Called directly so the panel's Enabled state follows the refreshed privileges, not
            // only later event raises.
            iM2Priviledges1_PriviledgesChangedEvent(this.iM2Priviledges1.HasPriviledges());

            this.listBoxUser.Items.Clear();
            // Slot i keeps its name under key 'a'+i and its password under 'p'+i, so slot 2 uses
            // 'c' and 'r'. Every slot is added, even with an empty name, so the list index equals
            // the slot number.
            for (int i = 0; i < 10; ++i)
            {
                string name = config.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, (byte)('a' + i));
                string password = config.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, (byte)('p' + i));
                this.listBoxUser.Items.Add(new UserData(name, password));
            }
            // 'P' holds a 1-based user index, and 0 leaves nothing selected; for example, a stored
            // 3 selects list index 2.
            byte index = config.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, (byte)'P');
            if (index > 0)
            {
                this.listBoxUser.SelectedIndex = index - 1;
            }
        }


        protected override void SaveSettings()
        {
            base.SaveSettings();
        }

        void iM2Priviledges1_PriviledgesChangedEvent(bool hasPriviledges)
        {
            // The admin panel, with all its user, language, start page and lamp controls, is
            // editable only with privileges.
            this.panelAdminSettings.Enabled = hasPriviledges;
        }

        private void buttonChangeAdminPassword_Click(object sender, EventArgs e)
        {
        }

        private void buttonNew_Click(object sender, EventArgs e)
        {
        }

        private void buttonChange_Click(object sender, EventArgs e)
        {
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            if (this.listBoxUser.SelectedItem != null)
            {
                // The slot stays in the list: blanking the name frees it (IsAvailable becomes
                // true) and Changed records the edit.
                UserData userData = (UserData)this.listBoxUser.SelectedItem;
                userData.Name = String.Empty;
                userData.CopyDataFrom = -1;
                userData.Changed = true;
            }
        }

        private void buttonPassword_Click(object sender, EventArgs e)
        {
            if (this.listBoxUser.SelectedItem != null)
            {
                UserData userData = (UserData)this.listBoxUser.SelectedItem;
                IM2EnterUserPassword dlg = new IM2EnterUserPassword(userData.Name, userData.Password);
                dlg.ShowDialog();
                // On cancel, both the password and the Changed flag stay as they were.
                if (dlg.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    userData.Password = dlg.Password;
                    userData.Changed = true;
                }
            }
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
        }

        private void buttonRestore_Click(object sender, EventArgs e)
        {
        }

        private void radioButtonLampFixed_CheckedChanged(object sender, EventArgs e)
        {
            // The fixed lamp options can be edited only while "Fixed Settings" is checked.
            this.panelLampSettings.Enabled = this.radioButtonLampFixed.Checked;
        }

        private void radioButtonLampOldState_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// One user slot as read from the device, plus a flag for local edits.
        /// </summary>
        class UserData
        {
            public string Name { get; set; }

            public string Password { get; set; }

            public int CopyDataFrom { get; set; }

            public bool Changed { get; set; }

            /// <summary>
            /// A slot with a null or empty name counts as free.
            /// </summary>
            public bool IsAvailable
            {
                get
                {
                    return String.IsNullOrEmpty(this.Name);
                }
            }

            public UserData()
            {
                this.Name = String.Empty;
                this.Password = String.Empty;
                this.CopyDataFrom = -1;
                this.Changed = false;
            }
            

            public UserData(string name, string password)
            {
                this.Name = name;
                this.Password = password;
                this.CopyDataFrom = -1;
                this.Changed = false;
            }

            /// <summary>
            /// The list box shows this text for each item, so a deleted slot appears blank.
            /// </summary>
            public override string ToString()
            {
                return this.Name;
            }
        }
    }
}
