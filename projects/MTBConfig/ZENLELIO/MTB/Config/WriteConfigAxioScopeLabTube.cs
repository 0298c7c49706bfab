/*
 * Writes tube data into the Root entries of the stand's Main descriptor. Write locks the
 * descriptor and stores the AutoConfigID that mtbComponents holds for the tube's Name. It then
 * follows the tube's Slave links to sibling Component elements. Depending on each linked
 * component's MTBId, it writes the eyepiece field of view or the camera-port magnification. Errors
 * unlock the descriptor, show a message and return false.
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
    public class WriteConfigAxioScopeLabTube : IWriteConfigAxioImager
    {

        public bool Write(XmlNode node, MTBConfigIOPhoenix io, XPathNavigator mtbComponents)
        {
            string sNodeName = "";
            try
            {
                sNodeName = MTBConfigResource.GetComponentName(node);
                io.LockDescriptor(PhxNode.Main);

                string nodeName = MTBConfigUtil.GetInnerText(node.Attributes["Name"]);
                // Finds the mtbComponents node whose Name equals the tube's Name attribute and
                // takes its AutoConfigID attribute as the text for entry 66.
                string statusName = MTBConfigUtil.GetInnerText(mtbComponents.SelectSingleNode("//Node[@Name='" + nodeName + "']"), "@AutoConfigID");

                io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 66, Can29DescriptorEntryDataFormat.Text, statusName);

                // Slaves are handled in document order; when two link to camera adapters, the
                // later write to entry 68 wins.
                XmlNodeList connectedComponents = node.SelectNodes("Slave");
                foreach (XmlNode nodeSlave in connectedComponents)
                {
                    string childId = MTBConfigUtil.GetInnerText(nodeSlave.Attributes["ChildId"]);
                    if (childId.Length > 0)
                    {
                        // The slave is resolved among this component's siblings by MyChildId; a
                        // Slave with empty ChildId or no matching sibling is skipped.
                        XmlNode slaveNode = node.ParentNode.SelectSingleNode("Component[@MyChildId='" + childId + "']");
                        if (slaveNode != null)
                        {
                            string mtbId = MTBConfigUtil.GetInnerText(slaveNode.Attributes["MTBId"]);
                            if (mtbId == "MTBEyePiece")
                            {
                                string sRead = MTBConfigUtil.GetInnerText(slaveNode["FieldOfView"]);
                                // An empty field of view leaves entry 67 unwritten.
                                if (sRead.Length > 0)
                                {
                                    float fov = float.Parse(sRead, CultureInfo.InvariantCulture);
                                    io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, (byte)67, Can29DescriptorEntryDataFormat.Float, fov);
                                }
                            }
                            else if (mtbId == "MTBCameraAdapter_MTBTube_Cameraport")
                            {
                                string sRead = MTBConfigUtil.GetInnerText(slaveNode["Magnification"]);
                                if (sRead.Length > 0)
                                {
                                    // A suffix is added, so 0.5 becomes 0.5x; empty text stays
                                    // empty and is still written, clearing entry 68.
                                    sRead = sRead + "x";
                                }
                                io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, (byte)68, Can29DescriptorEntryDataFormat.Text, sRead);
                            }
                            else if (mtbId == "MTBCameraAdapter")
                            {
                                // A plain camera adapter clears entry 68.
                                io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Root, 68, Can29DescriptorEntryDataFormat.Text, string.Empty);
                            }
                        }
                    }
                }

                // Runs only when no lookup or write threw.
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
