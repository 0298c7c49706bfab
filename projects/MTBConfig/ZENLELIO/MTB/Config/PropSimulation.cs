/*
 * A property page with one checkbox that mirrors the SimulationMode element of this device's
 * configuration node. init and initFromConfig set the checkbox from the XML. Each change of the
 * checkbox writes "true" or "false" back into the node through the CheckedChanged handler.
 * initFromConfig and prepareSave then copy this node's SimulationMode into every device reached by
 * following Slave references. When the page is built with a configuration, it first adopts the
 * simulation state of an existing IO-card page under the same main stage node.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;

namespace ZENLELIO.MTB.Config
{
	public class PropSimulation : PropBase
	{
		internal System.Windows.Forms.CheckBox simulateHardware;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// The parameterless constructor only builds the controls. It has no tree node, so no
		/// existing simulation state is looked up.
		/// </summary>
		public PropSimulation()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public PropSimulation(TreeNode configTreeNode, XmlNode configurationXmlNode
							  , XPathNavigator componentsXmlNode
							  , XmlNode userComponentsXmlNode, 
							  ZENLELIO.MTB.Api.IMTBConfiguration MTBConfiguration)
							  : base(configTreeNode, configurationXmlNode, 
								componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// This must run after InitializeComponent has created the checkbox. Changing Checked
			// here fires CheckedChanged, which writes the adopted value into this node's
			// SimulationMode.
			CheckExistingSimulation();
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PropSimulation));
            this.simulateHardware = new System.Windows.Forms.CheckBox();
            this.groupBoxBase.SuspendLayout();
            // 
            // groupBoxBase
            // 
            this.groupBoxBase.Controls.Add(this.simulateHardware);
            this.groupBoxBase.Name = "groupBoxBase";
            // 
            // simulateHardware
            // 
            this.simulateHardware.AccessibleDescription = resources.GetString("simulateHardware.AccessibleDescription");
            this.simulateHardware.AccessibleName = resources.GetString("simulateHardware.AccessibleName");
            this.simulateHardware.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("simulateHardware.Anchor")));
            this.simulateHardware.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("simulateHardware.Appearance")));
            this.simulateHardware.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("simulateHardware.BackgroundImage")));
            this.simulateHardware.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("simulateHardware.CheckAlign")));
            this.simulateHardware.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("simulateHardware.Dock")));
            this.simulateHardware.Enabled = ((bool)(resources.GetObject("simulateHardware.Enabled")));
            this.simulateHardware.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("simulateHardware.FlatStyle")));
            this.simulateHardware.Font = ((System.Drawing.Font)(resources.GetObject("simulateHardware.Font")));
            this.simulateHardware.Image = ((System.Drawing.Image)(resources.GetObject("simulateHardware.Image")));
            this.simulateHardware.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("simulateHardware.ImageAlign")));
            this.simulateHardware.ImageIndex = ((int)(resources.GetObject("simulateHardware.ImageIndex")));
            this.simulateHardware.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("simulateHardware.ImeMode")));
            this.simulateHardware.Location = ((System.Drawing.Point)(resources.GetObject("simulateHardware.Location")));
            this.simulateHardware.Name = "simulateHardware";
            this.simulateHardware.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("simulateHardware.RightToLeft")));
            this.simulateHardware.Size = ((System.Drawing.Size)(resources.GetObject("simulateHardware.Size")));
            this.simulateHardware.TabIndex = ((int)(resources.GetObject("simulateHardware.TabIndex")));
            this.simulateHardware.Text = resources.GetString("simulateHardware.Text");
            this.simulateHardware.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("simulateHardware.TextAlign")));
            this.simulateHardware.Visible = ((bool)(resources.GetObject("simulateHardware.Visible")));
            this.simulateHardware.CheckedChanged += new System.EventHandler(this.simulateHardware_CheckedChanged);
            // 
            // PropSimulation
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "PropSimulation";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            this.groupBoxBase.ResumeLayout(false);

		}
		#endregion

		public override void init()
		{
			base.init();
			string simulation = MTBConfigUtil.GetInnerText(configurationXmlNode["SimulationMode"]);
			// Only the exact text "true" checks the box; a missing element or any other text
			// leaves it unchecked.
			simulateHardware.Checked = (simulation == "true");
		}

		public override void initFromConfig(XmlNode config)
		{
			// The value is read from the supplied config. Setting Checked then writes it into this
			// page's own node via the handler, before it is copied on to the slaves.
			string simulation = MTBConfigUtil.GetInnerText(config["SimulationMode"]);
			simulateHardware.Checked = (simulation == "true");
			SetSimulationModeForAllSlaves();
			base.initFromConfig(config);
		}

		public override void prepareSave()
		{
			SetSimulationModeForAllSlaves();
			base.prepareSave();
		}

		/// <summary>
		/// slaves[0] is always this page's own node, because AddDeviceNodes adds the start node
		/// first. The loop copies that node's SimulationMode text to each later device that has the
		/// element.
		/// </summary>
		private void SetSimulationModeForAllSlaves()
		{
			// Take the Simalation mode from the master and apply to all slaves
			// Slaves in other componets are not affected!
			XmlNode[] slaves = GetDeviceNodes(".//Slave [not(@OwnPropDevice='true') or @UseSimulationSettings='true']");
			for (int i = 1; i < slaves.Length; i++)
			{
				XmlNode sim = slaves[i]["SimulationMode"];
				if (sim != null && slaves[0]["SimulationMode"] != null)
				{
					sim.InnerText = slaves[0]["SimulationMode"].InnerText;
				}
			}
		}

		internal virtual void simulateHardware_CheckedChanged(object sender, EventArgs e)
		{
			// If the node has no SimulationMode element, toggling the box changes nothing in the
			// XML.
			XmlNode simulationMode = configurationXmlNode["SimulationMode"];
			if (simulationMode != null)
			{
				if (simulateHardware.Checked)
				{
					simulationMode.InnerText = "true";
				}
				else
				{
					simulationMode.InnerText = "false";
				}
			}
		}

		protected XmlNode[] GetDeviceNodes( string xPath)
		{
			XmlNodeList nl = configurationXmlNode.SelectNodes(xPath);
			List<XmlNode> returnNodes = new List<XmlNode>();
			// Collection starts from this page's own node and recurses through its Slave
			// references.
			AddDeviceNodes(configurationXmlNode, returnNodes, xPath);
			return returnNodes.ToArray();
		}

		/// <summary>
		/// Works depth-first. It adds n, then for each Slave element matched under n, looks up the
		/// sibling Device whose Name equals the Slave text and recurses into it. A device
		/// referenced twice is added twice. Lookups always search under
		/// configurationXmlNode.ParentNode, whatever n is.
		/// </summary>
		private void AddDeviceNodes(XmlNode n, List<XmlNode> nodes, string xPath)
		{
			nodes.Add(n);
			foreach (XmlNode child in n.SelectNodes(xPath))
			{
				XmlNode slaveDevice = configurationXmlNode.ParentNode.SelectSingleNode("Device[@Name='" + child.InnerText + "']");
				if (slaveDevice != null)
				{
					AddDeviceNodes(slaveDevice, nodes, xPath);
				}
			}
		}



		private void CheckExistingSimulation()
		{
			TreeNode mainStageNode;
			// The search only starts when an ancestor tagged PropDeviceUpdateComponents exists.
			// Otherwise the checkbox keeps its designer state.
			if (GetMainStageNode(configTreeNode, out mainStageNode) && mainStageNode != null)
			{
				bool simulation = false;
				if (FindIoCardSimulation(mainStageNode, out simulation))
					simulateHardware.Checked = simulation;
			}
		}

		/// <summary>
		/// Searches the subtree depth-first. The first PropDeviceIoCard page that is not this page
		/// supplies its checkbox state and ends the search with true; false means none was found.
		/// </summary>
		private bool FindIoCardSimulation(TreeNode me, out bool simulation)
		{
			simulation = false;
			foreach (TreeNode myChildNode in me.Nodes)
			{
				if (myChildNode.Tag is PropDeviceIoCard && myChildNode.Tag != (object)this)
				{
					simulation = (myChildNode.Tag as PropDeviceIoCard).simulateHardware.Checked;
					return true;
				}
				if (FindIoCardSimulation(myChildNode, out simulation))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Walks up the Parent chain and returns the first ancestor whose Tag is a
		/// PropDeviceUpdateComponents. It returns false with parent null once the root is passed.
		/// </summary>
		private bool GetMainStageNode(TreeNode me, out TreeNode parent)
		{
			parent = null;
			TreeNode mainNode = me.Parent;
			if (mainNode != null)
			{
				if (mainNode.Tag is PropDeviceUpdateComponents)
				{
					parent = mainNode;
					return true;
				}
				else
				{
					return GetMainStageNode(mainNode, out parent);
				}
			}
			return false;
		}
    }
}
