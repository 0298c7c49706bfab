/*
 * Hosts a StageConfigControl in the base group box and hands configuration XML to it. At
 * construction it passes this page's own node to Init, and in initFromConfig it passes the
 * supplied config before the base class handles it.
 */
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
	public class PropStage : PropBase
	{
		private StageConfigControl stageConfigControl1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// stageConfigControl1.Init must follow InitializeComponent, which is what creates the
		/// control.
		/// </summary>
		public PropStage(TreeNode configTreeNode, XmlNode configurationXmlNode
						, XPathNavigator componentsXmlNode
						, XmlNode userComponentsXmlNode, ZENLELIO.MTB.Api.IMTBConfiguration MTBConfiguration)
						: base(configTreeNode, configurationXmlNode, componentsXmlNode
						   , userComponentsXmlNode, MTBConfiguration)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// init Control
			stageConfigControl1.Init(this.configurationXmlNode);
		}

		public override void initFromConfig(XmlNode config)
		{
			// The embedded control is updated before base.initFromConfig runs.
			stageConfigControl1.InitFromConfig(config);
			base.initFromConfig(config);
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PropStage));
            this.stageConfigControl1 = new ZENLELIO.MTB.Config.StageConfigControl();
            this.groupBoxBase.SuspendLayout();
            // 
            // groupBoxBase
            // 
            this.groupBoxBase.Controls.Add(this.stageConfigControl1);
            this.groupBoxBase.Name = "groupBoxBase";
            // 
            // stageConfigControl1
            // 
            this.stageConfigControl1.AccessibleDescription = resources.GetString("stageConfigControl1.AccessibleDescription");
            this.stageConfigControl1.AccessibleName = resources.GetString("stageConfigControl1.AccessibleName");
            this.stageConfigControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("stageConfigControl1.Anchor")));
            this.stageConfigControl1.AutoScroll = ((bool)(resources.GetObject("stageConfigControl1.AutoScroll")));
            this.stageConfigControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("stageConfigControl1.AutoScrollMargin")));
            this.stageConfigControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("stageConfigControl1.AutoScrollMinSize")));
            this.stageConfigControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("stageConfigControl1.BackgroundImage")));
            this.stageConfigControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("stageConfigControl1.Dock")));
            this.stageConfigControl1.Enabled = ((bool)(resources.GetObject("stageConfigControl1.Enabled")));
            this.stageConfigControl1.Font = ((System.Drawing.Font)(resources.GetObject("stageConfigControl1.Font")));
            this.stageConfigControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("stageConfigControl1.ImeMode")));
            this.stageConfigControl1.Location = ((System.Drawing.Point)(resources.GetObject("stageConfigControl1.Location")));
            this.stageConfigControl1.Name = "stageConfigControl1";
            this.stageConfigControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("stageConfigControl1.RightToLeft")));
            this.stageConfigControl1.Size = ((System.Drawing.Size)(resources.GetObject("stageConfigControl1.Size")));
            this.stageConfigControl1.TabIndex = ((int)(resources.GetObject("stageConfigControl1.TabIndex")));
            this.stageConfigControl1.Visible = ((bool)(resources.GetObject("stageConfigControl1.Visible")));
            // 
            // PropStage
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
            this.Name = "PropStage";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            this.groupBoxBase.ResumeLayout(false);

		}
		#endregion
	}
}
