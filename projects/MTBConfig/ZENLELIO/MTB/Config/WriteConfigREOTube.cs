/*
 * Configures a tube on a CAN29 device. On firmware above 3.5 it first sends a tube factor taken
 * from the configured magnification. It then reads the device's label strings and, for each slave
 * that is an eyepiece, finds the label matching that eyepiece's AutoConfigID. The index of that
 * label is sent to the device. Any exception is reported with the component name and makes Write
 * return false.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Read/write auto configuration for MTBReoTube
    /// </summary>
    public class WriteConfigREOTube
        : IWriteConfigCAN29
    {
        #region IWriteConfig Members

        public bool Write(XmlNode node, MTBConfigIOCAN29 io, XPathNavigator mtbComponents)
        {
            string name = "";
            try
            {
                name = MTBConfigResource.GetComponentName(node);

                // set tube parameter if firmware supports it
                if (io.GetFirmwareVersion(44) > 3.5)
                {
                    // Only the first Magnification under ChangerElements is used: "1.25" sends 125
                    // and any other text sends 100. The firmware test is strictly greater than
                    // 3.5.
                    XmlNode ob = node.SelectSingleNode("ChangerElements/Element/Magnification");
                    ushort m = MTBConfigUtil.GetInnerText(ob) == "1.25" ? (ushort)125 : (ushort)100;
                    byte[] condata = MTBTool.ConvertCan29Data(new Object[] { m });

                    io.ReadByte(44, 25, 208, 63, condata, 0, 0, 1);
                }

                ////////////////////////////////
                // read label strings

                List<string> strings = new List<string>();
                /// read with 'while'
                Int32 i = 0;
                // Reads labels by instance until an empty string comes back. The terminator stays
                // in the list, and list positions equal instance numbers.
                do
                {
                    byte[] InstanceID = { (byte)i };
                    strings.Add(io.ReadString(44, 24, 208, 55, InstanceID, 200, 1, -1));
                    ++i;
                } while (strings[i - 1].Length > 0);

                ////////////////////////////////
                // set label strings and store active index

                foreach (XmlNode slaveNode in node.SelectNodes("Slave"))
                {
                    // determine child id and name
                    string id = MTBConfigUtil.GetInnerText(slaveNode.Attributes["ChildId"]);
                    // Slaves without a ChildId are skipped, and so are IDs with no matching
                    // sibling component.
                    if (id.Length > 0)
                    {
                        // determine corresponding node in project data
                        XmlNode childNode = node.ParentNode.SelectSingleNode("Component[@MyChildId='" + id + "']");
                        if (childNode != null)
                        {
                            // Only components whose MTBId is "MTBEyePiece" are written; other
                            // slaves are ignored.
                            if (MTBConfigUtil.GetInnerText(childNode.Attributes["MTBId"]) == "MTBEyePiece")
                            {
                                // if component is an eye piece
                                string name2 = MTBConfigUtil.GetInnerText(childNode.Attributes["Name"]);

                                // determine corresponding xml data 
                                XPathNavigator n = mtbComponents.SelectSingleNode("//Node[@Name='" + name2 + "' ]");
                                string autoConfigID = n.GetAttribute("AutoConfigID", "");

                                // determine corresponding label string 
                                Int32 index = strings.FindIndex(delegate(string s) { return s == autoConfigID; });
                                if (index >= 0)
                                {
                                    // write active label string
                                    byte[] InstanceID = { (byte)index };
                                    // The payload is only the label index. If several eyepieces
                                    // match, each one sends its own write.
                                    io.ReadByte(44, 25, 208, 52, InstanceID, 200, 0, 1);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Wraps the failure with the component name read at the start; if that lookup
                // itself failed, the name is empty.
                ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture,
                    MTBConfigResource.GetResString("Exception.WritingDataForComponent"), name), exc));
                return false;
            }
            return true;
        }
        #endregion
    }

}
