/*
 * A configuration page for a four-channel device reached over a CAN29 link, built on PropCfg. Init
 * checks the device's firmware identifier and then binds one parameter-set control to each of
 * channels 1 to 4 at address 0x49. ReadSettings and SaveSettings run the base step first, then
 * call each control in channel order. Each of these three methods builds its own MTBConfigIOCAN29
 * from the inherited m_port and m_procID. initFromConfig copies connection attributes from another
 * configuration node into this page's node.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	public class PropCfgPeConTempControl : PropCfg
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBoxCh1;
		private ZENLELIO.MTB.Config.UCPeconParameterSet ucPeconParameterSet1;
		private System.Windows.Forms.GroupBox groupBoxCh2;
		private ZENLELIO.MTB.Config.UCPeconParameterSet ucPeconParameterSet2;
		private System.Windows.Forms.GroupBox groupBoxCh4;
		private ZENLELIO.MTB.Config.UCPeconParameterSet ucPeconParameterSet4;
		private System.Windows.Forms.GroupBox groupBoxCh3;
		private ZENLELIO.MTB.Config.UCPeconParameterSet ucPeconParameterSet3;
		
		/// <summary>
		/// Builds only the controls; the other constructor also hands the tree node, XML nodes and
		/// configuration object to the base class.
		/// </summary>
		public PropCfgPeConTempControl()
		{
			InitializeComponent();
		}

		public PropCfgPeConTempControl(System.Windows.Forms.TreeNode configTreeNode, System.Xml.XmlNode configurationXmlNode, System.Xml.XPath.XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
			: base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
		{
			InitializeComponent();
		}

		protected override void Init()
		{
			// Base initialization runs before the device is queried through the inherited port
			// fields.
			base.Init();
			
			MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);
			
			string version;
			io.GetFirmwareVersion(0x49, out version);
			
			// Either of the two identifier spellings is accepted; any other string throws, and the
			// message names the expected identifier.
			if(version != "Pecon_DevHeater" && version != "PeCon_DevHeater")
			{
				throw new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "PeCon_DevHeater"));
			}
			
			// All four controls share one io object and the same address; only the channel number
			// (1 to 4) differs, matching the group box each control sits in.
			ucPeconParameterSet1.Init(io, 0x49, 1);
			ucPeconParameterSet2.Init(io, 0x49, 2);
			ucPeconParameterSet3.Init(io, 0x49, 3);
			ucPeconParameterSet4.Init(io, 0x49, 4);
		}

		public override void initFromConfig(XmlNode config)
		{
			// SimulationMode is copied only when both nodes already have that child element.
			if(configurationXmlNode["SimulationMode"] != null && config["SimulationMode"] != null)
			{
				configurationXmlNode["SimulationMode"].InnerText = config["SimulationMode"].InnerText;
			}
			// The four port attributes are copied unconditionally, so both nodes must carry them
			// or the null indexer result throws.
			configurationXmlNode.Attributes["PortType"].InnerText = config.Attributes["PortType"].InnerText;
			configurationXmlNode.Attributes["PortNo"].InnerText = config.Attributes["PortNo"].InnerText;
			configurationXmlNode.Attributes["PortBaudAddr"].InnerText = config.Attributes["PortBaudAddr"].InnerText;
			configurationXmlNode.Attributes["RTSCTS"].InnerText = config.Attributes["RTSCTS"].InnerText;
			
			// CANConnection is set only when the source has it; otherwise the existing value is
			// left as it is.
			if(config.Attributes["CANConnection"] != null)
			{
				MTBConfigUtil.SetAttribute(configurationXmlNode, "CANConnection", config.Attributes["CANConnection"].InnerText);
			}
		}

		protected override void SaveSettings()
		{
			// The base settings are saved before each channel writes its parameters through a
			// fresh io.
			base.SaveSettings();
			
			MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);
			
			ucPeconParameterSet1.Save(io);
			ucPeconParameterSet2.Save(io);
			ucPeconParameterSet3.Save(io);
			ucPeconParameterSet4.Save(io);
		}

		protected override void ReadSettings()
		{
			base.ReadSettings();

			MTBConfigIOCAN29 io = new MTBConfigIOCAN29(m_port, m_procID);
			
			ucPeconParameterSet1.Read(io);
			ucPeconParameterSet2.Read(io);
			ucPeconParameterSet3.Read(io);
			ucPeconParameterSet4.Read(io);
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropCfgPeConTempControl));
			this.groupBoxCh1 = new System.Windows.Forms.GroupBox();
			this.ucPeconParameterSet1 = new ZENLELIO.MTB.Config.UCPeconParameterSet();
			this.groupBoxCh2 = new System.Windows.Forms.GroupBox();
			this.ucPeconParameterSet2 = new ZENLELIO.MTB.Config.UCPeconParameterSet();
			this.groupBoxCh3 = new System.Windows.Forms.GroupBox();
			this.ucPeconParameterSet3 = new ZENLELIO.MTB.Config.UCPeconParameterSet();
			this.groupBoxCh4 = new System.Windows.Forms.GroupBox();
			this.ucPeconParameterSet4 = new ZENLELIO.MTB.Config.UCPeconParameterSet();
			this.panelCfgControls.SuspendLayout();
			this.groupBoxBase.SuspendLayout();
			this.groupBoxCh1.SuspendLayout();
			this.groupBoxCh2.SuspendLayout();
			this.groupBoxCh3.SuspendLayout();
			this.groupBoxCh4.SuspendLayout();
			this.SuspendLayout();
			//
			// panelCfgControls
			//
			this.panelCfgControls.Controls.Add(this.groupBoxCh4);
			this.panelCfgControls.Controls.Add(this.groupBoxCh3);
			this.panelCfgControls.Controls.Add(this.groupBoxCh2);
			this.panelCfgControls.Controls.Add(this.groupBoxCh1);
			//
			// groupBoxCh1
			//
			this.groupBoxCh1.Controls.Add(this.ucPeconParameterSet1);
			resources.ApplyResources(this.groupBoxCh1, "groupBoxCh1");
			this.groupBoxCh1.Name = "groupBoxCh1";
			this.groupBoxCh1.TabStop = false;
			//
			// ucPeconParameterSet1
			//
			resources.ApplyResources(this.ucPeconParameterSet1, "ucPeconParameterSet1");
			this.ucPeconParameterSet1.Name = "ucPeconParameterSet1";
			//
			// groupBoxCh2
			//
			this.groupBoxCh2.Controls.Add(this.ucPeconParameterSet2);
			resources.ApplyResources(this.groupBoxCh2, "groupBoxCh2");
			this.groupBoxCh2.Name = "groupBoxCh2";
			this.groupBoxCh2.TabStop = false;
			//
			// ucPeconParameterSet2
			//
			resources.ApplyResources(this.ucPeconParameterSet2, "ucPeconParameterSet2");
			this.ucPeconParameterSet2.Name = "ucPeconParameterSet2";
			//
			// groupBoxCh3
			//
			this.groupBoxCh3.Controls.Add(this.ucPeconParameterSet3);
			resources.ApplyResources(this.groupBoxCh3, "groupBoxCh3");
			this.groupBoxCh3.Name = "groupBoxCh3";
			this.groupBoxCh3.TabStop = false;
			//
			// ucPeconParameterSet3
			//
			resources.ApplyResources(this.ucPeconParameterSet3, "ucPeconParameterSet3");
			this.ucPeconParameterSet3.Name = "ucPeconParameterSet3";
			//
			// groupBoxCh4
			//
			this.groupBoxCh4.Controls.Add(this.ucPeconParameterSet4);
			resources.ApplyResources(this.groupBoxCh4, "groupBoxCh4");
			this.groupBoxCh4.Name = "groupBoxCh4";
			this.groupBoxCh4.TabStop = false;
			//
			// ucPeconParameterSet4
			//
			resources.ApplyResources(this.ucPeconParameterSet4, "ucPeconParameterSet4");
			this.ucPeconParameterSet4.Name = "ucPeconParameterSet4";
			//
			// PropCfgPeConTempControl
			//
			this.Name = "PropCfgPeConTempControl";
			this.panelCfgControls.ResumeLayout(false);
			this.groupBoxBase.ResumeLayout(false);
			this.groupBoxCh1.ResumeLayout(false);
			this.groupBoxCh2.ResumeLayout(false);
			this.groupBoxCh3.ResumeLayout(false);
			this.groupBoxCh4.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
