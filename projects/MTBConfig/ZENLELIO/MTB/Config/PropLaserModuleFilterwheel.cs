/*
 * Rewrites the display names of the laser module filter changer's elements when the page is saved,
 * so that they name the functions assigned to the AOTFs. `prepareSave` reads the function of
 * `MTBAOTF1` and the optional `MTBAOTF2` from the sibling `Device` node. It turns each function
 * into English and German names with `GetDisplayNameForAOTFFunctions`. For each changer element it
 * then resolves `Name` as a resource id and substitutes the AOTF placeholders via
 * `GetElementNameFromAOTFFunctions`. Results go into `DisplayName`, and into `DisplayName-de` when
 * the German text differs.
 */
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Globalization;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Config;

namespace ZENLELIO.MTB.Config
{
    public partial class PropLaserModuleFilterwheel : PropDevice
    {
        public PropLaserModuleFilterwheel()
        {
            InitializeComponent();
        }

        public PropLaserModuleFilterwheel(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the GUI is closed and has been updated in order to generate the config data
        /// </summary>
        public override void prepareSave()
        {
            // The base save runs first; the name rewriting below only adds attributes to changer
            // elements.
            base.prepareSave();

            // AOTF components are searched one level up under `../Device/Components`, not below
            // this node.
            MTBAOTFFunctions funcAomt1 = PropAOTF1.GetAOTFFunctions(configurationXmlNode.SelectSingleNode("../Device/Components/Component[@MTBId='MTBAOTF1']"));
            // The invariant culture serves as the English variant for every name computed here.
            string name_AOTF1_en = GetDisplayNameForAOTFFunctions(funcAomt1, "AOTF1", CultureInfo.InvariantCulture);
            string name_AOTF1_de = GetDisplayNameForAOTFFunctions(funcAomt1, "AOTF1", CultureInfo.GetCultureInfo("de"));

            XmlNode nodeAotf2 = configurationXmlNode.SelectSingleNode("../Device/Components/Component[@MTBId='MTBAOTF2']");
            // Without `MTBAOTF2`, the function stays 0 and both names stay null. The null English
            // name later makes `GetElementNameFromAOTFFunctions` keep only the text before the
            // first '/'.
            MTBAOTFFunctions funcAomt2 = 0;
            string name_AOTF2_en = null;
            string name_AOTF2_de = null;
            if (nodeAotf2 != null)
            {
                funcAomt2 = PropAOTF1.GetAOTFFunctions(nodeAotf2);
                name_AOTF2_en = GetDisplayNameForAOTFFunctions(funcAomt2, "AOTF2", CultureInfo.InvariantCulture);
                name_AOTF2_de = GetDisplayNameForAOTFFunctions(funcAomt2, "AOTF2", CultureInfo.GetCultureInfo("de"));
            }

            // The changer is looked up below this node; if it is missing, nothing is rewritten.
            XmlNode ndeFilterChanger = configurationXmlNode.SelectSingleNode("Components/Component[@MTBId='MTBLaserModuleFilterChanger']");
            if (ndeFilterChanger != null)
            {
                foreach (XmlNode ndeElement in ndeFilterChanger.SelectNodes("ChangerElements/Element"))
                {
                    XmlAttribute attName = ndeElement.Attributes["Name"];
                    string text_in_configfile = MTBConfigUtil.GetInnerText(attName);

                    // determine the english text from the entry in the config file ignoring fallback strings found in the resource file
                    string text_en_from_textid = MTBConfigResource.GetComponentName(text_in_configfile, CultureInfo.InvariantCulture);
                    string text_en_from_resources = null;
                    // `GetComponentName` returning its input unchanged means no resource entry
                    // exists. Such an element is skipped, and any existing display attributes are
                    // left as they are.
                    if (text_en_from_textid != text_in_configfile)
                        text_en_from_resources = GetElementNameFromAOTFFunctions(text_en_from_textid, name_AOTF1_en, name_AOTF2_en);
                    if (text_en_from_resources != null)
                    {
                        // determine the german text from the entry in the config file ignoring fallback strings found in the resource file
                        string text_de_from_textid = MTBConfigResource.GetComponentName(text_in_configfile, CultureInfo.GetCultureInfo("de"));
                        // The same unchanged-input test detects a missing German translation.
                        if (text_de_from_textid == text_in_configfile)
                        {
                            // fall back: set German text to English text iff no translation found
                            text_de_from_textid = text_en_from_textid;
                        }

                        // The German attribute is written only when the element text or either
                        // AOTF name differs between the languages; otherwise an existing
                        // `DisplayName-de` is left untouched.
                        XmlAttribute attNameDe;
                        // write the German name if it is different from the English one
                        if (text_de_from_textid != text_en_from_textid || name_AOTF1_de != name_AOTF1_en || name_AOTF2_de != name_AOTF2_en)
                        {
                            string text_de_from_resources = GetElementNameFromAOTFFunctions(text_de_from_textid, name_AOTF1_de, name_AOTF2_de);
                            attNameDe = ndeElement.Attributes["DisplayName-de"];
                            if (attNameDe == null)
                            {
                                attNameDe = ndeElement.OwnerDocument.CreateAttribute("DisplayName-de");
                                ndeElement.Attributes.InsertAfter(attNameDe, attName);
                            }

                            attNameDe.InnerText = text_de_from_resources;
                        }
                        attNameDe = ndeElement.Attributes["DisplayName"];
                        if (attNameDe == null)
                        {
                            attNameDe = ndeElement.OwnerDocument.CreateAttribute("DisplayName");
                            // Both new attributes are inserted right after `Name`, so for an
                            // element that had neither, the order ends up as `Name`,
                            // `DisplayName`, `DisplayName-de`.
                            ndeElement.Attributes.InsertAfter(attNameDe, attName);
                        }

                        attNameDe.InnerText = text_en_from_resources;
                    }
                } // name of element
            }
        }

        private string GetElementNameFromAOTFFunctions(string nameFromResource, string replace_AOTF1, string replace_AOTF2)
        {
            // Plain ordinal substitution. For example, "AOTF1/AOTF2" with "TIRF" and
            // "Manipulation" gives "TIRF/Manipulation".
            string result = nameFromResource.Replace("AOTF1", replace_AOTF1);
            if (replace_AOTF2 != null)
            {
                result = result.Replace("AOTF2", replace_AOTF2);
                return result;
            }
            else
            {
                // With no second AOTF, "AOTF1/AOTF2" and "TIRF" give "TIRF"; text without '/' is
                // returned whole.
                return result.Split('/')[0];
            }
        }

        private string GetDisplayNameForAOTFFunctions(MTBAOTFFunctions AOTFFunctions, string AOTFName, CultureInfo culture)
        {
            // look for best match according to given functions
            string fallback_name_en = null;
            string resource_id = null;
            // Only the three listed values get a function name; `None` and any other value return
            // the plain `AOTFName`, e.g. "AOTF1".
            switch (AOTFFunctions)
            {
                case MTBAOTFFunctions.None: return AOTFName;
                case MTBAOTFFunctions.AOTF_TIRFShutter:
                    resource_id = "FRAP.AOTFFunction_TIRF";
                    fallback_name_en = "TIRF";
                    break;
                case MTBAOTFFunctions.AOTF_FRAPShutter:
                    resource_id = "FRAP.AOTFFunction_FRAP";
                    fallback_name_en = "Manipulation";
                    break;
                case MTBAOTFFunctions.AOTF_CSUShutter:
                    resource_id = "FRAP.AOTFFunction_CSU";
                    fallback_name_en = "Spinning Disk";
                    break;
                default: return AOTFName;
            }

            // determine language
            string result = MTBConfigResource.GetComponentName(resource_id, culture);
            // A result equal to the id means no resource entry, so the fixed English fallback is
            // used even when the German culture was requested.
            if (result == resource_id)
            {
                result = fallback_name_en;
            }
            return result;
        }
    }
}
