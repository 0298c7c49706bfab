/*
 * Checks a condenser's configured position count against the count the device reports, then writes
 * the contrast text of selected changer elements into the condenser descriptor on the main node.
 * Write locks the main descriptor, reads the position count with ReadShort, and calls
 * WriteCondenserElement for elements 3, 5, 7 and 8 only when the counts match, then calls
 * UpdateDescriptor. Any exception unlocks the descriptor, shows an error naming the component and
 * returns false.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Class for writing the data of a Axio Imager.Z2m condenser device.
    /// </summary>
    public class WriteConfigAxioImagerZ2M2Condenser : IWriteConfigAxioImager
    {
        #region implementation of Config.IWriteConfigAxioImager

        /// <summary>
        /// Writes the data of a Axio Imager.Z2m condenser device.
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
                // The name is read before anything else so the catch block can name the component
                // in its message; if this call itself throws, the message carries an empty name.
                componentName = MTBConfigResource.GetComponentName(node);
                io.LockDescriptor(PhxNode.Main);

                Int32 numPositions = Int32.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);
                byte[] messageToSend = MTBTool.ConvertCan29Data((byte)34);
                Int32 currentNumPositions = io.ReadShort(PhxNode.Main, 24, 161, 5, messageToSend, 500, 1, 3);
                // A mismatch throws before any descriptor entry is written, so no contrast text
                // reaches the device and the catch block reports the error.
                if (numPositions != currentNumPositions)
                {
                    throw new Exception(
                        string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongNumPositions"), componentName));
                }

                // Write current contrast values
                WriteCondenserElement(node, io, 3);
                WriteCondenserElement(node, io, 5);
                WriteCondenserElement(node, io, 7);
                WriteCondenserElement(node, io, 8);

                io.UpdateDescriptor(PhxNode.Main);
            }
            catch (Exception ex)
            {
                // The lock is released only on this failure path; the success path ends with
                // UpdateDescriptor instead.
                io.UnlockDescriptor(PhxNode.Main);
                ErrorMessageBox.Show(new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), componentName), ex));

                return false;
            }
            return true;
        }

        /// <summary>
        /// Write the corresponding Axio Imager.Z2 Condenser element info.
        /// </summary>
        /// <param name="node">XmlNode</param>
        /// <param name="io">MTBConfigIOPhoenix IO instance</param>
        /// <param name="elem">element info</param>
        private static void WriteCondenserElement(XmlNode node, MTBConfigIOPhoenix io, int elem)
        {
            // The XML Position attribute is one less than elem, so elem 3 looks up Position '2';
            // when no element exists for that position, no entry is written for it.
            XmlNode nodeElement = node.SelectSingleNode("ChangerElements/Element[@Position='" + (elem - 1).ToString(CultureInfo.InvariantCulture) + "']");
            if (null == nodeElement)
            {
                return;
            }

            string componentName = MTBConfigUtil.GetInnerText(nodeElement["Contrast"]);
            // Entries lie eight apart, so elements 3, 5, 7 and 8 map to entries 37, 53, 69 and 77.
            io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.Condenser, (byte)(13 + (8 * elem)), Can29DescriptorEntryDataFormat.Text, componentName);
        }

        #endregion implementation of Config.IWriteConfigAxioImager
    }
}
