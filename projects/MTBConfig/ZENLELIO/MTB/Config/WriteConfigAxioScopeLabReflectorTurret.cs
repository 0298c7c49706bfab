/*
 * Pushes a reflector turret's per-position module data from the XML configuration into the stand's
 * Main descriptor block through MTBConfigIOPhoenix. Write locks the Main descriptor and checks the
 * configured position count against a count read from the Reflector node. Then, for each
 * configured position, it parses every field and lets ReadArea fill up to four filter-area value
 * sets. It writes a common text part plus a block chosen by the module type. A position whose
 * stored name already equals the configured name is left untouched. Any parse or device error is
 * caught, the descriptor is unlocked, an error box is shown and false is returned; otherwise
 * UpdateDescriptor follows.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// create all informations from config file and write it to the microscope stand.
    /// </summary>
    public class WriteConfigAxioScopeLabReflectorTurret : IWriteConfigAxioImager
    {

        /// <summary>
        /// Module kinds accepted in an element's ACRModuleType text; the member name, not its
        /// number, is written to the device as the type string, and the value selects which extra
        /// descriptor entries follow the common part.
        /// </summary>
        public enum RefModuleType
        {
            None = 0,
            Reflector = 2,
            Contrast = 3,
            Optovar = 4,
            Filter = 5,
            Beamsplitter = 6,
            Fluorochrome = 7,
            Misc = 8
        }


        public bool Write(XmlNode node, MTBConfigIOPhoenix io, XPathNavigator mtbComponents)
        {
            // Declared outside the try so the catch can name the component in its message; it
            // stays empty if GetComponentName itself throws.
            string sNodeName = "";
            try
            {
                sNodeName = MTBConfigResource.GetComponentName(node);
                // Taken before any entry is written; the catch path unlocks it again on failure.
                io.LockDescriptor(PhxNode.Main);

                // int.Parse throws on empty or non-numeric text, which lands in the catch and
                // aborts the whole component before any write.
                int numPositions = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
                byte[] num = new byte[1];
                // The place count reported by the device also bounds the loop below, so XML
                // elements for positions at or beyond it are never read.
                int numPlaces = io.ReadShort(PhxNode.Reflector, 24, 80, 8, num, 500, 1, 3);
                // A mismatch aborts before anything is written; for example, a six-position
                // configuration against a device reporting five places fails here.
                if (numPositions != numPlaces)
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), sNodeName));
                }

                for (int i = 0; i < numPlaces; i++)
                {
                    // Positions are zero-based; a position with no Element in the XML is skipped
                    // and its descriptor left as it is.
                    XmlNode rangierhilfe = node.SelectSingleNode("ChangerElements/Element[@Position='" + i.ToString(CultureInfo.InvariantCulture) + "']");
                    if (rangierhilfe != null)
                    {
                        // One descriptor per position, numbered consecutively from 5377: position
                        // 0 uses 5377 and position 3 uses 5380.
                        PhxDescriptorID descriptorID = (PhxDescriptorID)(5377 + i);

                        string sModuleType = MTBConfigUtil.GetInnerText(rangierhilfe["ACRModuleType"]);
                        RefModuleType modType = RefModuleType.None;

                        // Empty type text keeps None, which later makes the position write only
                        // the common part and the two filter entries.
                        if (sModuleType.Length > 0)
                        {
                            // Enum.Parse is case-sensitive here, so an unknown name throws
                            // ArgumentException and fails the component. A numeric string such as
                            // "2" also parses, and ToString below then yields "Reflector".
                            modType = (RefModuleType)Enum.Parse(typeof(RefModuleType), sModuleType);
                        }

                        // write standard part                    
                        string sLongName = MTBConfigUtil.GetInnerText(rangierhilfe["LongName"]);
                        // The Name attribute, not a child element, is the key compared against
                        // descriptor entry 17 further down.
                        string sName = MTBConfigUtil.GetInnerText(rangierhilfe.Attributes["Name"]);
                        // This placeholder name is stored as empty, so an empty slot compares
                        // equal to an empty stored name and is not rewritten.
                        if (sName == "Reflector.none")
                        {
                            sName = string.Empty;
                        }
                        string sUsage = MTBConfigUtil.GetInnerText(rangierhilfe["Usage"]);
                        string sTypeStr = modType.ToString();
                        string orderNo = MTBConfigUtil.GetInnerText(rangierhilfe["OrderNo"]);
                        string shortName1 = MTBConfigUtil.GetInnerText(rangierhilfe["ShortName1"]);
                        string shortName2 = MTBConfigUtil.GetInnerText(rangierhilfe["ShortName2"]);

                        // Both stay zero; they are only written for None modules, where they clear
                        // the filter mask entries.
                        ulong filtermask = 0;
                        ulong filterhigh = 0;

                        string sRead = MTBConfigUtil.GetInnerText(rangierhilfe["Magnification"]);
                        // Missing magnification defaults to 1.0, the value then written for
                        // Optovar modules.
                        float optMag = sRead.Length > 0 ? float.Parse(sRead, CultureInfo.InvariantCulture) : 1.0f;

                        string contrastType = MTBConfigUtil.GetInnerText(rangierhilfe["Contrast"]);

                        sRead = MTBConfigUtil.GetInnerText(rangierhilfe["TransmLow"]);
                        // short.Parse throws OverflowException outside -32768..32767, which aborts
                        // the component through the catch.
                        short contrTransLow = sRead.Length > 0 ? short.Parse(sRead, CultureInfo.InvariantCulture) : (short)0;

                        sRead = MTBConfigUtil.GetInnerText(rangierhilfe["TransmHigh"]);
                        short contrTransHigh = sRead.Length > 0 ? short.Parse(sRead, CultureInfo.InvariantCulture) : (short)0;

                        sRead = MTBConfigUtil.GetInnerText(rangierhilfe["XShift"]);
                        // Missing shifts default to -128; sbyte.Parse rejects any text outside
                        // -128..127.
                        sbyte contrShiftX = sRead.Length > 0 ? sbyte.Parse(sRead, CultureInfo.InvariantCulture) : (sbyte)-128;

                        sRead = MTBConfigUtil.GetInnerText(rangierhilfe["YShift"]);
                        sbyte contrShiftY = sRead.Length > 0 ? sbyte.Parse(sRead, CultureInfo.InvariantCulture) : (sbyte)-128;


                        sRead = MTBConfigUtil.GetInnerText(rangierhilfe["Refl"]);
                        // Byte values accept 0..255; this and the next three values are written
                        // only for Beamsplitter modules.
                        byte beamsReflectivity = sRead.Length > 0 ? byte.Parse(sRead, CultureInfo.InvariantCulture) : (byte)0;

                        sRead = MTBConfigUtil.GetInnerText(rangierhilfe["ReflLow"]);
                        short beamsColorRefLow = sRead.Length > 0 ? short.Parse(sRead, CultureInfo.InvariantCulture) : (short)0;

                        sRead = MTBConfigUtil.GetInnerText(rangierhilfe["ReflHigh"]);
                        short beamsColorRefHigh = sRead.Length > 0 ? short.Parse(sRead, CultureInfo.InvariantCulture) : (short)0;

                        sRead = MTBConfigUtil.GetInnerText(rangierhilfe["Transm"]);
                        byte beamsTransmittance = sRead.Length > 0 ? byte.Parse(sRead, CultureInfo.InvariantCulture) : (byte)0;

                        // All twenty area values start at zero so areas absent from the XML are
                        // still written, as zeros, for Reflector modules.
                        ushort excLow1 = 0;
                        ushort excHigh1 = 0;
                        ushort splitter1 = 0;
                        ushort emisLow1 = 0;
                        ushort emisHigh1 = 0;

                        ushort excLow2 = 0;
                        ushort excHigh2 = 0;
                        ushort splitter2 = 0;
                        ushort emisLow2 = 0;
                        ushort emisHigh2 = 0;

                        ushort excLow3 = 0;
                        ushort excHigh3 = 0;
                        ushort splitter3 = 0;
                        ushort emisLow3 = 0;
                        ushort emisHigh3 = 0;

                        ushort excLow4 = 0;
                        ushort excHigh4 = 0;
                        ushort splitter4 = 0;
                        ushort emisLow4 = 0;
                        ushort emisHigh4 = 0;

                        XmlNodeList areaList = rangierhilfe.SelectNodes("Area");
                        // Only the first four Area elements are used and any further ones are
                        // ignored; for example, three areas fill sets 1 to 3 and set 4 stays zero.
                        for (int iArea = 0; iArea < areaList.Count; iArea++)
                        {
                            if (iArea == 0)
                            {
                                ReadArea(areaList[iArea], out excLow1, out excHigh1, out splitter1, out emisLow1, out emisHigh1);
                            }
                            else if (iArea == 1)
                            {
                                ReadArea(areaList[iArea], out excLow2, out excHigh2, out splitter2, out emisLow2, out emisHigh2);
                            }
                            else if (iArea == 2)
                            {
                                ReadArea(areaList[iArea], out excLow3, out excHigh3, out splitter3, out emisLow3, out emisHigh3);
                            }
                            else if (iArea == 3)
                            {
                                ReadArea(areaList[iArea], out excLow4, out excHigh4, out splitter4, out emisLow4, out emisHigh4);
                            }
                        }


                        sRead = MTBConfigUtil.GetInnerText(rangierhilfe["Features"]);
                        // Features byte, written only for Reflector modules after the four area
                        // sets.
                        byte features = sRead.Length > 0 ? byte.Parse(sRead, CultureInfo.InvariantCulture) : (byte)0;

                        // Entry 17 holds the stored name; when it already matches, every write for
                        // this position is skipped, so changed fields under an unchanged name
                        // never reach the device.
                        if (io.ReadTextDescriptorEntry(PhxNode.Main, descriptorID, 17) != sName)
                        {
                            // The common text part is written for every module type.
                            io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 16, Can29DescriptorEntryDataFormat.Text, sLongName);         // LongName
                            io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 18, Can29DescriptorEntryDataFormat.Text, sUsage);            // Usage
                            io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 19, Can29DescriptorEntryDataFormat.Text, sTypeStr);          // TypeStr
                            io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 20, Can29DescriptorEntryDataFormat.Text, orderNo);           // OrderNo
                            io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 21, Can29DescriptorEntryDataFormat.Text, shortName1);        // ShortName1
                            io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 22, Can29DescriptorEntryDataFormat.Text, shortName2);        // ShortName2

                            // The type checks are separate ifs, but a position has one type, so at
                            // most one block runs; Misc, Filter and Fluorochrome modules get only
                            // the common part.
                            if (modType == RefModuleType.None)
                            {
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 30, Can29DescriptorEntryDataFormat.ULong, filtermask);       // FilterMask
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 31, Can29DescriptorEntryDataFormat.ULong, filterhigh);      // FilterHigh
                            }
                            if (modType == RefModuleType.Optovar)
                            {
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 32, Can29DescriptorEntryDataFormat.Float, optMag);          // OptovarMag
                            }

                            if (modType == RefModuleType.Contrast)
                            {
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 33, Can29DescriptorEntryDataFormat.Text, contrastType);    // ContrastType
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 34, Can29DescriptorEntryDataFormat.Short, contrTransHigh); // ContrastTransmHigh
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 35, Can29DescriptorEntryDataFormat.Short, contrTransLow);  // ContrastTransmLow
                                // The signed shift goes out under the Byte format, so the -128
                                // default is what is sent when no shift is configured.
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 36, Can29DescriptorEntryDataFormat.Byte, contrShiftX);     // ContrastShiftX
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 37, Can29DescriptorEntryDataFormat.Byte, contrShiftY);     // ContrastShiftY                         
                            }

                            if (modType == RefModuleType.Beamsplitter)
                            {
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 38, Can29DescriptorEntryDataFormat.UByte, beamsReflectivity);   // BeamsReflectivity
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 39, Can29DescriptorEntryDataFormat.Short, beamsColorRefLow);    // BeamsColorRefLow
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 40, Can29DescriptorEntryDataFormat.Short, beamsColorRefHigh);   // BeamsColorRefHigh
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 41, Can29DescriptorEntryDataFormat.UByte, beamsTransmittance);  // BeamsTransmittance
                                // Reuses the TransmLow and TransmHigh values parsed for contrast
                                // modules.
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 42, Can29DescriptorEntryDataFormat.Short, contrTransLow);       // ContrastTransmHigh
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 43, Can29DescriptorEntryDataFormat.Short, contrTransHigh);      // ContrastTransmLow                          
                            }

                            // The four area sets sit 16 entries apart: set n starts at entry 48 +
                            // (n - 1) * 16, so set 3 begins at 80 and set 4 at 96.
                            if (modType == RefModuleType.Reflector)
                            {
                                // 48-52
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 48, Can29DescriptorEntryDataFormat.UShort, excLow1);     // ReflExcitationLow1
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 49, Can29DescriptorEntryDataFormat.UShort, excHigh1);    // ReflExcitationHigh1
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 50, Can29DescriptorEntryDataFormat.UShort, splitter1);   // ReflBeamsplitter1
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 51, Can29DescriptorEntryDataFormat.UShort, emisLow1);    // ReflEmissionLow1
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 52, Can29DescriptorEntryDataFormat.UShort, emisHigh1);   // ReflEmissionHigh1

                                // 64-68
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 64, Can29DescriptorEntryDataFormat.UShort, excLow2);     // ReflExcitationLow2
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 65, Can29DescriptorEntryDataFormat.UShort, excHigh2);    // ReflExcitationHigh2
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 66, Can29DescriptorEntryDataFormat.UShort, splitter2);   // ReflBeamsplitter2
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 67, Can29DescriptorEntryDataFormat.UShort, emisLow2);    // ReflEmissionLow2
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 68, Can29DescriptorEntryDataFormat.UShort, emisHigh2);   // ReflEmissionHigh2

                                // 80-84
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 80, Can29DescriptorEntryDataFormat.UShort, excLow3);     // ReflExcitationLow3
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 81, Can29DescriptorEntryDataFormat.UShort, excHigh3);    // ReflExcitationHigh3
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 82, Can29DescriptorEntryDataFormat.UShort, splitter3);   // ReflBeamsplitter3
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 83, Can29DescriptorEntryDataFormat.UShort, emisLow3);    // ReflEmissionLow3
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 84, Can29DescriptorEntryDataFormat.UShort, emisHigh3);   // ReflEmissionHigh3

                                // 96-100                    
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 96, Can29DescriptorEntryDataFormat.UShort, excLow4);     // ReflExcitationLow4
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 97, Can29DescriptorEntryDataFormat.UShort, excHigh4);    // ReflExcitationHigh4
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 98, Can29DescriptorEntryDataFormat.UShort, splitter4);   // ReflBeamsplitter4
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 99, Can29DescriptorEntryDataFormat.UShort, emisLow4);    // ReflEmissionLow4
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 100, Can29DescriptorEntryDataFormat.UShort, emisHigh4);   // ReflEmissionHigh4
                                io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 101, Can29DescriptorEntryDataFormat.UByte, features);      // use only once!!!

                            }
                            // The name is written last, so if an earlier write throws, the stored
                            // name still differs and the next run rewrites this position from
                            // scratch.
                            io.WriteDescriptorEntry(PhxNode.Main, descriptorID, 17, Can29DescriptorEntryDataFormat.Text, sName);         // Name                       
                        }
                    }
                }

                // Reached only after every position was processed without an exception.
                io.UpdateDescriptor(PhxNode.Main);
            }
            catch (Exception ex)
            {
                // The failure is wrapped with the component name and shown to the user, not
                // rethrown; callers see only the false result.
                io.UnlockDescriptor(PhxNode.Main);
                ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), sNodeName), ex));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses one Area's five values as ushort. Empty text gives 0, while non-numeric text or
        /// values outside 0..65535 throw and fail the whole component through Write's catch.
        /// </summary>
        private void ReadArea(XmlNode n, out ushort ExcLow, out ushort ExcHigh, out ushort Splitter, out ushort EmisLow, out ushort EmisHigh)
        {
            string sRead = MTBConfigUtil.GetInnerText(n["ExcitationLow"]);
            ExcLow = sRead.Length > 0 ? ushort.Parse(sRead, CultureInfo.InvariantCulture) : (ushort)0;

            sRead = MTBConfigUtil.GetInnerText(n["ExcitationHigh"]);
            ExcHigh = sRead.Length > 0 ? ushort.Parse(sRead, CultureInfo.InvariantCulture) : (ushort)0;

            sRead = MTBConfigUtil.GetInnerText(n["Beamsplitter"]);
            Splitter = sRead.Length > 0 ? ushort.Parse(sRead, CultureInfo.InvariantCulture) : (ushort)0;

            sRead = MTBConfigUtil.GetInnerText(n["EmissionLow"]);
            EmisLow = sRead.Length > 0 ? ushort.Parse(sRead, CultureInfo.InvariantCulture) : (ushort)0;

            sRead = MTBConfigUtil.GetInnerText(n["EmissionHigh"]);
            EmisHigh = sRead.Length > 0 ? ushort.Parse(sRead, CultureInfo.InvariantCulture) : (ushort)0;

        }
    }
}
