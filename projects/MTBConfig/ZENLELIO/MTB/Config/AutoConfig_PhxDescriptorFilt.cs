/*
 * When a filter changer node has no order number yet, fills in the position names of its two
 * filter changers from the device before the normal configuration runs. For each of four positions
 * per changer it reads a text entry of descriptor DescrID at service address 0x19. Each text is
 * stored as the Name attribute of the Element whose Position attribute matches. Reads that fail
 * and positions with no matching element are skipped, and base.Configure always runs afterwards.
 */
namespace ZENLELIO.MTB.Config
{
    using System;
    using System.Globalization;
    using System.Windows.Forms;
    using System.Xml;
    using BelbeNia;
    using ZENLELIO.MTB.MicControl;

    /// <summary>
    /// Scan for descriptor entry of filter changer
    /// </summary>
    internal class AutoConfig_PhxDescriptorFilt : AutoConfig_PhxDescriptor
    {
        /// <summary>Configure tree node according to port</summary>
        /// <param name="n">Tree node</param>
        /// <param name="port">Port</param>
        /// <param name="procId">Process ID</param>
        public override void Configure(TreeNode n,
                                       IPort port,
                                       short procId)
        {
            if (n == null)
            {
                throw new ArgumentNullException("n");
            }
            if (port == null)
            {
                throw new ArgumentNullException("port");
            }
            // The node's Tag must be a PropBase, whose configuration XML is both checked and
            // updated here.
            XmlNode xmlNode = ((PropBase)(n.Tag)).configurationXmlNode;
            string nDat = MTBConfigUtil.GetInnerText((XmlNode)xmlNode["OrderNo"]);

            //wenn noch kein Bestellnummer-Eintrag da ist
            if (string.IsNullOrEmpty(nDat))
            {
                // The entry number is 18 + 16 × position, so positions 0 to 3 read entries 18, 34,
                // 50 and 66; these names go to FilterChanger2.
                for (int position = 0; position < 4; position++)
                {
                    byte[] sDat;
                    object infoDat;

                    sDat = MTBTool.ConvertCan29Data(DescrID, (byte)(18 + (position * 16)));
                    // A failed read leaves that position's name as it was, with no retry.
                    if (port.SendReadCan29Msg(
                        (short)0x19,
                        0x10,
                        0x18,
                        0x15,
                        0x04,
                        sDat,
                        out infoDat,
                        procId
                        , 500))
                    {
                        string description = MTBTool.ConvertCan29String((byte[])infoDat, 4);
                        // Picks the Element whose Position attribute equals the loop index.
                        XmlNode posNode = xmlNode.SelectSingleNode("FilterChanger2/Element[@Position=" + position.ToString(CultureInfo.InvariantCulture) + "]");


                        if (posNode != null)
                        {
                            MTBConfigUtil.SetAttribute(posNode, "Name", description);
                        }
                    }
                }
                // The entry number is 82 + 16 × position, so positions 0 to 3 read entries 82, 98,
                // 114 and 130; these names go to FilterChanger1.
                for (int position = 0; position < 4; position++)
                {
                    byte[] sDat;
                    object infoDat;

                    sDat = MTBTool.ConvertCan29Data(DescrID, (byte)(82 + (position * 16)));
                    if (port.SendReadCan29Msg(
                        (short)0x19,
                        0x10,
                        0x18,
                        0x15,
                        0x04,
                        sDat,
                        out infoDat,
                        procId
                        , 500))
                    {
                        string description = MTBTool.ConvertCan29String((byte[])infoDat, 4);
                        XmlNode posNode = xmlNode.SelectSingleNode("FilterChanger1/Element[@Position=" + position.ToString(CultureInfo.InvariantCulture) + "]");


                        if (posNode != null)
                        {
                            MTBConfigUtil.SetAttribute(posNode, "Name", description);
                        }
                    }
                }
            }

            // Runs whether or not an order number was already present.
            base.Configure(n,
                           port,
                           procId);
        }
    }
}
