/*
 * Stores the configuration node, catalogue navigator, user components node, tree node and
 * configuration that a property page works on. Setting the catalogue navigator parses its Child
 * entries into the children array, each with its Type entries, and resolves the icon index.
 * getChild and HasChildType answer lookups from that array. init adds child-id-dependent entries
 * once both XML nodes are set, and initFromConfig copies saved connection attributes and
 * simulation elements onto a Device node. activate, deactivate and prepareSave are empty hooks for
 * subclasses.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Base of all property pages: holds the node's configuration, catalogue and tree nodes and
	/// the child slots the catalogue gives the node (Child[@Id]/Type).
	/// </summary>
	public class PropBase : UserControl, IPropertyPage, IHierarchy
	{
		protected GroupBox groupBoxBase;
		protected XmlNode m_configurationXmlNode;
		protected int m_myChildId;
		/// <summary>
		/// Overwritten whenever componentsXmlNode is set, so a value given through IconID before
		/// that is lost.
		/// </summary>
		private int m_IconID;
		private XPathNavigator m_componentsXmlNode;
		private XmlNode m_userComponentsXmlNode;
		private TreeNode m_configTreeNode;
		private IMTBConfiguration m_MTBConfiguration;
		private bool m_mayBeDeleted = true;
		/// <summary>
		/// Starts as an empty array and the setter always assigns a new one, so children and
		/// getChild never see null.
		/// </summary>
		private Child[] m_children = new Child[0];

		public PropBase()
		{
			this.groupBoxBase = new GroupBox();
			this.groupBoxBase.Dock = DockStyle.Fill;
			this.groupBoxBase.Name = "groupBoxBase";
			this.Controls.Add(this.groupBoxBase);
			this.Name = "PropBase";
		}

		public PropBase(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode,
			XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
			: this()
		{
			m_configTreeNode = configTreeNode;
			m_configurationXmlNode = configurationXmlNode;
			m_userComponentsXmlNode = userComponentsXmlNode;
			m_MTBConfiguration = MTBConfiguration;
			// Assigned through the property rather than the field so that the child slots and icon
			// index get parsed.
			this.componentsXmlNode = componentsXmlNode;
			if (configTreeNode != null)
			{
				this.groupBoxBase.Text = configTreeNode.Text;
			}
		}

		/// <summary>
		/// Root nodes get the main form too; a root without a page class of its own (the
		/// automatic configuration node) needs nothing of it.
		/// </summary>
		public PropBase(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode,
			XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration, MainForm mainForm)
			: this(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
		{
		}

		#region IPropertyPage

		public int IconID
		{
			get { return m_IconID; }
			set { m_IconID = value; }
		}

		/// <summary>
		/// Setting the catalogue node reads its child slots and its icon index
		/// (/MTBComponents/Icons/&lt;Icon&gt;, 0 if none).
		/// </summary>
		public XPathNavigator componentsXmlNode
		{
			get { return m_componentsXmlNode; }
			set
			{
				m_componentsXmlNode = value;
				ArrayList children = new ArrayList();
				// Reset before parsing, so a null navigator leaves icon 0 and an empty child list.
				m_IconID = 0;
				if (value != null)
				{
					XPathNodeIterator it = value.Select("Child[@Id]");
					while (it.MoveNext())
					{
						Child child = new Child();
						// A non-numeric Id makes int.Parse throw; by then the new navigator is
						// already stored, while m_children keeps its previous array.
						child.childId = int.Parse(it.Current.GetAttribute("Id", ""), System.Globalization.CultureInfo.InvariantCulture);
						// XPathNavigator.GetAttribute returns an empty string for a missing
						// attribute, so absent Position, Prefix or Default become "".
						child.position = it.Current.GetAttribute("Position", "");
						child.prefix = it.Current.GetAttribute("Prefix", "");
						child.defaultChild = it.Current.GetAttribute("Default", "");
						XPathNodeIterator types = it.Current.Select("Type");
						while (types.MoveNext())
						{
							child.AddType(new ChildType(types.Current.Value, types.Current.GetAttribute("AutoConfigClass", ""),
								types.Current.GetAttribute("AutoConfigParameters", "")));
						}
						children.Add(child);
					}
					XPathNavigator icon = value.SelectSingleNode("Icon");
					if (icon != null)
					{
						// The icon name becomes part of an absolute path from the document root,
						// so an Icon text X reads /MTBComponents/Icons/X.
						XPathNavigator index = value.SelectSingleNode("/MTBComponents/Icons/" + icon.Value);
						if (index != null)
						{
							// On a non-numeric value TryParse writes 0, the same as having no
							// icon.
							int.TryParse(index.Value, out m_IconID);
						}
					}
				}
				// The array is replaced only after every slot has parsed, so lookups never see a
				// half-built list.
				m_children = (Child[])children.ToArray(typeof(Child));
			}
		}

		public XmlNode userComponentsXmlNode
		{
			get { return m_userComponentsXmlNode; }
			set { m_userComponentsXmlNode = value; }
		}

		public XmlNode configurationXmlNode
		{
			get { return m_configurationXmlNode; }
			set { m_configurationXmlNode = value; }
		}

		public TreeNode configTreeNode
		{
			get { return m_configTreeNode; }
			set { m_configTreeNode = value; }
		}

		public IMTBConfiguration MTBConfiguration
		{
			get { return m_MTBConfiguration; }
			set { m_MTBConfiguration = value; }
		}

		public bool mayBeDeleted
		{
			get { return m_mayBeDeleted; }
			set { m_mayBeDeleted = value; }
		}

		public virtual void activate()
		{
		}

		public virtual void deactivate()
		{
		}

		/// <summary>
		/// Runs once the node and its children are in place (MyChildId set): inserts what the
		/// catalogue's ChildIdDependant entries give for this child id.
		/// </summary>
		public virtual void init()
		{
			if (m_configurationXmlNode != null && m_componentsXmlNode != null)
			{
				ChildIdDependant.InsertDependancies(m_configurationXmlNode, m_componentsXmlNode);
			}
		}

		public virtual void prepareSave()
		{
		}

		/// <summary>
		/// On a device the saved connection and simulation settings replace the catalogue's, as
		/// PropDevice.initFromConfig does, with the simulated firmware's class and identity.
		/// </summary>
		public virtual void initFromConfig(XmlNode config)
		{
			// Only Device nodes change; attributes missing from config keep their current values.
			if (configurationXmlNode.Name == "Device")
			{
				foreach (string name in new string[] { "PortType", "PortNo", "PortBaudAddr", "RTSCTS", "CANConnection" })
				{
					if (config.Attributes[name] != null)
						MTBConfigUtil.SetAttribute(configurationXmlNode, name, config.Attributes[name].InnerText);
				}
				foreach (string name in new string[] { "SimulationMode", "SimulationClass", "Simulation" })
				{
					if (config[name] == null)
						continue;
					// A deep ImportNode is needed because config may belong to another document.
					// The copy replaces a same-named element; otherwise it goes before Components,
					// or at the end when no Components child exists.
					XmlNode copy = configurationXmlNode.OwnerDocument.ImportNode(config[name], true);
					if (configurationXmlNode[name] != null)
						configurationXmlNode.ReplaceChild(copy, configurationXmlNode[name]);
					else
						configurationXmlNode.InsertBefore(copy, configurationXmlNode["Components"]);
				}
			}
		}

		#endregion

		#region IHierarchy

		public Child[] children
		{
			get { return m_children; }
		}

		public string myType
		{
			// Empty when there is no catalogue node or it has no Type attribute.
			get { return m_componentsXmlNode == null ? "" : m_componentsXmlNode.GetAttribute("Type", ""); }
		}

		public int myChildId
		{
			get { return m_myChildId; }
			set { m_myChildId = value; }
		}

		public Child getChild(int childID)
		{
			// Linear search that returns the first slot with this id, so later slots with a
			// duplicate id are never found; null when none matches.
			foreach (Child child in m_children)
			{
				if (child.childId == childID)
				{
					return child;
				}
			}
			return null;
		}

		public bool HasChildType(int childId, string type)
		{
			Child child = getChild(childId);
			// False both for an unknown child id and for a type that the slot does not list.
			return child != null && child.getChildType(type) != null;
		}

		#endregion
	}
}
