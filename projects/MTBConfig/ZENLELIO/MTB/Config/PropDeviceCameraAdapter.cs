/*
 * Keeps a device node's XML in step with the component or device that lists it as a Slave. It
 * rewrites this node's own component MTBId and the LightPathLocation of its other components. The
 * lookup uses the node's Name attribute and the child id from the tree node's IHierarchy tag. The
 * prefix comes from the parent's matching child entry. init calls prepareSave right after
 * base.init, so this rewrite also happens on initialization.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
    public class PropDeviceCameraAdapter : PropDevice
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Initialisierung der Konfigurations GUI
        /// </summary>
        public PropDeviceCameraAdapter()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Initialisierung der Konfigurations GUI
        /// </summary>
        public PropDeviceCameraAdapter(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, Api.IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
        }

        /// <summary>
        /// overridden to call prepareSave() right after initialization
        /// </summary>
        public override void init()
        {
            base.init();
            this.prepareSave();
        }
        
        /// <summary>
        /// braucht man für die CameraAdapter um somit die doppelte Verwendung des Attributes Name bei der Generierung der MTB.xml zu unterbinden
        /// </summary>
        public override void prepareSave()
        {
            base.prepareSave();

            string slaveName = configurationXmlNode.Attributes["Name"].InnerText;
            int myChildId = ((IHierarchy)configTreeNode.Tag).myChildId;
            string prefix = ((IHierarchy)this.configTreeNode.Parent.Tag).getChild(myChildId).prefix;

            // Searches the whole MTBConfiguration for a Component whose Slave element has this
            // name and a matching ChildId attribute.
            XmlNode refNode = configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration//Component[Slave = '" + slaveName + "' and Slave[@ChildId='" + myChildId + "']]");

            if (refNode == null)
            {
                // Fallback: an ancestor Device that lists this node as its Slave, taking its first
                // Component.
                refNode = configurationXmlNode.SelectSingleNode("ancestor::Device[Slave='" + slaveName + "' and Slave[@ChildId='" + myChildId + "']]/Components/Component");
            }
            // Requires that one of the two queries matched, since a null refNode throws here.
            string slaveMtbId = refNode.Attributes["MTBId"].InnerText;
            // Avoids doubling the prefix: slave id MTBCameraAdapter_A with prefix P gives
            // MTBCameraAdapter_A_P, and slave id A gives MTBCameraAdapter_A_P as well.
            if (slaveMtbId.StartsWith("MTBCameraAdapter_"))
            {
                this.configurationXmlNode["Components"]["Component"].Attributes["MTBId"].InnerText = slaveMtbId + "_" + prefix;
            }
            else
            {
                this.configurationXmlNode["Components"]["Component"].Attributes["MTBId"].InnerText = "MTBCameraAdapter_" + slaveMtbId + "_" + prefix;
            }

            // update LightPathLocation in Component Attributes
            foreach (XmlNode componentXmlNode in configurationXmlNode.SelectNodes(".//Component[not(contains(@MTBId,'_'))]"))
            {
                // Only descendant Components whose MTBId has no underscore are touched, so the
                // adapter component renamed above is skipped; with slave id A and prefix P the
                // value is A,P.
                MTBConfigUtil.SetElement(componentXmlNode, "LightPathLocation", slaveMtbId + "," + prefix);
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

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
