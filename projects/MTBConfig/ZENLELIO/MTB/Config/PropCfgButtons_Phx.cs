/*
 * Lets a user view and change which function each hardware button on a Phoenix control panel
 * triggers. Init checks the firmware identity; ReadSettings fills four pairs of drop-down lists
 * from the device's selection descriptors, drops pairs whose devices report as not motorized,
 * reads the default/user flag and calls OnButtonSettingChanged, which selects each list's current
 * function from the default or user descriptor. SaveSettings writes the flag and, when the button
 * panel is enabled, each selection into the user descriptor under a descriptor lock. Each
 * operation opens its own MTBConfigIOPhoenix on m_port and m_procID.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Config;

namespace ZENLELIO.MTB.Config
{
    public class PropCfgButtons_Phx : PropCfg
    {
        /// <summary>
        /// Member names are matched against the text ids read from the device with Enum.IsDefined
        /// and Enum.Parse, so a name must match the device string exactly. The numeric value is
        /// cast to short and passed as a node number to PhxNodeInfoCache.Motorization. Both
        /// directions of a function share one value (ObjRevForwd and ObjRevBckwd are both 2), so
        /// either id of a pair checks the same node.
        /// </summary>
        public enum KeyFunctionDevice
        {
            K3200Toggle = 41,
            HalOnOffToggle = 41,
            RLShutterToggle = 29,
            TLShutterToggle = 30,
            CondFrontLensToggle = 36,
            SideportToggle = 20,
            HalSwitchToggle = 31,
            BinoShutterToggle = 19,
            ExtLampMirrorToggle = 50,
            Upper2TVToggle = 46,
            Lower2TVToggle = 47,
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
            RLVirtFilterForwd = 4,
            RLVirtFilterBckwd = 4,
            TLVirtFilterForwd = 10,
            TLVirtFilterBckwd = 10,
            RLFilter1Forwd = 6,
            RLFilter1Bckwd = 6,
            TLFilter1Forwd = 12,
            TLFilter1Bckwd = 12,
            RLFilter2Forwd = 5,
            RLFilter2Bckwd = 5,
            TLFilter2Forwd = 11,
            TLFilter2Bckwd = 11,
            HaloPlus = 41,
            HaloMinus = 41,
            TLAttenuatorPlus = 13,
            TLAttenuatorMinus = 13,
            RLApertureOpen = 9,
            RLApertureClose = 9,
            RLFieldstopOpen = 8,
            RLFieldstopClose = 8,
            TLFieldstopOpen = 14,
            TLFieldstopClose = 14,
            DICRevForwd = 3,
            DICRevBckwd = 3,
            Lower2TVForwd = 47,
            Lower2TVBckwd = 47,
            FocusMoveUp = 15,
            FocusMoveDown = 15,
            RLFLAttenuatorPlus = 33,
            RLFLAttenuatorMinus = 33,
            TVPrismaForwd = 46,
            TVPrismaBckwd = 46,
            TVSliderForwd = 47,
            TVSliderBckwd = 47,
            TVPrismaFront = 46,
            TVPrismaMiddle = 46,
            TVPrismaBack = 46,
            TVShutterToggle = 48,
        }

        /// <summary>
        /// Per-node record kept by PhxNodeInfoCache; Unknown motorization and -1 mark values not
        /// yet read.
        /// </summary>
        private class PhxNodeInfo
        {
            private short m_Node;
            private Can29Motorization m_Motorization;
            private int m_MaxPosition;

            public PhxNodeInfo(short node)
            {
                m_Node = node;
                m_Motorization = Can29Motorization.Unknown;
                m_MaxPosition = -1;
            }

            public int Node
            {
                get { return m_Node; }
            }
            public Can29Motorization Motorization
            {
                get { return m_Motorization;  }
                set{ m_Motorization = value; }
            }

            public int MaxPosition
            {
                get { return m_MaxPosition; }
                set { m_MaxPosition = value; }
            }
        }

        /// <summary>
        /// Reads each node's motorization from the device at most once per ReadSettings pass, since
        /// the same node is checked for many descriptor entries. A new cache is built on every
        /// ReadSettings call, so nothing carries over between reads.
        /// </summary>
        private class PhxNodeInfoCache
        {
            Hashtable m_Infos;
            MTBConfigIOPhoenix m_IO;

            public PhxNodeInfoCache(MTBConfigIOPhoenix io)
            {
                m_Infos = new Hashtable();
                m_IO = io;
            }

            public Can29Motorization Motorization(short node)
            {
                // Entries are created lazily on first lookup; the key is the boxed short, so later
                // lookups must also pass a short.
                if(!m_Infos.ContainsKey(node))
                {
                    m_Infos.Add(node, new PhxNodeInfo(node));
                }
                PhxNodeInfo info = m_Infos[node] as PhxNodeInfo;
                // Unknown doubles as "not read yet", so if the device itself answers Unknown the
                // read is repeated on the next call for that node.
                if (info.Motorization == Can29Motorization.Unknown)
                {
                    // Sends the node number as the single data byte and casts the returned byte
                    // straight to Can29Motorization.
                    info.Motorization = (Can29Motorization)m_IO.ReadByte(PhxNode.Main, 24, 160, 254,
                        new byte[] { (byte)node }, 0, 1, 2);
                }
                return info.Motorization;
            }
        }

        /// <summary>
        /// One selectable button function built from one or two device text ids. Its display name
        /// is both what the combo boxes show and the key that ReadActualButton matches stored
        /// assignments against, so two functions with the same name count as the same entry.
        /// </summary>
        private class ButtonFunction
        {
            private string m_name = "";
            private string m_id1 = "";
            private string m_id2 = "";

            public ButtonFunction(string id1)
            {
                Id1 = id1;
                Id2 = "";
            }

            public ButtonFunction(string id1, string id2)
            {
                Id1 = id1;
                Id2 = id2;
            }

            public string Name
            {
                get
                {
                    return m_name;
                }
            }

            public string Id1
            {
                get
                {
                    return m_id1;
                }
                set
                {
                    // Setting either id recomputes the name; the constructors set Id1 first, so
                    // the name is computed once with an empty Id2 and then again with the real
                    // one.
                    m_id1 = value;
                    m_name = GetNameFromResource();
                }
            }
            public string Id2
            {
                get
                {
                    return m_id2;
                }
                set
                {
                    m_id2 = value;
                    m_name = GetNameFromResource();
                }
            }

            public override string ToString()
            {
                return Name;
            }

            /// <summary>
            /// Builds the resource key from the longest common prefix of the two ids, or from
            /// whichever id is non-empty. Example: "ObjRevForwd" and "ObjRevBckwd" share "ObjRev",
            /// giving the key "PhxBtn.ObjRev".
            /// </summary>
            private string GetNameFromResource()
            {
                StringBuilder id = new StringBuilder();
                if (m_id1.Length > 0 && m_id2.Length > 0)
                {
                    for (int i = 0; i < m_id1.Length && i < m_id2.Length && m_id1[i] == m_id2[i]; i++)
                        id.Append(m_id1[i]);
                }
                else if (m_id1.Length > 0)
                    id.Append(m_id1);
                else if (m_id2.Length > 0)
                    id.Append(m_id2);

                return MTBConfigResource.GetResString("PhxBtn." + id.ToString());
            }
        }

        #region members
        /// <summary>
        /// Default and user radio buttons mirror the device flag read and written at Root entry 80:
        /// 0 means default, 1 means user.
        /// </summary>
        private RadioButton ButtonSettingsDefault;
        private RadioButton ButtonSettingsUser;
        private Label label1;
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBoxSettings;
        private GroupBox groupBoxLeft;
        /// <summary>
        /// Each side has four lists: the plain one takes the load/work selection, Back the rear,
        /// Mid the center and Up the upper selection; left and right lists of a kind get the same
        /// ButtonFunction instances.
        /// </summary>
        private ComboBox comboBoxLeft;
        private ComboBox comboBoxLeftBack;
        private ComboBox comboBoxLeftMid;
        private ComboBox comboBoxLeftUp;
        private PictureBox pictureBoxLeft;
        private GroupBox groupBoxRight;
        private ComboBox comboBoxRight;
        private ComboBox comboBoxRightBack;
        private ComboBox comboBoxRightMid;
        private ComboBox comboBoxRightUp;
        private PictureBox pictureBoxRight;
        private PhxAdminPriviledges phxAdminPriviledges1;
        private Panel panelButtonSettings;
        #endregion

        #region constructor/destructor
        /// <summary>
        /// NonParameterConstructor
        /// </summary>
        public PropCfgButtons_Phx() : base()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, because that is where phxAdminPriviledges1 is
            // created.
            phxAdminPriviledges1.AdminPriviledgesChangedEvent += new AdminPriviledgesChangedHandler(phxAdminPriviledges1_AdminPriviledgesChangedEvent);
        }

        /// <summary>
        /// Class Constructor
        /// </summary>        
        public PropCfgButtons_Phx(TreeNode configTreeNode,
                                    XmlNode configurationXmlNode,
                                    XPathNavigator componentsXmlNode,
                                    XmlNode userComponentsXmlNode,
                                    IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
            phxAdminPriviledges1.AdminPriviledgesChangedEvent += new AdminPriviledgesChangedHandler(phxAdminPriviledges1_AdminPriviledgesChangedEvent);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Removes the subscription added in the constructors.
            phxAdminPriviledges1.AdminPriviledgesChangedEvent -= new AdminPriviledgesChangedHandler(phxAdminPriviledges1_AdminPriviledgesChangedEvent);
            base.Dispose(disposing);
        }
        #region Designercode
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropCfgButtons_Phx));
            this.groupBoxSettings = new System.Windows.Forms.GroupBox();
            this.ButtonSettingsUser = new System.Windows.Forms.RadioButton();
            this.ButtonSettingsDefault = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.panelButtonSettings = new System.Windows.Forms.Panel();
            this.groupBoxRight = new System.Windows.Forms.GroupBox();
            this.comboBoxRight = new System.Windows.Forms.ComboBox();
            this.comboBoxRightBack = new System.Windows.Forms.ComboBox();
            this.comboBoxRightMid = new System.Windows.Forms.ComboBox();
            this.comboBoxRightUp = new System.Windows.Forms.ComboBox();
            this.pictureBoxRight = new System.Windows.Forms.PictureBox();
            this.groupBoxLeft = new System.Windows.Forms.GroupBox();
            this.comboBoxLeft = new System.Windows.Forms.ComboBox();
            this.comboBoxLeftBack = new System.Windows.Forms.ComboBox();
            this.comboBoxLeftMid = new System.Windows.Forms.ComboBox();
            this.comboBoxLeftUp = new System.Windows.Forms.ComboBox();
            this.pictureBoxLeft = new System.Windows.Forms.PictureBox();
            this.phxAdminPriviledges1 = new ZENLELIO.MTB.Config.PhxAdminPriviledges();
            this.panelCfgControls.SuspendLayout();
            this.groupBoxBase.SuspendLayout();
            this.groupBoxSettings.SuspendLayout();
            this.panelButtonSettings.SuspendLayout();
            this.groupBoxRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRight)).BeginInit();
            this.groupBoxLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLeft)).BeginInit();
            this.SuspendLayout();
            // 
            // panelCfgControls
            // 
            this.panelCfgControls.Controls.Add(this.label1);
            this.panelCfgControls.Controls.Add(this.phxAdminPriviledges1);
            this.panelCfgControls.Controls.Add(this.groupBoxSettings);
            this.panelCfgControls.Controls.Add(this.panelButtonSettings);
            resources.ApplyResources(this.panelCfgControls, "panelCfgControls");
            // 
            // groupBoxSettings
            // 
            this.groupBoxSettings.Controls.Add(this.ButtonSettingsUser);
            this.groupBoxSettings.Controls.Add(this.ButtonSettingsDefault);
            resources.ApplyResources(this.groupBoxSettings, "groupBoxSettings");
            this.groupBoxSettings.Name = "groupBoxSettings";
            this.groupBoxSettings.TabStop = false;
            // 
            // ButtonSettingsUser
            // 
            resources.ApplyResources(this.ButtonSettingsUser, "ButtonSettingsUser");
            this.ButtonSettingsUser.Name = "ButtonSettingsUser";
            this.ButtonSettingsUser.CheckedChanged += new System.EventHandler(this.OnButtonSettingChanged);
            // 
            // ButtonSettingsDefault
            // 
            resources.ApplyResources(this.ButtonSettingsDefault, "ButtonSettingsDefault");
            this.ButtonSettingsDefault.Name = "ButtonSettingsDefault";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panelButtonSettings
            // 
            this.panelButtonSettings.Controls.Add(this.groupBoxRight);
            this.panelButtonSettings.Controls.Add(this.groupBoxLeft);
            resources.ApplyResources(this.panelButtonSettings, "panelButtonSettings");
            this.panelButtonSettings.Name = "panelButtonSettings";
            // 
            // groupBoxRight
            // 
            this.groupBoxRight.Controls.Add(this.comboBoxRight);
            this.groupBoxRight.Controls.Add(this.comboBoxRightBack);
            this.groupBoxRight.Controls.Add(this.comboBoxRightMid);
            this.groupBoxRight.Controls.Add(this.comboBoxRightUp);
            this.groupBoxRight.Controls.Add(this.pictureBoxRight);
            resources.ApplyResources(this.groupBoxRight, "groupBoxRight");
            this.groupBoxRight.Name = "groupBoxRight";
            this.groupBoxRight.TabStop = false;
            // 
            // comboBoxRight
            // 
            this.comboBoxRight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxRight, "comboBoxRight");
            this.comboBoxRight.Name = "comboBoxRight";
            // 
            // comboBoxRightBack
            // 
            this.comboBoxRightBack.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxRightBack, "comboBoxRightBack");
            this.comboBoxRightBack.Name = "comboBoxRightBack";
            // 
            // comboBoxRightMid
            // 
            this.comboBoxRightMid.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxRightMid, "comboBoxRightMid");
            this.comboBoxRightMid.Name = "comboBoxRightMid";
            // 
            // comboBoxRightUp
            // 
            this.comboBoxRightUp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxRightUp, "comboBoxRightUp");
            this.comboBoxRightUp.Name = "comboBoxRightUp";
            // 
            // pictureBoxRight
            // 
            resources.ApplyResources(this.pictureBoxRight, "pictureBoxRight");
            this.pictureBoxRight.Name = "pictureBoxRight";
            this.pictureBoxRight.TabStop = false;
            // 
            // groupBoxLeft
            // 
            this.groupBoxLeft.Controls.Add(this.comboBoxLeft);
            this.groupBoxLeft.Controls.Add(this.comboBoxLeftBack);
            this.groupBoxLeft.Controls.Add(this.comboBoxLeftMid);
            this.groupBoxLeft.Controls.Add(this.comboBoxLeftUp);
            this.groupBoxLeft.Controls.Add(this.pictureBoxLeft);
            resources.ApplyResources(this.groupBoxLeft, "groupBoxLeft");
            this.groupBoxLeft.Name = "groupBoxLeft";
            this.groupBoxLeft.TabStop = false;
            // 
            // comboBoxLeft
            // 
            this.comboBoxLeft.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxLeft, "comboBoxLeft");
            this.comboBoxLeft.Name = "comboBoxLeft";
            // 
            // comboBoxLeftBack
            // 
            this.comboBoxLeftBack.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxLeftBack, "comboBoxLeftBack");
            this.comboBoxLeftBack.Name = "comboBoxLeftBack";
            // 
            // comboBoxLeftMid
            // 
            this.comboBoxLeftMid.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxLeftMid, "comboBoxLeftMid");
            this.comboBoxLeftMid.Name = "comboBoxLeftMid";
            // 
            // comboBoxLeftUp
            // 
            this.comboBoxLeftUp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxLeftUp, "comboBoxLeftUp");
            this.comboBoxLeftUp.Name = "comboBoxLeftUp";
            // 
            // pictureBoxLeft
            // 
            resources.ApplyResources(this.pictureBoxLeft, "pictureBoxLeft");
            this.pictureBoxLeft.Name = "pictureBoxLeft";
            this.pictureBoxLeft.TabStop = false;
            // 
            // phxAdminPriviledges1
            // 
            resources.ApplyResources(this.phxAdminPriviledges1, "phxAdminPriviledges1");
            this.phxAdminPriviledges1.Name = "phxAdminPriviledges1";
            // 
            // PropCfgButtons_Phx
            // 
            this.Name = "PropCfgButtons_Phx";
            this.panelCfgControls.ResumeLayout(false);
            this.groupBoxBase.ResumeLayout(false);
            this.groupBoxSettings.ResumeLayout(false);
            this.panelButtonSettings.ResumeLayout(false);
            this.groupBoxRight.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRight)).EndInit();
            this.groupBoxLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLeft)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #endregion
        #region methods

        protected override void Init()
        {
            base.Init();

            // Fails early with a WrongDevice exception if the main node does not identify as the
            // Phoenix master control; the admin control is only initialised after this check
            // passes.
            MTBConfigIOPhoenix io = new MTBConfigIOPhoenix(m_port, m_procID);
            string FirmwareVersion;
            io.GetFirmwareVersion(PhxNode.Main, out FirmwareVersion);
            if (FirmwareVersion != "PHX_MasterControl")
                throw new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    MTBConfigResource.GetResString("Exception.WrongDevice"), "Phoenix"));

            phxAdminPriviledges1.Init(m_port, m_procID);
        }

        protected override void ReadSettings()
        {
            base.ReadSettings();

            MTBConfigIOPhoenix io = new MTBConfigIOPhoenix(m_port, m_procID);
            io.CheckConnection(PhxNode.Main);

            // Shared by all four selection loops below, so each node is read from the device only
            // once.
            PhxNodeInfoCache infoCache = new PhxNodeInfoCache(io);

            // available user button functions
            comboBoxLeft.Items.Clear();
            comboBoxRight.Items.Clear();
            try
            {
                // Entries come in consecutive pairs from index 16: i = 0 reads 16 and 17, i = 2
                // reads 18 and 19. The loop has no end marker and stops when a read throws; the
                // empty catch keeps the items added up to that point.
                for (int i = 0; i < 255; i += 2)
                {
                    string id1 = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.BtnSelLoadWork, (byte)(16 + i));
                    string id2 = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.BtnSelLoadWork, (byte)(17 + i));
                    // A pair is skipped only when both ids are enum members and at least one of
                    // their nodes is not Motorized; pairs with an id unknown to the enum are
                    // always added.
                    if (Enum.IsDefined(typeof(KeyFunctionDevice), id1) && Enum.IsDefined(typeof(KeyFunctionDevice), id2)
                        && (
                        infoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id1)) != Can29Motorization.Motorized
                        || infoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id2)) != Can29Motorization.Motorized
                        ))
                        continue;
                    ButtonFunction f = new ButtonFunction(id1, id2);
                    comboBoxLeft.Items.Add(f);
                    comboBoxRight.Items.Add(f);
                }
            }
            catch (Exception) { }

            comboBoxLeftBack.Items.Clear();
            comboBoxRightBack.Items.Clear();
            try
            {
                for (int i = 0; i < 255; i += 2)
                {
                    string id1 = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.BtnSelRear, (byte)(16 + i));
                    string id2 = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.BtnSelRear, (byte)(17 + i));
                    if (Enum.IsDefined(typeof(KeyFunctionDevice), id1) && Enum.IsDefined(typeof(KeyFunctionDevice), id2)
                        && (
                        infoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id1)) != Can29Motorization.Motorized
                        || infoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id2)) != Can29Motorization.Motorized
                        ))
                        continue;

                    ButtonFunction f = new ButtonFunction(id1, id2);
                    comboBoxLeftBack.Items.Add(f);
                    comboBoxRightBack.Items.Add(f);
                }
            }
            catch (Exception) { }

            comboBoxLeftMid.Items.Clear();
            comboBoxRightMid.Items.Clear();
            try
            {
                // Center entries hold one id each, so this loop steps by 1 and builds single-id
                // functions.
                for (int i = 0; i < 255; i++)
                {
                    string id1 = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.BtnSelCenter, (byte)(16 + i));
                    if (Enum.IsDefined(typeof(KeyFunctionDevice), id1) && (infoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id1)) != Can29Motorization.Motorized))
                        continue;
                    ButtonFunction f = new ButtonFunction(id1);
                    comboBoxLeftMid.Items.Add(f);
                    comboBoxRightMid.Items.Add(f);
                }
            }
            catch (Exception) { }

            comboBoxLeftUp.Items.Clear();
            comboBoxRightUp.Items.Clear();
            try
            {
                for (int i = 0; i < 255; i += 2)
                {
                    string id1 = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.BtnSelUpper, (byte)(16 + i));
                    string id2 = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.BtnSelUpper, (byte)(17 + i));
                    if (Enum.IsDefined(typeof(KeyFunctionDevice), id1) && Enum.IsDefined(typeof(KeyFunctionDevice), id2)
                        && (
                        infoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id1)) != Can29Motorization.Motorized
                        || infoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id2)) != Can29Motorization.Motorized
                        ))
                        continue;
                    ButtonFunction f = new ButtonFunction(id1, id2);
                    comboBoxLeftUp.Items.Add(f);
                    comboBoxRightUp.Items.Add(f);
                }
            }
            catch (Exception) { }

            // read actual user settings from panel
            ButtonSettingsDefault.Checked = io.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 80) == 0;
            // Setting Checked fires CheckedChanged on the user radio button, which already runs
            // OnButtonSettingChanged once before the explicit call below.
            ButtonSettingsUser.Checked = !ButtonSettingsDefault.Checked;

            // read actual button setting from descriptor
            OnButtonSettingChanged(null, null);
        }

        // read actual key setting from panel 
        private void ReadActualButtons(MTBConfigIOPhoenix io, PhxDescriptorID id)
        {
            // Second numbers are passed as stored per button: LeftBack reads 26 then 25.
            // SaveSettings uses the same pairs, so Id1 and Id2 go back to the entries they were
            // read from.
            ReadActualButton(io, id, comboBoxLeft,      21, 22);
            ReadActualButton(io, id, comboBoxRight,     23, 24);
            ReadActualButton(io, id, comboBoxLeftBack,  26, 25);
            ReadActualButton(io, id, comboBoxLeftMid,   27);
            ReadActualButton(io, id, comboBoxLeftUp,    29, 28);
            ReadActualButton(io, id, comboBoxRightUp,   30, 31);
            ReadActualButton(io, id, comboBoxRightMid,  32);
            ReadActualButton(io, id, comboBoxRightBack, 33, 34);
        }

        private void ReadActualButton(MTBConfigIOPhoenix io, PhxDescriptorID id, ComboBox c, byte entryNumber1, byte entryNumber2)
        {
            string key1;
            string key2;
            // BtnDefault is read with a raw ReadString, with entryNumber - 16 as the last subindex
            // byte; example: entry 21 becomes subindex 5. Other descriptors go through
            // ReadTextDescriptorEntry with the entry number unchanged.
            if (id == PhxDescriptorID.BtnDefault)
            {
                // we have (as of v1.1.0.041) a bug in the descriptor: BtnDefault starts at index 16 instead of 0
                // so we read directly from CAN!
                byte[] subIndex = MTBTool.ConvertCan29Data(new object[] { (byte)0x00, (byte)0x00, (byte)(entryNumber1 - 16) });
                key1 = io.ReadString(PhxNode.Main, 24, 160, 130, subIndex, 500, 1, -1);
                subIndex = MTBTool.ConvertCan29Data(new object[] { (byte)0x00, (byte)0x00, (byte)(entryNumber2 - 16) });
                key2 = io.ReadString(PhxNode.Main, 24, 160, 130, subIndex, 500, 1, -1);
            }
            else
            {
                key1 = io.ReadTextDescriptorEntry(PhxNode.Main, id, entryNumber1);
                key2 = io.ReadTextDescriptorEntry(PhxNode.Main, id, entryNumber2);
            }

            ButtonFunction bf = new ButtonFunction(key1, key2);
            // Matches by display name, not by ids, so an assignment whose ids differ but share the
            // resource name selects the existing item.
            int index = c.FindStringExact(bf.ToString());
            if (index >= 0)
                c.SelectedIndex = index;
            else
            {
                // An assignment missing from the list, for example one filtered out as not
                // motorized, is added so that it can still be shown as selected.
                index = c.Items.Add(bf);
                c.SelectedIndex = index;
            }
        }

        private void ReadActualButton(MTBConfigIOPhoenix io, PhxDescriptorID id, ComboBox c, byte entryNumber1)
        {
            string key1;
            if (id == PhxDescriptorID.BtnDefault)
            {
                // we have (as of v1.1.0.041) a bug in the descriptor: BtnDefault starts at index 16 instead of 0
                // so we read directly from CAN!
                byte[] subIndex = MTBTool.ConvertCan29Data(new object[] { (byte)0x00, (byte)0x00, (byte)(entryNumber1 - 16) });
                key1 = io.ReadString(PhxNode.Main, 24, 160, 130, subIndex, 500, 1, -1);
            }
            else
            {
                key1 = io.ReadTextDescriptorEntry(PhxNode.Main, id, entryNumber1);
            }

            ButtonFunction bf = new ButtonFunction(key1);
            int index = c.FindStringExact(bf.ToString());
            if (index >= 0)
                c.SelectedIndex = index;
            else
            {
                index = c.Items.Add(bf);
                c.SelectedIndex = index;
            }

        }

        protected override void SaveSettings()
        {
            base.SaveSettings();

            MTBConfigIOPhoenix io = new MTBConfigIOPhoenix(m_port, m_procID);
            io.CheckConnection(PhxNode.Main);

            // On any failure the descriptor is unlocked here and the exception rethrown; the
            // success path ends with UpdateDescriptor and calls no UnlockDescriptor here.
            io.LockDescriptor(PhxNode.Main);
            try
            {
                // button settings
                if (ButtonSettingsDefault.Checked)
                    io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 80, Can29DescriptorEntryDataFormat.UByte, (byte)0x00);
                else
                    io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 80, Can29DescriptorEntryDataFormat.UByte, (byte)0x01);

                // The per-button entries are written only when the panel is enabled, which
                // requires user mode and admin rights; otherwise only the flag is written.
                if (panelButtonSettings.Enabled)
                {
                    WriteActualButton(io,comboBoxLeft,21,22);
                    WriteActualButton(io,comboBoxRight,23,24);
                    WriteActualButton(io,comboBoxLeftBack,26,25);
                    // Center functions have an empty Id2, so WriteActualButton skips the second
                    // write and the 0 is never used.
                    WriteActualButton(io,comboBoxLeftMid,27,0);
                    WriteActualButton(io,comboBoxLeftUp,29,28);
                    WriteActualButton(io,comboBoxRightUp,30,31);
                    WriteActualButton(io,comboBoxRightMid,32,0);
                    WriteActualButton(io,comboBoxRightBack,33,34);
                }
                
                io.UpdateDescriptor(PhxNode.Main);
            }
            catch (Exception)
            {
                io.UnlockDescriptor(PhxNode.Main);
                throw;
            }
        }

        /// <summary>
        /// Always writes into BtnUser1, whichever descriptor the selection was read from; Id2 is
        /// written only if non-empty.
        /// </summary>
        private void WriteActualButton(MTBConfigIOPhoenix io, ComboBox c, byte entryNumber1, byte entryNumber2)
        {
            ButtonFunction f = (ButtonFunction)c.SelectedItem;
            io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.BtnUser1, entryNumber1, Can29DescriptorEntryDataFormat.Text, f.Id1);
            if (f.Id2.Length > 0)
                io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.BtnUser1, entryNumber2, Can29DescriptorEntryDataFormat.Text, f.Id2);            
        }
        #endregion

        /// <summary>
        /// Runs from ReadSettings with null arguments and from CheckedChanged of the user radio
        /// button. Since auto-check radio buttons in one group box switch each other, checking
        /// Default also triggers it through the user button.
        /// </summary>
        private void OnButtonSettingChanged(object sender, EventArgs e)
        {
            MTBConfigIOPhoenix io = new MTBConfigIOPhoenix(m_port, m_procID);
            io.CheckConnection(PhxNode.Main);

            if (ButtonSettingsDefault.Checked)
            {
                // Default assignments are shown read-only.
                panelButtonSettings.Enabled = false;
                ReadActualButtons(io, PhxDescriptorID.BtnDefault);
            }
            else
            {
                // In user mode the panel is not enabled here; enabling is left to the admin
                // handler, which requires admin rights and the user option.
                phxAdminPriviledges1.UpdateState();
                ReadActualButtons(io, PhxDescriptorID.BtnUser1);
            }
        }

        private void phxAdminPriviledges1_AdminPriviledgesChangedEvent(bool hasAdminPriviledges)
        {
            // Both conditions are needed: in default mode the panel stays disabled even for an
            // admin.
            panelButtonSettings.Enabled = hasAdminPriviledges && ButtonSettingsUser.Checked;
        }
    }
}
