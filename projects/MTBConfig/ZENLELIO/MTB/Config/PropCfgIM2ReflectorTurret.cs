/*
 * A property page that configures the positions of a reflector turret, each through its own
 * UCReflectorSettings control. Init takes the number of positions from the child nodes of the
 * configuration tree node, reads the firmware version over MTBConfigIOPhoenix, and rejects any
 * device whose identifier is not one of the two accepted master-control strings. ReadSettings
 * probes for an optional Colibri and mirror mount, then has each configured position read its own
 * settings, and hides the rest. SaveSettings has each position write its settings inside a lock on
 * the main node's descriptor and then commits the descriptor. m_NumReflPos is set only in Init, so
 * until Init has run the count is zero: ReadSettings then reads nothing and hides all ten
 * controls, and SaveSettings writes nothing.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;
using ZENLELIO.MTB.Config;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Properties page for the reflector turret of an Axio Imager.Z2/M2/Z2 Vario.
    /// </summary>
    public class PropCfgIM2ReflectorTurret : PropCfg
    {
        /// <summary>
        /// The firmware version of the reflector turret.
        /// </summary>
        private double m_firmwareVersion = 0.0;

        /// <summary>
        /// The number of reflector positions.
        /// </summary>
        private int m_NumReflPos = 0;

        /// <summary>
        /// The reflector settings for each reflecor positions.
        /// </summary>
        private UCReflectorSettings[] m_Refl = null;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PropCfgIM2ReflectorTurret"/> class.
        /// </summary>
        public PropCfgIM2ReflectorTurret()
        {
            InitializeComponent();
            // Index i holds the control whose ReflectorPosition is i + 1. The loops in
            // ReadSettings and SaveSettings depend on this order.
            m_Refl = new UCReflectorSettings[] {ucReflectorSettings1, 
                                                ucReflectorSettings2,
                                                ucReflectorSettings3,
                                                ucReflectorSettings4,
                                                ucReflectorSettings5,
                                                ucReflectorSettings6,
                                                ucReflectorSettings7,
                                                ucReflectorSettings8,
                                                ucReflectorSettings9,
                                                ucReflectorSettings10 };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropCfgIM2ReflectorTurret"/> class.
        /// </summary>
        /// <param name="configTreeNode">The <see cref="T:System.Windows.Forms.TreeNode"/>.</param>
        /// <param name="configurationXmlNode">The <see cref="T:System.Xml.XMLNode"/> of the configuration to be displayed.</param>
        /// <param name="componentsXmlNode">The <see cref="T:System.Xml.XMLNode"/> of the components.</param>
        /// <param name="userComponentsXmlNode">The <see cref="T:System.Xml.XMLNode"/> of the components changed by the user.</param>
        /// <param name="MTBConfiguration">The <see cref="IMTBConfiguration"/> the current instance belongs to.</param>
        public PropCfgIM2ReflectorTurret(TreeNode configTreeNode, 
                                         XmlNode configurationXmlNode, 
                                         XPathNavigator componentsXmlNode,
                                         XmlNode userComponentsXmlNode,
                                         IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
            // The array is built after InitializeComponent because the ucReflectorSettings fields
            // are null until the designer code creates them.
            m_Refl = new UCReflectorSettings[] {ucReflectorSettings1, 
                                                ucReflectorSettings2,
                                                ucReflectorSettings3,
                                                ucReflectorSettings4,
                                                ucReflectorSettings5,
                                                ucReflectorSettings6,
                                                ucReflectorSettings7,
                                                ucReflectorSettings8,
                                                ucReflectorSettings9,
                                                ucReflectorSettings10 };

        }
        
        /// <summary>
        /// Initializes the control.
        /// </summary>
        protected override void Init()
        {
            base.Init();

            // Each child node counts as one reflector position. For example, six children show
            // positions 1 to 6 and hide controls 7 to 10.
            m_NumReflPos = configTreeNode.Nodes.Count;

            // read firmware version and check the device
            MTBConfigIOPhoenix io = new MTBConfigIOPhoenix(m_port, m_procID);
            string reflectorSWVersion = "";
            // The out string identifies the controller that answered on the main node. The number
            // returned is kept in m_firmwareVersion.
            m_firmwareVersion = io.GetFirmwareVersion(PhxNode.Main, out reflectorSWVersion);
            // Only the two listed identifiers pass. Any other identifier aborts Init with a
            // localized message that names the supported stands.
            if ((reflectorSWVersion != "IM2_MasterControl") && (reflectorSWVersion != "IVZ_MasterControl"))
                throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "Axio Imager.Z2/M2/Z2 Vario"));
        }

        /// <summary>
        /// Reads the settings from the stand microscope.
        /// </summary>
        protected override void ReadSettings()
        {
            base.ReadSettings();

            MTBConfigIOPhoenix io = new MTBConfigIOPhoenix(m_port, m_procID);

            // The connection to the main node is confirmed before any probe, so a stand that does
            // not answer fails here rather than inside the swallowed probes.
            io.CheckConnection(PhxNode.Main);

            // is there a connection to the Colibri?
            bool colibriAvailable = false;
            bool colibriMCDetected = false;
            // Any failure is swallowed. If the first read throws, both flags stay false. If only
            // the second throws, colibriAvailable can be true while colibriMCDetected stays false.
            try
            {
                colibriAvailable = 0x50 == io.ReadByte(PhxNode.Colibri, 24, 1, 1, null, 500, 0, 1);
                colibriMCDetected = "ALB_Control" == io.ReadString(PhxNode.Colibri, 24, 2, 9, null, 500, 0, -1);
            }
            catch (Exception) { }
            // The label is greyed out unless the Colibri byte matched.
            labelColibri.Enabled = colibriAvailable;

            // is a mirror mount available?
            bool mirrormountAvailable = false;
            try
            {
                byte[] attribute = new byte[] { 50 };
                // The mirror mount needs two checks to pass: this byte must match, and then the
                // light-manager descriptor entry must match. A mismatch or an exception at either
                // step leaves the flag false.
                mirrormountAvailable = 0x03 == io.ReadByte(PhxNode.Main, 24, 160, 254, attribute, 500, 1, 2);
                if (mirrormountAvailable)
                {
                    mirrormountAvailable = 0x02 == io.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.LightManager, 46);
                }
            }
            catch (Exception) { }
            labelMirror.Enabled = mirrormountAvailable;

            // Each configured position is shown and fills itself from the device using the shared
            // io and both detection results.
            for (int i = 0; i < m_NumReflPos; i++)
            {
                m_Refl[i].Show();
                m_Refl[i].ReadSettings(colibriAvailable, mirrormountAvailable, io, colibriMCDetected);
            }
            // Controls beyond the configured count, up to the tenth, stay hidden.
            for (int i = m_NumReflPos; i < 10; i++)
            {
                m_Refl[i].Hide();
            }
        }

        /// <summary>
        /// Saves the settings to the stand microscope.
        /// </summary>
        protected override void SaveSettings()
        {
            base.SaveSettings();

            MTBConfigIOPhoenix io = new MTBConfigIOPhoenix(m_port, m_procID);

            io.CheckConnection(PhxNode.Main);

            // Every position writes into the locked descriptor, and UpdateDescriptor commits them
            // together. UnlockDescriptor is called only on the failure path, before the exception
            // is rethrown.
            io.LockDescriptor(PhxNode.Main);
            try
            {
                for (int i = 0; i < m_NumReflPos; i++)
                {
                    m_Refl[i].SaveSettings(io);
                }
                io.UpdateDescriptor(PhxNode.Main);
            }
            catch (Exception) { io.UnlockDescriptor(PhxNode.Main); throw; }
        }
        
        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control"/> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer container owns the child components and disposes them only on an
            // explicit Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropCfgIM2ReflectorTurret));
            this.groupBoxSettings = new System.Windows.Forms.GroupBox();
            this.ucReflectorSettings6 = new ZENLELIO.MTB.Config.UCReflectorSettings();
            this.ucReflectorSettings7 = new ZENLELIO.MTB.Config.UCReflectorSettings();
            this.ucReflectorSettings8 = new ZENLELIO.MTB.Config.UCReflectorSettings();
            this.ucReflectorSettings9 = new ZENLELIO.MTB.Config.UCReflectorSettings();
            this.ucReflectorSettings10 = new ZENLELIO.MTB.Config.UCReflectorSettings();
            this.ucReflectorSettings5 = new ZENLELIO.MTB.Config.UCReflectorSettings();
            this.ucReflectorSettings4 = new ZENLELIO.MTB.Config.UCReflectorSettings();
            this.ucReflectorSettings3 = new ZENLELIO.MTB.Config.UCReflectorSettings();
            this.ucReflectorSettings2 = new ZENLELIO.MTB.Config.UCReflectorSettings();
            this.labelMirror = new System.Windows.Forms.Label();
            this.labelColibri = new System.Windows.Forms.Label();
            this.ucReflectorSettings1 = new ZENLELIO.MTB.Config.UCReflectorSettings();
            this.panelCfgControls.SuspendLayout();
            this.groupBoxBase.SuspendLayout();
            this.groupBoxSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelCfgControls
            // 
            resources.ApplyResources(this.panelCfgControls, "panelCfgControls");
            this.panelCfgControls.Controls.Add(this.groupBoxSettings);
            // 
            // groupBoxSettings
            // 
            resources.ApplyResources(this.groupBoxSettings, "groupBoxSettings");
            this.groupBoxSettings.Controls.Add(this.ucReflectorSettings6);
            this.groupBoxSettings.Controls.Add(this.ucReflectorSettings7);
            this.groupBoxSettings.Controls.Add(this.ucReflectorSettings8);
            this.groupBoxSettings.Controls.Add(this.ucReflectorSettings9);
            this.groupBoxSettings.Controls.Add(this.ucReflectorSettings10);
            this.groupBoxSettings.Controls.Add(this.ucReflectorSettings5);
            this.groupBoxSettings.Controls.Add(this.ucReflectorSettings4);
            this.groupBoxSettings.Controls.Add(this.ucReflectorSettings3);
            this.groupBoxSettings.Controls.Add(this.ucReflectorSettings2);
            this.groupBoxSettings.Controls.Add(this.labelMirror);
            this.groupBoxSettings.Controls.Add(this.labelColibri);
            this.groupBoxSettings.Controls.Add(this.ucReflectorSettings1);
            this.groupBoxSettings.Name = "groupBoxSettings";
            this.groupBoxSettings.TabStop = false;
            // 
            // ucReflectorSettings6
            // 
            resources.ApplyResources(this.ucReflectorSettings6, "ucReflectorSettings6");
            this.ucReflectorSettings6.Name = "ucReflectorSettings6";
            this.ucReflectorSettings6.ReflectorPosition = 6;
            // 
            // ucReflectorSettings7
            // 
            resources.ApplyResources(this.ucReflectorSettings7, "ucReflectorSettings7");
            this.ucReflectorSettings7.Name = "ucReflectorSettings7";
            this.ucReflectorSettings7.ReflectorPosition = 7;
            // 
            // ucReflectorSettings8
            // 
            resources.ApplyResources(this.ucReflectorSettings8, "ucReflectorSettings8");
            this.ucReflectorSettings8.Name = "ucReflectorSettings8";
            this.ucReflectorSettings8.ReflectorPosition = 8;
            // 
            // ucReflectorSettings9
            // 
            resources.ApplyResources(this.ucReflectorSettings9, "ucReflectorSettings9");
            this.ucReflectorSettings9.Name = "ucReflectorSettings9";
            this.ucReflectorSettings9.ReflectorPosition = 9;
            // 
            // ucReflectorSettings10
            // 
            resources.ApplyResources(this.ucReflectorSettings10, "ucReflectorSettings10");
            this.ucReflectorSettings10.Name = "ucReflectorSettings10";
            this.ucReflectorSettings10.ReflectorPosition = 10;
            // 
            // ucReflectorSettings5
            // 
            resources.ApplyResources(this.ucReflectorSettings5, "ucReflectorSettings5");
            this.ucReflectorSettings5.Name = "ucReflectorSettings5";
            this.ucReflectorSettings5.ReflectorPosition = 5;
            // 
            // ucReflectorSettings4
            // 
            resources.ApplyResources(this.ucReflectorSettings4, "ucReflectorSettings4");
            this.ucReflectorSettings4.Name = "ucReflectorSettings4";
            this.ucReflectorSettings4.ReflectorPosition = 4;
            // 
            // ucReflectorSettings3
            // 
            resources.ApplyResources(this.ucReflectorSettings3, "ucReflectorSettings3");
            this.ucReflectorSettings3.Name = "ucReflectorSettings3";
            this.ucReflectorSettings3.ReflectorPosition = 3;
            // 
            // ucReflectorSettings2
            // 
            resources.ApplyResources(this.ucReflectorSettings2, "ucReflectorSettings2");
            this.ucReflectorSettings2.Name = "ucReflectorSettings2";
            this.ucReflectorSettings2.ReflectorPosition = 2;
            // 
            // labelMirror
            // 
            resources.ApplyResources(this.labelMirror, "labelMirror");
            this.labelMirror.Name = "labelMirror";
            // 
            // labelColibri
            // 
            resources.ApplyResources(this.labelColibri, "labelColibri");
            this.labelColibri.Name = "labelColibri";
            // 
            // ucReflectorSettings1
            // 
            resources.ApplyResources(this.ucReflectorSettings1, "ucReflectorSettings1");
            this.ucReflectorSettings1.Name = "ucReflectorSettings1";
            this.ucReflectorSettings1.ReflectorPosition = 1;
            // 
            // PropCfgIM2ReflectorTurret
            // 
            this.Name = "PropCfgIM2ReflectorTurret";
            this.panelCfgControls.ResumeLayout(false);
            this.groupBoxBase.ResumeLayout(false);
            this.groupBoxSettings.ResumeLayout(false);
            this.groupBoxSettings.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The ucReflectorSettings fields below are the controls that m_Refl indexes.
        /// </summary>
        private GroupBox groupBoxSettings;
        private Label labelMirror;
        private Label labelColibri;
        private UCReflectorSettings ucReflectorSettings1;
        private UCReflectorSettings ucReflectorSettings6;
        private UCReflectorSettings ucReflectorSettings7;
        private UCReflectorSettings ucReflectorSettings8;
        private UCReflectorSettings ucReflectorSettings9;
        private UCReflectorSettings ucReflectorSettings10;
        private UCReflectorSettings ucReflectorSettings5;
        private UCReflectorSettings ucReflectorSettings4;
        private UCReflectorSettings ucReflectorSettings3;
        private UCReflectorSettings ucReflectorSettings2;
        #endregion
    }
}
