/*
 * Encodes which of two lamp mirror components sits in the reflected light path into one
 * LightManager byte, entry 46, of the main descriptor. Write does nothing and reports success when
 * the firmware version queried with 25 is below 2.135. Otherwise GetNodeFromChildID finds the
 * components with MyChildId 13160 and 13170. Each one counts as being in the reflected path when
 * its MTBId ends with "LampChanger", and its motorization is read only in that case.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Write the lamp mirror configuration.
    /// </summary>
    public class WriteConfigAquilaLampMirror : IWriteConfigAquila
    {
        #region IWriteConfigAquila Members

        public bool Write(XmlNode node, MTBConfigIOAquila io, XPathNavigator mtbComponents)
        {
            string name = "";
            try
            {
                name = MTBConfigResource.GetComponentName(node);
                // io must actually be an MTBConfigIOCAN29; otherwise the cast throws and Write
                // reports a failure.
                if (((MTBConfigIOCAN29)io).GetFirmwareVersion((short)25) < 2.135)
                {
                    return true;
                }

                io.LockDescriptor(AquNode.Main);

                bool inReflectedPath1 = false;
                bool motorized1 = false;
                XmlNode reflMirror1 = GetNodeFromChildID(node, 13160);
                
                if(reflMirror1 != null)
                {
                    inReflectedPath1 = MTBConfigUtil.GetInnerText(reflMirror1.Attributes["MTBId"]).EndsWith("LampChanger");
                    if(inReflectedPath1)
                    {
                        // Motorization "3" is the only value treated as motorized; the flag stays
                        // false when the mirror is outside the reflected path.
                        motorized1 = MTBConfigUtil.GetInnerText(reflMirror1["Motorization"]) == "3";
                    }
                }

                bool inReflectedPath2 = false;
                bool motorized2 = false;
                XmlNode reflMirror2 = GetNodeFromChildID(node, 13170);
                
                if (reflMirror2 != null)
                {
                    inReflectedPath2 = MTBConfigUtil.GetInnerText(reflMirror2.Attributes["MTBId"]).EndsWith("LampChanger");
                    if(inReflectedPath2)
                    {
                        motorized2 = MTBConfigUtil.GetInnerText(reflMirror2["Motorization"]) == "3";
                    }
                }

                // Encode in CAN telegram
                sbyte lampMirror = 0;

                // Code 0 means neither mirror qualifies. Mirror 1 sets 2 unless only mirror 2 is
                // motorized. Mirror 2 is checked last and sets 1 unless only mirror 1 is
                // motorized, so it wins ties. For example, both in the path and unmotorized gives
                // 1, while both in the path with only mirror 1 motorized gives 2.
                if (inReflectedPath1)
                {
                    if (motorized1 || !motorized2)
                    {
                        lampMirror = 2;
                    }
                }
                if (inReflectedPath2)
                {
                    if (motorized2 || !motorized1)
                    {
                        lampMirror = 1;
                    }
                }

                io.WriteDescriptorEntry(AquNode.Main, AquDescriptorID.LightManager, 46, Can29DescriptorEntryDataFormat.UByte, lampMirror);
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

        // Ancestor kann Component oder Device sein
        private static XmlNode GetNodeFromChildID(XmlNode node, int childId)
        {
            // Looks first for a Component with that MyChildId under any Device of the enclosing
            // Devices, then for a Device with that MyChildId. The first match in document order
            // wins, and the method returns null when neither exists.
            XmlNode ret = node.SelectSingleNode("ancestor::Devices/Device/Components/Component[@MyChildId=" + childId.ToString() + "]");
            if (ret == null)
            {
                ret = node.SelectSingleNode("ancestor::Devices/Device[@MyChildId=" + childId.ToString() + "]");
            }

            return ret;
        }

    }
}
