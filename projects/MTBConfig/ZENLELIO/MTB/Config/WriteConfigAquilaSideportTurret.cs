/*
 * Checks that the sideport turret's configured position count matches the stand's, then writes the
 * magnification of two sibling components as text to Ports entries 113 and 114. The siblings are
 * found under the turret node's parent by MyChildId 13133 and 13134. A missing sibling or an empty
 * Magnification leaves its entry unchanged. Failures unlock the main descriptor, report the
 * component and return false.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAquilaSideportTurret : IWriteConfigAquila
    {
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
                // Index 20 selects the sideport changer in the stand's count query.
                byte[] index = MTBTool.ConvertCan29Data(new object[] { (byte)20 });
                int confItemCount = io.ReadShort(AquNode.Main, 24, 161, 5, index, 500, 1, 3);

                if (cfgItemCount != confItemCount)
                {
                    throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), name));
                }

                // Weitere Infos (Umsetzung der Tubulus-Vergroesserung in String)
                XmlNode n = node.ParentNode.SelectSingleNode("Component[@MyChildId='13133']");
                // Searched among the turret's siblings, so the turret must have a parent node; a
                // null ParentNode throws and is reported as a write failure.
                if (n != null)
                {
                    string s = MTBConfigUtil.GetInnerText(n["Magnification"]);
                    if (s.Length > 0)
                    {
                        // An x is appended to the text as it stands, e.g. "2.5" becomes "2.5x";
                        // the number itself is never parsed or checked.
                        s += "x";
                        io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Ports, 113, Can29DescriptorEntryDataFormat.Text, s);
                    }
                }
                // Same lookup for the second sibling, whose value goes to entry 114.
                n = node.ParentNode.SelectSingleNode("Component[@MyChildId='13134']");
                if (n != null)
                {
                    string s = MTBConfigUtil.GetInnerText(n["Magnification"]);
                    if (s.Length > 0)
                    {
                        s += "x";
                        io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Ports, 114, Can29DescriptorEntryDataFormat.Text, s);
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
