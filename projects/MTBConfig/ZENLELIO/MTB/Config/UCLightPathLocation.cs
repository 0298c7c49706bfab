/*
 * Edits a configuration's LightPathLocation element through a drop-down list. Init must run first,
 * storing the catalogue navigator and the configuration node that the other methods use. activate
 * fills the list from the catalogue and selects the stored value, and each selection change writes
 * back through SetElement.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Chooses the component's LightPathLocation element from the comma-separated locations in
	/// the catalogue's PropertyClass/@Data.
	/// </summary>
	public class UCLightPathLocation : UserControl
	{
		private Label label1;
		private ComboBox comboBox1;
		private XPathNavigator componentsXmlNode;
		private XmlNode configurationXmlNode;

		public UCLightPathLocation()
		{
			this.label1 = new Label();
			this.comboBox1 = new ComboBox();
			this.label1.Location = new Point(0, 4);
			this.label1.Size = new Size(150, 20);
			this.label1.Text = "Light path location";
			this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBox1.Location = new Point(154, 0);
			this.comboBox1.Size = new Size(200, 21);
			this.comboBox1.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBox1);
		}

		public void Init(XPathNavigator componentsXmlNode, XmlNode configurationXmlNode)
		{
			this.componentsXmlNode = componentsXmlNode;
			this.configurationXmlNode = configurationXmlNode;
		}

		public void initFromConfig(XmlNode config)
		{
			// Only non-empty text overwrites, so a config lacking the element keeps the current
			// value.
			string location = MTBConfigUtil.GetInnerText(config["LightPathLocation"]);
			if (location.Length > 0)
			{
				MTBConfigUtil.SetElement(configurationXmlNode, "LightPathLocation", location);
			}
		}

		public void activate()
		{
			comboBox1.Items.Clear();
			XPathNavigator data = componentsXmlNode.SelectSingleNode("PropertyClass/@Data");
			if (data != null)
			{
				// Split does not trim, so "A, B" gives "A" and " B".
				comboBox1.Items.AddRange(data.Value.Split(','));
			}
			int index = comboBox1.Items.IndexOf(MTBConfigUtil.GetInnerText(configurationXmlNode["LightPathLocation"]));
			// An unknown stored value falls back to item 0; with no items the index stays -1.
			if (index < 0 && comboBox1.Items.Count > 0)
			{
				index = 0;
			}
			// Clear reset the selection, so an index of 0 or above fires SelectedIndexChanged and
			// a fallback value is written too.
			comboBox1.SelectedIndex = index;
		}

		private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			// At index -1 nothing is selected and nothing is written.
			if (comboBox1.SelectedItem != null)
			{
				MTBConfigUtil.SetElement(configurationXmlNode, "LightPathLocation", (string)comboBox1.SelectedItem);
			}
		}
	}
}
