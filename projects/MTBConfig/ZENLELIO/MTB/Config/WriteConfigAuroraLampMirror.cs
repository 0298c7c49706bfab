using System;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.MicControl;
using System.Globalization;
using System.Windows.Forms;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Writes the lamp mirror direction into entry 46 of the light manager descriptor: 0 none, 2
    /// left, 1 right.
    /// </summary>
    public class WriteConfigAuroraLampMirror : IWriteConfigAurora
    {
        #region IWriteConfigAurora Member

        public bool Write(XmlNode node, MTBConfigIOAurora io, XPathNavigator mtbComponents)
        {
            string cn = "";
            try
            {
                cn = MTBConfigResource.GetComponentName(node);

                // Read firmware version of the device
                if (((MTBConfigIOCAN29)io).GetFirmwareVersion((short)25) < 3.021)
                {
                    // skip configuration because of too old firmware version.
                    return true;
                }
                
                io.LockDescriptor(AurNode.Main);

                // check lamp changer left (15026)
                bool leftExi = false;
                bool leftIsMot = false;
                XmlNode crLe = GetNodeFromChildID(node, 15026);
                if (crLe != null)
                {
                    leftExi = MTBConfigUtil.GetInnerText(crLe.Attributes["MTBId"]).EndsWith("LampChanger");
                    if (leftExi)
                    {
                        // Only the value "3" counts as motorized.
                        leftIsMot = MTBConfigUtil.GetInnerText(crLe["Motorization"]) == "3";
                    }
                }
                // check lamp changer right (15046)
                bool rightExi = false;
                bool rightIsMot = false;
                XmlNode crRi = GetNodeFromChildID(node, 15046);
                if (crRi != null)
                {
                    rightExi = MTBConfigUtil.GetInnerText(crRi.Attributes["MTBId"]).EndsWith("LampChanger");
                    if (rightExi)
                    {
                        rightIsMot = MTBConfigUtil.GetInnerText(crRi["Motorization"]) == "3";
                    }
                }

                sbyte d = 0;
                if (leftExi) // if the left lamp changer exists
                {
                    if (leftIsMot || !rightIsMot) // no additonal motorized changer or the code for the left changer direction / kind of motorization
                    {
                        d = 2; // left mirror
                    }
                }
                // Evaluated after the left check, so when both changers qualify, right wins; e.g.
                // both present and neither motorized gives 1.
                if (rightExi) // if the right lamp changer exists
                {
                    if (rightIsMot || !leftIsMot) // no additonal motorized changer or the code for the right changer direction / kind of motorization 
                    {
                        d = 1; // right mirror
                    }
                }
                io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.LightManager, 46, Can29DescriptorEntryDataFormat.UByte, d);
                io.UpdateDescriptor(AurNode.Main);
            }
            catch (System.Exception ex)
            {
                io.UnlockDescriptor(AurNode.Main);
				ErrorMessageBox.Show(new System.Exception (string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), cn), ex));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Searches component nodes of all devices first, then the devices themselves; returns null
        /// when neither matches.
        /// </summary>
        private static XmlNode GetNodeFromChildID(XmlNode node, int childId)
        {
            XmlNode c = node.SelectSingleNode(@"ancestor::Devices/Device/Components/Component[@MyChildId=" + childId.ToString() + @"]");
            if (c == null)
            {
                c = node.SelectSingleNode(@"ancestor::Devices/Device[@MyChildId=" + childId.ToString() + @"]");
            }
            return c;
        }
        #endregion
    }
}
