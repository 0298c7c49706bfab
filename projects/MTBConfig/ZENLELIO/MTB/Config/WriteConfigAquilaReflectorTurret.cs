/*
 * Writes each reflector turret position's module data from the XML configuration into its own
 * descriptor block on the main node. After NumberOfPositions is checked against the count read
 * from the stand, every position with a ChangerElements Element gets descriptor ID 5377 plus its
 * position. Its fields are parsed with defaults for empty values, and up to four Area children are
 * read through ReadArea. Entry 17, holding the name, decides whether the block is rewritten at
 * all, and ACRModuleType decides which type-specific entries follow. Any parse or I/O failure
 * stops all remaining positions, unlocks the descriptor and returns false.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAquilaReflectorTurret : IWriteConfigAquila
    {
        /// <summary>
        /// Module kinds named by ACRModuleType. The member chosen selects which type-specific
        /// entries Write sets, and its name is stored as text in entry 19.
        /// </summary>
        public enum RefModuleType
        {
            None = 0,
            Reflector = 0x02,
            Contrast = 0x03,
            Optovar = 0x04,
            Filter = 0x05,
            Beamsplitter = 0x06,
            Fluorochrome = 0x07,
            Misc = 0x08
        }

        #region IWriteConfigAquila Members

        public bool Write(XmlNode node, MTBConfigIOAquila io, XPathNavigator mtbComponents)
        {
            string name = "";
            try
            {
                name = MTBConfigResource.GetComponentName(node);
                io.LockDescriptor(AquNode.Main);

                // Anzahl Positionen
                int cfgItemCount = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
                byte[] index = MTBTool.ConvertCan29Data(new object[] { (byte)1 });
                int confItemCount = io.ReadShort(AquNode.Main, 24, 161, 5, index, 500, 1, 3);

                if (cfgItemCount != confItemCount)
                {
                    throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), name));
                }

                // Bounded by the stand's count, which equals the configured one once the check
                // above has passed.
                for (int i = 0; i < confItemCount; i++)
                {
                    XmlNode n = node.SelectSingleNode("ChangerElements/Element[@Position='" + i.ToString(CultureInfo.InvariantCulture) + "']");

                    if (n != null)
                    {
                        // Each position has its own descriptor ID, e.g. position 0 uses 5377 and
                        // position 3 uses 5380.
                        AquDescriptorID id = (AquDescriptorID)(5377 + i);

                        string minMaxString = MTBConfigUtil.GetInnerText(n["ACRModuleType"]);
                        RefModuleType moduleType = RefModuleType.None;
                        if (minMaxString.Length > 0)
                        {
                            // Enum.Parse is case-sensitive here and also accepts numeric text,
                            // such as "2" for Reflector. An unknown name throws and ends the whole
                            // write, while an empty value keeps None.
                            moduleType = (RefModuleType)Enum.Parse(typeof(RefModuleType), minMaxString);
                        }
                        
                        string descriptionString = MTBConfigUtil.GetInnerText(n["LongName"]);
                        string nameString = MTBConfigUtil.GetInnerText(n.Attributes["Name"]);
                        // The name "Reflector.none" is stored as an empty string, and the
                        // comparison with entry 17 below uses the emptied value.
                        if (nameString == "Reflector.none")
                        {
                            nameString = String.Empty;
                        }
                        string usage = MTBConfigUtil.GetInnerText(n["Usage"]);
                        string type = moduleType.ToString();
                        string garnr = MTBConfigUtil.GetInnerText(n["OrderNo"]);
                        string menuName30ch = MTBConfigUtil.GetInnerText(n["ShortName1"]);
                        string menuName10ch = MTBConfigUtil.GetInnerText(n["ShortName2"]);
                        // Written as zeros to entries 30 and 31, and only for modules of type
                        // None.
                        ulong spare3_0 = 0;
                        ulong spare3_1 = 0;

                        minMaxString = MTBConfigUtil.GetInnerText(n["Magnification"]);
                        // A missing magnification defaults to 1.
                        float magnificationOptovar = minMaxString.Length > 0 ? float.Parse(minMaxString, CultureInfo.InvariantCulture) : 1f;

                        string contrastProcMethod = MTBConfigUtil.GetInnerText(n["Contrast"]);
                        minMaxString = MTBConfigUtil.GetInnerText(n["TransmLow"]);
                        // Empty transmission limits default to 0; text outside the short range
                        // makes short.Parse throw.
                        short transmissionCutInLen = minMaxString.Length > 0 ? short.Parse(minMaxString, CultureInfo.InvariantCulture) : (short)0;
                        minMaxString = MTBConfigUtil.GetInnerText(n["TransmHigh"]);
                        short transmissionCutOutLen = minMaxString.Length > 0 ? short.Parse(minMaxString, CultureInfo.InvariantCulture) : (short)0;
                        minMaxString = MTBConfigUtil.GetInnerText(n["XShift"]);
                        // Empty shifts default to -128, the lowest sbyte value; text outside
                        // -128..127 makes sbyte.Parse throw.
                        sbyte xShiftLen = minMaxString.Length > 0 ? sbyte.Parse(minMaxString, CultureInfo.InvariantCulture) : (sbyte)-128;
                        minMaxString = MTBConfigUtil.GetInnerText(n["YShift"]);
                        sbyte yShiftLen = minMaxString.Length > 0 ? sbyte.Parse(minMaxString, CultureInfo.InvariantCulture) : (sbyte)-128;

                        minMaxString = MTBConfigUtil.GetInnerText(n["Refl"]);
                        // Reflection and transmission percentages parse as bytes, so text outside
                        // 0..255 throws.
                        byte beamSplitReflLen = minMaxString.Length > 0 ? byte.Parse(minMaxString, CultureInfo.InvariantCulture) : (byte)0;
                        minMaxString = MTBConfigUtil.GetInnerText(n["ReflLow"]);
                        short beamSplitCutOffOutLen = minMaxString.Length > 0 ? short.Parse(minMaxString, CultureInfo.InvariantCulture) : (short)0;
                        minMaxString = MTBConfigUtil.GetInnerText(n["ReflHigh"]);
                        short beamSplitCutOffInLen = minMaxString.Length > 0 ? short.Parse(minMaxString, CultureInfo.InvariantCulture) : (short)0;
                        minMaxString = MTBConfigUtil.GetInnerText(n["Transm"]);
                        byte beamSplitTransLen = minMaxString.Length > 0 ? byte.Parse(minMaxString, CultureInfo.InvariantCulture) : (byte)0;

                        // All four areas start at zero, so a Reflector with fewer Area children
                        // still writes a full set of 20 range entries.
                        ushort range1ExciLow = 0;
                        ushort range1ExciHigh = 0;
                        ushort range1Splitter = 0;
                        ushort range1EmmLow = 0;
                        ushort range1EmmHigh = 0;
                        ushort range2ExciLow = 0;
                        ushort range2ExciHigh = 0;
                        ushort range2Splitter = 0;
                        ushort range2EmmLow = 0;
                        ushort range2EmmHigh = 0;
                        ushort range3ExciLow = 0;
                        ushort range3ExciHigh = 0;
                        ushort range3Splitter = 0;
                        ushort range3EmmLow = 0;
                        ushort range3EmmHigh = 0;
                        ushort range4ExciLow = 0;
                        ushort range4ExciHigh = 0;
                        ushort range4Splitter = 0;
                        ushort range4EmmLow = 0;
                        ushort range4EmmHigh = 0;

                        XmlNodeList areaNodes = n.SelectNodes("Area");

                        // Only the first four Area nodes are used; any further ones are ignored.
                        for (int c = 0; c < areaNodes.Count; c++)
                        {
                            if (c == 0)
                            {
                                ReadArea(areaNodes[c], out range1ExciLow, out range1ExciHigh, out range1Splitter, out range1EmmLow, out range1EmmHigh);
                            }
                            else if (c == 1)
                            {
                                ReadArea(areaNodes[c], out range2ExciLow, out range2ExciHigh, out range2Splitter, out range2EmmLow, out range2EmmHigh);
                            }
                            else if (c == 2)
                            {
                                ReadArea(areaNodes[c], out range3ExciLow, out range3ExciHigh, out range3Splitter, out range3EmmLow, out range3EmmHigh);
                            }
                            else if (c == 3)
                            {
                                ReadArea(areaNodes[c], out range4ExciLow, out range4ExciHigh, out range4Splitter, out range4EmmLow, out range4EmmHigh);
                            }
                        }

                        minMaxString = MTBConfigUtil.GetInnerText(n["Features"]);
                        // Features is written only for Reflector modules, at entry 101.
                        byte features = minMaxString.Length > 0 ? byte.Parse(minMaxString, CultureInfo.InvariantCulture) : (byte)0;

                        // A position whose stored name in entry 17 already equals the configured
                        // one is skipped entirely, so other fields changed under an unchanged name
                        // are not rewritten.
                        if (io.ReadTextDescriptorEntry(AquNode.Main, id, 17) != nameString)
                        {
                            io.WriteDescriptorEntry(AquNode.Main, id, 16, Can29DescriptorEntryDataFormat.Text, descriptionString);
                            io.WriteDescriptorEntry(AquNode.Main, id, 18, Can29DescriptorEntryDataFormat.Text, usage);
                            io.WriteDescriptorEntry(AquNode.Main, id, 19, Can29DescriptorEntryDataFormat.Text, type);
                            io.WriteDescriptorEntry(AquNode.Main, id, 20, Can29DescriptorEntryDataFormat.Text, garnr);
                            io.WriteDescriptorEntry(AquNode.Main, id, 21, Can29DescriptorEntryDataFormat.Text, menuName30ch);
                            io.WriteDescriptorEntry(AquNode.Main, id, 22, Can29DescriptorEntryDataFormat.Text, menuName10ch);
                            
                            // Only one of the type blocks below can apply, since moduleType holds
                            // a single value. Filter, Fluorochrome and Misc get only the common
                            // text entries 16 and 18 to 22.
                            if (moduleType == RefModuleType.None)
                            {
                                io.WriteDescriptorEntry(AquNode.Main, id, 30, Can29DescriptorEntryDataFormat.ULong, spare3_0);
                                io.WriteDescriptorEntry(AquNode.Main, id, 31, Can29DescriptorEntryDataFormat.ULong, spare3_1);
                            }

                            if (moduleType == RefModuleType.Optovar)
                            {
                                io.WriteDescriptorEntry(AquNode.Main, id, 32, Can29DescriptorEntryDataFormat.Float, magnificationOptovar);
                            }
                            if (moduleType == RefModuleType.Contrast)
                            {
                                io.WriteDescriptorEntry(AquNode.Main, id, 33, Can29DescriptorEntryDataFormat.Text, contrastProcMethod);
                                // For Contrast, the cut-out limit (TransmHigh) goes to 34 before
                                // the cut-in limit (TransmLow) at 35.
                                io.WriteDescriptorEntry(AquNode.Main, id, 34, Can29DescriptorEntryDataFormat.Short, transmissionCutOutLen);
                                io.WriteDescriptorEntry(AquNode.Main, id, 35, Can29DescriptorEntryDataFormat.Short, transmissionCutInLen);
                                io.WriteDescriptorEntry(AquNode.Main, id, 36, Can29DescriptorEntryDataFormat.Byte, xShiftLen);
                                io.WriteDescriptorEntry(AquNode.Main, id, 37, Can29DescriptorEntryDataFormat.Byte, yShiftLen);
                            }
                            if (moduleType == RefModuleType.Beamsplitter)
                            {
                                // For Beamsplitter, the ReflLow value goes to 39 and ReflHigh to
                                // 40, and the transmission limits are reused with cut-in at 42 and
                                // cut-out at 43.
                                io.WriteDescriptorEntry(AquNode.Main, id, 38, Can29DescriptorEntryDataFormat.UByte, beamSplitReflLen);
                                io.WriteDescriptorEntry(AquNode.Main, id, 39, Can29DescriptorEntryDataFormat.Short, beamSplitCutOffOutLen);
                                io.WriteDescriptorEntry(AquNode.Main, id, 40, Can29DescriptorEntryDataFormat.Short, beamSplitCutOffInLen);
                                io.WriteDescriptorEntry(AquNode.Main, id, 41, Can29DescriptorEntryDataFormat.UByte, beamSplitTransLen);
                                io.WriteDescriptorEntry(AquNode.Main, id, 42, Can29DescriptorEntryDataFormat.Short, transmissionCutInLen);
                                io.WriteDescriptorEntry(AquNode.Main, id, 43, Can29DescriptorEntryDataFormat.Short, transmissionCutOutLen);
                            }
                            if (moduleType == RefModuleType.Reflector)
                            {
                                // Each area takes a block of five entries at 48 plus 16 times its
                                // index, so the blocks start at 48, 64, 80 and 96.
                                io.WriteDescriptorEntry(AquNode.Main, id, 48, Can29DescriptorEntryDataFormat.UShort, range1ExciLow);
                                io.WriteDescriptorEntry(AquNode.Main, id, 49, Can29DescriptorEntryDataFormat.UShort, range1ExciHigh);
                                io.WriteDescriptorEntry(AquNode.Main, id, 50, Can29DescriptorEntryDataFormat.UShort, range1Splitter);
                                io.WriteDescriptorEntry(AquNode.Main, id, 51, Can29DescriptorEntryDataFormat.UShort, range1EmmLow);
                                io.WriteDescriptorEntry(AquNode.Main, id, 52, Can29DescriptorEntryDataFormat.UShort, range1EmmHigh);

                                io.WriteDescriptorEntry(AquNode.Main, id, 64, Can29DescriptorEntryDataFormat.UShort, range2ExciLow);
                                io.WriteDescriptorEntry(AquNode.Main, id, 65, Can29DescriptorEntryDataFormat.UShort, range2ExciHigh);
                                io.WriteDescriptorEntry(AquNode.Main, id, 66, Can29DescriptorEntryDataFormat.UShort, range2Splitter);
                                io.WriteDescriptorEntry(AquNode.Main, id, 67, Can29DescriptorEntryDataFormat.UShort, range2EmmLow);
                                io.WriteDescriptorEntry(AquNode.Main, id, 68, Can29DescriptorEntryDataFormat.UShort, range2EmmHigh);

                                io.WriteDescriptorEntry(AquNode.Main, id, 80, Can29DescriptorEntryDataFormat.UShort, range3ExciLow);
                                io.WriteDescriptorEntry(AquNode.Main, id, 81, Can29DescriptorEntryDataFormat.UShort, range3ExciHigh);
                                io.WriteDescriptorEntry(AquNode.Main, id, 82, Can29DescriptorEntryDataFormat.UShort, range3Splitter);
                                io.WriteDescriptorEntry(AquNode.Main, id, 83, Can29DescriptorEntryDataFormat.UShort, range3EmmLow);
                                io.WriteDescriptorEntry(AquNode.Main, id, 84, Can29DescriptorEntryDataFormat.UShort, range3EmmHigh);

                                io.WriteDescriptorEntry(AquNode.Main, id, 96, Can29DescriptorEntryDataFormat.UShort, range4ExciLow);
                                io.WriteDescriptorEntry(AquNode.Main, id, 97, Can29DescriptorEntryDataFormat.UShort, range4ExciHigh);
                                io.WriteDescriptorEntry(AquNode.Main, id, 98, Can29DescriptorEntryDataFormat.UShort, range4Splitter);
                                io.WriteDescriptorEntry(AquNode.Main, id, 99, Can29DescriptorEntryDataFormat.UShort, range4EmmLow);
                                io.WriteDescriptorEntry(AquNode.Main, id, 100, Can29DescriptorEntryDataFormat.UShort, range4EmmHigh);

                                io.WriteDescriptorEntry(AquNode.Main, id, 101, Can29DescriptorEntryDataFormat.UByte, features);
                            }
                            // The name is written last. If an earlier write throws, entry 17 keeps
                            // its old value, and the comparison above makes the next run retry
                            // this position.
                            io.WriteDescriptorEntry(AquNode.Main, id, 17, Can29DescriptorEntryDataFormat.Text, nameString);
                        }
                    }
                }
                io.UpdateDescriptor(AquNode.Main);
            }
            catch (Exception ex)
            {
                io.UnlockDescriptor(AquNode.Main);
                ErrorMessageBox.Show(new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), name), ex));
                return false;
            }
            return true;
        }

        // Lesen Reflektorarea
        private void ReadArea(
            XmlNode n, 
            out ushort ExcLow, 
            out ushort ExcHigh, 
            out ushort Splitter, 
            out ushort EmisLow, 
            out ushort EmisHigh)
        {
            // Fills the five wavelengths of one Area, each 0 when its element is empty. Text that
            // is negative or above 65535 makes ushort.Parse throw, and the exception reaches
            // Write's catch.
            string s = MTBConfigUtil.GetInnerText(n["ExcitationLow"]);
            ExcLow = s.Length > 0 ? ushort.Parse(s, CultureInfo.InvariantCulture) : (ushort)0;
            s = MTBConfigUtil.GetInnerText(n["ExcitationHigh"]);
            ExcHigh = s.Length > 0 ? ushort.Parse(s, CultureInfo.InvariantCulture) : (ushort)0;
            s = MTBConfigUtil.GetInnerText(n["Beamsplitter"]);
            Splitter = s.Length > 0 ? ushort.Parse(s, CultureInfo.InvariantCulture) : (ushort)0;
            s = MTBConfigUtil.GetInnerText(n["EmissionLow"]);
            EmisLow = s.Length > 0 ? ushort.Parse(s, CultureInfo.InvariantCulture) : (ushort)0;
            s = MTBConfigUtil.GetInnerText(n["EmissionHigh"]);
            EmisHigh = s.Length > 0 ? ushort.Parse(s, CultureInfo.InvariantCulture) : (ushort)0;
        }

        #endregion

    }
}
