/*
 * When the page initializes, it sets the lamp's MTBId from the MTBId of the component or device
 * that lists this lamp as a Slave under the same ChildId. When that MTBId is present, it also sets
 * LightPathLocation. In both values the parent tree node's prefix for this child is appended when
 * that prefix is non-empty.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
    public partial class PropOtherLamp : PropBase
    {
        public PropOtherLamp(TreeNode configTreeNode,
                                 XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode,
                                 IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode,
                   componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
        }

        public override void init()
        {
            base.init();

            // The Name attribute and the tree node's child id select the owning node, and the
            // prefix comes from the parent tree entry for the same child id.
            string name = configurationXmlNode.Attributes["Name"].InnerText;
            int childID = ((IHierarchy)configTreeNode.Tag).myChildId;
            string currentPrefix = ((IHierarchy)configTreeNode.Parent.Tag).getChild(childID).prefix;

            // The predicate requires one Slave whose text equals the name and one Slave whose
            // ChildId matches; each condition is tested on its own against any Slave.
            XmlNode comp = configurationXmlNode.SelectSingleNode("../Component[Slave = '" + name + "' and Slave[@ChildId='" + childID + "']]");
            if (comp == null)
            {
                // Fallback to device component
                comp = configurationXmlNode.SelectSingleNode("ancestor::Devices/Device[Slave = '" + name + "' and Slave[@ChildId='" + childID + "']]");
            }
            string abbr = MTBConfigUtil.GetInnerText(comp.Attributes["MTBId"]);
            // Examples: with no abbreviation and prefix "P" the MTBId becomes "MTBOtherLamp_P",
            // and with an empty prefix it becomes "MTBOtherLamp".
            if (String.IsNullOrEmpty(abbr))
            {
                if (currentPrefix.Length > 0)
                {
                    configurationXmlNode.Attributes["MTBId"].InnerText = "MTBOtherLamp_" + currentPrefix;
                }
                else
                {
                    configurationXmlNode.Attributes["MTBId"].InnerText = "MTBOtherLamp";
                }
            }
            else
            {
                // Examples with prefix "P": abbr "MTBOtherLamp_X" gives "MTBOtherLamp_X_P" and
                // abbr "L" gives "MTBOtherLamp_L_P"; without a prefix, "L" gives "MTBOtherLamp_L".
                if (abbr.StartsWith("MTBOtherLamp_"))
                {
                    if (currentPrefix.Length > 0)
                    {
                        configurationXmlNode.Attributes["MTBId"].InnerText = abbr + "_" + currentPrefix;
                    }
                    else
                    {
                        configurationXmlNode.Attributes["MTBId"].InnerText = abbr;
                    }
                }
                else
                {
                    if (currentPrefix.Length > 0)
                    {
                        configurationXmlNode.Attributes["MTBId"].InnerText = "MTBOtherLamp_" + abbr + "_" + currentPrefix;
                    }
                    else
                    {
                        configurationXmlNode.Attributes["MTBId"].InnerText = "MTBOtherLamp_" + abbr;
                    }
                }
                // Creates the element if it is missing so that the indexer below returns a node;
                // with no abbreviation this branch is not reached and LightPathLocation stays
                // untouched.
                if (configurationXmlNode["LightPathLocation"] == null)
                {
                    XmlNode llid = configurationXmlNode.OwnerDocument.CreateElement("LightPathLocation");
                    configurationXmlNode.AppendChild(llid);
                }
                if (currentPrefix.Length > 0)
                {
                    // Example: abbr "L" and prefix "P" give "L,P".
                    configurationXmlNode["LightPathLocation"].InnerText = abbr + "," + currentPrefix;
                }
                else
                {
                    configurationXmlNode["LightPathLocation"].InnerText = abbr;
                }
            }
        }
    }
}
