/*
 * Shows up to four "Beamsplitter" values in read-only labels inside the inherited group box, one
 * value for each "Area" child of the module's configuration node. activate reads the Area nodes in
 * document order and passes each one to getValue, which turns the element's text into display
 * text.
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
    /// <summary>
    /// User control for editing the properties of a module in the MTB configuration tool.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Inherited files with many references. Have do be there.")]
    public partial class PropBeamSplitter : PropBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropBeamSplitter"/> class.
        /// </summary>
        public PropBeamSplitter(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            // The labels are added to groupBoxBase, which is inherited from PropBase and which the
            // designer part uses but does not create.
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer part initialises components to null, so this check skips the call when
            // no container exists.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public override void activate()
        {
            base.activate();

            // This relative XPath reads only direct "Area" children, in document order, and any
            // beyond the fourth are ignored.
            XmlNodeList mirrorAreaNodeList = configurationXmlNode.SelectNodes("Area");

            // With no Area, the first row stays visible and shows " - ". Rows 2 to 4 are hidden,
            // caption and value together, when their Area is absent.
            if (mirrorAreaNodeList.Count > 0)
                lblVal1.Text = getValue(mirrorAreaNodeList[0], "Beamsplitter");
            else
                lblVal1.Text = " - ";

            if (mirrorAreaNodeList.Count > 1)
                lblVal2.Text = getValue(mirrorAreaNodeList[1], "Beamsplitter");
            else
            {
                lblVal2.Visible = false;
                labelArea2.Visible = false;
            }

            if (mirrorAreaNodeList.Count > 2)
                lblVal3.Text = getValue(mirrorAreaNodeList[2], "Beamsplitter");
            else
            {
                lblVal3.Visible = false;
                labelArea3.Visible = false;
            }

            if (mirrorAreaNodeList.Count > 3)
                lblVal4.Text = getValue(mirrorAreaNodeList[3], "Beamsplitter");
            else
            {
                lblVal4.Visible = false;
                labelArea4.Visible = false;
            }

        }

        /// <summary>
        /// A missing child gives "", which leaves val at 0 and returns "". Text that is not an
        /// integer makes Int32.Parse throw. Example: "480" returns "480", and both "4095" and
        /// "5000" return "oo".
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
