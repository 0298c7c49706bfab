/*
 * Writes the magnification of a camera port attached to a tube into Ports entry 117 of the main
 * descriptor. Each Slave child with a non-empty ChildId is resolved to a sibling Component under
 * the tube's parent. Only a sibling whose MTBId is exactly "MTBCameraAdapter_MTBTube_Cameraport"
 * and that has a Magnification contributes. Errors unlock the descriptor, show a message and
 * return false.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAquilaTube : IWriteConfigAquila
    {
        #region IWriteConfigAquila Members

        public bool Write(XmlNode node, MTBConfigIOAquila io, XPathNavigator mtbComponents)
        {
            string name = "";
            try
            {
                name = MTBConfigResource.GetComponentName(node);
                io.LockDescriptor(AquNode.Main);

                XmlNodeList n = node.SelectNodes("Slave");
                // Every matching slave writes the same entry, so with several matches the last one
                // in document order wins; with none, entry 117 is left as it was.
                foreach (XmlNode child in n)
                {
                    string childId = MTBConfigUtil.GetInnerText(child.Attributes["ChildId"]);
                    if (childId.Length > 0)
                    {
                        // Might be absent in case there is no camera port
                        XmlNode cameraPort = node.ParentNode.SelectSingleNode("Component[@MyChildId='" + childId + "']");
                        if (cameraPort != null && MTBConfigUtil.GetInnerText(cameraPort.Attributes["MTBId"]) == "MTBCameraAdapter_MTBTube_Cameraport")
                        {
                            string magnification = MTBConfigUtil.GetInnerText(cameraPort["Magnification"]);
                            if (magnification.Length > 0)
                            {
                                // Stored as text with an x suffix, e.g. "1" becomes "1x".
                                magnification += "x";
                                io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Ports, 117, Can29DescriptorEntryDataFormat.Text, magnification);
                            }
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

        #endregion
    }
}
