/*
 * Writes tube-related values taken from the components attached to the tube. Each Slave child
 * names a sibling Component through ChildId, and that component is found under the tube's parent
 * by MyChildId. An eyepiece gives its field of view, written as a float to Root entry 67. A camera
 * port adapter gives its magnification with "x" appended, written as text to Ports entry 117.
 * Slaves with an empty ChildId, no matching component, another MTBId or an empty value are
 * skipped. All writes share one lock/update pair, and any exception unlocks, reports the component
 * and returns false.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.MicControl;
using System.Windows.Forms;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAuroraTube : IWriteConfigAurora
    {
        public WriteConfigAuroraTube()
		{
		}

        public bool Write(XmlNode node, MTBConfigIOAurora io, XPathNavigator mtbComponents)
        {
            string cn = "";
            try
            {
                cn = MTBConfigResource.GetComponentName(node);
                io.LockDescriptor(AurNode.Main);

                foreach (XmlNode slvNode in node.SelectNodes("Slave"))
                {
                    string childId = MTBConfigUtil.GetInnerText(slvNode.Attributes["ChildId"]);
                    if (childId.Length > 0)
                    {
                        // Only direct Component children of the tube's parent are searched,
                        // matched on the text of their MyChildId attribute.
                        XmlNode c = node.ParentNode.SelectSingleNode(@"Component[@MyChildId='" + childId + @"']");
                        if (c != null)
                        {
                            string mtbid = MTBConfigUtil.GetInnerText(c.Attributes["MTBId"]);
                            if (mtbid == "MTBEyePiece")
                            {
                                string sFow = MTBConfigUtil.GetInnerText(c["FieldOfView"]);
                                if (sFow.Length > 0)
                                {
                                    // Parsed with the invariant culture, so the decimal separator
                                    // must be a dot whatever the system locale is.
                                    float fFow = float.Parse(sFow, CultureInfo.InvariantCulture);
                                    io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Root, 67, Can29DescriptorEntryDataFormat.Float, fFow);
                                }
                            }
                            else if (mtbid == "MTBCameraAdapter_MTBTube_Cameraport")
                            {
                                string sMag = MTBConfigUtil.GetInnerText(c["Magnification"]);
                                if (sMag.Length > 0)
                                {
                                    // The suffix turns a value such as "0.63" into "0.63x" before
                                    // it is stored as text.
                                    sMag = sMag + @"x";
                                    io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Ports, 117, Can29DescriptorEntryDataFormat.Text, sMag);
                                }
                            }
                        }
                    }
                }
                // The update is reached even when no Slave produced a write.
                io.UpdateDescriptor(AurNode.Main);
            }
            catch (System.Exception ex)
            {
                io.UnlockDescriptor(AurNode.Main);
				ErrorMessageBox.Show(new System.Exception (string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), cn), ex));
                return false;
            }
            return true;
        }
    }
}
