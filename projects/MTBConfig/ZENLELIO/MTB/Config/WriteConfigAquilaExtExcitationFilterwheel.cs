/*
 * Writes the names of an external excitation filter wheel's positions into the Filterwheels
 * entries of the main descriptor. The configured NumberOfPositions must equal the count read from
 * the ExtExcitationWheel node; otherwise an exception ends the write before any name is stored.
 * Each position's Name attribute then goes to its own text entry. Failures unlock the main
 * descriptor, show an error and return false.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;


namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAquilaExtExcitationFilterwheel : IWriteConfigAquila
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
                // A one-byte index left at zero for the count query.
                byte[] index = new byte[1];
                int confItemCount = io.ReadShort(AquNode.ExtExcitationWheel, 24, 80, 8, index, 500, 1, 3);

                if (cfgItemCount != confItemCount)
                {
                    throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), name));
                }

                // Werte einlesen und Descriptoreintraege setzen:
                for (int i = 0; i < cfgItemCount; i++)
                {
                    // Positions with no matching Element are skipped, so their descriptor entries
                    // keep whatever the stand already holds.
                    XmlNode n = node.SelectSingleNode("ChangerElements/Element[@Position='" + i.ToString(CultureInfo.InvariantCulture) + "']");
                    if (n != null)
                    {
                        // Each position owns a block of 16 sub-entries starting at 20, so position
                        // 0 writes sub-entry 20 and position 2 writes 52.
                        string nameString = MTBConfigUtil.GetInnerText(n.Attributes["Name"]);
                        // Descriptoreintrag:
                        io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.Filterwheels, (byte)(20 + i * 16), Can29DescriptorEntryDataFormat.Text, nameString);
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
