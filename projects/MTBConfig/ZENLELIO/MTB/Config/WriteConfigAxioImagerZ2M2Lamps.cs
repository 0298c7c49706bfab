/*
 * Derives an aux-out value and per-lamp type codes from the device XML and writes them to the
 * light manager descriptor on the main node. Write locks the descriptor and finds the two lamp
 * slots by child IDs 10026 and 10046 through GetNodeFromChildID. It checks whether each slot is a
 * lamp changer and whether its Motorization text is "3". From those flags it writes entry 46, then
 * calls WriteLampType once per lamp: a changer's two lamps when there is a changer, the slot's
 * single lamp when there is not. Any exception unlocks the descriptor, shows an error and returns
 * false.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Class for writing the data of a Axio Imager.Z2m lamp device.
    /// </summary>
    public class WriteConfigAxioImagerZ2M2Lamps : IWriteConfigAxioImager
    {
        #region implementation of Config.IWriteConfigAxioImager

        /// <summary>
        /// Writes the data of a Axio Imager.Z2m lamp device.
        /// </summary>
        /// <param name="node">XmlNode</param>
        /// <param name="io">MTBConfigIOPhoenix IO instance</param>
        /// <param name="mtbComponents">mtb-components.xml</param>
        /// <returns>success(true | false)</returns>
        public bool Write(XmlNode node, MTBConfigIOPhoenix io, XPathNavigator mtbComponents)
        {
            // This is the error context: it starts as a fixed label, but each WriteLampType call
            // overwrites it with a component name, or with an empty string when that lamp is not
            // found.
            string dataDesc = "LampSettings";
            try
            {
                io.LockDescriptor(PhxNode.Main);

                //get LampChanger
                bool superchangerHF = false;
                bool superchangerManual = false;

                XmlNode nodeHF = GetNodeFromChildID(node, 10026);
                if (null != nodeHF)
                {
                    // A slot counts as a changer when its MTBId attribute text ends with
                    // "LampChanger"; the Motorization test below runs only for changers, so the
                    // manual flags stay false for a plain lamp.
                    superchangerHF = MTBConfigUtil.GetInnerText(nodeHF.Attributes["MTBId"]).EndsWith("LampChanger");

                    if (superchangerHF) {
                        superchangerManual = MTBConfigUtil.GetInnerText(nodeHF["Motorization"]) == "3";
                    }
                }

                bool superchangerRLA = false;
                bool superchangerRLAManual = false;

                XmlNode nodeRLA = GetNodeFromChildID(node, 10046);
                if (null != nodeRLA)
                {
                    superchangerRLA = MTBConfigUtil.GetInnerText(nodeRLA.Attributes["MTBId"]).EndsWith("LampChanger");

                    if (superchangerRLA) {
                        superchangerRLAManual = MTBConfigUtil.GetInnerText(nodeRLA["Motorization"]) == "3";
                    }
                }

                // calculate corresponding aux out values
                sbyte auxOutValue = 0;
                // The two blocks run in order and the second can overwrite the first. Both
                // changers motorized or both manual gives 1, only the first changer manual gives
                // 2, and only the second manual gives 1. With no changer the value stays 0.
                if (superchangerHF) {
                    if (superchangerManual || !superchangerRLAManual) {
                        auxOutValue = 2;
                    }
                }
                if (superchangerRLA) {
                    if (superchangerRLAManual || !superchangerManual) {
                        auxOutValue = 1;
                    }
                }

                io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.LightManager, 46, Can29DescriptorEntryDataFormat.UByte, auxOutValue);

                // A changer carries two lamps, at child IDs 10030 and 10031, which fill entries 44
                // and 45. Without a changer, the lamp at child ID 10026 fills entry 44 and entry
                // 45 is not written.
                if (superchangerHF) {
                    WriteLampType(node, io, out dataDesc, 10030, 44);
                    WriteLampType(node, io, out dataDesc, 10031, 45);
                } else {
                    WriteLampType(node, io, out dataDesc, 10026, 44);
                }

                // The second slot follows the same pattern: changer lamps 10048 and 10049 go to
                // entries 42 and 43, otherwise lamp 10046 goes to entry 42.
                if (superchangerRLA) {
                    WriteLampType(node, io, out dataDesc, 10048, 42);
                    WriteLampType(node, io, out dataDesc, 10049, 43);
                } else {
                    WriteLampType(node, io, out dataDesc, 10046, 42);
                }

                io.UpdateDescriptor(PhxNode.Main);
            }
            catch (Exception ex)
            {
                io.UnlockDescriptor(PhxNode.Main);
                ErrorMessageBox.Show(new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), dataDesc), ex));

                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the lamp type of the specified lamp.
        /// </summary>
        /// <param name="node">XmlNode</param>
        /// <param name="io">MTBConfigIOPhoenix IO instance</param>
        /// <param name="compName">component name</param>
        /// <param name="childId">child-ID of the lamp</param>
        /// <param name="entry">entry number</param>
        /// <returns>lamp node</returns>
        private static XmlNode WriteLampType(XmlNode node, MTBConfigIOPhoenix io, out string compName, int childId, byte entry)
        {
            // The out parameter is set before the lookup so it is assigned even when no lamp node
            // exists and nothing is written.
            compName = "";

            XmlNode nodeLamp = GetNodeFromChildID(node, childId);
            if (null != nodeLamp)
            {
                compName = MTBConfigResource.GetComponentName(node);

                ushort type = 0;
                // If LampType is missing or is not a valid unsigned 16-bit number, TryParse leaves
                // type at 0 and 0 is written.
                ushort.TryParse(MTBConfigUtil.GetInnerText(nodeLamp["LampType"]), out type);
                io.WriteDescriptorEntry(PhxNode.Main, PhxDescriptorID.LightManager, entry, Can29DescriptorEntryDataFormat.UShort, type);
            }

            // Write ignores the returned node and relies only on the entry written above and the
            // out name.
            return nodeLamp;
        }

        /// <summary>
        /// Gets the node from child-ID.
        /// </summary>
        /// <param name="node">XmlNode</param>
        /// <param name="childId">child-ID</param>
        /// <returns>node</returns>
        private static XmlNode GetNodeFromChildID(XmlNode node, int childId)
        {
            // The search covers devices under the enclosing Devices element, looking first for a
            // Component with the child ID and then for a Device with it. SelectSingleNode returns
            // the first match in document order, or null when neither exists.
            XmlNode retVal = node.SelectSingleNode("ancestor::Devices/Device/Components/Component[@MyChildId=" + childId.ToString() + "]");
            if (null == retVal)
            {
                retVal = node.SelectSingleNode("ancestor::Devices/Device[@MyChildId=" + childId.ToString() + "]");
            }

            return retVal;
        }

        #endregion implementation of Config.IWriteConfigAxioImager
    }
}
