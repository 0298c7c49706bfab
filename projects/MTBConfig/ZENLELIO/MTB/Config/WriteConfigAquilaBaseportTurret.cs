/*
 * Checks that the configured baseport turret position count matches the count the stand reports,
 * then writes the magnifications of sibling components 13143 and 13144 as text to port entries 115
 * and 116. The main descriptor is locked before any read and UpdateDescriptor is called after the
 * writes. On any exception, such as a parse failure, a count mismatch or an I/O error, the
 * descriptor is unlocked, an error naming the component is shown and false is returned.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Works like the sideport writer, but writes the baseport magnifications to port entries 115
    /// and 116.
    /// </summary>
    public class WriteConfigAquilaBaseportTurret : IWriteConfigAquila
    {
        #region IWriteConfigAquila Members

        public bool Write(XmlNode node, MTBConfigIOAquila io, XPathNavigator mtbComponents)
        {
            // Starts empty so the error message can still be formatted if GetComponentName itself
            // throws.
            string name = "";
            try
            {
                name = MTBConfigResource.GetComponentName(node);
                io.LockDescriptor(AquNode.Main);

                // Anzahl Positionen
                int cfgItemCount = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
                // Index 22 selects the baseport changer in the stand's count query, as in the
                // technical report (Address.Indices.baseportchanger).
                byte[] index = MTBTool.ConvertCan29Data(new object[] { (byte)22 });
                int confItemCount = io.ReadShort(AquNode.Main, 24, 161, 5, index, 500, 1, 3);

                // A mismatch, such as 4 configured against 6 reported, aborts before any entry is
                // written.
                if (cfgItemCount != confItemCount)
                {
                    throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), name));
                }

                // Weitere Infos (Umsetzung der Basisport-Vergroesserung in String)
                XmlNode n = node.ParentNode.SelectSingleNode("Component[@MyChildId='13143']");
                // The component may be absent, and then entry 115 is left unchanged.
                if (n != null)
                {
                    string s = MTBConfigUtil.GetInnerText(n["Magnification"]);
                    // An empty magnification writes nothing, so the entry keeps its previous text.
                    if (s.Length > 0)
                    {
                        // Writes "2" as "2x".
                        s += "x";
                        io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Ports, 115, Can29DescriptorEntryDataFormat.Text, s);
                    }
                }
                // Handled independently of entry 115, so either entry can be written without the
                // other.
                n = node.ParentNode.SelectSingleNode("Component[@MyChildId='13144']");
                if (n != null)
                {
                    string s = MTBConfigUtil.GetInnerText(n["Magnification"]);
                    if (s.Length > 0)
                    {
                        s += "x";
                        io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Ports, 116, Can29DescriptorEntryDataFormat.Text, s);
                    }
                }
                // Reached only if every earlier step succeeded.
                io.UpdateDescriptor(AquNode.Main);
            }
            catch (Exception ex)
            {
                io.UnlockDescriptor(AquNode.Main);
                ErrorMessageBox.Show(new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), name), ex));
                // The error has already been shown, so the caller only needs the false result.
                return false;
            }
            return true;
        }

        #endregion
    }
}
