/*
 * Writes an LED wavelength into descriptor 4608 on the main node for each slave whose ChildId is
 * one of four LED IDs. The wavelength comes from the LampType of the device whose MyChildId
 * matches that slave. The descriptor is locked first and committed with UpdateDescriptor after the
 * loop. Any exception unlocks it, shows an error naming the component and returns false.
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
    public class WriteConfigAxioScopeLabLamps : IWriteConfigAxioImager
    {

        /// <summary>
        /// Writes the wavelength of each connected LED lamp into descriptor 4608.
        /// </summary>
        public bool Write(XmlNode node, MTBConfigIOPhoenix io, XPathNavigator mtbComponents)
        {
            // Starts empty so the error message can still be formatted if GetComponentName itself
            // throws.
            string sNodeName = "";
            try
            {
                sNodeName = MTBConfigResource.GetComponentName(node);
                io.LockDescriptor(PhxNode.Main);

                // loop over all connected output devices
                XmlNodeList outputNodes = node.SelectNodes("Slave");
                foreach (XmlNode nodeSlave in outputNodes)
                {
                    // Slaves without a ChildId attribute text are skipped.
                    string childId = MTBConfigUtil.GetInnerText(nodeSlave.Attributes["ChildId"]);
                    if (childId.Length > 0)
                    {
                        // LED/PowerLED?
                        if (childId == "16030" || childId == "16130" || childId == "16040" || childId == "16140")
                        {
                            // With no LampType node or empty text, 0 is still written for that
                            // slave.
                            ushort wavelength = 0;

                            // get the Wavelength from LampType
                            XmlNode typeNode = node.ParentNode.SelectSingleNode("ancestor::Devices/node()[@MyChildId='" + childId + "']//LampType");
                            if (typeNode != null)
                            {
                                string sRead = MTBConfigUtil.GetInnerText(typeNode);
                                if (sRead.Length > 0)
                                {
                                    // Text that is not a number or lies outside 0..65535, such as
                                    // "70000", throws and ends in the catch path.
                                    wavelength = ushort.Parse(sRead, CultureInfo.InvariantCulture);
                                }
                            }

                            // write wavelength to correct Pad
                            io.WriteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)4608, (byte)(childId == "16030" || childId == "16130" ? 44 : 42), Can29DescriptorEntryDataFormat.UShort, wavelength);
                        }
                    }
                }

                io.UpdateDescriptor(PhxNode.Main);
            }
            catch (Exception ex)
            {
                io.UnlockDescriptor(PhxNode.Main);
                ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), sNodeName), ex));
                return false;
            }
            // Reached only when every slave was written without an exception.
            return true;
        }
    }
}
