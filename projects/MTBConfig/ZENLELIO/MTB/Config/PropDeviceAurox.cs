/*
 * On save, finds the Slave anywhere in the MTBConfiguration whose ChildId equals this device's
 * MyChildId and reads the LightPathLocation beside it. It writes that value into each of its own
 * components and writes it with an "Aurox," prefix into the components of the sibling whose
 * MyChildId is 9092.
 */
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
    public partial class PropDeviceAurox : PropDevice
    {
        public PropDeviceAurox()
            : base()
        {
            InitializeComponent();
        }

        public PropDeviceAurox(TreeNode configTreeNode,
                                 XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode,
                                 IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode,
                   componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
        }

        public override void prepareSave()
        {
            // The base save runs before the light path locations are written.
            base.prepareSave();

            string myChildId = MTBConfigUtil.GetInnerText(configurationXmlNode.Attributes["MyChildId"]);
            string lightPathId = MTBConfigUtil.GetInnerText(configurationXmlNode.SelectSingleNode("ancestor::MTBConfiguration/.//Slave[@ChildId='" + myChildId + "']/../LightPathLocation"));

            foreach (XmlNode auroxModuleNode in configurationXmlNode.SelectNodes("./Components/Component"))
            {
                MTBConfigUtil.SetElement(auroxModuleNode, "LightPathLocation", lightPathId);
            }
            // Example: lightPathId "X" is written as "Aurox,X".
            foreach (XmlNode cameraNode in configurationXmlNode.SelectNodes("../node()[@MyChildId='9092']/Components/Component"))   
            {
                MTBConfigUtil.SetElement(cameraNode, "LightPathLocation", "Aurox," + lightPathId);
            }
        }
    }
}
