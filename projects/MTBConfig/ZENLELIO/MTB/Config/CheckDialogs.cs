/*
 * Builds read-only diagnostic tables. CheckResultForm supplies a detailed ListView with one column
 * per header. Each subclass runs a single query in its constructor and adds one row per result.
 * Three read the component catalogue or the configuration XML through XPath, and one asks the
 * server's IMTBConfiguration. Nothing is refreshed after construction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Debug dialogs of the Debug menu: each fills a table once at construction.
	/// </summary>
	public class CheckResultForm : Form
	{
		private ListView listViewResult;

		protected CheckResultForm(string title, params string[] columns)
		{
			listViewResult = new ListView();
			listViewResult.Dock = DockStyle.Fill;
			listViewResult.View = View.Details;
			listViewResult.FullRowSelect = true;
			foreach (string column in columns)
			{
				// Every column gets a fixed width of 150 pixels.
				listViewResult.Columns.Add(column, 150);
			}
			Controls.Add(listViewResult);
			ClientSize = new Size(620, 400);
			Text = title;
		}

		protected void AddRow(params string[] cells)
		{
			listViewResult.Items.Add(new ListViewItem(cells));
		}
	}

	/// <summary>
	/// The light path places of the catalogue: every configuration element with an MTBId.
	/// </summary>
	public class CheckLightPath : CheckResultForm
	{
		public CheckLightPath(XPathNavigator MTBComponents)
			: base("Check light path", "Node", "MTBId", "LightPathLocation")
		{
			// Matches any descendant of a node's Configuration that carries MTBId. Its Name comes
			// from that element itself, not from the enclosing Node.
			XPathNodeIterator it = MTBComponents.Select("/MTBComponents/Nodes/Node/Configuration//*[@MTBId]");
			while (it.MoveNext())
			{
				AddRow(it.Current.GetAttribute("Name", ""), it.Current.GetAttribute("MTBId", ""), MTBConfigUtil.GetInnerText(it.Current, "LightPathLocation"));
			}
		}
	}

	/// <summary>
	/// The predecessors MTBConfigLightPath.UpdateConfiguration computed for every component.
	/// </summary>
	public class CheckConfigurationLightPath : CheckResultForm
	{
		public CheckConfigurationLightPath(XmlDocument XmlConfiguration)
			: base("Check configuration light path", "Component", "MTBId", "ObsPredec", "TLPredec", "RLPredec")
		{
			// A missing ObsPredec, TLPredec or RLPredec child makes comp[...] null, and that null
			// is passed to MTBConfigUtil.GetInnerText as is.
			foreach (XmlNode comp in XmlConfiguration.SelectNodes("//MTBConfiguration//Component[@MTBId]"))
			{
				AddRow(MTBConfigUtil.GetInnerText(comp.Attributes["Name"]), MTBConfigUtil.GetInnerText(comp.Attributes["MTBId"]),
					MTBConfigUtil.GetInnerText(comp["ObsPredec"]), MTBConfigUtil.GetInnerText(comp["TLPredec"]), MTBConfigUtil.GetInnerText(comp["RLPredec"]));
			}
		}
	}

	/// <summary>
	/// How many catalogue configurations use each MTBId.
	/// </summary>
	public class CheckMTBIds : CheckResultForm
	{
		public CheckMTBIds(XPathNavigator MTBComponents)
			: base("Check MTB ids", "MTBId", "Count")
		{
			// Sorted by the default string comparer, so the rows come out in ID order.
			SortedDictionary<string, int> ids = new SortedDictionary<string, int>();
			XPathNodeIterator it = MTBComponents.Select("/MTBComponents/Nodes/Node/Configuration//@MTBId");
			while (it.MoveNext())
			{
				int count;
				// TryGetValue leaves count at 0 for an unseen ID, so the first sighting stores 1;
				// an ID used three times ends at 3.
				ids.TryGetValue(it.Current.Value, out count);
				ids[it.Current.Value] = count + 1;
			}
			foreach (KeyValuePair<string, int> id in ids)
			{
				AddRow(id.Key, id.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
		}
	}

	/// <summary>
	/// The server's answer to GetConfigurationNames.
	/// </summary>
	public class CheckGetConfigurationNames : CheckResultForm
	{
		public CheckGetConfigurationNames(IMTBConfiguration MTBConfiguration)
			: base("Check GetConfigurationNames", "Configuration", "Microscope")
		{
			string[] names;
			string[] microscopes;
			// The returned string goes into the title. The names array drives the row count; with
			// 3 names and 2 microscopes, the third Microscope cell stays empty.
			Text += ": " + MTBConfiguration.GetConfigurationNames(out names, out microscopes);
			for (int i = 0; i < names.Length; i++)
			{
				AddRow(names[i], i < microscopes.Length ? microscopes[i] : "");
			}
		}
	}
}
