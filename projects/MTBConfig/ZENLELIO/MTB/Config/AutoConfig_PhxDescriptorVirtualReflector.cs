using System.Windows.Forms;
using BelbeNia;
using ZENLELIO.MTB.MicControl;
using System.Xml;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Auto configuration for virtual reflector Phoenix descriptor.
    /// </summary>
    public class AutoConfig_PhxDescriptorVirtualReflector : AutoConfig_PhxDescriptor, IGetVirtualReflectorEntries
    {
        /// <summary>
        /// All entry properties read through this object. It is null until CreateNode has run, so
        /// reading any property earlier throws.
        /// </summary>
        private MTBConfigIOPhoenix m_io;

        /// <summary>
        /// Constructor
        /// </summary>
        public AutoConfig_PhxDescriptorVirtualReflector()
        {

        }

        /// <summary>
        /// Override to use own node creation function
        /// </summary>
        /// <param name="mainForm"></param>
        /// <param name="port"></param>
        /// <param name="procId"></param>
        /// <returns></returns>
        public override string CreateNode(MainForm mainForm, IPort port, short procId)
        {
            // Assigned before this object is handed to VirtualReflector, so any entry read it
            // triggers already has a port.
            m_io = new MTBConfigIOPhoenix(port, procId);
            // get MTBConfigurationFile to work with
            XmlNode res = MTBCreateUserComponents.AddToUserComponentsFile(mainForm.m_MTBConfiguration, MTBCreateUserComponents.VirtualReflector(this));
            // The components are loaded again after the user components file has changed.
            mainForm.LoadMTBComponents();

            // The returned name is the Name attribute of the node added to the user components
            // file.
            return MTBConfigUtil.GetInnerText(res.Attributes["Name"]);
        }

        #region IGetVirtualReflectorEntries Members

        /// <summary>
        /// Longname of reflector with higher resolution adjustment. see description of longname.
        /// </summary>
        public string x10_LongName
        {
            get 
            {
                // The entries sit in consecutive slots around EntryNbr, from EntryNbr-3 to
                // EntryNbr+9. For example, EntryNbr 0x13 puts the long name at 0x10 and the
                // reflector changer position at 0x1C, matching the property prefixes. EntryNbr
                // must be at least 3 so the lowest offset stays in byte range.
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(EntryNbr - 3));
            }
        }

        /// <summary>
        /// Shortname of reflector. Backward/Forward compatibility.
        /// </summary>
        public string x11_ShortName1
        {
            get 
            {
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(EntryNbr - 2));
            }
        }

        /// <summary>
        /// Shortname of reflector. Backward/Forward compatibility.
        /// </summary>
        public string x12_ShortName2
        {
            get 
            {
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(EntryNbr - 1));
            }
        }

        /// <summary>
        /// ID of this virtual reflector.
        /// </summary>
        public string x13_ID
        {
            get 
            {
                // The ID is the anchor entry at EntryNbr itself.
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)EntryNbr);
            }
        }

        /// <summary>
        /// Changer ID of the emissionchanger device this reflector is located at.
        /// </summary>
        public string x14_EmissionChangerElementID
        {
            get 
            {
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(EntryNbr + 1));
            }
        }

        /// <summary>
        /// Changer ID of the beamsplitterchanger device this reflector is located at.
        /// </summary>
        public string x15_BeamsplitterChangerElementID
        {
            get 
            {
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(EntryNbr + 2));
            }
        }

        /// <summary>
        /// Changer ID of the internal excitationchanger device this reflector is located at.
        /// </summary>
        public string x16_InternalExcitationChangerElementID
        {
            get 
            {
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(EntryNbr + 3));
            }
        }

        /// <summary>
        /// Changer ID of the external excitationchanger device this reflector is located at.
        /// </summary>
        public string x17_ExternalExcitationChangerElementID
        {
            get 
            {
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(EntryNbr + 4));
            }
        }

        /// <summary>
        /// Changer ID of the reflectorchanger device this reflector is located at.
        /// </summary>
        public string x18_ReflectorChangerElementID
        {
            get 
            {
                return m_io.ReadTextDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(EntryNbr + 5));
            }
        }

        /// <summary>
        /// Position on the emissionchanger device.
        /// </summary>
        public byte x19_EmissionChangerPosition
        {
            get 
            {
                // Slots +6 to +9 are read as bytes, and all lower ones as text. Every property
                // access reads the device again, so values are not cached.
                return m_io.ReadByteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(EntryNbr + 6));
            }
        }

        /// <summary>
        /// Position on the beamsplitterchanger device.
        /// </summary>
        public byte x1A_BeamsplitterChangerPosition
        {
            get 
            {
                return m_io.ReadByteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(EntryNbr + 7));
            }
        }

        /// <summary>
        /// Position on the external excitationchanger device.
        /// </summary>
        public byte x1B_ExternalExcitationChangerPosition
        {
            get 
            {
                return m_io.ReadByteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(EntryNbr + 8));
            }
        }

        /// <summary>
        /// Position on the reflectorchanger device.
        /// </summary>
        public byte x1C_ReflectorChangerPosition
        {
            get 
            {
                return m_io.ReadByteDescriptorEntry(PhxNode.Main, (PhxDescriptorID)DescrID, (byte)(EntryNbr + 9));
            }
        }

        #endregion
    }
}
