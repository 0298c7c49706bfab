/*
 * Copies the reflector-turret positions described in a component XML node into descriptors on the
 * Main node of an MTBConfigIOPhoenix device. Write locks the Main descriptor and checks that the
 * XML position count matches the count the device reports for the Reflector node. It then walks
 * each position, parses its fields with fixed defaults, and writes common text entries plus a
 * block of entries chosen by the module type. ReadArea fills the four wavelength groups used by
 * reflector modules. The walk ends with UpdateDescriptor; any exception instead unlocks the
 * descriptor, shows a wrapped error and makes Write return false.
 */
#region Using directives

using System;
using System.Xml;
using System.Globalization;

#endregion

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Implements IWriteConfigAxioImager, so the caller passes the component node and an already
    /// opened Phoenix IO object; the class has no fields and keeps nothing between calls.
    /// </summary>
    public class WriteConfigPolluxReflectorTurret : IWriteConfigAxioImager
    {
        /// <summary>
        /// The enum names are the accepted text of an ACRModuleType element. Enum.Parse is
        /// case-sensitive here, so "reflector" throws, and a numeric string such as "5" also
        /// parses, giving Filter. Value 1 has no name. Only None, Reflector, Contrast, Optovar and
        /// Beamsplitter select an extra block of entries below; Filter, Fluorochrome and Misc get
        /// just the common text entries.
        /// </summary>
        public enum RefModuleType {None, Reflector = 2, Contrast = 3, Optovar = 4, Filter = 5, Beamsplitter = 6, Fluorochrome = 7, Misc = 8};

        /// <summary>
        /// Returns true when every present position was processed and the descriptor update ran,
        /// and false after any exception; the error is shown to the user rather than rethrown.
        /// </summary>
        public bool Write(XmlNode node, MTBConfigIOPhoenix io, System.Xml.XPath.XPathNavigator mtbComponents)
        {
            // Declared outside the try so the catch can name the component; it stays empty if
            // GetComponentName itself throws.
            string name = "";
            try
            {
                name = MTBConfigResource.GetComponentName(node);
                // Locked before any read or write; the success path finishes with UpdateDescriptor
                // and the failure path calls UnlockDescriptor.
                io.LockDescriptor(PhxNode.Main);

                // Int32.Parse throws for a missing or non-numeric NumberOfPositions, and that
                // error reaches the catch like any other.
                int numPos = Int32.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
                var idxBuffer = new byte[1];
                // Position count reported by the device for the Reflector node; the loop bound
                // uses this value, which equals the XML count once the check below passes.
                int numPos2 = io.ReadShort(PhxNode.Reflector, 0x18, 0x50, 8, idxBuffer, 500, 1, 3);
                // A mismatch, e.g. 5 positions in the XML against 6 on the device, aborts before
                // any entry is written.
                if (numPos != numPos2)
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), name));
                }

                // Position i maps to descriptor ID startIndex + i, so position 0 uses 5377 and
                // position 3 uses 5380.
                const ushort startIndex = 5377;

                for (int i = 0; i < numPos2; ++i)
                {
                    
                    // Positions are matched by their Position attribute, not by element order; a
                    // position with no element is left untouched on the device.
                    var xmlNode = node.SelectSingleNode("ChangerElements/Element[@Position='" + i.ToString(CultureInfo.InvariantCulture) + "']");
                    if (xmlNode == null)
                    {
                        continue;
                    }

                    var index = (PhxDescriptorID)(startIndex + i);
                    var val = MTBConfigUtil.GetInnerText(xmlNode["ACRModuleType"]);
                    // An empty ACRModuleType keeps None, which still writes entries 30 and 31 as
                    // zero.
                    RefModuleType type = RefModuleType.None;
                    if (val.Length > 0)
                        type = (RefModuleType)Enum.Parse(typeof(RefModuleType), val);
                    var longName = MTBConfigUtil.GetInnerText(xmlNode["LongName"]);

                    // The Name attribute is the value compared with, and finally written to, entry
                    // 17; the placeholder "Reflector.none" becomes an empty string, so an empty
                    // slot is written as empty text.
                    var shortName = MTBConfigUtil.GetInnerText(xmlNode.Attributes["Name"]);
                    if (shortName == "Reflector.none")
                    {
                        shortName = string.Empty;
                    }
                    var usage = MTBConfigUtil.GetInnerText(xmlNode["Usage"]);
                    // Entry 19 receives the enum name, e.g. "Beamsplitter", or "None" when no type
                    // was given.
                    string nosePieceType = type.ToString();
                    string nrOfFeatures = MTBConfigUtil.GetInnerText(xmlNode["OrderNo"]);

                    var shortName1 = MTBConfigUtil.GetInnerText(xmlNode["ShortName1"]);
                    var shortName2 = MTBConfigUtil.GetInnerText(xmlNode["ShortName2"]);

                    // No later step reassigns these, so entries 30 and 31 always get zero for a
                    // None module.
                    ulong orderNoOptodrive = 0;
                    ulong orderNoOptoswitch = 0;
                    val = MTBConfigUtil.GetInnerText(xmlNode["Magnification"]);
                    // Missing numeric fields fall back to fixed defaults: magnification 1.0, and 0
                    // for the transmittance and reflectance values.
                    float optovar = val.Length > 0 ? float.Parse(val, CultureInfo.InvariantCulture) : 1.0f;
                    var contrastType = MTBConfigUtil.GetInnerText(xmlNode["Contrast"]);
                    val = MTBConfigUtil.GetInnerText(xmlNode["TransmLow"]);
                    short transmittanceLow = val.Length > 0 ? Int16.Parse(val, CultureInfo.InvariantCulture) : (short)0;

                    val = MTBConfigUtil.GetInnerText(xmlNode["TransmHigh"]);
                    var transmittanceHigh = val.Length > 0 ? Int16.Parse(val, CultureInfo.InvariantCulture) : (short)0;

                    val = MTBConfigUtil.GetInnerText(xmlNode["XShift"]);
                    // XShift and YShift default to -128, the lowest sbyte value, rather than 0;
                    // text outside -128..127 makes SByte.Parse throw.
                    var alignmentRingSetPositionX = val.Length > 0 ? SByte.Parse(val, CultureInfo.InvariantCulture) : (sbyte)-128;
                    val = MTBConfigUtil.GetInnerText(xmlNode["YShift"]);
                    var alignmentRingSetPositionY = val.Length > 0 ? SByte.Parse(val, CultureInfo.InvariantCulture) : (sbyte)-128;
                    val = MTBConfigUtil.GetInnerText(xmlNode["Refl"]);
                    // Refl and Transm must fit a byte, 0..255, or byte.Parse throws.
                    var reflectance = val.Length > 0 ? byte.Parse(val, CultureInfo.InvariantCulture) : (byte)0;
                    val = MTBConfigUtil.GetInnerText(xmlNode["ReflLow"]);
                    var reflectanceLow = val.Length > 0 ? Int16.Parse(val, CultureInfo.InvariantCulture) : (short)0;
                    val = MTBConfigUtil.GetInnerText(xmlNode["ReflHigh"]);
                    var reflectanceHigh = val.Length > 0 ? Int16.Parse(val, CultureInfo.InvariantCulture) : (short)0;
                    val = MTBConfigUtil.GetInnerText(xmlNode["Transm"]);
                    var interferentialTransmittance = val.Length > 0 ? byte.Parse(val, CultureInfo.InvariantCulture) : (byte)0;
                    // Four groups of excitation, beamsplitter and emission values, which stay zero
                    // until an Area element fills them.
                    ushort excitationLow1 = 0;
                    ushort excitationHigh1 = 0;
                    ushort beamsplitter1 = 0;
                    ushort emissionLow1 = 0;
                    ushort emissionHigh1 = 0;
                    ushort excitationLow2 = 0;
                    ushort excitationHigh2 = 0;
                    ushort beamsplitter2 = 0;
                    ushort emissionLow2 = 0;
                    ushort emissionHigh2 = 0;
                    ushort excitationLow3 = 0;
                    ushort excitationHigh3 = 0;
                    ushort beamsplitter3 = 0;
                    ushort emissionLow3 = 0;
                    ushort emissionHigh3 = 0;
                    ushort excitationLow4 = 0;
                    ushort excitationHigh4 = 0;
                    ushort beamsplitter4 = 0;
                    ushort emissionLow4 = 0;
                    ushort emissionHigh4 = 0;
                    // Area elements are taken in document order: the first fills group 1 and the
                    // fourth fills group 4, and any further ones are ignored. Missing ones leave
                    // zeros, e.g. two Areas leave groups 3 and 4 at 0.
                    XmlNodeList areas = xmlNode.SelectNodes("Area");
                    for (int areaIdx = 0; areaIdx < areas.Count; ++areaIdx)
                    {
                        if (areaIdx == 0)
                            ReadArea(areas[areaIdx], ref excitationLow1, ref excitationHigh1, ref beamsplitter1, ref emissionLow1, ref emissionHigh1);
                        else if(areaIdx == 1)
                            ReadArea(areas[areaIdx], ref excitationLow2, ref excitationHigh2, ref beamsplitter2, ref emissionLow2, ref emissionHigh2);
                        else if(areaIdx == 2)
                            ReadArea(areas[areaIdx], ref excitationLow3, ref excitationHigh3, ref beamsplitter3, ref emissionLow3, ref emissionHigh3);
                        else if(areaIdx == 3)
                            ReadArea(areas[areaIdx], ref excitationLow4, ref excitationHigh4, ref beamsplitter4, ref emissionLow4, ref emissionHigh4);
                    }

                    val = MTBConfigUtil.GetInnerText(xmlNode["Features"]);
                    // Features must fit a byte; it is written, as entry 101, only for Reflector
                    // modules.
                    byte features = val.Length > 0 ? byte.Parse(val, CultureInfo.InvariantCulture) : (byte)0;

                    // A position whose entry 17 already equals shortName is skipped entirely, even
                    // when its other fields in the XML differ from the device.
                    if (io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 17) != shortName)
                    {
                        // Entries 16 and 18 to 22 are text and are written for every module type;
                        // entry 20 takes the OrderNo text.
                        io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 16, Can29DescriptorEntryDataFormat.Text, longName);
                        io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 18, Can29DescriptorEntryDataFormat.Text, usage);
                        io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 19, Can29DescriptorEntryDataFormat.Text, nosePieceType);
                        io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 20, Can29DescriptorEntryDataFormat.Text, nrOfFeatures);
                        io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 21, Can29DescriptorEntryDataFormat.Text, shortName1);
                        io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 22, Can29DescriptorEntryDataFormat.Text, shortName2);

                        if (type == RefModuleType.None)
                        {
                            // For None, entries 30 and 31 are written with the zero values set
                            // above.
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 30, Can29DescriptorEntryDataFormat.ULong, orderNoOptodrive);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 31, Can29DescriptorEntryDataFormat.ULong, orderNoOptoswitch);
                        }

                        if(type == RefModuleType.Optovar)
                        {
                            // Entry 32 holds the float magnification, which is 1.0 when
                            // Magnification is absent.
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 32, Can29DescriptorEntryDataFormat.Float, optovar);
                        }

                        if (type == RefModuleType.Contrast)
                        {
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 33, Can29DescriptorEntryDataFormat.Text, contrastType);
                            // Contrast stores the high transmittance at 34 before the low one at
                            // 35, the reverse of the Beamsplitter order at 42 and 43.
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 34, Can29DescriptorEntryDataFormat.Short, transmittanceHigh);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 35, Can29DescriptorEntryDataFormat.Short, transmittanceLow);
                            // The signed alignment offsets use the Byte format, while the unsigned
                            // reflectance values in the Beamsplitter block use UByte.
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 36, Can29DescriptorEntryDataFormat.Byte, alignmentRingSetPositionX);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 37, Can29DescriptorEntryDataFormat.Byte, alignmentRingSetPositionY);
                        }

                        if (type == RefModuleType.Beamsplitter)
                        {
                            // Beamsplitter entries 38 to 43 reuse the same transmittance values
                            // that are also written for Contrast modules.
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 38, Can29DescriptorEntryDataFormat.UByte, reflectance);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 39, Can29DescriptorEntryDataFormat.Short, reflectanceLow);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 40, Can29DescriptorEntryDataFormat.Short, reflectanceHigh);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 41, Can29DescriptorEntryDataFormat.UByte, interferentialTransmittance);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 42, Can29DescriptorEntryDataFormat.Short, transmittanceLow);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 43, Can29DescriptorEntryDataFormat.Short, transmittanceHigh);
                        }

                        if(type == RefModuleType.Reflector)
                        {
                            // Each area group takes five consecutive entries, with groups starting
                            // 16 apart: group 1 at 48-52, group 2 at 64-68, group 3 at 80-84 and
                            // group 4 at 96-100.
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 48, Can29DescriptorEntryDataFormat.UShort, excitationLow1);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 49, Can29DescriptorEntryDataFormat.UShort, excitationHigh1);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 50, Can29DescriptorEntryDataFormat.UShort, beamsplitter1);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 51, Can29DescriptorEntryDataFormat.UShort, emissionLow1);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 52, Can29DescriptorEntryDataFormat.UShort, emissionHigh1);

                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 64, Can29DescriptorEntryDataFormat.UShort, excitationLow2);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 65, Can29DescriptorEntryDataFormat.UShort, excitationHigh2);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 66, Can29DescriptorEntryDataFormat.UShort, beamsplitter2);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 67, Can29DescriptorEntryDataFormat.UShort, emissionLow2);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 68, Can29DescriptorEntryDataFormat.UShort, emissionHigh2);

                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 80, Can29DescriptorEntryDataFormat.UShort, excitationLow3);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 81, Can29DescriptorEntryDataFormat.UShort, excitationHigh3);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 82, Can29DescriptorEntryDataFormat.UShort, beamsplitter3);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 83, Can29DescriptorEntryDataFormat.UShort, emissionLow3);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 84, Can29DescriptorEntryDataFormat.UShort, emissionHigh3);

                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 96, Can29DescriptorEntryDataFormat.UShort, excitationLow4);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 97, Can29DescriptorEntryDataFormat.UShort, excitationHigh4);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 98, Can29DescriptorEntryDataFormat.UShort, beamsplitter4);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 99, Can29DescriptorEntryDataFormat.UShort, emissionLow4);
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 100, Can29DescriptorEntryDataFormat.UShort, emissionHigh4);

                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 101, Can29DescriptorEntryDataFormat.UByte, features);
                        }
                        //shortname write needs to be the last, because the firmware receives this as a message that text writing will be finished and the data will be actuallized.
                        io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)index, 17, Can29DescriptorEntryDataFormat.Text, shortName);
                    }
                }
                // Runs once after all positions, including when the name check skipped every
                // position.
                io.UpdateDescriptor(PhxNode.Main);
            }
            catch (Exception ex)
            {
                // Catches parse errors, XML lookup errors and device IO errors alike; nothing
                // written before the failure is rolled back here.
                io.UnlockDescriptor(PhxNode.Main);
                ZENLELIO.MTB.Config.ErrorMessageBox.Show(new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), name), ex));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses one Area element into the five ref values. Each missing or empty child gives 0,
        /// and a value outside 0..65535 makes ushort.Parse throw; that error propagates to the
        /// catch in Write.
        /// </summary>
        private void ReadArea(XmlNode n, ref ushort ExcLow, ref ushort ExcHigh, ref ushort Splitter, ref ushort EmisLow, ref ushort EmisHigh)
        {
            var val = MTBConfigUtil.GetInnerText(n["ExcitationLow"]);
            ExcLow = val.Length > 0 ? ushort.Parse(val, CultureInfo.InvariantCulture) : (ushort)0;

            val = MTBConfigUtil.GetInnerText(n["ExcitationHigh"]);
            ExcHigh = val.Length > 0 ? ushort.Parse(val, CultureInfo.InvariantCulture) : (ushort)0;

            val = MTBConfigUtil.GetInnerText(n["Beamsplitter"]);
            Splitter = val.Length > 0 ? ushort.Parse(val, CultureInfo.InvariantCulture) : (ushort)0;

            val = MTBConfigUtil.GetInnerText(n["EmissionLow"]);
            EmisLow = val.Length > 0 ? ushort.Parse(val, CultureInfo.InvariantCulture) : (ushort)0;

            val = MTBConfigUtil.GetInnerText(n["EmissionHigh"]);
            EmisHigh = val.Length > 0 ? ushort.Parse(val, CultureInfo.InvariantCulture) : (ushort)0;
        }
    }
}
