/*
 * Writes tube settings into the Aurora main node's descriptor. It locks the descriptor, then
 * checks that the configured number of positions matches the value the hardware reports. It then
 * copies a focal length, two splitting ratios and two magnifications from neighbouring project
 * components into descriptor entries, and finally calls UpdateDescriptor. Any exception unlocks
 * the descriptor, shows an error naming the component and returns false.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Globalization;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Read/write auto configuration for MTBAurora2TVTube
    /// </summary>
    public class WriteConfigAurora2TVTube
        : IWriteConfigAurora
    {
        #region IWriteConfig Members

        public bool Write(XmlNode node, MTBConfigIOAurora io, XPathNavigator mtbComponents)
        {
            string name = "";
            try
            {
                name = MTBConfigResource.GetComponentName(node);

                // The descriptor is locked before any entry is written. The success path ends with
                // UpdateDescriptor and the failure path with UnlockDescriptor.
                io.LockDescriptor(AurNode.Main);

                // A missing or non-numeric NumberOfPositions throws here and ends in the catch.
                int numPos = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);

                // 'ChangerType'
                byte[] InstanceID = MTBTool.ConvertCan29Data(new object[] { (byte)47 });
                int numPosHW = io.ReadShort(AurNode.Main, 24, 161, 5, InstanceID, 500, 1, 3);
                
                // Any mismatch with the hardware count stops the write before any descriptor entry
                // is set.
                if (numPos != numPosHW)
                {
                    throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), name));
                }

                // determine focal length
                XmlNode ob = node.ParentNode.SelectSingleNode("Component[@MyChildId='10160']");
                // Neighbours are found by MyChildId under the same parent; if one is absent, its
                // entry is left untouched.
                if (ob != null)
                {
                    string fov = MTBConfigUtil.GetInnerText(ob["FieldOfView"]);
                    if (fov.Length > 0)
                    {
                        // calculate and write focal length
                        float f = float.Parse(fov, CultureInfo.InvariantCulture);
                        // FieldOfView is parsed with the invariant culture; text that does not
                        // parse throws and ends the whole write in the catch.
                        io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Root, 67, Can29DescriptorEntryDataFormat.Float, f);
                    }
                }

                // determine splitting ratio 1
                ob = node.ParentNode.SelectSingleNode(".//Element[@MyChildId='10163']");
                // The .// search looks through all descendants of the parent, not only its direct
                // children.
                if (ob != null)
                {
                    string ratio = MTBConfigUtil.GetInnerText(ob["SplittingRatioSuccessor1"]);
                    string ratioText = "";
                    // Only "0.0", "0.5", "1.0" and the empty string are mapped. Other text, such
                    // as "0.50", leaves ratioText empty, and that empty text is still written.
                    if (ratio == "0.0")
                    {
                        ratioText = "100%/0%";
                    }
                    else if (ratio == "0.5")
                    {
                        ratioText = "50%/50%";
                    }
                    else if (ratio == "1.0")
                    {
                        ratioText = "0%/100%";
                    }
                    else if (ratio == "")
                    {
                        ratioText = "dichroitic";
                    }
                    // write splitting ratio 1
                    io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Root, 51, Can29DescriptorEntryDataFormat.Text, ratioText);
                }

                // determine splitting ratio 2
                ob = node.ParentNode.SelectSingleNode(".//Element[@MyChildId='10164']");
                // Same mapping as ratio 1, read from a different element and written to entry 52.
                if (ob != null)
                {
                    string ratio = MTBConfigUtil.GetInnerText(ob["SplittingRatioSuccessor1"]);
                    string ratioText = "";
                    if (ratio == "0.0")
                    {
                        ratioText = "100%/0%";
                    }
                    else if (ratio == "0.5")
                    {
                        ratioText = "50%/50%";
                    }
                    else if (ratio == "1.0")
                    {
                        ratioText = "0%/100%";
                    }
                    else if (ratio == "")
                    {
                        ratioText = "dichroitic";
                    }
                    // write splitting ratio 2
                    io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Root, 52, Can29DescriptorEntryDataFormat.Text, ratioText);
                }

                // determine magnification adaptor 1
                ob = node.ParentNode.SelectSingleNode("Component[@MyChildId='10161']");
                if (ob != null)
                {
                    string mag = MTBConfigUtil.GetInnerText(ob["Magnification"]);
                    if (mag.Length > 0)
                    {
                        // calculate and write magnification
                        mag = mag + "x";
                        // The value is written as text with "x" appended, so "1.25" becomes
                        // "1.25x".
                        io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Root, 48, Can29DescriptorEntryDataFormat.Text, mag);
                    }
                }

                // determine magnification adaptor 2
                ob = node.ParentNode.SelectSingleNode("Component[@MyChildId='10162']");
                if (ob != null)
                {
                    string mag = MTBConfigUtil.GetInnerText(ob["Magnification"]);
                    if (mag.Length > 0)
                    {
                        // calculate and write magnification
                        mag = mag + "x";
                        io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Root, 49, Can29DescriptorEntryDataFormat.Text, mag);
                    }
                }

                io.UpdateDescriptor(AurNode.Main);
            }
            catch (System.Exception ex)
            {
                // Unlocks the descriptor that was locked at the start, then reports the failure
                // under the component name read first.
                io.UnlockDescriptor(AurNode.Main);
                ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture,
                    MTBConfigResource.GetResString("Exception.WritingDataForComponent"), name), ex));
                return false;
            }
            return true;
        }

        #endregion
    }

}
