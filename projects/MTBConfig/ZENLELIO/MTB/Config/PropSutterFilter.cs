using System;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Globalization;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Config;

namespace ZENLELIO.MTB.Config
{
    public partial class PropSutterFilter : PropBase
    {
        #region ControlData
        /// <summary>
        /// This is the Speed node of this page's own configuration, and only the track bar writes
        /// it.
        /// </summary>
        private XmlNode m_SpeedNode;
        #endregion ControlData

        public PropSutterFilter()
        {
            InitializeComponent();
        }

        public PropSutterFilter(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();

            // for this component we can use the default helper class because all previous based Sutter filter
            // wheels had only one MTBId
            ucLightPathLocation1.Init(componentsXmlNode, configurationXmlNode);

            // This is the first Speed element anywhere below the configuration node. It may be
            // null, in which case the slider writes nothing.
            m_SpeedNode = configurationXmlNode.SelectSingleNode(".//Speed");
            // The slider is inverted: Speed s is shown as 7 - s, so Speed 2 sets the slider to 5.
            // The slider range is 0 to 7, so Speed must lie in that range or setting Value throws.
            trackBarSpeed.Value = 7 - Int32.Parse(MTBConfigUtil.GetInnerText(m_SpeedNode), CultureInfo.InvariantCulture );
        }

        /// <summary>
        /// Sets config values with values from config and draws them on GUI.
        /// Called in preparation for opening the property page or import
        /// </summary>
        /// <param name="config"></param>
        public override void initFromConfig(XmlNode config)
        {
            ucLightPathLocation1.initFromConfig(config);

            // use speed node allready figured out in contructor
            XmlNode speedNodeInConfig = config.SelectSingleNode(".//Speed");
            trackBarSpeed.Value = 7 - Int32.Parse(MTBConfigUtil.GetInnerText(speedNodeInConfig), CultureInfo.InvariantCulture);
            // Setting Value in code does not raise Scroll. This call copies the imported speed
            // into this page's own Speed node.
            trackBarSpeed_Scroll(null,null);

            base.initFromConfig(config);
        }

        /// <summary>
        /// Called to let the driver prepare for its usage
        /// </summary>
        public override void activate()
        {
            base.activate();
            ucLightPathLocation1.activate();
        }

        private void trackBarSpeed_Scroll(object sender, EventArgs e)
        {
            if (m_SpeedNode != null)
                m_SpeedNode.InnerText = (7 - trackBarSpeed.Value).ToString(CultureInfo.InvariantCulture);
        }
    }
}
