using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// PropertyPage for the LSM TPmt device
	/// </summary>
	public class PropDeviceLsmTPmt: PropSimulation
	{
		private System.ComponentModel.IContainer components;

		public PropDeviceLsmTPmt()
		{
			InitializeComponent();
		} // public constructor
		/// <summary>
		/// Passes all the XML context to PropSimulation; the parameterless constructor leaves it
		/// unset.
		/// </summary>
		public PropDeviceLsmTPmt(
			 System.Windows.Forms.TreeNode configTreeNode
			, System.Xml.XmlNode configurationXmlNode
			, System.Xml.XPath.XPathNavigator componentsXmlNode
			, System.Xml.XmlNode userComponentsXmlNode
			, ZENLELIO.MTB.Api.IMTBConfiguration MTBConfiguration
			) : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
		{
			InitializeComponent();
		} // public constructor
		public override void prepareSave()
		{
			// Each lookup climbs to the MTBConfiguration ancestor and then searches its whole
			// subtree, so it works wherever this page's node sits in the configuration tree.
			XmlNode deviceTPmtNode = configurationXmlNode.SelectSingleNode("ancestor::" + "MTBConfiguration" + "//Device[@Name='LSM.DeviceTPMT']");
			XmlNode componentTPmtNode = configurationXmlNode.SelectSingleNode("ancestor::" + "MTBConfiguration" + "//" + "Component[@Name='LSM.TPmt']");      
			if (deviceTPmtNode != null && componentTPmtNode != null)
			{
				XmlNode deviceLightpathNode = deviceTPmtNode["LightPathLocation"];
				XmlNode componentLightpathNode = componentTPmtNode["LightPathLocation"];
				// The location is copied only when both entries already have a LightPathLocation
				// element; no element is ever created here.
				if (deviceLightpathNode != null && componentLightpathNode != null)
				{
					componentLightpathNode.InnerText = deviceLightpathNode.InnerText;
				}
			}


			//LVDS ***************************************************
			//**********************************************************
			XmlNode deviceLVDSNode = configurationXmlNode.SelectSingleNode("ancestor::" + "MTBConfiguration" + "//Device[@Name='LSM.DeviceTPmtLVDS']");

			// This is checked independently of the light-path copy, so the simulation mode is
			// still copied when the component entry is absent.
			if (deviceTPmtNode != null && deviceLVDSNode != null)
			{
				// The mode is copied only when both device entries already have a
				// SimulationMode element; no element is ever created here.
				XmlNode lvdsSimulationNode = deviceLVDSNode["SimulationMode"];
				XmlNode tpmtSimulationNode = deviceTPmtNode["SimulationMode"];
				if (lvdsSimulationNode != null && tpmtSimulationNode != null)
				{
					lvdsSimulationNode.InnerText = tpmtSimulationNode.InnerText;
				}

			}
		} // public override void prepareSave()

		#region prepare & save
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null ) components.Dispose();
			}
			base.Dispose( disposing );
		} // protected override void Dispose( bool disposing )

		#endregion prepare & save
		#region component designer code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBoxBase.SuspendLayout();
			this.SuspendLayout();
			// 
			// PropDeviceLsmTPmt
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "PropDeviceLsmTPmt";
			this.groupBoxBase.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion component designer code
	}
}
