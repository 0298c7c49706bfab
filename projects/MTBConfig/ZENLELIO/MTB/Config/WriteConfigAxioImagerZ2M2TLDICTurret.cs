/*
 * Checks a TL DIC turret's configured position count against the count the device reports, then
 * writes each changer element's order number into the turret descriptor on the main node. The
 * sequence is lock, read and compare the count, write the entries, then UpdateDescriptor. Any
 * exception unlocks the descriptor, shows an error naming the component and returns false.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Class for writing the data of a Axio Imager.Z2m TL DIC turret device.
    /// </summary>
    public class WriteConfigAxioImagerZ2M2TLDICTurret : IWriteConfigAxioImager
    {
        #region implementation of Config.IWriteConfigAxioImager

        /// <summary>
        /// Writes the data of a Axio Imager.Z2m TL DIC turret device.
        /// </summary>
        /// <param name="node">XmlNode</param>
        /// <param name="io">MTBConfigIOPhoenix IO instance</param>
        /// <param name="mtbComponents">mtb-components.xml</param>
        /// <returns>success(true | false)</returns>
        public bool Write(XmlNode node, MTBConfigIOPhoenix io, XPathNavigator mtbComponents)
        {
            string componentName = "";
            try
            {
                componentName = MTBConfigResource.GetComponentName(node);
                io.LockDescriptor(PhxNode.Main);

                // Int32.Parse throws on missing or non-numeric text, and the catch block turns
                // that into a false result.
                Int32 numPositions = Int32.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
                byte[] messageToSend = MTBTool.ConvertCan29Data((byte)55);
                Int32 currentNumPositions = io.ReadShort(PhxNode.Main, 24, 161, 5, messageToSend, 500, 1, 3);
                if (numPositions != currentNumPositions)
                {
                    throw new Exception(
                        string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), componentName));
                }

                // The loop starts at position 2, so the first turret position never gets an order
                // number. With 5 reported positions, positions 2 to 5 read XML Positions '1' to
                // '4' and fill entries 18 to 21.
                for (int pos = 2; pos <= currentNumPositions; pos++)
                {
                    XmlNode nodeElement = node.SelectSingleNode("ChangerElements/Element[@Position='" + (pos - 1).ToString(CultureInfo.InvariantCulture) + "']");
                    // A position with no matching XML element is skipped and gets no entry
                    // written.
                    if (null != nodeElement)
                    {
                        string orderno = MTBConfigUtil.GetInnerText(nodeElement["OrderNo"]);
                        io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.TLDICTurret, (byte)(16 + pos), Can29DescriptorEntryDataFormat.Text, orderno);
                    }
                }

                io.UpdateDescriptor(PhxNode.Main);
            }
            catch (Exception ex)
            {
                io.UnlockDescriptor(PhxNode.Main);
                ErrorMessageBox.Show(new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), componentName), ex));

                return false;
            }
            return true;
        }

        #endregion implementation of Config.IWriteConfigAxioImager
    }
}
