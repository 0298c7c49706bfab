/*
 * Reads and writes the automatic-function settings of a device reached through a port and process
 * id: light manager mode, constant colour temperature, contrast manager, dazzle protection, oil
 * stop and a BioMed/Mat stand mode. Init stores the firmware version, rejects any device whose
 * physical name is not "PHX_MasterControl", and shows or hides controls by whether that version
 * exceeds 0.806. ReadSettings and SaveSettings use the stored version to pick the light manager
 * encoding, and each creates its own MTBConfigIOPhoenix. The stand-mode panel is enabled only
 * while the admin-privileges control reports privileges, and a changed stand mode triggers the
 * reset message after saving.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{

public class PropCfgAutoFunctions_Phx : PropCfg
{
	private System.Windows.Forms.CheckBox checkBox_DazzleProtection;
	private System.Windows.Forms.CheckBox checkBox_OilStopp;
	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.GroupBox groupBoxLightManager;
	private System.Windows.Forms.RadioButton radioButtonLMOff;
	private System.Windows.Forms.CheckBox checkBoxLMConstColorTemperature;
	private System.Windows.Forms.RadioButton radioButtonLMOn;
	private System.Windows.Forms.CheckBox checkBoxContrastMgrAuto;
	private PhxAdminPriviledges phxAdminPriviledges1;
	private System.ComponentModel.IContainer components = null;
    private RadioButton radioButtonLMClassic;
    /// <summary>
    /// Set by Init; until then it is 0, so ReadSettings and SaveSettings take the pre-0.807 paths.
    /// </summary>
    protected double m_firmwareVersion = 0;
    /// <summary>
    /// Stand mode last read from Root entry 22: 1 checks BioMed, 2 checks Mat, and any other value
    /// checks neither. SaveSettings compares against it to decide whether a reset message is
    /// needed.
    /// </summary>
    protected UInt16 m_BioMedMat = 0;
    private Panel panelStandVersion;
    private GroupBox groupBoxBioMat;
    private RadioButton radioButton_BioMed;
    private RadioButton radioButtonMat;
    /// <summary>
    /// Set by SaveSettings when the stand mode changes and cleared by each ReadSettings.
    /// </summary>
    protected bool m_ResetNecessary = false;

    public PropCfgAutoFunctions_Phx()
    {
        // Dieser Aufruf ist für den Windows Form-Designer erforderlich.
        InitializeComponent();

        // Routes privilege changes to enabling the stand panel; Dispose removes this handler.
        phxAdminPriviledges1.AdminPriviledgesChangedEvent += new AdminPriviledgesChangedHandler(phxAdminPriviledges1_AdminPriviledgesChangedEvent);
	}
    
	public PropCfgAutoFunctions_Phx(System.Windows.Forms.TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
		: base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
	{
		// Dieser Aufruf ist für den Windows Form-Designer erforderlich.
		InitializeComponent();

        phxAdminPriviledges1.AdminPriviledgesChangedEvent += new AdminPriviledgesChangedHandler(phxAdminPriviledges1_AdminPriviledgesChangedEvent);
	}

	/// <summary> 
	/// Verwendete Ressourcen bereinigen.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
        // Removing via a new delegate instance works because delegates compare equal by target and
        // method.
        phxAdminPriviledges1.AdminPriviledgesChangedEvent -= new AdminPriviledgesChangedHandler(phxAdminPriviledges1_AdminPriviledgesChangedEvent);
		base.Dispose( disposing );
	}
	#region Vom Windows Form-Designer generierter Code
	/// <summary> 
	/// Erforderliche Methode für die Designerunterstützung. 
	/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
	/// </summary>
	private void InitializeComponent()
	{
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropCfgAutoFunctions_Phx));
        this.checkBox_DazzleProtection = new System.Windows.Forms.CheckBox();
        this.checkBox_OilStopp = new System.Windows.Forms.CheckBox();
        this.label1 = new System.Windows.Forms.Label();
        this.groupBoxLightManager = new System.Windows.Forms.GroupBox();
        this.radioButtonLMClassic = new System.Windows.Forms.RadioButton();
        this.checkBoxLMConstColorTemperature = new System.Windows.Forms.CheckBox();
        this.radioButtonLMOn = new System.Windows.Forms.RadioButton();
        this.radioButtonLMOff = new System.Windows.Forms.RadioButton();
        this.checkBoxContrastMgrAuto = new System.Windows.Forms.CheckBox();
        this.phxAdminPriviledges1 = new ZENLELIO.MTB.Config.PhxAdminPriviledges();
        this.panelStandVersion = new System.Windows.Forms.Panel();
        this.groupBoxBioMat = new System.Windows.Forms.GroupBox();
        this.radioButton_BioMed = new System.Windows.Forms.RadioButton();
        this.radioButtonMat = new System.Windows.Forms.RadioButton();
        this.panelCfgControls.SuspendLayout();
        this.groupBoxBase.SuspendLayout();
        this.groupBoxLightManager.SuspendLayout();
        this.panelStandVersion.SuspendLayout();
        this.groupBoxBioMat.SuspendLayout();
        this.SuspendLayout();
        // 
        // panelCfgControls
        // 
        this.panelCfgControls.Controls.Add(this.label1);
        this.panelCfgControls.Controls.Add(this.phxAdminPriviledges1);
        this.panelCfgControls.Controls.Add(this.checkBoxContrastMgrAuto);
        this.panelCfgControls.Controls.Add(this.groupBoxLightManager);
        this.panelCfgControls.Controls.Add(this.checkBox_OilStopp);
        this.panelCfgControls.Controls.Add(this.checkBox_DazzleProtection);
        this.panelCfgControls.Controls.Add(this.panelStandVersion);

        // 
        // checkBox_DazzleProtection
        // 
        resources.ApplyResources(this.checkBox_DazzleProtection, "checkBox_DazzleProtection");
        this.checkBox_DazzleProtection.Name = "checkBox_DazzleProtection";
        // 
        // checkBox_OilStopp
        // 
        resources.ApplyResources(this.checkBox_OilStopp, "checkBox_OilStopp");
        this.checkBox_OilStopp.Name = "checkBox_OilStopp";
        // 
        // label1
        // 
        resources.ApplyResources(this.label1, "label1");
        this.label1.Name = "label1";
        // 
        // groupBoxLightManager
        // 
        this.groupBoxLightManager.Controls.Add(this.radioButtonLMClassic);
        this.groupBoxLightManager.Controls.Add(this.checkBoxLMConstColorTemperature);
        this.groupBoxLightManager.Controls.Add(this.radioButtonLMOn);
        this.groupBoxLightManager.Controls.Add(this.radioButtonLMOff);
        this.groupBoxLightManager.FlatStyle = System.Windows.Forms.FlatStyle.System;
        resources.ApplyResources(this.groupBoxLightManager, "groupBoxLightManager");
        this.groupBoxLightManager.Name = "groupBoxLightManager";
        this.groupBoxLightManager.TabStop = false;
        // 
        // radioButtonLMClassic
        // 
        resources.ApplyResources(this.radioButtonLMClassic, "radioButtonLMClassic");
        this.radioButtonLMClassic.Name = "radioButtonLMClassic";
        // 
        // checkBoxLMConstColorTemperature
        // 
        resources.ApplyResources(this.checkBoxLMConstColorTemperature, "checkBoxLMConstColorTemperature");
        this.checkBoxLMConstColorTemperature.Name = "checkBoxLMConstColorTemperature";
        // 
        // radioButtonLMOn
        // 
        resources.ApplyResources(this.radioButtonLMOn, "radioButtonLMOn");
        this.radioButtonLMOn.Name = "radioButtonLMOn";
        // 
        // radioButtonLMOff
        // 
        resources.ApplyResources(this.radioButtonLMOff, "radioButtonLMOff");
        this.radioButtonLMOff.Name = "radioButtonLMOff";
        this.radioButtonLMOff.CheckedChanged += new System.EventHandler(this.radioButtonLMOff_CheckedChanged);
        // 
        // checkBoxContrastMgrAuto
        // 
        resources.ApplyResources(this.checkBoxContrastMgrAuto, "checkBoxContrastMgrAuto");
        this.checkBoxContrastMgrAuto.Name = "checkBoxContrastMgrAuto";
        // 
        // phxAdminPriviledges1
        // 
        resources.ApplyResources(this.phxAdminPriviledges1, "phxAdminPriviledges1");
        this.phxAdminPriviledges1.Name = "phxAdminPriviledges1";
        // 
        // panelStandVersion
        // 
        this.panelStandVersion.Controls.Add(this.groupBoxBioMat);
        resources.ApplyResources(this.panelStandVersion, "panelStandVersion");
        this.panelStandVersion.Name = "panelStandVersion";
        // 
        // groupBoxBioMat
        // 
        this.groupBoxBioMat.Controls.Add(this.radioButton_BioMed);
        this.groupBoxBioMat.Controls.Add(this.radioButtonMat);
        this.groupBoxBioMat.FlatStyle = System.Windows.Forms.FlatStyle.System;
        resources.ApplyResources(this.groupBoxBioMat, "groupBoxBioMat");
        this.groupBoxBioMat.Name = "groupBoxBioMat";
        this.groupBoxBioMat.TabStop = false;
        // 
        // radioButton_BioMed
        // 
        resources.ApplyResources(this.radioButton_BioMed, "radioButton_BioMed");
        this.radioButton_BioMed.Name = "radioButton_BioMed";
        // 
        // radioButtonMat
        // 
        resources.ApplyResources(this.radioButtonMat, "radioButtonMat");
        this.radioButtonMat.Name = "radioButtonMat";
        // 
        // PropCfgAutoFunctions_Phx
        // 
        this.Name = "PropCfgAutoFunctions_Phx";
        this.panelCfgControls.ResumeLayout(false);
        this.groupBoxBase.ResumeLayout(false);
        this.groupBoxLightManager.ResumeLayout(false);
        this.panelStandVersion.ResumeLayout(false);
        this.groupBoxBioMat.ResumeLayout(false);
        this.ResumeLayout(false);

	}

    #endregion


    protected override void Init()
    {
        base.Init();
        MTBConfigIOPhoenix mtbConfigIo = new MTBConfigIOPhoenix(m_port, m_procID);
        string physicalName;
        // The out parameter receives the physical name of the main node, which is checked next.
        m_firmwareVersion = mtbConfigIo.GetFirmwareVersion(PhxNode.Main, out physicalName);
        if (physicalName != "PHX_MasterControl")
        {
            // The resource message is formatted with the model name; when this throws, the
            // privileges control is never initialised.
            throw new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), new object[] { "Axio Imager.Z1/M1" }));
        }
        phxAdminPriviledges1.Init(m_port, m_procID);

        // Visibility depends on two thresholds, e.g. version 0.806 shows only the constant colour
        // temperature box, while 0.807 shows the classic option, stand panel, privileges control
        // and label and hides that box.
        radioButtonLMClassic.Visible = m_firmwareVersion > 0.806;
        checkBoxLMConstColorTemperature.Visible = m_firmwareVersion < 0.807;
        panelStandVersion.Visible = m_firmwareVersion > 0.806;
        phxAdminPriviledges1.Visible = m_firmwareVersion > 0.806;
        label1.Visible = m_firmwareVersion > 0.806;
        if (m_firmwareVersion > 0.806)
        {
            // On newer firmware, stored value 1 is labelled Smart.
            radioButtonLMOn.Text = "Smart";
        }
    }

    protected override void ReadSettings()
    {
        base.ReadSettings();
        MTBConfigIOPhoenix mtbConfigIo = new MTBConfigIOPhoenix(m_port, m_procID);
        mtbConfigIo.CheckConnection(PhxNode.Main);
        // Older firmware treats entry 32 as on/off, with any nonzero value meaning on. Newer
        // firmware stores 0 off, 1 on, 2 classic, and any other value leaves all three unchecked.
        if (m_firmwareVersion < 0.807)
        {
            bool lmEnabled = mtbConfigIo.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.LightManager, 32) != 0;
            radioButtonLMOff.Checked = !lmEnabled;
            radioButtonLMOn.Checked = lmEnabled;
        }
        else
        {
            byte b = mtbConfigIo.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.LightManager, 32);
            radioButtonLMOff.Checked = b == 0;
            radioButtonLMOn.Checked = b == 1;
            radioButtonLMClassic.Checked = b == 2;
        }
        // LightManager entries 33, 18 and 17 and Focus entry 50 are flags where nonzero means
        // checked.
        checkBoxLMConstColorTemperature.Checked = mtbConfigIo.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.LightManager, 33) != 0;
        checkBoxContrastMgrAuto.Checked = mtbConfigIo.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.LightManager, 18) != 0;
        checkBox_DazzleProtection.Checked = mtbConfigIo.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.LightManager, 17) != 0;
        checkBox_OilStopp.Checked = mtbConfigIo.ReadByteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Focus, 50) != 0;
        if (m_firmwareVersion > 0.806)
        {
            // BioMed/Mat-Mode
            m_BioMedMat = mtbConfigIo.ReadUShortDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 22);
            radioButtonMat.Checked = m_BioMedMat == 2;
            radioButton_BioMed.Checked = m_BioMedMat == 1;
            // Applies the current privilege state to the stand panel directly, without waiting for
            // a change event.
            phxAdminPriviledges1_AdminPriviledgesChangedEvent(phxAdminPriviledges1.HasAdminPriviledges());
        }
        // Cleared here so that only a stand-mode change in a later save shows the reset message.
        m_ResetNecessary = false;
    }

    protected override void SaveSettings()
    {
        base.SaveSettings();
        MTBConfigIOPhoenix mtbConfigIo = new MTBConfigIOPhoenix(m_port, m_procID);
        mtbConfigIo.CheckConnection(PhxNode.Main);
        // Writes go to a locked descriptor and are applied by UpdateDescriptor; if any step
        // throws, the lock is released and the exception rethrown.
        mtbConfigIo.LockDescriptor(PhxNode.Main);
        try
        {
            byte byteValue = 0;
            if (m_firmwareVersion < 0.807)
            {
                // Old encoding: On gives 1, anything else 0.
                byteValue = radioButtonLMOn.Checked ? (byte)1 : (byte)0;
            }
            else
            {
                // New encoding: On gives 1, Classic 2, and Off or no selection keeps 0.
                if (radioButtonLMOn.Checked)
                {
                    byteValue = 1;
                }
                else if (radioButtonLMClassic.Checked)
                {
                    byteValue = 2;
                }
            }
            mtbConfigIo.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.LightManager, 32, Can29DescriptorEntryDataFormat.UByte, byteValue);
            byteValue = (checkBoxLMConstColorTemperature.Checked ? (byte)1 : (byte)0);
            mtbConfigIo.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.LightManager, 33, Can29DescriptorEntryDataFormat.UByte, byteValue);
            byteValue = (checkBoxContrastMgrAuto.Checked ? (byte)1 : (byte)0);
            mtbConfigIo.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.LightManager, 18, Can29DescriptorEntryDataFormat.UByte, byteValue);
            byteValue = (checkBox_DazzleProtection.Checked ? (byte)1 : (byte)0);
            mtbConfigIo.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.LightManager, 17, Can29DescriptorEntryDataFormat.UByte, byteValue);
            byteValue = (checkBox_OilStopp.Checked ? (byte)1 : (byte)0);
            mtbConfigIo.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Focus, 50, Can29DescriptorEntryDataFormat.UByte, byteValue);
            // Entry 22 is written only on newer firmware and only while the panel is enabled, that
            // is, with admin privileges; otherwise the stored mode stays unchanged.
            if (m_firmwareVersion > 0.806 && panelStandVersion.Enabled)
            {
                // Mat, or neither button, writes 2; e.g. a read value of 1 with Mat now checked
                // gives 2, which differs and sets the reset flag.
                ushort ushortValue = radioButton_BioMed.Checked ? (ushort)1 : (ushort)2;
                if(m_BioMedMat != ushortValue)
                {
                    // reset after desciptor update
                    m_ResetNecessary = true;
                }
                mtbConfigIo.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 22, Can29DescriptorEntryDataFormat.UShort, ushortValue);
            }
            mtbConfigIo.UpdateDescriptor(PhxNode.Main);
            if (m_ResetNecessary)
            {
                // Shown only after UpdateDescriptor returned without throwing.
                MessageBox.Show(MTBConfigResource.GetResString("PropCfg.ResetMicroscope"), PropertyPageName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        catch (Exception)
        {
            mtbConfigIo.UnlockDescriptor(PhxNode.Main);
            throw;
        }
    }
    private void radioButtonLMOff_CheckedChanged(object sender, EventArgs e)
    {
        // Constant colour temperature is editable only while the light manager is not off.
        checkBoxLMConstColorTemperature.Enabled = !radioButtonLMOff.Checked;
    }

    private void phxAdminPriviledges1_AdminPriviledgesChangedEvent(bool hasAdminPriviledges)
    {
        // Invoked both by the privileges event and directly from ReadSettings.
        panelStandVersion.Enabled = hasAdminPriviledges;
    }
}
}
