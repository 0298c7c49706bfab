/*
 * Writes objective data for each nosepiece position from a component XML node into descriptor
 * 0x1400 on CAN29 node 25. Write locks node 25 and, for every position present in the XML,
 * compares the device's block-start entry with the Name attribute. When they differ, it writes the
 * position's fields, followed by that name entry and the centering entries. After the loop,
 * UpdateDescriptor runs on the node; any exception instead unlocks it, shows a wrapped error and
 * returns false.
 */
#region Using directives

using System;
using System.Xml;
using System.Globalization;

#endregion

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigWegaNosepiece : IWriteConfigCAN29
    {

        /// <summary>
        /// Returns true only when the loop and the update finish without an exception.
        /// </summary>
        public bool Write(XmlNode node, MTBConfigIOCAN29 io, System.Xml.XPath.XPathNavigator mtbComponents)
        {
            string name = "";
            try
            {
                name = MTBConfigResource.GetComponentName(node);

                var numPos = Int32.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
                io.LockDescriptor(25);

                // Each position uses a block of 32 entries in descriptor 0x1400. Position 0 starts
                // at 16 and position 1 starts at 48. Offsets that would pass 255 are not written,
                // so the centering entries 42 and 43 are skipped once i is 7 or more.
                for (int i = 0; i < numPos; ++i)
                {
                    var xmlNode = node.SelectSingleNode("ChangerElements/Element[@Position='" + i.ToString(CultureInfo.InvariantCulture) + "']");
                    if(xmlNode == null)
                        continue;

                    // shortName is the component name derived from the Name attribute, while
                    // orderNo below is the raw attribute; orderNo is the value compared at the
                    // block start and written last.
                    var shortName = MTBConfigResource.GetComponentName(MTBConfigUtil.GetInnerText(xmlNode.Attributes["Name"]));
                    var longName = MTBConfigUtil.GetInnerText(xmlNode["OrderNo"]);
                    var val = MTBConfigUtil.GetInnerText(xmlNode["Magnification"]);
                    // Defaults when a field is absent: magnification 1.0, aperture -1.0, and 0 for
                    // working distance and FAA.
                    var magcar = val.Length > 0 ? float.Parse(val, CultureInfo.InvariantCulture) : 1.0f;
                    val = MTBConfigUtil.GetInnerText(xmlNode["Aperture"]);
                    var aperture = val.Length > 0 ? float.Parse(val, CultureInfo.InvariantCulture) : -1.0f;
                    var vartft = MTBConfigUtil.GetInnerText(xmlNode["Contrast"]);
                    val = MTBConfigUtil.GetInnerText(xmlNode["WorkingDistance"]);
                    var vartb = val.Length > 0 ? (uint)UInt32.Parse(val, CultureInfo.InvariantCulture) : 0;
                    val = MTBConfigUtil.GetInnerText(xmlNode["FAA"]);
                    var faa = val.Length > 0 ? (uint)UInt32.Parse(val, CultureInfo.InvariantCulture) : 0;

                    var orderNo = MTBConfigUtil.GetInnerText(xmlNode.Attributes["Name"]);
                    var use = MTBConfigUtil.GetInnerText(xmlNode["Use"]);
                    if (orderNo == "Objective.none")
                    {
                        orderNo = string.Empty;
                    }
                    var nrOfFeatures = MTBConfigUtil.GetInnerText(xmlNode["Features"]);
                    var carFac = 1.0f;
                    uint offOneHalf = 0;
                    // A C1.5x objective has its magnification divided by 1.5 and 51000 subtracted
                    // from FAA, e.g. Magnification 15 and FAA 60000 become 10 and 9000. The factor
                    // and offset go to the centering entries.
                    if (shortName.StartsWith("C1.5x"))
                    {
                        carFac = 1.5f;
                        offOneHalf = 51000u;
                        magcar = magcar / carFac;
                        faa = faa - offOneHalf;
                    }

                    // The position is skipped when its block-start entry already holds orderNo, so
                    // changed fields under an unchanged name are not written.
                    if (io.ReadTextDescriptorEntry(25, 0x1400, (byte)(16 + i * 32)) != orderNo)
                    {
                        // These are offsets 1 to 9 from the block start, e.g. entries 17 to 25 for
                        // position 0 and 49 to 57 for position 1.
                        io.WriteDescriptorEntry(25, 0x1400, (byte)(17 + i * 32), Can29DescriptorEntryDataFormat.Text, shortName);
                        io.WriteDescriptorEntry(25, 0x1400, (byte)(18 + i * 32), Can29DescriptorEntryDataFormat.Text, longName);
                        io.WriteDescriptorEntry(25, 0x1400, (byte)(19 + i * 32), Can29DescriptorEntryDataFormat.Float, magcar);
                        io.WriteDescriptorEntry(25, 0x1400, (byte)(20 + i * 32), Can29DescriptorEntryDataFormat.Float, aperture);
                        io.WriteDescriptorEntry(25, 0x1400, (byte)(21 + i * 32), Can29DescriptorEntryDataFormat.Text, vartft);
                        io.WriteDescriptorEntry(25, 0x1400, (byte)(22 + i * 32), Can29DescriptorEntryDataFormat.Text, nrOfFeatures);
                        io.WriteDescriptorEntry(25, 0x1400, (byte)(23 + i * 32), Can29DescriptorEntryDataFormat.Text, use);
                        io.WriteDescriptorEntry(25, 0x1400, (byte)(24 + i * 32), Can29DescriptorEntryDataFormat.ULong, vartb);
                        io.WriteDescriptorEntry(25, 0x1400, (byte)(25 + i * 32), Can29DescriptorEntryDataFormat.ULong, faa);

                        //prefname write needs to be the last, because the firmware receives this as a 
                        //message that text writing will be finished and the data will be actuallized.
                        io.WriteDescriptorEntry(25, 0x1400, (byte)(16 + i * 32), Can29DescriptorEntryDataFormat.Text, orderNo);

                        //centering unit descriptor entries  from index 42-43.
                        if (43 + i * 32 <= byte.MaxValue)
                        {
                        // For an ordinary objective these are 0 and 1.0; position 0 uses entries
                        // 43 and 42, and position 6 uses 235 and 234.
                        io.WriteDescriptorEntry(25, 0x1400, (byte)(43 + i * 32), Can29DescriptorEntryDataFormat.ULong, offOneHalf);
                        io.WriteDescriptorEntry(25, 0x1400, (byte)(42 + i * 32), Can29DescriptorEntryDataFormat.Float, carFac);
                        }
                    }
                }
                io.UpdateDescriptor(25);
            }
            catch (Exception ex)
            {
                // Any parse, lookup or IO failure ends here; entries already written are not
                // rolled back.
                io.UnlockDescriptor(25);
                ErrorMessageBox.Show(new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongComponent"), name), ex));
                return false;
            }
            return true;
        }
    }
}
