/*
 * Shows one excitation range as a single "low - high" label, built from the "ExcitationLow" and
 * "ExcitationHigh" children of the module's configuration node.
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
    public partial class PropColibriExcitationFilter : PropBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropColibriExcitationFilter"/> class.
        /// </summary>
        public PropColibriExcitationFilter(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            // Adds the three labels to the inherited groupBoxBase.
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

            // Both bounds come straight from the module node, not from Area children. With Low
            // "350" and High "4095" the label reads "350 - oo", and with both missing it reads " -
            // ".
            lblVal1.Text = getValue(configurationXmlNode, "ExcitationLow") + " - " + getValue(configurationXmlNode, "ExcitationHigh");
        }

        private string getValue(XmlNode n, string entry)
        {
            string result = "";
            if (n[entry] != null)
                result = n[entry].InnerText;

            int val = 0;
            if (result.Length > 0)
                val = Int32.Parse(result, CultureInfo.InvariantCulture);
            // Any value of 4095 or more prints as "oo". An empty entry skips the parse and stays
            // "".
            if (val >= 4095)
                result = "oo";

            return result;
        }
    }
}
