/*
 * A WinForms user control that lets the user pick a light path location from a drop-down list and
 * writes the matching MTBId values into Component nodes of the enclosing MTBConfiguration XML.
 * Init stores the XML nodes and component names. activate needs Init and a GetMTBIdForLocation
 * handler first, because it asks that handler for an MTBId for every location and component pair.
 * Any change of selection writes the chosen item's MTBIds into the XML. A choice the user commits
 * is checked against other components that already hold one of those MTBIds, and a clash moves the
 * selection to a free location.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
    public partial class UCLightPathLocationEx : UserControl
    {
        XPathNavigator componentsXmlNode;
        XmlNode configurationXmlNode;
        string[] componentNames;

        /// <summary>
        /// Fills MTBId through the out parameter for one component name at one location.
        /// </summary>
        public delegate void GetMTBIdForLocationHandler(string componentName, string location, out string MTBId);

        /// <summary>
        /// activate raises this once per location per component name, with no null check.
        /// </summary>
        public event GetMTBIdForLocationHandler GetMTBIdForLocation;
        public UCLightPathLocationEx()
        {
            InitializeComponent();
        }

        public void Init(XPathNavigator componentsXmlNode, XmlNode configurationXmlNode, string[] componentNames)
        {
            this.componentsXmlNode = componentsXmlNode;
            this.configurationXmlNode = configurationXmlNode;
            this.componentNames = componentNames;
        }

        public void activate()
        {
            // Locations come from the comma-separated Data attribute, so "A,B" gives two items.
            // Each item gets one (Name, MTBId) pair per entry of componentNames, in that order.
            string[] Items = this.componentsXmlNode.SelectSingleNode("PropertyClass/@Data").InnerXml.Split(',');
            comboBox1.Items.Clear();
            foreach (string item in Items)
            {
                LPLItem lpLitem = new LPLItem(item);
                for (int i = 0; i < componentNames.Length; i++)
                {
                    string MTBId;
                    GetMTBIdForLocation(componentNames[i], item, out MTBId);
                    lpLitem.AddComponent(componentNames[i], MTBId);
                }
                comboBox1.Items.Add(lpLitem);
            }

            // Preselects the first item whose first component's MTBId equals the MTBId now stored
            // on the Component of that name. Only Components[0] is compared.
            for (int i = 0; i < comboBox1.Items.Count; i++)
            {
                string MTBId = ((LPLItem)comboBox1.Items[i]).Components[0].MTBId;
                string Name = ((LPLItem)comboBox1.Items[i]).Components[0].Name;
                XmlNode xmlNode = this.configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[@Name='" + Name + "']");
                if (xmlNode != null)
                {
                    if (MTBConfigUtil.GetInnerText(xmlNode.Attributes["MTBId"]) == MTBId)
                    {
                        // This also raises SelectedIndexChanged, which writes the same MTBIds back
                        // into the XML.
                        comboBox1.SelectedIndex = i;
                        break;
                    }
                }
            }
            if (comboBox1.SelectedIndex < 0)
            {
                SelectFreeLocation();
            }
        }

        /// <summary>
        /// Handles a choice the user commits. For each component, it finds the first Component
        /// anywhere in the configuration carrying that MTBId. If that node is not the Component
        /// with the same Name, another component already owns the location.
        /// </summary>
        private void comboBox1_SelectionChangeCommitted(object sender, EventArgs e)
        {
            LPLItem item = (LPLItem)comboBox1.SelectedItem;
            for (int i = 0; i < item.Components.Count; i++)
            {
                XmlNode node = this.configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration/.//Component[@MTBId='" + item.Components[i].MTBId + "']");
                if (node != null)
                {
                    XmlNode node2 = this.configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration/.//Component[@Name='" + item.Components[i].Name + "']");
                    if (node != node2)
                    {
                        string name = MTBConfigResource.GetComponentName(this.configurationXmlNode);
                        string name2 = MTBConfigResource.GetComponentName(node);
                        // Format arguments are this control's component name, the chosen
                        // location's display text and the name of the component that holds it.
                        ErrorMessageBox.Show(
                            new Exception(
                                string.Format(
                                    CultureInfo.InvariantCulture,
                                    MTBConfigResource.GetResString("Exception.LightPathLocation"),
                                    name, comboBox1.SelectedItem, name2)));
                        SelectFreeLocation();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Writes each component's MTBId onto the Component node with that Name, creating the
        /// attribute if it is absent. Names with no matching node are skipped.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            LPLItem item = (LPLItem)comboBox1.SelectedItem;
            for (int i = 0; i < item.Components.Count; i++)
            {
                XmlNode node = this.configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration/.//Component[@Name='" + item.Components[i].Name + "']");
                if (node != null)
                {
                    XmlAttribute attr = node.Attributes["MTBId"];
                    if (attr == null)
                    {
                        attr = node.OwnerDocument.CreateAttribute("MTBId");
                        node.Attributes.Append(attr);
                    }
                    attr.InnerText = item.Components[i].MTBId;
                }
            }
        }

        /// <summary>
        /// Picks the first item where no MTBId is held by a Component other than the one with the
        /// matching Name, else index 0. The inner loop stops at the first clash. For an item with
        /// components X and Y, if X's MTBId sits on the X node, node resets to null and Y is
        /// checked.
        /// </summary>
        private void SelectFreeLocation()
        {
            for (int i = 0; i < comboBox1.Items.Count; i++)
            {
                LPLItem item = (LPLItem)comboBox1.Items[i];
                XmlNode node = null;
                for (int j = 0; j < item.Components.Count && node == null; j++)
                {
                    node = this.configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration/.//Component[@MTBId='" + item.Components[j].MTBId + "']");
                    if (node != null)
                    {
                        XmlNode node2 = this.configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration/.//Component[@Name='" + item.Components[j].Name + "']");
                        if (node == node2)
                        {
                            node = null;
                        }
                    }
                }
                if (node == null)
                {
                    comboBox1.SelectedIndex = i;
                    return;
                }
            }
            comboBox1.SelectedIndex = 0;
        }

        private class LPLItem
        {
            public string ID { get; set; }
            /// <summary>
            /// Keys are 0, 1, 2… assigned in call order, so index i lines up with
            /// componentNames[i].
            /// </summary>
            SortedList<int, ComponentAttributes> m_Components = new SortedList<int, ComponentAttributes>();
            public LPLItem(string id)
            {
                ID = id;
            }
            /// <summary>
            /// The combo box shows this resource lookup of the location ID.
            /// </summary>
            public override string ToString()
            {
                return MTBConfigResource.GetComponentName(ID);
            }

            public void AddComponent(string Name, string MTBId)
            {
                m_Components.Add(m_Components.Count, new ComponentAttributes(Name, MTBId));
            }

            public SortedList<int, ComponentAttributes> Components
            {
                get { return m_Components; }
            }
        }

        class ComponentAttributes
        {
            public readonly string Name;
            public readonly string MTBId;
            public ComponentAttributes(string Name, string MTBId)
            {
                this.Name = Name;
                this.MTBId = MTBId;
            }
        }
    }
}
