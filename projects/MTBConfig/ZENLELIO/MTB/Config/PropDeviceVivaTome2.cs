/*
 * Propagates a light-path location from the device that lists this node as a Slave onto this
 * node's components and onto related nodes. prepareSave tries up to three XPath queries in order
 * to find the referencing Component. It builds the value from that Component's MTBId and this
 * node's prefix. It writes the value to this node's own components. It also writes it, with Aurox
 * in front, to sibling nodes with MyChildId 9085 and to every node those siblings list as a Slave.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
    public class PropDeviceVivaTome2 : PropDevice
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Initialisierung der Konfigurations GUI
        /// </summary>
        public PropDeviceVivaTome2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialisierung der Konfigurations GUI
        /// </summary>
        public PropDeviceVivaTome2(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, Api.IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
        }

        /// <summary>
        /// setzt die LightPathLocation der eigenen Components und der Components der angeschlossenen Lichtquelle
        /// </summary>
        public override void prepareSave()
        {
            base.prepareSave();

            string slaveName = configurationXmlNode.Attributes["Name"].InnerText;
            int myChildId = ((IHierarchy)this.configTreeNode.Tag).myChildId;
            string prefix = ((IHierarchy)this.configTreeNode.Parent.Tag).getChild(myChildId).prefix;

            // First try: a Component under any Device of the enclosing Devices list whose Slave
            // element matches this name and ChildId.
            XmlNode refNode = configurationXmlNode.SelectSingleNode("ancestor::Devices/Device/Components/Component[Slave = '" + slaveName + "' and Slave[@ChildId='" + myChildId + "']]");

            if (refNode == null)
            {
                // Second try: an ancestor Device that itself lists this node as Slave, using its
                // first Component.
                refNode = configurationXmlNode.SelectSingleNode("ancestor::Device[Slave='" + slaveName + "' and Slave[@ChildId='" + myChildId + "']]/Components/Component");
            }
            if (refNode == null)
            {
                // Third try: any Device in the enclosing Devices list with such a Slave element;
                // if this also finds nothing, refNode stays null and the next line throws.
                refNode = configurationXmlNode.SelectSingleNode("ancestor::Devices/Device[Slave='" + slaveName + "' and Slave[@ChildId='" + myChildId + "']]/Components/Component");
            }

            // MTBId X with prefix P gives X,P.
            string slaveMtbId = refNode.Attributes["MTBId"].InnerText + "," + prefix;

            // update LightPathLocation in Component Attributes
            foreach (XmlNode componentXmlNode in configurationXmlNode.SelectNodes("./Components/Component"))
            {
                MTBConfigUtil.SetElement(componentXmlNode, "LightPathLocation", slaveMtbId);
            }
            // Nodes under the same parent that carry MyChildId 9085 get the same location with
            // Aurox in front, for example Aurox,X,P.
            foreach (XmlNode componentXmlNode in configurationXmlNode.SelectNodes("../node()[@MyChildId='9085']/Components/Component"))
            {
                MTBConfigUtil.SetElement(componentXmlNode, "LightPathLocation", "Aurox," + slaveMtbId);
            }
            foreach (XmlNode slaveNode in configurationXmlNode.SelectNodes("../node()[@MyChildId='9085']/Slave"))
            {
                string childId = slaveNode.Attributes["ChildId"].InnerText;
                string name = slaveNode.InnerText;
                // Searches the whole configuration for any node whose MyChildId and Name match
                // this Slave entry, so devices attached to those siblings receive the same value.
                foreach (XmlNode componentXmlNode in configurationXmlNode.SelectNodes("ancestor::MTBConfiguration//node()[@MyChildId='" + childId + "' and @Name='" + name + "']/Components/Component"))
                {
                    MTBConfigUtil.SetElement(componentXmlNode, "LightPathLocation", "Aurox," + slaveMtbId);
                }
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only creates the component container and sets font-based scaling; no controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
