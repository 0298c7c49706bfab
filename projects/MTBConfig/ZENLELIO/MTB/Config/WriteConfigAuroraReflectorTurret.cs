/*
 * Copies the per-position settings of a reflector turret from the configuration XML into the main
 * node's descriptors, one descriptor per position. First the position count in the XML is checked
 * against the count read from the device, and a mismatch aborts before any entry is written. For
 * each position that has an Element, the values are parsed with defaults for empty fields. The
 * entries are written only when the device's stored name differs from the XML name, and the name
 * itself is written last. All writes share one LockDescriptor/UpdateDescriptor pair. Any exception
 * unlocks the descriptor, shows an error and returns false.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.MicControl;
using System.Windows.Forms;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAuroraReflectorTurret : IWriteConfigAurora
    {
        /// <summary>
        /// Values come from an element's ACRModuleType text through Enum.Parse, which also accepts
        /// a numeric string. For example, "4" parses to Optovar and is later written as the text
        /// "Optovar". Only Optovar, Contrast, Beamsplitter and Reflector add type-specific entries;
        /// the other members write only the common entries.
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

        public WriteConfigAuroraReflectorTurret()
		{
		}

        public bool Write(XmlNode node, MTBConfigIOAurora io, XPathNavigator mtbComponents)
        {
            string cn = "";
            try
            {
                cn = MTBConfigResource.GetComponentName(node);
                io.LockDescriptor(AurNode.Main);
                // The configured count must be a plain integer; an empty or non-numeric value
                // throws, and the catch handles it like any other failure.
                int confNumChanPosT = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
                byte[] obs = MTBTool.ConvertCan29Data((byte)1);
                // Reads the position count from the device itself, using the converted byte in obs
                // as the request data.
                int numChanPosT = io.ReadShort(AurNode.Main,
                    24, 0xa1, 5, obs, 500, 1, 3);
                // The check runs before the loop, so a count mismatch leaves every position
                // untouched.
                if (confNumChanPosT != numChanPosT)
                {
                    throw new System.Exception(
                        string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), cn)
                        );
                }
                // Loops over the device count, which equals the configured count at this point. A
                // position with no matching Element is skipped, and its descriptor keeps whatever
                // the device already holds.
                for (int i = 0; i < numChanPosT; i++)
                {
                    XmlNode e = node.SelectSingleNode("ChangerElements/Element[@Position='" + i.ToString(CultureInfo.InvariantCulture) + "']");
                    if (e != null)
                    {
                        // Each position has its own descriptor ID, counted from 5377. Position 0
                        // uses 5377 and position 3 uses 5380.
                        AurDescriptorID adi = (AurDescriptorID)(5377 + i);
                        string refModTyp = MTBConfigUtil.GetInnerText(e["ACRModuleType"]);
                        RefModuleType rmt = RefModuleType.None;
                        // An empty type leaves rmt as None, so only the common entries are
                        // written. A name that matches no member throws, and the write is aborted
                        // through the catch.
                        if (refModTyp.Length > 0)
                        {
                            rmt = (RefModuleType)Enum.Parse(typeof(RefModuleType), refModTyp);
                        }
                        string longName = MTBConfigUtil.GetInnerText(e["LongName"]);
                        string shortName = MTBConfigUtil.GetInnerText(e.Attributes["Name"]);
                        // The placeholder name is turned into an empty string. That empty value is
                        // used both in the comparison with entry 17 and as the name written there.
                        if (shortName == "Reflector.none")
                        {
                            shortName = string.Empty;
                        }
                        string usage = MTBConfigUtil.GetInnerText(e["Usage"]);
                        // The type entry is the enum member name, not the raw XML text.
                        string type = rmt.ToString();
                        string orderNo = MTBConfigUtil.GetInnerText(e["OrderNo"]);
                        string name1 = MTBConfigUtil.GetInnerText(e["ShortName1"]);
                        string name2 = MTBConfigUtil.GetInnerText(e["ShortName2"]);
                        // Both IDs are never read from the XML, so they are always written as
                        // zero.
                        ulong cubeId2 = 0, cubeId3 = 0;
                        refModTyp = MTBConfigUtil.GetInnerText(e["Magnification"]);
                        // Without a Magnification element the factor defaults to 1. It is only
                        // written for Optovar modules.
                        float magn = (refModTyp.Length > 0) ? float.Parse(refModTyp, CultureInfo.InvariantCulture) : 1;
                        string cntVarFlt = MTBConfigUtil.GetInnerText(e["Contrast"]);
                        refModTyp = MTBConfigUtil.GetInnerText(e["TransmLow"]);
                        // iLo and iHi are shared by two module types. Contrast writes them to
                        // entries 35 and 34, and Beamsplitter writes them to entries 42 and 43.
                        short iLo = (refModTyp.Length > 0) ? short.Parse(refModTyp, CultureInfo.InvariantCulture) : (short)0;
                        refModTyp = MTBConfigUtil.GetInnerText(e["TransmHigh"]);
                        short iHi = (refModTyp.Length > 0) ? short.Parse(refModTyp, CultureInfo.InvariantCulture) : (short)0;
                        refModTyp = MTBConfigUtil.GetInnerText(e["XShift"]);
                        // An absent shift defaults to -128, the smallest sbyte, rather than 0.
                        // Both shifts are only written for Contrast modules, as signed bytes.
                        sbyte spShX = (refModTyp.Length > 0) ? sbyte.Parse(refModTyp, CultureInfo.InvariantCulture) : (sbyte)(-128);
                        refModTyp = MTBConfigUtil.GetInnerText(e["YShift"]);
                        sbyte spShY = (refModTyp.Length > 0) ? sbyte.Parse(refModTyp, CultureInfo.InvariantCulture) : (sbyte)(-128);
                        refModTyp = MTBConfigUtil.GetInnerText(e["Refl"]);
                        // Refl and Transm are parsed as unsigned bytes, so values outside 0 to 255
                        // throw. ReflLow and ReflHigh are parsed as shorts.
                        byte dusel = (refModTyp.Length > 0) ? byte.Parse(refModTyp, CultureInfo.InvariantCulture) : (byte)0;
                        refModTyp = MTBConfigUtil.GetInnerText(e["ReflLow"]);
                        short reflMi = (refModTyp.Length > 0) ? short.Parse(refModTyp, CultureInfo.InvariantCulture) : (short)0;
                        refModTyp = MTBConfigUtil.GetInnerText(e["ReflHigh"]);
                        short reflMx = (refModTyp.Length > 0) ? short.Parse(refModTyp, CultureInfo.InvariantCulture) : (short)0;
                        refModTyp = MTBConfigUtil.GetInnerText(e["Transm"]);
                        byte minLevel = (refModTyp.Length > 0) ? byte.Parse(refModTyp, CultureInfo.InvariantCulture) : (byte)0;
                        // All four area sets start at zero, so areas that are absent in the XML
                        // are written as zeros for Reflector modules.
                        ushort exL1 = 0, se1 = 0, exH1 = 0, emL1 = 0, emH1 = 0;
                        ushort exL2 = 0, se2 = 0, exH2 = 0, emL2 = 0, emH2 = 0;
                        ushort exL3 = 0, se3 = 0, exH3 = 0, emL3 = 0, emH3 = 0;
                        ushort exL4 = 0, se4 = 0, exH4 = 0, emL4 = 0, emH4 = 0;
                        XmlNodeList nl = e.SelectNodes("Area");
                        // Only the first four Area elements are used, by their order in the
                        // document; any further ones are ignored. With two Area elements, areas 3
                        // and 4 stay zero.
                        for (int x = 0; x < nl.Count; x++)
                        {
                            if (x == 0)
                            {
                                ReadArea(nl[x], out exL1, out exH1, out se1, out emL1, out emH1);
                            }
                            else if (x == 1)
                            {
                                ReadArea(nl[x], out exL2, out exH2, out se2, out emL2, out emH2);
                            }
                            else if (x == 2)
                            {
                                ReadArea(nl[x], out exL3, out exH3, out se3, out emL3, out emH3);
                            }
                            else if (x == 3)
                            {
                                ReadArea(nl[x], out exL4, out exH4, out se4, out emL4, out emH4);
                            }
                        }
                        // read additional flags
                        refModTyp = MTBConfigUtil.GetInnerText(e["Features"]);
                        // The Features byte is only written for Reflector modules, as entry 101.
                        byte additionalFlags = (refModTyp.Length > 0) ? byte.Parse(refModTyp, CultureInfo.InvariantCulture) : (byte)0;
                        // First read the name entry (17) of the descriptor.
                        // If the name in the XML file for the current position deviates from it, then write the new values.
                        if (io.ReadTextDescriptorEntry(AurNode.Main, adi, 17) != shortName)
                        {
                            // This block runs only when the device's name entry 17 differs from
                            // the XML name. A position whose stored name already matches keeps its
                            // stored values, even when other XML values differ.
                            io.WriteDescriptorEntry(AurNode.Main, adi, 16, Can29DescriptorEntryDataFormat.Text, longName);
                            io.WriteDescriptorEntry(AurNode.Main, adi, 18, Can29DescriptorEntryDataFormat.Text, usage);
                            io.WriteDescriptorEntry(AurNode.Main, adi, 19, Can29DescriptorEntryDataFormat.Text, type);
                            io.WriteDescriptorEntry(AurNode.Main, adi, 20, Can29DescriptorEntryDataFormat.Text, orderNo);
                            io.WriteDescriptorEntry(AurNode.Main, adi, 21, Can29DescriptorEntryDataFormat.Text, name1);
                            io.WriteDescriptorEntry(AurNode.Main, adi, 22, Can29DescriptorEntryDataFormat.Text, name2);
                            // Both IDs are written as zero on every rewrite.
                            io.WriteDescriptorEntry(AurNode.Main, adi, 30, Can29DescriptorEntryDataFormat.ULong, cubeId2);
                            io.WriteDescriptorEntry(AurNode.Main, adi, 31, Can29DescriptorEntryDataFormat.ULong, cubeId3);
                            // rmt has only one value, so at most one of the following
                            // type-specific blocks runs.
                            if (rmt == RefModuleType.Optovar) //Module-Type = Optovar => Multiplikator Faktor (Float-Wert)
                            {
                                io.WriteDescriptorEntry(AurNode.Main, adi, 32, Can29DescriptorEntryDataFormat.Float, magn);
                            }
                            if (rmt == RefModuleType.Contrast) // Contrast Module
                            {
                                //write contrastType string
                                io.WriteDescriptorEntry(AurNode.Main, adi, 33, Can29DescriptorEntryDataFormat.Text, cntVarFlt);
                                //write int16 odTransMax
                                io.WriteDescriptorEntry(AurNode.Main, adi, 34, Can29DescriptorEntryDataFormat.Short, iHi);
                                //write int16 odTransMin
                                io.WriteDescriptorEntry(AurNode.Main, adi, 35, Can29DescriptorEntryDataFormat.Short, iLo);
                                //write int8 iXOff
                                io.WriteDescriptorEntry(AurNode.Main, adi, 36, Can29DescriptorEntryDataFormat.Byte, spShX);
                                //write int8 iYOff
                                io.WriteDescriptorEntry(AurNode.Main, adi, 37, Can29DescriptorEntryDataFormat.Byte, spShY);
                            }
                            if (rmt == RefModuleType.Beamsplitter) //BeamSplitter-Module (Splitter)
                            {
                                //write uint8_t uiRefl;
                                io.WriteDescriptorEntry(AurNode.Main, adi, 38, Can29DescriptorEntryDataFormat.UByte, dusel);
                                //write int16 iReflMin;
                                io.WriteDescriptorEntry(AurNode.Main, adi, 39, Can29DescriptorEntryDataFormat.Short, reflMi);
                                //write int16 iReflMax;
                                io.WriteDescriptorEntry(AurNode.Main, adi, 40, Can29DescriptorEntryDataFormat.Short, reflMx);
                                //write uint8_t uiTrans
                                io.WriteDescriptorEntry(AurNode.Main, adi, 41, Can29DescriptorEntryDataFormat.UByte, minLevel);
                                //write int16 iTransMin
                                io.WriteDescriptorEntry(AurNode.Main, adi, 42, Can29DescriptorEntryDataFormat.Short, iLo);
                                //write int16 iTransMax
                                io.WriteDescriptorEntry(AurNode.Main, adi, 43, Can29DescriptorEntryDataFormat.Short, iHi);
                            }
                            // Area n goes to the block of entries starting at 48 + 16·(n-1), in
                            // the order ExLo, ExHi, Splitter, EmLo, EmHi. For example, area 2
                            // fills entries 64 to 68.
                            if (rmt == RefModuleType.Reflector) //FluoReflector-Module (Reflector)
                            {
                                //write uint16_t usExLo1; lower wavelength limit of excitation filter, area 0
                                io.WriteDescriptorEntry(AurNode.Main, adi, 48, Can29DescriptorEntryDataFormat.UShort, exL1);
                                //write uint16_t usExHi1; upper wavelength limit of excitation filter, area 0
                                io.WriteDescriptorEntry(AurNode.Main, adi, 49, Can29DescriptorEntryDataFormat.UShort, exH1);
                                //write uint16_t usSpli1; wavelength of beamsplitter, area 0
                                io.WriteDescriptorEntry(AurNode.Main, adi, 50, Can29DescriptorEntryDataFormat.UShort, se1);
                                //write uint16_t usEmLo1; lower wavelength limit of emission filter, area 0
                                io.WriteDescriptorEntry(AurNode.Main, adi, 51, Can29DescriptorEntryDataFormat.UShort, emL1);
                                //write uint16_t usEmHi1; upper wavelength limit of emission filter, area 0
                                io.WriteDescriptorEntry(AurNode.Main, adi, 52, Can29DescriptorEntryDataFormat.UShort, emH1);

                                //write uint16_t usExLo2; lower wavelength limit of excitation filter, area 1
                                io.WriteDescriptorEntry(AurNode.Main, adi, 64, Can29DescriptorEntryDataFormat.UShort, exL2);
                                //write uint16_t usExHi2; upper wavelength limit of excitation filter, area 1
                                io.WriteDescriptorEntry(AurNode.Main, adi, 65, Can29DescriptorEntryDataFormat.UShort, exH2);
                                //write uint16_t usSpli2; wavelength of beamsplitter, area 1
                                io.WriteDescriptorEntry(AurNode.Main, adi, 66, Can29DescriptorEntryDataFormat.UShort, se2);
                                //write uint16_t usEmLo2; lower wavelength limit of emission filter, area 1
                                io.WriteDescriptorEntry(AurNode.Main, adi, 67, Can29DescriptorEntryDataFormat.UShort, emL2);
                                //write uint16_t usEmHi2; upper wavelength limit of emission filter, area 1
                                io.WriteDescriptorEntry(AurNode.Main, adi, 68, Can29DescriptorEntryDataFormat.UShort, emH2);
                                //write uint16_t usExLo3; lower wavelength limit of excitation filter, area 2
                                io.WriteDescriptorEntry(AurNode.Main, adi, 80, Can29DescriptorEntryDataFormat.UShort, exL3);
                                //write uint16_t usExHi3; upper wavelength limit of excitation filter, area 2
                                io.WriteDescriptorEntry(AurNode.Main, adi, 81, Can29DescriptorEntryDataFormat.UShort, exH3);
                                //write uint16_t usSpli3; wavelength of beamsplitter, area 2
                                io.WriteDescriptorEntry(AurNode.Main, adi, 82, Can29DescriptorEntryDataFormat.UShort, se3);
                                //write uint16_t usEmLo3; lower wavelength limit of emission filter, area 2
                                io.WriteDescriptorEntry(AurNode.Main, adi, 83, Can29DescriptorEntryDataFormat.UShort, emL3);
                                //write uint16_t usEmHi3; upper wavelength limit of emission filter, area 2
                                io.WriteDescriptorEntry(AurNode.Main, adi, 84, Can29DescriptorEntryDataFormat.UShort, emH3);
                                //write uint16_t usExLo4; lower wavelength limit of excitation filter, area 3
                                io.WriteDescriptorEntry(AurNode.Main, adi, 96, Can29DescriptorEntryDataFormat.UShort, exL4);
                                //write uint16_t usExHi4; upper wavelength limit of excitation filter, area 3
                                io.WriteDescriptorEntry(AurNode.Main, adi, 97, Can29DescriptorEntryDataFormat.UShort, exH4);
                                //write uint16_t usSpli4; wavelength of beamsplitter, area 3
                                io.WriteDescriptorEntry(AurNode.Main, adi, 98, Can29DescriptorEntryDataFormat.UShort, se4);
                                //write uint16_t usEmLo4; lower wavelength limit of emission filter, area 3
                                io.WriteDescriptorEntry(AurNode.Main, adi, 99, Can29DescriptorEntryDataFormat.UShort, emL4);
                                //write uint16_t usEmHi4; upper wavelength limit of emission filter, area 3
                                io.WriteDescriptorEntry(AurNode.Main, adi, 100, Can29DescriptorEntryDataFormat.UShort, emH4);
                                //write uint8_t  ucAddFlag1; additional flags
                                io.WriteDescriptorEntry(AurNode.Main, adi, 101, Can29DescriptorEntryDataFormat.UByte, additionalFlags);
                            }
                            // after all other data are written, the name for this position is written (entry 17)
                            io.WriteDescriptorEntry(AurNode.Main, adi, 17, Can29DescriptorEntryDataFormat.Text, shortName);
                        }
                    }
                }
                // One update covers the entries of all positions written in the loop, and it is
                // reached only when no position threw.
                io.UpdateDescriptor(AurNode.Main);
            }
            catch (System.Exception ex)
            {
                // The unlock also runs when the count check or a parse fails, so partial writes of
                // earlier positions end without an update.
                io.UnlockDescriptor(AurNode.Main);
				ErrorMessageBox.Show(new System.Exception (string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), cn), ex));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Parses the five wavelength values of one Area element. Each empty or absent child gives
        /// 0. A value that is non-numeric or outside 0 to 65535 makes ushort.Parse throw, and that
        /// exception reaches the catch in Write.
        /// </summary>
        private void ReadArea(XmlNode n,
            out ushort ExcLow, out ushort ExcHigh,
            out ushort Splitter, out ushort EmisLow, out ushort EmisHigh)
        {
            string inpDat;
            inpDat = MTBConfigUtil.GetInnerText(n["ExcitationLow"]);
            ExcLow = (inpDat.Length > 0) ? ushort.Parse(inpDat, CultureInfo.InvariantCulture) : (ushort)0;
            inpDat = MTBConfigUtil.GetInnerText(n["ExcitationHigh"]);
            ExcHigh = (inpDat.Length > 0) ? ushort.Parse(inpDat, CultureInfo.InvariantCulture) : (ushort)0;
            inpDat = MTBConfigUtil.GetInnerText(n["Beamsplitter"]);
            Splitter = (inpDat.Length > 0) ? ushort.Parse(inpDat, CultureInfo.InvariantCulture) : (ushort)0;
            inpDat = MTBConfigUtil.GetInnerText(n["EmissionLow"]);
            EmisLow = (inpDat.Length > 0) ? ushort.Parse(inpDat, CultureInfo.InvariantCulture) : (ushort)0;
            inpDat = MTBConfigUtil.GetInnerText(n["EmissionHigh"]);
            EmisHigh = (inpDat.Length > 0) ? ushort.Parse(inpDat, CultureInfo.InvariantCulture) : (ushort)0;
        }
    }
}
