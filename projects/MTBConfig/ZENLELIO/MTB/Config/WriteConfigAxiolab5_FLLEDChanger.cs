/*
 * Writes the name and wavelength of each LED position of an FL LED changer into the FLLEDChanger
 * descriptor on the Main node. The configured position count must equal a count read from the DIC
 * node. Then every position index up to that count is written, falling back to "none" and 0 when
 * the XML or mtbComponents has no match. Failures unlock the descriptor, show an error and return
 * false.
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
    public class WriteConfigAxiolab5_FLLEDChanger : IWriteConfigAxioImager
    {
        public bool Write(XmlNode node, MTBConfigIOPhoenix io, XPathNavigator mtbComponents)
        {
            string sNodeName = "";
            try
            {
                sNodeName = MTBConfigResource.GetComponentName(node);
                io.LockDescriptor(PhxNode.Main);
               
                int numPositions = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
                byte[] num = new byte[] { 2 };
                int numPlaces = io.ReadShort(PhxNode.DIC, 24, 80, 8, num, 500, 1, 3);
                if (numPositions != numPlaces)
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), sNodeName));
                }

                // Every device place is written here, so slots missing from the XML are set to
                // "none" and 0 rather than left unchanged.
                for (int i = 0; i < numPlaces; i++)
                {
                    string statusName = "none";
                    ushort wavelength = 0;
                    XmlNode rangierhilfe = node.SelectSingleNode("ChangerElements/Element[@Position='" + i.ToString() + "']");
                    if (rangierhilfe != null)
                    {
                        string nodeName = MTBConfigUtil.GetInnerText(rangierhilfe.Attributes["Name"]);
                        // The element's Name is matched against mtbComponents nodes to obtain the
                        // AutoConfigID attribute and the nested Wavelength text.
                        XPathNavigator mtbNode = mtbComponents.SelectSingleNode("//Node[@Name='" + nodeName + "' ]");
                        if (mtbNode != null)
                        {
                            statusName = mtbNode.GetAttribute("AutoConfigID", "");

                            // If parsing fails, TryParse sets wavelength to 0, so bad or missing
                            // text writes 0.
                            UInt16.TryParse(MTBConfigUtil.GetInnerText(mtbNode, ".//Wavelength"), out wavelength);
                        }
                    }

                    // Each position owns a 16-entry slot: position 2 writes entries 48 and 49. The
                    // byte cast keeps offsets distinct only for positions 0 to 14, because
                    // position 15 gives 256, which wraps to 0.
                    io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.FLLEDChanger, (byte)(16 + i * 16), Can29DescriptorEntryDataFormat.Text, statusName); // stack descriptor => 16 Bytes per Element
                    io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.FLLEDChanger, (byte)(17 + i * 16), Can29DescriptorEntryDataFormat.UShort, wavelength); // stack descriptor => 16 Bytes per Element
                }

                io.UpdateDescriptor(PhxNode.Main);
            }
            catch (Exception ex)
            {
                io.UnlockDescriptor(PhxNode.Main);
                ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), sNodeName), ex));
                return false;
            }
            return true;
        }
    }
}
