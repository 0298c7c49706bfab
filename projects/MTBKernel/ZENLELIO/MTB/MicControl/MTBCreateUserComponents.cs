/*
 * Builds XML markup for user-defined microscope components (REO reflectors, reflector-type
 * modules, objectives and virtual reflectors) from entry interfaces, and stores such markup or
 * named settings in the user components document of an IMTBConfiguration. Each builder appends
 * fixed tags and entry values to a StringBuilder, passes text values through EscapeXml, and
 * returns one Node element as a string. AddToUserComponentsFile takes such a string, replaces the
 * first existing Node with the same Name under /UserComponents/Nodes, and writes the whole
 * document back. MTBUserSettings runs the same read, replace and write cycle for one element
 * directly under the root. Each write reads the stored document afresh and no static fields exist,
 * so no state is carried between calls.
 */
using System;
using System.Text;
using System.Xml; 
using System.Globalization;
using System.Security;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Object to hand over data to create a reflector node (id='reflector')
    /// </summary>
    public class MTBCreateUserComponents
    {
        /// <summary>
        /// Module types parsed from the entry's module-type text in Reflector; None, Objective and
        /// Misc have no switch case there, so their nodes get an empty element class prefix, icon
        /// and ACRModuleType, and the PropBase property class.
        /// </summary>
        public enum RefModuleType
        {
            None,
            Objective,
            Reflector,
            Contrast,
            Optovar,
            Filter,
            Beamsplitter,
            Fluorochrome,
            Misc
        }

        /// <summary>
        /// Produces a fixed-shape node whose only variable part is the escaped Name; unlike
        /// Reflector, it has no null check on the entries object.
        /// </summary>
        public static string REOReflector(IGetREOReflectorEntries getEntries)
        {
            StringBuilder sb = new StringBuilder();

            // Builds one REO_Reflector node as a single XML string, and the Name value is written
            // into both Name and AutoConfigID, escaped for the markup.
            sb.AppendFormat("<Node Name='{0}' Type='REO_Reflector' AutoConfigID='{0}' AutoDefined='true' Version='1.2'>", EscapeXml(getEntries.Name));
            // AppendFormat with an empty argument array copies the literal as is, but a brace
            // added to any of these literals would have to be doubled or the call throws a
            // FormatException.
            sb.AppendFormat("<Configuration Parent='.//ChangerElements'>", new object[0]);
            sb.AppendFormat("<Element Class='MTBCtrlChangerElement,MTBKernel' Name='{0}' Position='0'/>", EscapeXml(getEntries.Name));
            sb.AppendFormat("</Configuration>", new object[0]);
            sb.AppendFormat("<Icon>Reflector</Icon>", new object[0]);
            sb.AppendFormat("<PropertyClass>ZENLELIO.MTB.Config.PropReflector</PropertyClass>", new object[0]);
            sb.AppendFormat("</Node>", new object[0]);

            return sb.ToString();
        }

        public static string Reflector(IGetReflectorEntries getReflEntries)
        {
            // A null entries object yields an empty string, which XmlDocument.LoadXml in
            // AddToUserComponentsFile rejects with an XmlException.
            if(null == getReflEntries)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            // Trailing spaces and commas are trimmed before parsing, so "Reflector, " parses as
            // Reflector; Enum.Parse is case-sensitive here and throws an ArgumentException for a
            // name outside RefModuleType.
            RefModuleType rt = (RefModuleType)Enum.Parse( typeof(RefModuleType), getReflEntries.x13_ModuleType.TrimEnd(new char[] { ' ', ',' }));

            string type          = "";
            string aqType        = "";
            string icon          = "";
            // Defaults used by every type without its own case; Reflector overrides both the
            // property class and the display name.
            string propertyClass = "PropBase";
            string displayName   = getReflEntries.x10_LongName;

            // map reflector types to aquila defined types
            switch (rt)
            {
                case RefModuleType.Reflector:   // aqtype = 2
                    type = "MTBCtrlReflector";
                    aqType = "2";
                    icon = "Reflector";
                    propertyClass = "PropReflector";
                    // IDs without the "User." prefix get a composed display name: ShortName1 "38",
                    // Features 1 and LongName "GFP" give "38 HE GFP", and with Features 0 they
                    // give "38 GFP"; only bit 0 of Features is tested.
                    if (getReflEntries.x11_ID.StartsWith("User.") == false)
                        displayName = getReflEntries.x15_ShortName1 + ((getReflEntries.x65_Features & 1) > 0 ? " HE " : " ") + getReflEntries.x10_LongName;
                    break;
                case RefModuleType.Contrast:    // aqtype = 3
                    type = "MTBCtrlContrast";
                    aqType = "3";
                    icon = "ContrastElement";
                    break;
                case RefModuleType.Optovar:     // aqtype = 4
                    type = "MTBCtrlOptovar";
                    aqType = "4";
                    icon = "Optovar";
                    break;
                case RefModuleType.Filter:      // aqtype = 5
                    type = "MTBCtrlChangerElement";
                    aqType = "5";
                    icon = "Reflector";
                    break;
                case RefModuleType.Beamsplitter:// aqtype = 6
                    type = "MTBCtrlChangerElement";
                    aqType = "6";
                    icon = "Reflector";
                    break;
                case RefModuleType.Fluorochrome:// aqtype = 7
                    type = "MTBCtrlReflector";
                    aqType = "7";
                    icon = "Reflector";
                    break;
            }
            // The ID becomes both the Name that AddToUserComponentsFile matches on and the
            // AutoConfigID, while the Type attribute is the same for every module type.
            sb.AppendFormat("<Node Name='{0}' Type='Reflector' AutoConfigID='{0}' DisplayName='{1}' AutoDefined='true' Version='1.2'>", EscapeXml(getReflEntries.x11_ID), EscapeXml(displayName));
            sb.AppendFormat("<Configuration Parent='.//ChangerElements'>", new object[0]);
                // The class name is not escaped because it comes only from the literals in the
                // switch above.
                sb.AppendFormat("<Element Class='{0},MTBKernel' Name='{1}' Position='0'>", type, EscapeXml(getReflEntries.x11_ID));
                sb.AppendFormat("<Usage>{0}</Usage>", getReflEntries.x12_Usage);
                // Invariant culture keeps the decimal point, so a magnification of 1.6 is written
                // as "1.6" under any thread culture rather than "1,6".
                if (rt == RefModuleType.Optovar)
                    sb.AppendFormat("<Magnification>{0}</Magnification>", getReflEntries.x20_Magnification.ToString(CultureInfo.InvariantCulture));
                else if (rt == RefModuleType.Reflector)
                {
                    // Up to four Area blocks are written in order; a set whose five values are all
                    // zero adds nothing.
                    sb.Append(CreateReflectorArea(getReflEntries.x30_ExcLow1, getReflEntries.x31_ExcHigh1, getReflEntries.x32_Splitter1, getReflEntries.x33_EmisLow1, getReflEntries.x34_EmisHigh1));
                    sb.Append(CreateReflectorArea(getReflEntries.x40_ExcLow2, getReflEntries.x41_ExcHigh2, getReflEntries.x42_Splitter2, getReflEntries.x43_EmisLow2, getReflEntries.x44_EmisHigh2));
                    sb.Append(CreateReflectorArea(getReflEntries.x50_ExcLow3, getReflEntries.x51_ExcHigh3, getReflEntries.x52_Splitter3, getReflEntries.x53_EmisLow3, getReflEntries.x54_EmisHigh3));
                    sb.Append(CreateReflectorArea(getReflEntries.x60_ExcLow4, getReflEntries.x61_ExcHigh4, getReflEntries.x62_Splitter4, getReflEntries.x63_EmisLow4, getReflEntries.x64_EmisHigh4));
                    sb.AppendFormat("<Features>{0}</Features>", getReflEntries.x65_Features);
                }
                else if(rt == RefModuleType.Contrast)
                    sb.AppendFormat("<Contrast>{0}</Contrast>", getReflEntries.x21_Contrast);
                // Holds the type number chosen in the switch, such as "2" for Reflector or "6" for
                // Beamsplitter.
                sb.AppendFormat("<ACRModuleType>{0}</ACRModuleType>", aqType);
                sb.AppendFormat("<ACRVersion>1</ACRVersion>", new object[0]);
                // Fluorochrome elements carry no order number or name elements, only the display
                // name on the Node.
                if (rt != RefModuleType.Fluorochrome)
                {
                    sb.AppendFormat("<OrderNo>{0}</OrderNo>", getReflEntries.x14_Ordernumber);
                    sb.AppendFormat("<ShortName1>{0}</ShortName1>", EscapeXml(getReflEntries.x15_ShortName1));
                    sb.AppendFormat("<ShortName2>{0}</ShortName2>", EscapeXml(getReflEntries.x16_ShortName2));
                    sb.AppendFormat("<LongName>{0}</LongName>", EscapeXml(getReflEntries.x10_LongName));
                }
                // Beamsplitter elements get transmission and reflection values with their bounds,
                // while Contrast elements get transmission bounds plus the X and Y pixel shifts.
                if (rt == RefModuleType.Beamsplitter)
                {
                    sb.AppendFormat("<Transm>{0}</Transm>", getReflEntries.x29_Transmission);
                    sb.AppendFormat("<TransmLow>{0}</TransmLow>", getReflEntries.x2A_LowerTransmission);
                    sb.AppendFormat("<TransmHigh>{0}</TransmHigh>", getReflEntries.x2B_UpperTransmission);
                    sb.AppendFormat("<Refl>{0}</Refl>", getReflEntries.x26_Reflexion);
                    sb.AppendFormat("<ReflLow>{0}</ReflLow>", getReflEntries.x27_LowerReflexion);
                    sb.AppendFormat("<ReflHigh>{0}</ReflHigh>", getReflEntries.x28_UpperReflexion);
                }
                else if (rt == RefModuleType.Contrast)
                {
                    sb.AppendFormat("<TransmLow>{0}</TransmLow>", getReflEntries.x22_LowerTransmission);
                    sb.AppendFormat("<TransmHigh>{0}</TransmHigh>", getReflEntries.x23_UpperTransmission);
                    sb.AppendFormat("<XShift>{0}</XShift>", getReflEntries.x24_PixelShiftX);
                    sb.AppendFormat("<YShift>{0}</YShift>", getReflEntries.x25_PixelShiftY);                    
                }
                sb.AppendFormat("</Element>", new object[0]);
            sb.AppendFormat("</Configuration>", new object[0]);
            sb.AppendFormat("<Icon>{0}</Icon>", icon);
            sb.AppendFormat("<PropertyClass>ZENLELIO.MTB.Config.{0}</PropertyClass>", propertyClass);
            sb.AppendFormat("</Node>", new object[0]);
            return sb.ToString();
        }

        /// <summary>
        /// Returns an empty string when all five values are zero; otherwise all five are written,
        /// including zeros, so (0, 0, 500, 0, 0) still yields a full Area with four zero elements.
        /// </summary>
        private static string CreateReflectorArea(ushort exLo, ushort exHi, ushort splitter, ushort emLo, ushort emHi)
        {
            StringBuilder sb = new StringBuilder("");
            if (exLo != 0 || exHi != 0 || splitter != 0 || emLo != 0 || emHi != 0)
            {
                sb.AppendFormat("<Area>", new object[0]);
                    sb.AppendFormat("<ExcitationLow>{0}</ExcitationLow>", exLo);
                    sb.AppendFormat("<ExcitationHigh>{0}</ExcitationHigh>", exHi);
                    sb.AppendFormat("<Beamsplitter>{0}</Beamsplitter>", splitter);
                    sb.AppendFormat("<EmissionLow>{0}</EmissionLow>", emLo);
                    sb.AppendFormat("<EmissionHigh>{0}</EmissionHigh>", emHi);
                sb.AppendFormat("</Area>", new object[0]);
            }
            return sb.ToString();
        }

        private static string EscapeXml(object value)
        {
            // Convert.ToString turns null into an empty string, and SecurityElement.Escape
            // replaces the characters <, >, &, ' and " with entities; this keeps values inside the
            // single-quoted attributes, so a name such as "Set 'A'" becomes "Set &apos;A&apos;".
            return SecurityElement.Escape(Convert.ToString(value));
        }
	    /// <summary>
	    /// Creates component node for objective 
	    /// </summary>
	    /// <param name="getObjEntries">get entries</param>
	    /// <returns>component node</returns>
        public static string Objective(IGetObjectiveEntries getObjEntries)
        {
            StringBuilder sb = new StringBuilder();

            // The ID supplies Name and AutoConfigID and the entry name supplies DisplayName; like
            // REOReflector, this builder does not check the entries object for null.
            sb.AppendFormat("<Node Name='{0}' Type='Objective' AutoConfigID='{0}' DisplayName='{1}' AutoDefined='true' Version='1.2'>", EscapeXml(getObjEntries.xn7_ID), EscapeXml(getObjEntries.xn0_Name));
                sb.AppendFormat("<Configuration Parent='ChangerElements'>", new object[0]);
                    sb.AppendFormat("<Element Class='MTBCtrlObjective,MTBKernel' Name='{0}' DisplayName='{1}' Position='0'>", EscapeXml(getObjEntries.xn7_ID), EscapeXml(getObjEntries.xn0_Name));
                        // Magnification, aperture and cover slip thickness are formatted with
                        // invariant culture so that the stored numbers always use a decimal point.
                        sb.AppendFormat("<Magnification>{0}</Magnification>", getObjEntries.xn2_Magnification.ToString(CultureInfo.InvariantCulture));
                        sb.AppendFormat("<Aperture>{0}</Aperture>", getObjEntries.xn3_Aperture.ToString(CultureInfo.InvariantCulture));
                        // The immersion element always starts with "Air," followed by the entry's
                        // immersion value.
                        sb.AppendFormat("<Immersion>Air,{0}</Immersion>", getObjEntries.xn4_Immersion);
                        sb.AppendFormat("<Contrast>{0}</Contrast>", getObjEntries.xn5_Contrast);
                        sb.AppendFormat("<Features>{0}</Features>", getObjEntries.xn8_Features);
                        sb.AppendFormat("<WorkingDistance>{0}</WorkingDistance>", getObjEntries.xn6_WorkingDistance);
                        sb.AppendFormat("<OrderNo>{0}</OrderNo>", getObjEntries.xn1_OrderID);
                        sb.AppendFormat("<ACRModuleType>1</ACRModuleType>", new object[0]);
                        sb.AppendFormat("<ACRVersion>1</ACRVersion>", new object[0]);
                        sb.AppendFormat("<ACRChip>0</ACRChip>", new object[0]);
                        sb.AppendFormat("<Category>{0}</Category>", getObjEntries.xn9_Category);
                        sb.AppendFormat("<LongName>{0}</LongName>", EscapeXml(getObjEntries.xn0_Name));
                        // CoverSlipMin is read from the xnB entry and CoverSlipMax from the xnA
                        // entry.
                        sb.AppendFormat("<CoverSlipMin>{0}</CoverSlipMin>", getObjEntries.xnB_CoverSlipThicknessMin.ToString(CultureInfo.InvariantCulture));
                        sb.AppendFormat("<CoverSlipMax>{0}</CoverSlipMax>", getObjEntries.xnA_CoverSlipThicknessMax.ToString(CultureInfo.InvariantCulture));
                        sb.AppendFormat("<TransmLow>{0}</TransmLow>", getObjEntries.xnD_LowerTransmission);
                        sb.AppendFormat("<TransmHigh>{0}</TransmHigh>", getObjEntries.xnC_UpperTransmission);
                        byte dicPrism = getObjEntries.x8n_DICPrism;
                        // The prism element is written only for values below 100: a value of 3
                        // gives <TLDICPrism>3</TLDICPrism>, while 100 through 255 leave the
                        // element out.
                        if(dicPrism < 100)
                            sb.AppendFormat("<TLDICPrism>{0}</TLDICPrism>", dicPrism);
                    sb.AppendFormat("</Element>", new object[0]);
                sb.AppendFormat("</Configuration>", new object[0]);
                sb.AppendFormat("<Icon>Objective</Icon>", new object[0]);
                sb.AppendFormat("<PropertyClass>ZENLELIO.MTB.Config.PropObjective</PropertyClass>", new object[0]);
            sb.AppendFormat("</Node>", new object[0]);
            return sb.ToString();
        }

        /// <summary>
        /// The element points to other changer elements by their IDs (external and internal
        /// excitation filter, beamsplitter, emission filter and reflector), with every value
        /// escaped.
        /// </summary>
        public static string VirtualReflector(IGetVirtualReflectorEntries getVirtualReflEntries)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("<Node Name='{0}' Type='AquilaVirtualReflector' AutoConfigID='{0}' DisplayName='{1}' AutoDefined='true' Version='1.2'>", EscapeXml(getVirtualReflEntries.x13_ID), EscapeXml(getVirtualReflEntries.x10_LongName));
                sb.AppendFormat("<Configuration Parent='.//ChangerElements'>", new object[0]);
                    sb.AppendFormat("<Element Class='MTBCtrlVirtualReflector,MTBKernel' Name='{0}' DisplayName='{1}' Position='0'>", EscapeXml(getVirtualReflEntries.x13_ID), EscapeXml(getVirtualReflEntries.x10_LongName));
                        sb.AppendFormat("<LongName>{0}</LongName>", EscapeXml(getVirtualReflEntries.x10_LongName));
                        sb.AppendFormat("<ShortName1>{0}</ShortName1>", EscapeXml(getVirtualReflEntries.x11_ShortName1));
                        sb.AppendFormat("<ShortName2>{0}</ShortName2>", EscapeXml(getVirtualReflEntries.x12_ShortName2));
                        sb.AppendFormat("<ExtExcitationFilter>{0}</ExtExcitationFilter>", EscapeXml(getVirtualReflEntries.x17_ExternalExcitationChangerElementID));
                        sb.AppendFormat("<ExcitationFilter>{0}</ExcitationFilter>", EscapeXml(getVirtualReflEntries.x16_InternalExcitationChangerElementID));
                        sb.AppendFormat("<Beamsplitter>{0}</Beamsplitter>", EscapeXml(getVirtualReflEntries.x15_BeamsplitterChangerElementID));
                        sb.AppendFormat("<EmissionFilter>{0}</EmissionFilter>", EscapeXml(getVirtualReflEntries.x14_EmissionChangerElementID));
                        sb.AppendFormat("<Reflector>{0}</Reflector>", EscapeXml(getVirtualReflEntries.x18_ReflectorChangerElementID));
                    sb.AppendFormat("</Element>", new object[0]);
                sb.AppendFormat("</Configuration>", new object[0]);
                sb.AppendFormat("<Icon>Reflector</Icon>", new object[0]);
                sb.AppendFormat("<PropertyClass>ZENLELIO.MTB.Config.PropVirtualReflector</PropertyClass>", new object[0]);
            sb.AppendFormat("</Node>", new object[0]);
            return sb.ToString();
        } 

        /// <summary>
        /// Write a component node into the user component file
        /// and replace it if already existing.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="componentNode"></param>
        /// <returns></returns>
        public static XmlNode AddToUserComponentsFile(IMTBConfiguration config,string componentNode)
        {
            XmlDocument doc = new XmlDocument();
            // The stored document is read in full on every call; LoadXml throws an XmlException if
            // that text is not well-formed.
            doc.LoadXml(config.ReadUserComponents());

            XmlDocument docNew = new XmlDocument();
            // The component string must be exactly one well-formed root element, as the builders
            // above produce.
            docNew.LoadXml(componentNode);
            // Without a Name attribute nothing is removed, so the node is only appended and
            // duplicates can build up.
            XmlAttribute attrName = docNew.DocumentElement.Attributes["Name"];

            if(attrName != null)
            {
                // The names are compared outside XPath, so a name that contains a quote matches too.
                // Only the first node with a matching name is removed before the new one is added.
                XmlNode nodeExisting = null;
                // The [@Name] filter ensures that every node visited has the Name attribute read
                // in the comparison.
                foreach (XmlNode node in doc.SelectNodes("/UserComponents/Nodes/Node[@Name]"))
                    if (nodeExisting == null && node.Attributes["Name"].Value == attrName.InnerText)
                        nodeExisting = node;
                if(nodeExisting != null)
                    nodeExisting.ParentNode.RemoveChild(nodeExisting);
            }

            // A node from another XmlDocument cannot be appended directly; ImportNode makes a deep
            // copy owned by doc.
            XmlNode newNode = doc.ImportNode(docNew.DocumentElement, true);

            // The XmlNode indexer returns null when a child element is missing, so a stored
            // document without UserComponents/Nodes causes a NullReferenceException here before
            // anything is written.
            doc["UserComponents"]["Nodes"].AppendChild(newNode);

            // The whole document is written back, and the returned node belongs to this in-memory
            // copy, not to the stored text.
            config.WriteUserComponents(doc.OuterXml);
            return newNode;
        }
    }

    /// <summary>
    /// Simple utility class to store user settings in the UserComponents.
    /// </summary>
    public static class MTBUserSettings
    {
        /// <summary>
        /// create the storage identifier from base string
        /// </summary>
        /// <param name="baseIdentifier"></param>
        /// <returns></returns>
        public static string GetIdentifier(string baseIdentifier)
        {
            // A base of "Stage" gives "Settings_Stage", which is used both as an XPath step and as
            // an element name, so the result must be a valid XML name.
            return string.Format("Settings_{0}", baseIdentifier); 
        }

        /// <summary>
        /// Write an xml formatted string with a user identifier into the UserComponents node.
        /// This method will delete an existing user setting node with the transferred identifier 
        /// and write the complete new node to the user component file.
        /// </summary>
        /// <param name="config">MTB configuration.</param>
        /// <param name="baseIdentifier">The base name for the user identifier.</param>
        /// <param name="settings">The settings to store.</param>
        public static XmlNode WriteSetting(IMTBConfiguration config, string baseIdentifier, string settings)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(config.ReadUserComponents());

            string identifier = GetIdentifier(baseIdentifier);

            // Only a direct child of the root with this name is looked up, and only the first
            // match is removed.
            XmlNode nodeExisting = doc.SelectSingleNode("/UserComponents/" + identifier);
            if (nodeExisting != null)
                nodeExisting.ParentNode.RemoveChild(nodeExisting);

            XmlDocument docNew = new XmlDocument();
            // The settings text is inserted without escaping, so it must be well-formed XML
            // content: "<Speed>3</Speed>" becomes
            // "<Settings_Stage><Speed>3</Speed></Settings_Stage>", while a bare "<" makes LoadXml
            // throw.
            docNew.LoadXml(string.Format("<{0}>{1}</{0}>", identifier, settings));
            XmlNode newNode = doc.ImportNode(docNew.DocumentElement, true);

            // The setting is appended as the last child of the root, after any existing Nodes
            // element.
            doc["UserComponents"].AppendChild(newNode);

            config.WriteUserComponents(doc.OuterXml);

            return newNode;
        }
    }
}
