/*
 * Handles an objective descriptor in two ways. CreateNode binds an MTBConfigIOPhoenix reader to
 * the port and derives a base entry number from EntryNbr. It then has
 * MTBCreateUserComponents.Objective build a user component from this instance, and the xn
 * properties read their values through that reader. Configure, in turn, reads the immersion and
 * contrast texts for the objective's position at service address 0x19 and writes them into the
 * node's XML. CreateNode must run before the properties are read, because only it sets the reader
 * and the base entry.
 */
namespace ZENLELIO.MTB.Config
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Forms;
    using System.Xml;
    using BelbeNia;
    using ZENLELIO.MTB.MicControl;

    /// <summary>
    /// Scan for descriptor entry of objectiv
    /// </summary>
    public class AutoConfig_PhxDescriptorObj : AutoConfig_PhxDescriptor, IGetObjectiveEntries
    {
        /// <summary>
        /// Only CreateNode sets these two fields.
        /// </summary>
        MTBConfigIOPhoenix m_io;
        byte m_baseEntryNr;

        /// <summary>
        /// Create instance 
        /// </summary>
        public AutoConfig_PhxDescriptorObj()
        {
        }


        /// <summary>Create new node</summary>
        /// <param name="mainForm">Main form</param>
        /// <param name="port">Port</param>
        /// <param name="procId">Process ID</param>
        /// <returns>For defaults the name, otherwise NULL</returns>
        public override string CreateNode(MainForm mainForm, IPort port, short procId)
        {
            m_io = new MTBConfigIOPhoenix(port, procId);
            // Keeps the upper four bits, so EntryNbr 0x23 gives base 0x20 and the properties read
            // entries 0x20 to 0x2D.
            m_baseEntryNr = (byte)(EntryNbr & 0xf0);

            // The new component is added to the user components file, the component list is
            // reloaded, and the Name attribute of the added element is returned.
            System.Xml.XmlNode elmXn = MTBCreateUserComponents.AddToUserComponentsFile(mainForm.m_MTBConfiguration, MTBCreateUserComponents.Objective(this));
            mainForm.LoadMTBComponents();

            return MTBConfigUtil.GetInnerText(elmXn.Attributes["Name"]);
        }


        /// <summary>Configure tree node according to port</summary>
        /// <param name="n">Tree node</param>
        /// <param name="port">Port</param>
        /// <param name="procId">Process ID</param>
        public override void Configure(TreeNode n, IPort port, short procId)
        {
            if (n == null)
            {
                throw new ArgumentNullException("n");
            }
            if (port == null)
            {
                throw new ArgumentNullException("port");
            }

            // The position text comes from the parent's child record for this node and must parse
            // as a byte.
            string position = ((IHierarchy)(n.Parent.Tag)).getChild(((IHierarchy)(n.Tag)).myChildId).position;

            // 16 × position: position 2 gives 0x20. The byte cast wraps, so position 16 gives 0.
            byte containerAdr = (byte)(16 * byte.Parse(position, CultureInfo.InvariantCulture));
            // The last request byte is 0x14 plus the container value, so position 2 asks for 0x34;
            // the contrast request below uses 0x15 plus it, which is 0x35.
            byte[] sDat = new byte[] { 0x14, 0x10, (byte)(0x14 + containerAdr) };
            object infoDat;


            if (port.SendReadCan29Msg(
                (short)0x19,
                0x10,
                0x18,
                0x15,
                0x04,
                sDat,
                out infoDat,
                procId,
                500))
            {
                string immersion = MTBTool.ConvertCan29String((byte[])infoDat, 4);
                XmlNode immersionNode = ((PropBase)(n.Tag)).configurationXmlNode["Immersion"];

                // Immersion text is written only when it is non-empty and the node has an
                // Immersion element.
                if ((immersion.Length > 0) &&
                    (immersionNode != null))
                {
                    immersionNode.InnerText = immersion;
                }
            }

            byte[] sDat2 = new byte[] { 0x14, 0x10, (byte)(0x15 + containerAdr) };
            object infoDat2;

            if (port.SendReadCan29Msg(
                   (short)0x19,
                   0x10,
                   0x18,
                   0x15,
                   0x04,
                   sDat2,
                   out infoDat2,
                   procId,
                   500))
            {
                string contrast = MTBTool.ConvertCan29String((byte[])infoDat2, 4);
                XmlNode contrastNode = ((PropBase)(n.Tag)).configurationXmlNode["Contrast"];


                if ((contrast.Length > 0) &&
                    (contrastNode != null))
                {
                    // Removes only the first "HCDIC," (or "HCDIC"), then makes sure the text ends
                    // with a comma. For example, "Ph2,HCDIC,DIC" becomes "Ph2,DIC,", and
                    // "DIC,HCDIC" becomes "DIC,".
                    int iIndexKomma = contrast.IndexOf("HCDIC,");
                    if (iIndexKomma >= 0)
                    {
                        contrast = contrast.Remove(iIndexKomma, 6);
                    }
                    else
                    {
                        iIndexKomma = contrast.IndexOf("HCDIC");
                        if (iIndexKomma >= 0)
                        {
                            contrast = contrast.Remove(iIndexKomma, 5);
                        }
                    }
                    if (!contrast.EndsWith(","))
                    {
                        contrast += ",";
                    }


                    contrastNode.InnerText = contrast;
                }
            }


            // The base configuration runs after both reads, whether or not they succeeded.
            base.Configure(n, port, procId);
        }



        /// <summary>Name</summary>
        public string xn0_Name
        {
            get
            {
                // Each text, float, short or ushort property reads entry base + offset; Name is
                // offset 0, and offsets 10 and 11 are written as hex A and B in the property
                // names.
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, m_baseEntryNr);
            }
        }

        /// <summary>OrderID</summary>
        public string xn1_OrderID
        {
            get
            {
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(m_baseEntryNr + 1));
            }
        }

        /// <summary>Objective magnification</summary>
        public float xn2_Magnification
        {
            get
            {
                return m_io.ReadFloatDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(m_baseEntryNr + 2));
            }
        }

        /// <summary>Objective aperture</summary>
        public float xn3_Aperture
        {
            get
            {
                return m_io.ReadFloatDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(m_baseEntryNr + 3));
            }
        }

        /// <summary>Objective immersion</summary>
        public string xn4_Immersion
        {
            get
            {
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(m_baseEntryNr + 4));
            }
        }

        /// <summary>Objective contrast</summary>
        public string xn5_Contrast
        {
            get
            {
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(m_baseEntryNr + 5));
            }
        }

        /// <summary>Objective working distance</summary>
        public ushort xn6_WorkingDistance
        {
            get
            {
                return m_io.ReadUShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(m_baseEntryNr + 6));
            }
        }

        /// <summary>Objective ID</summary>
        public string xn7_ID
        {
            get
            {
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(m_baseEntryNr + 7));
            }
        }

        /// <summary>Objective features (for search in menu)</summary>
        public string xn8_Features
        {
            get
            {
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(m_baseEntryNr + 8));
            }
        }

        /// <summary>Category</summary>
        public string xn9_Category
        {
            get
            {
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(m_baseEntryNr + 9));
            }
        }

        /// <summary>Maximun coverslip thickness</summary>
        public float xnA_CoverSlipThicknessMax
        {
            get
            {
                return m_io.ReadFloatDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(m_baseEntryNr + 10));
            }
        }

        /// <summary>Minimum coverslip thickness</summary>
        public float xnB_CoverSlipThicknessMin
        {
            get
            {
                return m_io.ReadFloatDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(m_baseEntryNr + 11));
            }
        }

        /// <summary>Transmissionsgrenze oben</summary>
        public short xnC_UpperTransmission
        {
            get
            {
                return m_io.ReadShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(m_baseEntryNr + 12));
            }
        }

        /// <summary>Transmissionsgrenze unten</summary>
        public short xnD_LowerTransmission
        {
            get
            {
                return m_io.ReadShortDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(m_baseEntryNr + 13));
            }
        }

        /// <summary>DIC prism for objective</summary>
        public byte x8n_DICPrism
        {
            get
            {
                try
                {
                    // Reads entry base / 16 + 128, so base 0x20 reads entry 130. Any exception
                    // gives 100 instead.
                    return (byte)(m_io.ReadByteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(m_baseEntryNr / 16 + 128)));
                }
                catch (Exception)
                {
                    return 100;
                }
            }
        }
    }
}
