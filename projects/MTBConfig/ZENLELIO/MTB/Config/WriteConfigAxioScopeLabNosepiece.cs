/*
 * Writes the objective data for each nosepiece position into the nosepiece descriptor of the main
 * node. It locks that descriptor, checks the configured number of positions against the count read
 * from the objective node, and then walks the positions. For each position that has a
 * ChangerElements/Element entry, it parses the objective fields with defaults for empty values. It
 * compares three entries read from the device with the configured values and rewrites that
 * position's block of entries only when one of them differs. After all positions it calls
 * UpdateDescriptor once. Any exception unlocks the descriptor, shows an error naming the component
 * and returns false.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;


namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAxioScopeLabNosepiece:IWriteConfigAxioImager
    {
        #region ---------- public/protected methods ----------
        /// <summary>
        /// Returns true on success. On failure it shows the error itself and returns false, so
        /// callers only see the flag.
        /// </summary>
        public bool Write(XmlNode node, MTBConfigIOPhoenix io, XPathNavigator mtbComponents)
        {
            string componentName = "";
            try
            {
                // Resolved first so the error message can name the component; if this call throws,
                // the name stays empty.
                componentName = MTBConfigResource.GetComponentName(node);
                // Locked before any read or write of descriptor entries; the catch unlocks it
                // again on failure.
                io.LockDescriptor(PhxNode.Main);
                // Int32.Parse throws on a missing or non-numeric value, which fails the whole
                // write.
                int numPositions
                    = Int32.Parse(
                        MTBConfigUtil.GetInnerText(node["NumberOfPositions"]),
                        CultureInfo.InvariantCulture);
                byte[] objPositionType = new byte[1] { 0x02 };
                int numPositionsFromHardware
                    = io.ReadShort(PhxNode.Objective, 0x18, 0x50, 8, objPositionType, 500, 1, 0x03);
                // A count mismatch throws, so nothing is written for any position.
                if (numPositions != numPositionsFromHardware)
                    throw new Exception(string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        MTBConfigResource.GetResString("Exception.WrongNumPositions"),
                        componentName));
                // Positions are zero-based; a count of 4 gives positions 0 to 3. Here the hardware
                // count equals the configured one.
                for (int pos = 0; pos < numPositionsFromHardware; pos++)
                {
                    // Matches on the Position attribute; a position without an element is skipped
                    // and its device entries are left as they are.
                    XmlNode elementNode
                        = node.SelectSingleNode(
                            "ChangerElements/Element[@Position='" +
                            pos.ToString(CultureInfo.InvariantCulture) + "']");
                    if (elementNode != null)
                    {
                        // The Name attribute, passed through GetComponentName, becomes the text
                        // written at entry 0x10; the raw attribute is kept separately below as the
                        // text descriptor.
                        string objName = MTBConfigResource.GetComponentName(
                                            MTBConfigUtil.GetInnerText(
                                                elementNode.Attributes["Name"]));
                        string orderNo = MTBConfigUtil.GetInnerText(elementNode["OrderNo"]);
                        string magnification = MTBConfigUtil.GetInnerText(elementNode["Magnification"]);
                        // An empty magnification defaults to 1; a non-numeric one throws and fails
                        // the whole write.
                        float mag
                            = magnification.Length > 0 ? 
                                        Single.Parse(
                                            magnification,
                                            CultureInfo.InvariantCulture) : 1f;
                        string aperture = MTBConfigUtil.GetInnerText(elementNode["Aperture"]);
                        // An empty aperture is written as -1.
                        float nA
                            = aperture.Length > 0 ?
                                        Single.Parse(aperture, CultureInfo.InvariantCulture) : -1f;
                        string immersion = MTBConfigUtil.GetInnerText(elementNode["Immersion"]);
                        string contrast = MTBConfigUtil.GetInnerText(elementNode["Contrast"]);
                        string workingDistance = MTBConfigUtil.GetInnerText(elementNode["WorkingDistance"]);
                        // UInt16.Parse throws on negative values or values above 65535, failing
                        // the whole write.
                        UInt16 wd
                            = workingDistance.Length > 0 ?
                                        UInt16.Parse(
                                            workingDistance,
                                            CultureInfo.InvariantCulture) : (UInt16)0;
                        string objTextDescriptor = MTBConfigUtil.GetInnerText(elementNode.Attributes["Name"]);
                        // "Objective.none" maps to an empty text descriptor, which also triggers
                        // the area entries being zeroed below.
                        if (objTextDescriptor == "Objective.none")
                            objTextDescriptor = System.String.Empty;
                        string features = MTBConfigUtil.GetInnerText(elementNode["Features"]);
                        string objtype = MTBConfigUtil.GetInnerText(elementNode["Category"]);
                        string coverSlipMinString = MTBConfigUtil.GetInnerText(elementNode["CoverSlipMin"]);
                        // Empty cover slip limits are written as -1.
                        float coverSlipMin
                            = coverSlipMinString.Length > 0 ?
                                    Single.Parse(
                                        coverSlipMinString,
                                        CultureInfo.InvariantCulture) : -1f;
                        string coverSlipMaxString = MTBConfigUtil.GetInnerText(elementNode["CoverSlipMax"]);
                        float coverSlipMax
                            = coverSlipMaxString.Length > 0 ?
                                    Single.Parse(
                                        coverSlipMaxString,
                                        CultureInfo.InvariantCulture) : -1f;
                        string transmHighString = MTBConfigUtil.GetInnerText(elementNode["TransmHigh"]);
                        // Empty transmission values default to 0; values outside the Int16 range
                        // throw.
                        short transmHigh
                            = transmHighString.Length > 0 ?
                                            Int16.Parse(
                                                transmHighString,
                                                CultureInfo.InvariantCulture) : (short)0;
                        string transmLowString = MTBConfigUtil.GetInnerText(elementNode["TransmLow"]);
                        short transmLow
                            = transmLowString.Length > 0 ?
                                            Int16.Parse(
                                                transmLowString,
                                                CultureInfo.InvariantCulture) : (short)0;
                        string iCPrismString = MTBConfigUtil.GetInnerText(elementNode["TLDICPrism"]);
                        // Byte.Parse throws for values outside 0 to 255, failing the whole write.
                        byte prism
                            = iCPrismString.Length > 0 ?
                                Byte.Parse(iCPrismString, CultureInfo.InvariantCulture) : (byte)0;

                        // Written only for positions whose text descriptor is empty.
                        UInt64 magArea = 0x00;
                        UInt64 objArea = 0x00;

                        // Each position owns 16 consecutive entries at base + pos*16. Entries 23,
                        // 20 and 21 are 0x17, 0x14 and 0x15, the ones written below for text
                        // descriptor, immersion and contrast. For position 2, the text descriptor
                        // is read from 23 + 32 = 55.
                        string nosepieceObjectiveTextDescriptor = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(23 + (pos * 16)));
                        string nosepieceImmersionDescriptor = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(20 + (pos * 16)));
                        string nosepieceContrastMethodDescriptor = io.ReadTextDescriptorEntry(PhxNode.Main, PhxDescriptorID.Nosepiece, (byte)(21 + (pos * 16)));

                        // Only these three values decide whether the block is rewritten. A change
                        // in just the magnification or order number, for example, is not written
                        // while these three still match.
                        if (nosepieceObjectiveTextDescriptor != objTextDescriptor || nosepieceImmersionDescriptor != immersion || nosepieceContrastMethodDescriptor != contrast)
                        {
                            // Writes entries 0x10 to 0x1D in order, leaving out 0x17, which is
                            // written last.
                            io.WriteDescriptorEntry(PhxNode.Main,
                                                    PhxDescriptorID.Nosepiece,
                                                    (byte)(0x10 + (pos * 16)),
                                                    Can29DescriptorEntryDataFormat.Text,
                                                    objName);
                            io.WriteDescriptorEntry(PhxNode.Main,
                                                    PhxDescriptorID.Nosepiece,
                                                    (byte)(0x11 + (pos * 16)),
                                                    Can29DescriptorEntryDataFormat.Text,
                                                    orderNo);
                            io.WriteDescriptorEntry(PhxNode.Main,
                                                    PhxDescriptorID.Nosepiece,
                                                    (byte)(0x12 + (pos * 16)),
                                                    Can29DescriptorEntryDataFormat.Float,
                                                    mag);
                            io.WriteDescriptorEntry(PhxNode.Main,
                                                    PhxDescriptorID.Nosepiece,
                                                    (byte)(0x13 + (pos * 16)),
                                                    Can29DescriptorEntryDataFormat.Float,
                                                    nA);
                            io.WriteDescriptorEntry(PhxNode.Main,
                                                    PhxDescriptorID.Nosepiece,
                                                    (byte)(0x14 + (pos * 16)),
                                                    Can29DescriptorEntryDataFormat.Text,
                                                    immersion);
                            io.WriteDescriptorEntry(PhxNode.Main,
                                                    PhxDescriptorID.Nosepiece,
                                                    (byte)(0x15 + (pos * 16)),
                                                    Can29DescriptorEntryDataFormat.Text,
                                                    contrast);
                            io.WriteDescriptorEntry(PhxNode.Main,
                                                    PhxDescriptorID.Nosepiece,
                                                    (byte)(0x16 + (pos * 16)),
                                                    Can29DescriptorEntryDataFormat.UShort,
                                                    wd);
                            io.WriteDescriptorEntry(PhxNode.Main,
                                                    PhxDescriptorID.Nosepiece,
                                                    (byte)(0x18 + (pos * 16)),
                                                    Can29DescriptorEntryDataFormat.Text,
                                                    features);
                            io.WriteDescriptorEntry(PhxNode.Main,
                                                    PhxDescriptorID.Nosepiece,
                                                    (byte)(0x19 + (pos * 16)),
                                                    Can29DescriptorEntryDataFormat.Text,
                                                    objtype);
                            // The maximum cover slip goes to 0x1A and the minimum to 0x1B.
                            io.WriteDescriptorEntry(PhxNode.Main,
                                                    PhxDescriptorID.Nosepiece,
                                                    (byte)(0x1A + (pos * 16)),
                                                    Can29DescriptorEntryDataFormat.Float,
                                                    coverSlipMax);
                            io.WriteDescriptorEntry(PhxNode.Main,
                                                    PhxDescriptorID.Nosepiece,
                                                    (byte)(0x1B + (pos * 16)),
                                                    Can29DescriptorEntryDataFormat.Float,
                                                    coverSlipMin);
                            io.WriteDescriptorEntry(PhxNode.Main,
                                                    PhxDescriptorID.Nosepiece,
                                                    (byte)(0x1C + (pos * 16)),
                                                    Can29DescriptorEntryDataFormat.Short,
                                                    transmHigh);
                            io.WriteDescriptorEntry(PhxNode.Main,
                                                    PhxDescriptorID.Nosepiece,
                                                    (byte)(0x1D + (pos * 16)),
                                                    Can29DescriptorEntryDataFormat.Short,
                                                    transmLow);


                            // Area entries 0x1E and 0x1F are zeroed only for an empty position;
                            // for a real objective they keep their current device values.
                            if (objTextDescriptor == System.String.Empty)
                            {
                                io.WriteDescriptorEntry(PhxNode.Main,
                                                        PhxDescriptorID.Nosepiece,
                                                        (byte)(0x1E + (pos * 16)),
                                                        Can29DescriptorEntryDataFormat.ULong,
                                                        magArea);
                                io.WriteDescriptorEntry(PhxNode.Main,
                                                        PhxDescriptorID.Nosepiece,
                                                        (byte)(0x1F + (pos * 16)),
                                                        Can29DescriptorEntryDataFormat.ULong,
                                                        objArea);
                            }

                            // The text descriptor at 0x17 goes last, after the rest of the block.
                            // It is one of the three entries the comparison reads back on the next
                            // run.
                            io.WriteDescriptorEntry(PhxNode.Main,
                                                        PhxDescriptorID.Nosepiece,
                                                        (byte)(0x17 + (pos * 16)),
                                                        Can29DescriptorEntryDataFormat.Text,
                                                        objTextDescriptor);
                        }

                        


                    }
                }

                // Called once, after every position has been handled.
                io.UpdateDescriptor(PhxNode.Main);
            }
            catch (Exception ex)
            {
                // Unlocks whether the failure came before or after the lock was taken, then
                // reports and returns false.
                io.UnlockDescriptor(PhxNode.Main);
                ErrorMessageBox.Show(new Exception(
                    string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    MTBConfigResource.GetResString("Exception.WritingDataForComponent"),
                    componentName), 
                    ex));
                return false;
            }

            return true;
        }
        #endregion

    }
}
