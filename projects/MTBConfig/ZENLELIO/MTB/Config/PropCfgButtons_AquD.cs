/*
 * Configures the buttons of an Aquila main controller. ReadSettings fills three drop-down lists
 * with the functions the device offers for the upper, center and rear right buttons, keeping an
 * entry when its names are not KeyFunctionDevice members or when every named node reports as
 * motorized. It then loads the active assignment. The default/user radio buttons choose whether
 * the active values come from the default set or from BtnUser2, and the panel is editable only in
 * user mode with admin privileges. SaveSettings writes the mode flag and, if the panel is enabled,
 * the chosen functions under a descriptor lock.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.MicControl;
using ZENLELIO.MTB.Api;
using System.Collections;

namespace ZENLELIO.MTB.Config
{
    public partial class PropCfgButtons_AquD : PropCfg
    {
        /// <summary>
        /// Maps function names read from the device to the node number whose motorization is
        /// checked. Several names share one number, so parsing "ObjRevForwd" or "ObjRevBckwd" both
        /// give 2. Enum.IsDefined and Enum.Parse are called with strings here, so only
        /// case-sensitive member names match.
        /// </summary>
        public enum KeyFunctionDevice
        {
            K3200Toggle = 41,
            HalOnOffToggle = 41,
            RLShutterToggle = 29,
            TLShutterToggle = 30,
            SideportToggle = 20,
            HalSwitchToggle = 31,
            BinoShutterToggle = 19,
            ExtLampMirrorToggle = 50,

            ObjRevForwd = 2,
            ObjRevBckwd = 2,
            ReflRevForwd = 1,
            ReflRevBckwd = 1,
            FocusLoad = 15,
            FocusWork = 15,
            CondRevForwd = 34,
            CondRevBckwd = 34,
            CondApertClose = 35,
            CondApertOpen = 35,
            TublensRevForwd = 18,
            TublensRevBckwd = 18,
            HaloPlus = 41,
            HaloMinus = 41,
            RLApertureOpen = 9,
            RLApertureClose = 9,
            RLFieldstopOpen = 8,
            RLFieldstopClose = 8,
            RLFLAttenuatorPlus = 33,
            RLFLAttenuatorMinus = 33,
            FocusMoveUp = 15,
            FocusMoveDown = 15,
            SideportForwd = 20,
            BaseportForwd = 64,
            RearportToggle = 43,
            RLFilterBckwd = 66,
            RLFilterForwd = 66,
            RLFilter = 66,
            ShowCondenserStatus = 34,
            FastTableMove = 15,
        };

        #region AquNodeInfo

        /// <summary>
        /// Per-node record in which Motorization starts as Unknown and MaxPosition as -1 until a
        /// caller sets them.
        /// </summary>
        private class AquNodeInfo
        {
            private short m_Node;
            private Can29Motorization m_Motorization;
            private int m_MaxPosition;

            public AquNodeInfo(
                short node)
            {
                m_Node = node;
                m_Motorization = Can29Motorization.Unknown;
                m_MaxPosition = -1;
            }

            #region properties

            public int Node
            {
                get { return m_Node; }
            }

            public Can29Motorization Motorization
            {
                get { return m_Motorization; }
                set { m_Motorization = value; }
            }

            public int MaxPosition
            {
                get { return m_MaxPosition; }
                set { m_MaxPosition = value; }
            }

            #endregion
        }

        #endregion

        #region AquNodeInfoCache

        /// <summary>
        /// Caches motorization per node for the filtering loops in ReadSettings. A node is queried
        /// over the device connection only while its cached value is Unknown.
        /// </summary>
        private class AquNodeInfoCache
        {
            /// <summary>
            /// Keys are boxed short node numbers, so lookups must also pass a short: an int key
            /// with the same value would not match.
            /// </summary>
            private Hashtable m_Infos;
            private MTBConfigIOAquila m_IO;

            public AquNodeInfoCache(
                MTBConfigIOAquila io)
            {
                m_Infos = new Hashtable();
                m_IO = io;
            }

            public Can29Motorization Motorization(
                short node)
            {
                if (!m_Infos.ContainsKey(node))
                {
                    m_Infos.Add(node, new AquNodeInfo(node));
                }
                AquNodeInfo ni = (AquNodeInfo)m_Infos[node];
                // The node number is sent as the single data byte. The result is stored even if it
                // is Unknown, in which case the next call reads again.
                if (ni.Motorization == Can29Motorization.Unknown)
                {
                    byte[] data = new byte[] { (byte)node };
                    ni.Motorization = (Can29Motorization)m_IO.ReadByte(AquNode.Main, 24, 160, 254, data, 0, 1, 2);
                }
                return ni.Motorization;
            }
        }

        #endregion

        #region ButtonFunction

        /// <summary>
        /// Wraps one function ID, or a pair of IDs for a two-way button, and gives it a display
        /// name from resources. ToString returns that name, so combo boxes show it and
        /// FindStringExact matches on it.
        /// </summary>
        private class ButtonFunction
        {
            private string m_name = "";
            private string m_id1 = "";
            private string m_id2 = "";

            public ButtonFunction(
                string id1)
            {
                this.Id1 = id1;
                this.Id2 = "";
            }

            public ButtonFunction(
                string id1, 
                string id2)
            {
                this.Id1 = id1;
                this.Id2 = id2;
            }

            public string Name
            {
                get { return m_name; }
            }

            /// <summary>
            /// Each ID setter recomputes the name. The two-ID constructor first computes it while
            /// m_id2 is still empty, then recomputes it once Id2 is set.
            /// </summary>
            public string Id1
            {
                get { return m_id1; }
                set 
                { 
                    m_id1 = value;
                    m_name = GetNameFromResource();
                }
            }

            public string Id2
            {
                get { return m_id2; }
                set 
                { 
                    m_id2 = value;
                    m_name = GetNameFromResource();
                }
            }

            public override string ToString()
            {
                return this.Name;
            }

            /// <summary>
            /// Builds the resource key from the common prefix of the two IDs: "FocusMoveUp" and
            /// "FocusMoveDown" give "PhxBtn.FocusMove". With only one non-empty ID, the whole ID is
            /// used.
            /// </summary>
            private string GetNameFromResource()
            {
                StringBuilder tmpName = new StringBuilder();
                if (m_id1.Length > 0 && m_id2.Length > 0)
                {
                    // Stops at the first differing character or at the end of the shorter ID.
                    for (int i = 0; i < m_id1.Length && i < m_id2.Length && m_id1[i] == m_id2[i]; i++)
                    {
                        tmpName.Append(m_id1[i]);
                    }
                }
                else if (m_id1.Length > 0)
                {
                    tmpName.Append(m_id1);
                }
                else if (m_id2.Length > 0)
                {
                    tmpName.Append(m_id2);
                }

                return MTBConfigResource.GetResString("PhxBtn." + tmpName.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Both constructors subscribe to the admin-privileges event, which Dispose removes again.
        /// </summary>
        public PropCfgButtons_AquD()
            : base()
        {
            InitializeComponent();
            phxAdminPriviledges1.AdminPriviledgesChangedEvent += new AdminPriviledgesChangedHandler(phxAdminPriviledges1_AdminPriviledgesChangedEvent);
        }

        public PropCfgButtons_AquD(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
            phxAdminPriviledges1.AdminPriviledgesChangedEvent += new AdminPriviledgesChangedHandler(phxAdminPriviledges1_AdminPriviledgesChangedEvent);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Removing a new delegate instance works because delegates compare equal when they
            // target the same method on the same object.
            phxAdminPriviledges1.AdminPriviledgesChangedEvent -= new AdminPriviledgesChangedHandler(phxAdminPriviledges1_AdminPriviledgesChangedEvent);

            base.Dispose(disposing);
        }

        protected override void Init()
        {
            base.Init();

            MTBConfigIOAquila io = new MTBConfigIOAquila(m_port, m_procID);

            string type;
            io.GetFirmwareVersion(AquNode.Main, out type);
            // Init throws WrongDevice unless the main node reports the type AQU_MasterControl.
            if (type != "AQU_MasterControl")
                throw new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "AxioObserver.D1"));

            // The admin-privileges control is given the same port and process ID as this page.
            phxAdminPriviledges1.Init(m_port, m_procID);
        }

        protected override void ReadSettings()
        {
            base.ReadSettings();
            
            MTBConfigIOAquila io = new MTBConfigIOAquila(m_port, m_procID);
            io.CheckConnection(AquNode.Main);
            // One cache serves all three loops of this pass, so a node that appears in several
            // lists is not queried again once known.
            AquNodeInfoCache infoCache = new AquNodeInfoCache(io);

            // Each list is cleared and rebuilt on every ReadSettings.
            comboBoxRightBack.Items.Clear();
            try
            {
                // Rear entries come in pairs (16,17), (18,19) and so on, one pair per function.
                // The loop ends at the first read that throws, which the empty catch absorbs, so
                // the list keeps the entries read before it. Past i = 239 the byte cast wraps, so
                // 16 + 240 becomes 0.
                for (int i = 0; i < 255; i += 2)
                {
                    byte index1 = (byte)(16 + i);
                    byte index2 = (byte)(17 + i);
                    string id1 = io.ReadTextDescriptorEntry(AquNode.Main, AquDescriptorID.BtnSelRear, index1);
                    string id2 = io.ReadTextDescriptorEntry(AquNode.Main, AquDescriptorID.BtnSelRear, index2);
                    // && binds tighter than ||, so a pair is kept if either ID is not a
                    // KeyFunctionDevice name, or if both nodes are motorized. Short-circuiting
                    // means Enum.Parse only runs when both names are defined.
                    if (!Enum.IsDefined(typeof(KeyFunctionDevice), id1) || !Enum.IsDefined(typeof(KeyFunctionDevice), id2) ||
                        infoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id1)) == Can29Motorization.Motorized &&
                        infoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id2)) == Can29Motorization.Motorized)
                    {
                        ButtonFunction func = new ButtonFunction(id1, id2);
                        comboBoxRightBack.Items.Add(func);
                    }
                }
            }
            catch (Exception)
            {
            }

            comboBoxRightMid.Items.Clear();
            try
            {
                // Center entries are single IDs starting at 16, one per function, filtered by the
                // same rule applied to one ID.
                for (int i = 0; i < 255; i++)
                {
                    byte index1 = (byte)(16 + i);
                    string id1 = io.ReadTextDescriptorEntry(AquNode.Main, AquDescriptorID.BtnSelCenter, index1);
                    if (!Enum.IsDefined(typeof(KeyFunctionDevice), id1) ||
                        infoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id1)) == Can29Motorization.Motorized)
                    {
                        ButtonFunction func = new ButtonFunction(id1);
                        comboBoxRightMid.Items.Add(func);
                    }
                }
            }
            catch (Exception)
            {
            }

            comboBoxRightUp.Items.Clear();
            try
            {
                // The upper list uses the same paired layout and keep rule as the rear list, read
                // from BtnSelUpper.
                for (int i = 0; i < 255; i += 2)
                {
                    byte index1 = (byte)(16 + i);
                    byte index2 = (byte)(17 + i);
                    string id1 = io.ReadTextDescriptorEntry(AquNode.Main, AquDescriptorID.BtnSelUpper, index1);
                    string id2 = io.ReadTextDescriptorEntry(AquNode.Main, AquDescriptorID.BtnSelUpper, index2);
                    if (!Enum.IsDefined(typeof(KeyFunctionDevice), id1) || !Enum.IsDefined(typeof(KeyFunctionDevice), id2) ||
                        infoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id1)) == Can29Motorization.Motorized &&
                        infoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id2)) == Can29Motorization.Motorized)
                    {
                        ButtonFunction func = new ButtonFunction(id1, id2);
                        comboBoxRightUp.Items.Add(func);
                    }
                }
            }
            catch (Exception)
            {
            }

            // Root entry 80 holds the mode: 0 selects the default button set, any other value
            // selects the user set.
            ButtonSettingsDefault.Checked = (io.ReadByteDescriptorEntry(AquNode.Main, AquDescriptorID.Root, 80) == 0);
            ButtonSettingsUser.Checked = !(ButtonSettingsDefault.Checked);
            // Changing ButtonSettingsUser.Checked raises CheckedChanged, which already runs this
            // handler. The direct call makes sure the current assignment is loaded even when the
            // value did not change.
            OnButtonSettingChanged(null, null);
        }

        /// <summary>
        /// Entries 30 and 31 hold the upper pair, 32 the center function, and 33 and 34 the rear
        /// pair. SaveSettings writes the same numbers.
        /// </summary>
        private void ReadActualButtons(MTBConfigIOAquila io, AquDescriptorID id)
        {
            ReadActualButton(io, id, comboBoxRightUp, 30, 31);
            ReadActualButton(io, id, comboBoxRightMid, 32);
            ReadActualButton(io, id, comboBoxRightBack, 33, 34);
        }

        private void ReadActualButton(MTBConfigIOAquila io, AquDescriptorID id, ComboBox c, byte entryNumber1, byte entryNumber2)
        {
            string id1, id2;
            if(id == AquDescriptorID.BtnDefault)
            {
                // The default set is read with a raw string request rather than a text descriptor
                // entry, using the entry number minus 16, so entry 30 becomes 14.
                byte []temp =  MTBTool.ConvertCan29Data((byte) 0, (byte) 0, (byte)(entryNumber1 - 16));
                id1 = io.ReadString(AquNode.Main, 24, 160, 130, temp, 500, 1, -1);
                temp = MTBTool.ConvertCan29Data((byte)0, (byte)0, (byte)(entryNumber2 - 16));
                id2 = io.ReadString(AquNode.Main, 24, 160, 130, temp, 500, 1, -1);
            }
            else
            {
                id1 = io.ReadTextDescriptorEntry(AquNode.Main, id, entryNumber1);
                id2 = io.ReadTextDescriptorEntry(AquNode.Main, id, entryNumber2);
            }
            ButtonFunction func = new ButtonFunction(id1, id2);

            // Selects the item whose display name matches. If none does, the read function is
            // added, so the current assignment is shown even when the filter left it out. Pairs
            // with the same common prefix share a name, and the first such item is chosen.
            int index = c.FindStringExact(func.ToString());
            if (index >= 0)
            {
                c.SelectedIndex = index;
            }
            else
            {
                index = c.Items.Add(func);
                c.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Single-ID form for the center button, with the same lookup and add-if-missing steps.
        /// </summary>
        private void ReadActualButton(MTBConfigIOAquila io, AquDescriptorID id, ComboBox c, byte entryNumber1)
        {
            string id1;
            if (id == AquDescriptorID.BtnDefault)
            {
                byte[] temp = MTBTool.ConvertCan29Data((byte)0, (byte)0, (byte)(entryNumber1 - 16));
                id1 = io.ReadString(AquNode.Main, 24, 160, 130, temp, 500, 1, -1);
            }
            else
            {
                id1 = io.ReadTextDescriptorEntry(AquNode.Main, id, entryNumber1);
            }
            ButtonFunction func = new ButtonFunction(id1);

            int index = c.FindStringExact(func.ToString());
            if (index >= 0)
            {
                c.SelectedIndex = index;
            }
            else
            {
                index = c.Items.Add(func);
                c.SelectedIndex = index;
            }
        }

        protected override void SaveSettings()
        {
            base.SaveSettings();

            MTBConfigIOAquila io = new MTBConfigIOAquila(m_port, m_procID);
            io.CheckConnection(AquNode.Main);
            // The descriptor is locked for the writes, and UpdateDescriptor ends the write pass.
            // On any exception it is unlocked and the exception is rethrown.
            io.LockDescriptor(AquNode.Main);
            try
            {
                // The mode flag goes to Root entry 80: 0 for default, 1 for user, matching what
                // ReadSettings tests.
                if (ButtonSettingsDefault.Checked)
                {
                    io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Root, 80, Can29DescriptorEntryDataFormat.UByte, (byte)0);
                }
                else
                {
                    io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Root, 80, Can29DescriptorEntryDataFormat.UByte, (byte)1);
                }
                // Selections are written only while the panel is enabled, which the privileges
                // handler allows only in user mode with admin privileges. All of them go to
                // BtnUser2.
                if (this.panelButtonSettings.Enabled)
                {
                    WriteActualButton(io, comboBoxRightUp, 30, 31);
                    // Center items are always built from a single ID, so Id2 is empty and entry 0
                    // is never written.
                    WriteActualButton(io, comboBoxRightMid, 32,0);
                    WriteActualButton(io, comboBoxRightBack, 33, 34);
                }
                io.UpdateDescriptor(AquNode.Main);
            }
            catch (Exception)
            {
                io.UnlockDescriptor(AquNode.Main);
                throw;
            }
        }

        /// <summary>
        /// Writes Id1 to the first entry, and Id2 to the second only when Id2 is non-empty.
        /// </summary>
        private void WriteActualButton(MTBConfigIOAquila io, ComboBox c, byte entryNumber1, byte entryNumber2)
        {
            ButtonFunction func = (ButtonFunction)c.SelectedItem;
            io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.BtnUser2, entryNumber1, Can29DescriptorEntryDataFormat.Text, func.Id1);
            if (func.Id2.Length > 0)
            {
                io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.BtnUser2, entryNumber2, Can29DescriptorEntryDataFormat.Text, func.Id2);
            }
        }

        /// <summary>
        /// Serves both the radio button event and the direct call from ReadSettings. Default mode
        /// disables the panel and shows the default set. User mode refreshes the admin state and
        /// shows the BtnUser2 set, leaving the panel's Enabled to the privileges handler.
        /// </summary>
        private void OnButtonSettingChanged(object sender, EventArgs e)
        {
            MTBConfigIOAquila io = new MTBConfigIOAquila(m_port, m_procID);
            io.CheckConnection(AquNode.Main);
            if (ButtonSettingsDefault.Checked)
            {
                this.panelButtonSettings.Enabled = false;
                ReadActualButtons(io, AquDescriptorID.BtnDefault);
            }
            else
            {
                phxAdminPriviledges1.UpdateState();
                ReadActualButtons(io, AquDescriptorID.BtnUser2);
            }
        }

        void phxAdminPriviledges1_AdminPriviledgesChangedEvent(bool hasAdminPriviledges)
        {
            // The panel is editable only when admin privileges are held and user mode is selected.
            panelButtonSettings.Enabled = hasAdminPriviledges && this.ButtonSettingsUser.Checked;
        }
    }
}
