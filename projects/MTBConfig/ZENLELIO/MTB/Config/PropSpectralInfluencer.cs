/*
 * Summarises a spectral element. The comma-separated "Features" list becomes readable names, then
 * the transmission bands are listed, followed by either the block bands or the reflection bands,
 * one band per line. activate reads the module's configuration node and formats each band through
 * getValue as "low - high (efficiency%)".
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Diagnostics.CodeAnalysis;
using ZENLELIO.MTB.Api;


namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// User control for editing the properties of a module in the MTB configuration tool.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Inherited files with many references. Have do be there.")]
    public partial class PropSpectralInfluencer : PropBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropSpectralInfluencer"/> class.
        /// </summary>
        public PropSpectralInfluencer(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            // Adds the six labels to the inherited groupBoxBase.
            InitializeComponent();
        }

        public override void activate()
        {
            base.activate();

            StringBuilder text = new StringBuilder();
            string features = configurationXmlNode.SelectSingleNode("Features").InnerText;
            // Split always yields at least one piece, so at least one ", " is appended and the
            // Remove below always has two trailing characters to cut. Example: "Ex,BS" becomes the
            // two looked-up names joined by ", ".
            foreach (string feature in features.Split(new char[] { ',' }))
            {
                text.Append(MTBConfigResource.GetResString("Dichroic." + feature));
                text.Append(", ");
            }
            text = text.Remove(text.Length - 2, 2);
            labelUsage.Text = text.ToString();

            labelArea1.Text = MTBConfigResource.GetResString("Dichroic.Transmission");
            XmlNodeList transmissionNodeList = configurationXmlNode.SelectNodes("Transmission");
            // The builder is reused, so it is cleared before each list. AppendLine puts each band
            // on its own line.
            text.Clear();
            foreach (XmlNode transmissionNode in transmissionNodeList)
                text.AppendLine(getValue(transmissionNode));
            lblVal1.Text = text.ToString();

            // Contains matches substrings of the whole list, not whole features. Ex or Em takes
            // priority: when either is present, the block bands are shown and the method returns.
            // Reflection bands therefore appear only for BS or BC without Ex or Em. If none of
            // these match, labelArea2 and lblVal2 keep their designer text.
            if (features.Contains("Ex") || features.Contains("Em"))
            {
                labelArea2.Text = MTBConfigResource.GetResString("Dichroic.Block");
                XmlNodeList blockNodeList = configurationXmlNode.SelectNodes("Block");
                text.Clear();
                foreach (XmlNode blockNode in blockNodeList)
                    text.AppendLine(getValue(blockNode));
                lblVal2.Text = text.ToString();
                return;
            }

            if (features.Contains("BS") || features.Contains("BC"))
            {
                labelArea2.Text = MTBConfigResource.GetResString("Dichroic.Reflection");
                XmlNodeList reflectionNodeList = configurationXmlNode.SelectNodes("Reflection");
                text.Clear();
                foreach (XmlNode reflectionNode in reflectionNodeList)
                    text.AppendLine(getValue(reflectionNode));
                lblVal2.Text = text.ToString();
            }
        }

        /// <summary>
        /// A missing attribute leaves its part empty and efficiency at 0, and only a High of
        /// exactly "4095" becomes "oo". Example: Low "400", High "4095" and Efficiency "0.9" give
        /// "400nm - oo (90%)". The percentage is formatted with the current culture, unlike the
        /// invariant parse.
        /// </summary>
        private string getValue(XmlNode n)
        {
            string result = string.Empty;
            if (n == null)
                return result;

            string low = string.Empty;
            string high = string.Empty;
            double efficiency = 0;

            if (n.Attributes["Low"] != null)
            {
                low = n.Attributes["Low"].InnerText;
                low += "nm";
            }
            if (n.Attributes["High"] != null)
            {
                high = n.Attributes["High"].InnerText;
                high += "nm";
            }
            if (high == "4095nm")
                high = "oo";
            if (n.Attributes["Efficiency"] != null)
                efficiency = double.Parse(n.Attributes["Efficiency"].InnerText, System.Globalization.CultureInfo.InvariantCulture) * 100;

            return string.Format("{0} - {1} ({2}%)", low, high, efficiency);
        }
    }
}
