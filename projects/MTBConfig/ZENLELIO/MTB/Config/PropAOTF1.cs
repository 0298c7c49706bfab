/*
 * Works out which fast shutter an AOTF drives from its Slave children: the first Slave whose text
 * contains a dot and begins with "TIRFSlider" supplies the part after the first dot. prepareSave
 * turns that name into LightPathLocation and Functions elements on the configuration node. The
 * static GetAOTFFunctions runs the same scan and returns only the enum value, so the two mappings
 * have to be changed together. A missing or unrecognized name leads to None with an empty
 * location.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
    public partial class PropAOTF1 : PropBase
    {
        /// <summary>
        /// Builds the controls without binding any configuration nodes.
        /// </summary>
        public PropAOTF1() : base()
        {
            InitializeComponent();
        }

        public PropAOTF1(TreeNode configTreeNode,
                                 XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, 
                                 IMTBConfiguration MTBConfiguration) : 
            base(configTreeNode, configurationXmlNode, 
                 componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
        }

        public override void prepareSave()
        {
            // Stays "none" when no Slave matches, so the switch reaches the None case.
            string fastShutterName = "none";
            foreach (XmlNode slaveNode in 
                            this.configurationXmlNode.SelectNodes("Slave"))
            {
                char[] dot = new char[] {'.'};
                // Splits on every dot, so "TIRFSlider.FRAP" yields "FRAP" and "TIRFSlider.A.B"
                // yields only "A"; text with no dot gives one element and is skipped.
                string[] split  = slaveNode.InnerText.Split(dot);
                if (split.Length > 1  && 
                    split[0].CompareTo("TIRFSlider") == 0)
                {
                    fastShutterName = split[1];
                    // The first match wins and later Slave nodes are ignored.
                    break;
                }
            }

            string location;
            string functions;

            // Example: "TIRF" gives location "MTBTIRF" and functions "AOTF_TIRFShutter", the enum
            // member name.
            switch (fastShutterName)
            {
                case "TIRF": 
                    location = "MTBTIRF";
                    functions = MTBAOTFFunctions.AOTF_TIRFShutter.ToString();
                    break;
                case "FRAP":
                    location = "MTBFRAP";
                    functions = MTBAOTFFunctions.AOTF_FRAPShutter.ToString();
                    break;
                case "WelbetorCSU":
                    location = "MTBCSUShutter";
                    functions = MTBAOTFFunctions.AOTF_CSUShutter.ToString();
                    break;
                case "none":
                // Any name not listed is treated like "none".
                default:
                    location = "";
                    functions = MTBAOTFFunctions.None.ToString();
                    break;
            }

            // Both elements are rewritten on every save, including an empty location for None.
            MTBConfigUtil.SetElement(configurationXmlNode, "LightPathLocation", location);
            MTBConfigUtil.SetElement(configurationXmlNode, "Functions", functions);
        }

        /// <summary>
        /// Return the type of fast shutter from configuration.
        /// </summary>
        static public MTBAOTFFunctions GetAOTFFunctions(XmlNode configurationXmlNode)
        {
            string fastShutterName = "none";
            foreach (XmlNode slaveNode in
                            configurationXmlNode.SelectNodes("Slave"))
            {
                char[] dot = new char[] { '.' };
                string[] split = slaveNode.InnerText.Split(dot);
                if (split.Length > 1 &&
                    split[0].CompareTo("TIRFSlider") == 0)
                {
                    fastShutterName = split[1];
                    break;
                }
            }

            // Unlisted names skip the switch and reach the final return of None.
            switch (fastShutterName)
            {
                case "TIRF":
                    return MTBAOTFFunctions.AOTF_TIRFShutter;
                case "FRAP":
                    return MTBAOTFFunctions.AOTF_FRAPShutter;
                case "WelbetorCSU":
                    return MTBAOTFFunctions.AOTF_CSUShutter;
                case "none":
                    break;
            }

            return MTBAOTFFunctions.None;
        }
    }
}
