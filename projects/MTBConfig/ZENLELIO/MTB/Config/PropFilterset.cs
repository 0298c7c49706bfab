/*
 * A property page for two four-position filter changers and a sixteen-position virtual changer,
 * all held in one configuration XML node. init makes the page read-only when OrderNo has text,
 * then fills the eight text boxes from the FilterChanger1 and FilterChanger2 elements. Each text
 * box's TextChanged handler writes its text straight back into the matching Element's Name
 * attribute. prepareSave first copies the slave filterwheels' ChangerElements into the local
 * changers, then rebuilds the virtual element names, then pushes all three lists into the parent
 * node and its sibling components. In read-only mode only that last copy runs.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	public class PropFilterset : PropBase
	{
		private GroupBox groupBox1;
		private RegularExpressionTextbox textBoxFW1Pos1;
		private Label label1;
		private GroupBox groupBox2;
		private RegularExpressionTextbox textBoxFW2Pos4;
		private Label label5;
		private RegularExpressionTextbox textBoxFW2Pos3;
		private Label label6;
		private RegularExpressionTextbox textBoxFW2Pos2;
		private Label label7;
		private RegularExpressionTextbox textBoxFW2Pos1;
		private Label label8;
		private RegularExpressionTextbox textBoxFW1Pos4;
		private Label label4;
		private RegularExpressionTextbox textBoxFW1Pos3;
		private Label label3;
		private RegularExpressionTextbox textBoxFW1Pos2;
		private Label label2;
		/// <summary>
		/// Set only in init. True disables the text boxes, shows the two group boxes, and makes
		/// CopyUserFilterwheels and CreateVirtualFilterElementNames return without changes.
		/// </summary>
		private bool m_IsReadOnly = false;

		public PropFilterset()
		{
			InitializeComponent();
		}

		public PropFilterset(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration) : 
			base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
		{
			InitializeComponent();
		}

		public override void init()
		{
			m_IsReadOnly = (MTBConfigUtil.GetInnerText(configurationXmlNode["OrderNo"]).Length > 0);
			// Setting each Text raises TextChanged, so loading the fields also writes each value
			// back into its Name attribute.
			InitEditFields();
			EnableEditControls();
			base.init();
		}

		public override void activate()
		{
			// Reloads the boxes from the XML so they match the node each time the page is shown.
			InitEditFields();
			base.activate();
		}

		public override void prepareSave()
		{
			// Order matters: the local changer lists are refreshed from the components first, the
			// virtual names are built from those lists, and CopyElements then writes the results
			// to the parent.
			CopyUserFilterwheels();
			CreateVirtualFilterElementNames();
			CopyElements();
			base.prepareSave();
		}

		private void EnableEditControls()
		{
			this.textBoxFW1Pos1.Enabled = !this.m_IsReadOnly;
			this.textBoxFW1Pos2.Enabled = !this.m_IsReadOnly;
			this.textBoxFW1Pos3.Enabled = !this.m_IsReadOnly;
			this.textBoxFW1Pos4.Enabled = !this.m_IsReadOnly;
			this.textBoxFW2Pos1.Enabled = !this.m_IsReadOnly;
			this.textBoxFW2Pos2.Enabled = !this.m_IsReadOnly;
			this.textBoxFW2Pos3.Enabled = !this.m_IsReadOnly;
			this.textBoxFW2Pos4.Enabled = !this.m_IsReadOnly;
			// The group boxes holding the text boxes are visible only in read-only mode, where the
			// boxes are disabled.
			this.groupBox1.Visible = m_IsReadOnly;
			this.groupBox2.Visible = m_IsReadOnly;
		}

		/// <summary>
		/// Text box PosN shows the Element with Position N-1, so Pos1 through Pos4 cover positions
		/// 0 to 3 of each changer.
		/// </summary>
		private void InitEditFields()
		{
			this.textBoxFW1Pos1.Text =  MTBConfigResource.GetComponentName(configurationXmlNode.SelectSingleNode("FilterChanger1/Element[@Position=0]"));
			this.textBoxFW1Pos2.Text =  MTBConfigResource.GetComponentName(configurationXmlNode.SelectSingleNode("FilterChanger1/Element[@Position=1]"));
			this.textBoxFW1Pos3.Text =  MTBConfigResource.GetComponentName(configurationXmlNode.SelectSingleNode("FilterChanger1/Element[@Position=2]"));
			this.textBoxFW1Pos4.Text =  MTBConfigResource.GetComponentName(configurationXmlNode.SelectSingleNode("FilterChanger1/Element[@Position=3]"));
			this.textBoxFW2Pos1.Text =  MTBConfigResource.GetComponentName(configurationXmlNode.SelectSingleNode("FilterChanger2/Element[@Position=0]"));
			this.textBoxFW2Pos2.Text =  MTBConfigResource.GetComponentName(configurationXmlNode.SelectSingleNode("FilterChanger2/Element[@Position=1]"));
			this.textBoxFW2Pos3.Text =  MTBConfigResource.GetComponentName(configurationXmlNode.SelectSingleNode("FilterChanger2/Element[@Position=2]"));
			this.textBoxFW2Pos4.Text =  MTBConfigResource.GetComponentName(configurationXmlNode.SelectSingleNode("FilterChanger2/Element[@Position=3]"));
		}

		private void CopyUserFilterwheels()
		{
			if (m_IsReadOnly)
				return;

			// The ChildId of the Slave whose text names each filterwheel selects the sibling
			// Component with the same MyChildId. If the Slave or the Component is missing, the
			// InnerText access throws a NullReferenceException.
			XmlNode frontFwChildIdNode = this.configurationXmlNode.SelectSingleNode("Slave[node()='Filterset.FrontFilterwheel']/@ChildId");
			XmlNode backFwChildIdNode = this.configurationXmlNode.SelectSingleNode("Slave[node()='Filterset.BackFilterwheel']/@ChildId");
			XmlNode frontFWChangerElement = configurationXmlNode.SelectSingleNode("../Component[@MyChildId=" + frontFwChildIdNode.InnerText + "]/ChangerElements");
			XmlNode backFWChangerElement = configurationXmlNode.SelectSingleNode("../Component[@MyChildId=" + backFwChildIdNode.InnerText +  "]/ChangerElements");
			// Replaces the whole contents, so the local lists become copies of the components'
			// ChangerElements.
			this.configurationXmlNode["FilterChanger1"].InnerXml = frontFWChangerElement.InnerXml;
			this.configurationXmlNode["FilterChanger2"].InnerXml = backFWChangerElement.InnerXml;
		}

		/// <summary>
		/// Eigenes XML Element innerhalb des XML Elements des Parent kopieren
		/// </summary>
		private void CopyElements()
		{
			// The parent tree node's Tag must be a PropBase; its node receives the virtual
			// elements.
			XmlNode parentConfigXmlNode = ((PropBase)configTreeNode.Parent.Tag).configurationXmlNode;
			XmlNode  virtualElements = parentConfigXmlNode["ChangerElements"];

			// The parent's Slave entries with ChildId 10301 and 10302 give the names. The target
			// Component must match both that MyChildId and that Name.
			string frontChildName = parentConfigXmlNode.SelectSingleNode("Slave[@ChildId=10301]").InnerText;
			string backChildName  = parentConfigXmlNode.SelectSingleNode("Slave[@ChildId=10302]").InnerText;

			XmlNode  frontChangerElements = parentConfigXmlNode.SelectSingleNode("../Component[@MyChildId=10301 and @Name='" + frontChildName + "']/ChangerElements");
			XmlNode  backChangerElements = parentConfigXmlNode.SelectSingleNode("../Component[@MyChildId=10302 and @Name='" + backChildName  + "']/ChangerElements");

			// Runs in read-only mode too, so the parent and components always end up matching this
			// node's three lists.
			virtualElements.InnerXml = configurationXmlNode["VirtualFilterChanger"].InnerXml;
			frontChangerElements.InnerXml = configurationXmlNode["FilterChanger1"].InnerXml;
			backChangerElements.InnerXml = configurationXmlNode["FilterChanger2"].InnerXml;
		}

		private void CreateVirtualFilterElementNames()
		{
			if (m_IsReadOnly)
				return;

			// Every pair of one element from each changer becomes one virtual element at k = 4*i +
			// j. For example, i=1 and j=2 give k=6, named "<changer 1 pos 1>+<changer 2 pos 2>".
			// All sixteen virtual Elements (positions 0 to 15) must already carry a Name
			// attribute.
			for (int i = 0; i < 4; i++)
			{
				string FW1;
				FW1 =  MTBConfigResource.GetComponentName(configurationXmlNode.SelectSingleNode("FilterChanger1/Element[@Position=" + i + "]"));
				for (int j = 0; j < 4; j++)
				{
					string FW2;
					FW2 =  MTBConfigResource.GetComponentName(configurationXmlNode.SelectSingleNode("FilterChanger2/Element[@Position=" + j + "]"));
					int k = 4 * i + j;
					configurationXmlNode.SelectSingleNode("VirtualFilterChanger/Element[@Position=" + k + "]/@Name").InnerText = FW1 + "+" + FW2;
				}
			}
		}

		#region Survive the Designer
		/// <summary>
		/// Each filter text box takes the pattern .{0,8} and an error message, and has its own
		/// TextChanged handler.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropFilterset));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.textBoxFW1Pos4 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.label4 = new System.Windows.Forms.Label();
			this.textBoxFW1Pos3 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.label3 = new System.Windows.Forms.Label();
			this.textBoxFW1Pos2 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxFW1Pos1 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.textBoxFW2Pos4 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.label5 = new System.Windows.Forms.Label();
			this.textBoxFW2Pos3 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.label6 = new System.Windows.Forms.Label();
			this.textBoxFW2Pos2 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.label7 = new System.Windows.Forms.Label();
			this.textBoxFW2Pos1 = new ZENLELIO.MTB.Config.RegularExpressionTextbox();
			this.label8 = new System.Windows.Forms.Label();
			this.groupBoxBase.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxBase
			// 
			this.groupBoxBase.AccessibleDescription = null;
			this.groupBoxBase.AccessibleName = null;
			resources.ApplyResources(this.groupBoxBase, "groupBoxBase");
			this.groupBoxBase.BackgroundImage = null;
			this.groupBoxBase.Controls.Add(this.groupBox2);
			this.groupBoxBase.Controls.Add(this.groupBox1);
			this.groupBoxBase.Font = null;
			// 
			// groupBox1
			// 
			this.groupBox1.AccessibleDescription = null;
			this.groupBox1.AccessibleName = null;
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.BackgroundImage = null;
			this.groupBox1.Controls.Add(this.textBoxFW1Pos4);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.textBoxFW1Pos3);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.textBoxFW1Pos2);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.textBoxFW1Pos1);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Font = null;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// textBoxFW1Pos4
			// 
			this.textBoxFW1Pos4.AccessibleDescription = null;
			this.textBoxFW1Pos4.AccessibleName = null;
			resources.ApplyResources(this.textBoxFW1Pos4, "textBoxFW1Pos4");
			this.textBoxFW1Pos4.BackgroundImage = null;
			this.textBoxFW1Pos4.ErrorMessage = "Es sind maximal 8 Zeichen für den Filternamen möglich!";
			this.textBoxFW1Pos4.Font = null;
			this.textBoxFW1Pos4.Name = "textBoxFW1Pos4";
			this.textBoxFW1Pos4.RegularExpression = ".{0,8}";
			this.textBoxFW1Pos4.TextChanged += new EventHandler(this.textBoxFW1Pos4_TextChanged);
			// 
			// label4
			// 
			this.label4.AccessibleDescription = null;
			this.label4.AccessibleName = null;
			resources.ApplyResources(this.label4, "label4");
			this.label4.Font = null;
			this.label4.Name = "label4";
			// 
			// textBoxFW1Pos3
			// 
			this.textBoxFW1Pos3.AccessibleDescription = null;
			this.textBoxFW1Pos3.AccessibleName = null;
			resources.ApplyResources(this.textBoxFW1Pos3, "textBoxFW1Pos3");
			this.textBoxFW1Pos3.BackgroundImage = null;
			this.textBoxFW1Pos3.ErrorMessage = "Es sind maximal 8 Zeichen für den Filternamen möglich!";
			this.textBoxFW1Pos3.Font = null;
			this.textBoxFW1Pos3.Name = "textBoxFW1Pos3";
			this.textBoxFW1Pos3.RegularExpression = ".{0,8}";
			this.textBoxFW1Pos3.TextChanged += new EventHandler(this.textBoxFW1Pos3_TextChanged);
			// 
			// label3
			// 
			this.label3.AccessibleDescription = null;
			this.label3.AccessibleName = null;
			resources.ApplyResources(this.label3, "label3");
			this.label3.Font = null;
			this.label3.Name = "label3";
			// 
			// textBoxFW1Pos2
			// 
			this.textBoxFW1Pos2.AccessibleDescription = null;
			this.textBoxFW1Pos2.AccessibleName = null;
			resources.ApplyResources(this.textBoxFW1Pos2, "textBoxFW1Pos2");
			this.textBoxFW1Pos2.BackgroundImage = null;
			this.textBoxFW1Pos2.ErrorMessage = "Es sind maximal 8 Zeichen für den Filternamen möglich!";
			this.textBoxFW1Pos2.Font = null;
			this.textBoxFW1Pos2.Name = "textBoxFW1Pos2";
			this.textBoxFW1Pos2.RegularExpression = ".{0,8}";
			this.textBoxFW1Pos2.TextChanged += new EventHandler(this.textBoxFW1Pos2_TextChanged);
			// 
			// label2
			// 
			this.label2.AccessibleDescription = null;
			this.label2.AccessibleName = null;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Font = null;
			this.label2.Name = "label2";
			// 
			// textBoxFW1Pos1
			// 
			this.textBoxFW1Pos1.AccessibleDescription = null;
			this.textBoxFW1Pos1.AccessibleName = null;
			resources.ApplyResources(this.textBoxFW1Pos1, "textBoxFW1Pos1");
			this.textBoxFW1Pos1.BackgroundImage = null;
			this.textBoxFW1Pos1.ErrorMessage = "Es sind maximal 8 Zeichen für den Filternamen möglich!";
			this.textBoxFW1Pos1.Font = null;
			this.textBoxFW1Pos1.Name = "textBoxFW1Pos1";
			this.textBoxFW1Pos1.RegularExpression = ".{0,8}";
			this.textBoxFW1Pos1.TextChanged += new EventHandler(this.textBoxFW1Pos1_TextChanged);
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.Name = "label1";
			// 
			// groupBox2
			// 
			this.groupBox2.AccessibleDescription = null;
			this.groupBox2.AccessibleName = null;
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.BackgroundImage = null;
			this.groupBox2.Controls.Add(this.textBoxFW2Pos4);
			this.groupBox2.Controls.Add(this.label5);
			this.groupBox2.Controls.Add(this.textBoxFW2Pos3);
			this.groupBox2.Controls.Add(this.label6);
			this.groupBox2.Controls.Add(this.textBoxFW2Pos2);
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Controls.Add(this.textBoxFW2Pos1);
			this.groupBox2.Controls.Add(this.label8);
			this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox2.Font = null;
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// textBoxFW2Pos4
			// 
			this.textBoxFW2Pos4.AccessibleDescription = null;
			this.textBoxFW2Pos4.AccessibleName = null;
			resources.ApplyResources(this.textBoxFW2Pos4, "textBoxFW2Pos4");
			this.textBoxFW2Pos4.BackgroundImage = null;
			this.textBoxFW2Pos4.ErrorMessage = "Es sind maximal 8 Zeichen für den Filternamen möglich!";
			this.textBoxFW2Pos4.Font = null;
			this.textBoxFW2Pos4.Name = "textBoxFW2Pos4";
			this.textBoxFW2Pos4.RegularExpression = ".{0,8}";
			this.textBoxFW2Pos4.TextChanged += new EventHandler(this.textBoxFW2Pos4_TextChanged);
			// 
			// label5
			// 
			this.label5.AccessibleDescription = null;
			this.label5.AccessibleName = null;
			resources.ApplyResources(this.label5, "label5");
			this.label5.Font = null;
			this.label5.Name = "label5";
			// 
			// textBoxFW2Pos3
			// 
			this.textBoxFW2Pos3.AccessibleDescription = null;
			this.textBoxFW2Pos3.AccessibleName = null;
			resources.ApplyResources(this.textBoxFW2Pos3, "textBoxFW2Pos3");
			this.textBoxFW2Pos3.BackgroundImage = null;
			this.textBoxFW2Pos3.ErrorMessage = "Es sind maximal 8 Zeichen für den Filternamen möglich!";
			this.textBoxFW2Pos3.Font = null;
			this.textBoxFW2Pos3.Name = "textBoxFW2Pos3";
			this.textBoxFW2Pos3.RegularExpression = ".{0,8}";
			this.textBoxFW2Pos3.TextChanged += new EventHandler(this.textBoxFW2Pos3_TextChanged);
			// 
			// label6
			// 
			this.label6.AccessibleDescription = null;
			this.label6.AccessibleName = null;
			resources.ApplyResources(this.label6, "label6");
			this.label6.Font = null;
			this.label6.Name = "label6";
			// 
			// textBoxFW2Pos2
			// 
			this.textBoxFW2Pos2.AccessibleDescription = null;
			this.textBoxFW2Pos2.AccessibleName = null;
			resources.ApplyResources(this.textBoxFW2Pos2, "textBoxFW2Pos2");
			this.textBoxFW2Pos2.BackgroundImage = null;
			this.textBoxFW2Pos2.ErrorMessage = "Es sind maximal 8 Zeichen für den Filternamen möglich!";
			this.textBoxFW2Pos2.Font = null;
			this.textBoxFW2Pos2.Name = "textBoxFW2Pos2";
			this.textBoxFW2Pos2.RegularExpression = ".{0,8}";
			this.textBoxFW2Pos2.TextChanged += new EventHandler(this.textBoxFW2Pos2_TextChanged);
			// 
			// label7
			// 
			this.label7.AccessibleDescription = null;
			this.label7.AccessibleName = null;
			resources.ApplyResources(this.label7, "label7");
			this.label7.Font = null;
			this.label7.Name = "label7";
			// 
			// textBoxFW2Pos1
			// 
			this.textBoxFW2Pos1.AccessibleDescription = null;
			this.textBoxFW2Pos1.AccessibleName = null;
			resources.ApplyResources(this.textBoxFW2Pos1, "textBoxFW2Pos1");
			this.textBoxFW2Pos1.BackgroundImage = null;
			this.textBoxFW2Pos1.ErrorMessage = "Es sind maximal 8 Zeichen für den Filternamen möglich!";
			this.textBoxFW2Pos1.Font = null;
			this.textBoxFW2Pos1.Name = "textBoxFW2Pos1";
			this.textBoxFW2Pos1.RegularExpression = ".{0,8}";
			this.textBoxFW2Pos1.TextChanged += new EventHandler(this.textBoxFW2Pos1_TextChanged);
			// 
			// label8
			// 
			this.label8.AccessibleDescription = null;
			this.label8.AccessibleName = null;
			resources.ApplyResources(this.label8, "label8");
			this.label8.Font = null;
			this.label8.Name = "label8";
			// 
			// PropFilterset
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Font = null;
			this.Name = "PropFilterset";
			this.groupBoxBase.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region Event handling
		/// <summary>
		/// Every text change goes into the XML at once, so the node always holds the current box
		/// text. The Element at that position must already have a Name attribute.
		/// </summary>
		private void textBoxFW1Pos1_TextChanged(object sender, EventArgs e)
		{
			this.configurationXmlNode.SelectSingleNode("FilterChanger1/Element[@Position=0]/@Name").InnerText = this.textBoxFW1Pos1.Text;
		}

		private void textBoxFW1Pos2_TextChanged(object sender, EventArgs e)
		{
			this.configurationXmlNode.SelectSingleNode("FilterChanger1/Element[@Position=1]/@Name").InnerText = this.textBoxFW1Pos2.Text;
		}

		private void textBoxFW1Pos3_TextChanged(object sender, EventArgs e)
		{
			this.configurationXmlNode.SelectSingleNode("FilterChanger1/Element[@Position=2]/@Name").InnerText = this.textBoxFW1Pos3.Text;
		}

		private void textBoxFW1Pos4_TextChanged(object sender, EventArgs e)
		{
			this.configurationXmlNode.SelectSingleNode("FilterChanger1/Element[@Position=3]/@Name").InnerText = this.textBoxFW1Pos4.Text;
		}

		private void textBoxFW2Pos1_TextChanged(object sender, EventArgs e)
		{
			this.configurationXmlNode.SelectSingleNode("FilterChanger2/Element[@Position=0]/@Name").InnerText = this.textBoxFW2Pos1.Text;
		}

		private void textBoxFW2Pos2_TextChanged(object sender, EventArgs e)
		{
			this.configurationXmlNode.SelectSingleNode("FilterChanger2/Element[@Position=1]/@Name").InnerText = this.textBoxFW2Pos2.Text;
		}

		private void textBoxFW2Pos3_TextChanged(object sender, EventArgs e)
		{
			this.configurationXmlNode.SelectSingleNode("FilterChanger2/Element[@Position=2]/@Name").InnerText = this.textBoxFW2Pos3.Text;
		}

		/// <summary>
		/// Same as the handlers above, for position 3 of the second changer.
		/// </summary>
		private void textBoxFW2Pos4_TextChanged(object sender, EventArgs e)
		{
			this.configurationXmlNode.SelectSingleNode("FilterChanger2/Element[@Position=3]/@Name").InnerText = this.textBoxFW2Pos4.Text;
		}
		#endregion
	}
}
