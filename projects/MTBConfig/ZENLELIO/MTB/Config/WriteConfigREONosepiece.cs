/*
 * Assigns objective labels to nosepiece positions on a CAN29 device. It first reads the device's
 * list of label strings. Then, for each configured position, it looks up the component placed
 * there in mtbComponents and finds the label matching that component's AutoConfigID. The label's
 * index is sent together with the position number. On firmware 3.5 or later it also sends a
 * per-position flag. Any exception is reported with the component name and makes Write return
 * false.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigREONosepiece 
        : IWriteConfigCAN29
    {
        #region IWriteConfig Members

        public bool Write(XmlNode node, MTBConfigIOCAN29 io, XPathNavigator mtbComponents)
        {
            string name = "";
            try
            {
                name = MTBConfigResource.GetComponentName(node);

                ////////////////////////////////
                // read objective slot labels

                List<string> objNames = new List<string>();
                
                /// read with 'while'
                int i = 0;
                // Reads labels by instance 0, 1, 2 and so on until an empty string comes back, and
                // the empty terminator is kept in the list. For example, the answers "A", "B", ""
                // give three entries and stop with i = 3.
                do
                {
                    byte[] InstanceID = {(byte)i };
                    objNames.Add(io.ReadString(44, 24, 208, 54, InstanceID, 200, 1, -1));
                    ++i;
                } while (objNames[i-1].Length > 0);

                ////////////////////////////////
                // set labels and store active index

                int numPos = int.Parse(MTBConfigUtil.GetInnerText(node["NumberOfPositions"]), CultureInfo.InvariantCulture);

                for (int i1 = 0; i1 < numPos; i1++)
                {
                    // find correspondig xml node
                    XmlNode ele = node.SelectSingleNode("ChangerElements/Element[@Position='" + i1.ToString(CultureInfo.InvariantCulture) + "']");
                    if (ele != null)
                    {
                        // get component name
                        string tag = MTBConfigUtil.GetInnerText(ele.Attributes["Name"]);

                        // set active (used) bit if firmware supports it
                        if (io.GetFirmwareVersion(44) >= 3.5)
                        {
                            // The payload is 1 for a component name ending in "OS" and 0
                            // otherwise.
                            byte[] InstanceID = new byte[1];
                            if (tag.EndsWith("OS"))
                            {
                                InstanceID[0] = 1;
                            }
                            io.ReadByte(44, 25, 208, 75, InstanceID, 200, 0, 1);
                        }

                        // get node for current component
                        XPathNavigator n = mtbComponents.SelectSingleNode("//Node[@Name='" + tag + "' ]");

                        // look for auto config id
                        string autoConfigID = n.GetAttribute("AutoConfigID", "");
                        // Replacing an empty ID with "EMPTY" means it can never match the empty
                        // string that ends objNames.
                        if (autoConfigID == "")
                        {
                            autoConfigID = "EMPTY";
                        }

                        // The position in objNames equals the instance number the label was read
                        // from.
                        int index = objNames.FindIndex(delegate(string s) { return s == autoConfigID; });
                        if (index >= 0)
                        {
                            // set index as stored label correspondig to component
                            byte[] InstanceID = new byte[2] { (byte)i1, (byte)index };

                            // With more than one position, the position byte is raised by one.
                            // Position 2 with label 4 sends {3, 4}, while a single-position
                            // nosepiece sends {0, index}.
                            if (numPos > 1)
                            {
                                // for multi revolvers make sure index 0 is not set
                                InstanceID[0]++;
                            }
                            io.ReadByte(44, 25, 208, 51, InstanceID, 200, 0, 1);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // A position with no matching element is skipped silently. A component missing
                // from mtbComponents leaves n null, so the GetAttribute call throws and lands
                // here.
                ErrorMessageBox.Show(new Exception(string.Format(CultureInfo.InvariantCulture,
                    MTBConfigResource.GetResString("Exception.WritingDataForComponent"), name), exc));
                return false;
            }

            return true;
        }

        #endregion
    }
}
