/*
 * Lists up to four emission ranges, one for each "Area" child of the module's configuration node,
 * each shown as "EmissionLow - EmissionHigh". activate walks the Area nodes in document order.
 * getValue reads the text of one child element and replaces values of 4095 or more with "oo".
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Diagnostics.CodeAnalysis;
using ZENLELIO.MTB.Api;


namespace ZENLELIO.MTB.Config
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Inherited files with many references. Have do be there.")]
    public partial class PropEmissionFilter : PropBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropEmissionFilter"/> class.
        /// </summary>
        public PropEmissionFilter(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            // Adds the nine labels to groupBoxBase, which is inherited from PropBase.
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public override void activate()
        {
            base.activate();

            // Only direct "Area" children are read, and any beyond the fourth are ignored.
            XmlNodeList emissionAreaNodeList = configurationXmlNode.SelectNodes("Area");

            // Example: an Area with EmissionLow "500" and EmissionHigh "550" gives "500 - 550".
            // With no Area at all, the first row is still shown and reads " - ".
            if (emissionAreaNodeList.Count > 0)
                lblVal1.Text = getValue(emissionAreaNodeList[0], "EmissionLow") + " - " + getValue(emissionAreaNodeList[0], "EmissionHigh");
            else
                lblVal1.Text = " - ";

            // A missing second, third or fourth Area hides both its caption and its value label,
            // so no empty row is left.
            if (emissionAreaNodeList.Count > 1)
                lblVal2.Text = getValue(emissionAreaNodeList[1], "EmissionLow") + " - " + getValue(emissionAreaNodeList[1], "EmissionHigh");
            else
            {
                lblVal2.Visible = false;
                labelArea2.Visible = false;
            }

            if (emissionAreaNodeList.Count > 2)
                lblVal3.Text = getValue(emissionAreaNodeList[2], "EmissionLow") + " - " + getValue(emissionAreaNodeList[2], "EmissionHigh");
            else
            {
                lblVal3.Visible = false;
                labelArea3.Visible = false;
            }

            if (emissionAreaNodeList.Count > 3)
                lblVal4.Text = getValue(emissionAreaNodeList[3], "EmissionLow") + " - " + getValue(emissionAreaNodeList[3], "EmissionHigh");
            else
            {
                lblVal4.Visible = false;
                labelArea4.Visible = false;
            }
        }

        /// <summary>
        /// Reads the child element named entry from n. If it is absent the result is "" and val
        /// stays 0. Digits are parsed with the invariant culture, and text that is not an integer
        /// makes Int32.Parse throw. Example: "600" stays "600", and "4095" becomes "oo".
        /// </summary>
        private string getValue(XmlNode n, string entry)
        {
            string result = "";
            if (n[entry] != null)
                result = n[entry].InnerText;

            int val = 0;
            if (result.Length > 0)
                val = Int32.Parse(result, CultureInfo.InvariantCulture);
            if (val >= 4095)
                result = "oo";

            return result;
        }
    }

}
