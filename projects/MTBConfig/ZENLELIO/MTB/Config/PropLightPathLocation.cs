/*
 * Property page that hosts a light path location control. The base page handles each lifecycle
 * step first, and then the step goes to the control: the constructor binds it to the components
 * and configuration nodes, initFromConfig passes the loaded configuration, and activate follows.
 */
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
    public partial class PropLightPathLocation : PropBase
    {
        /// <summary>
        /// Builds the controls without calling Init, so the hosted control gets no nodes.
        /// </summary>
        public PropLightPathLocation()
        {
            InitializeComponent();
        }

        public PropLightPathLocation(TreeNode configTreeNode,
                                 XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode,
                                 IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode,
                   componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates the control.
            ucLightPathLocation1.Init(componentsXmlNode, configurationXmlNode);
        }

        /// <summary>
        /// Initialize the control with configuration.
        /// </summary>
        public override void initFromConfig(XmlNode config)
        {
            base.initFromConfig(config);

            ucLightPathLocation1.initFromConfig(config);
        }

        /// <summary>
        /// Call back function when property page is certainly displayed for the first time.
        /// </summary>
        public override void activate()
        {
            base.activate();

            ucLightPathLocation1.activate();
        }
    }
}
