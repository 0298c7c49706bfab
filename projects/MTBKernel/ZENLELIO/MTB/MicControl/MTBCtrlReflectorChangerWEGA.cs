/*
 * Handles a CAN29 reflector changer whose positions are described by descriptors stored on the
 * microscope. In InitFromHardware each position's name descriptor is read, and a matching element
 * is looked up in the reflector XML configuration. When no XML entry exists, the position's
 * further descriptors are read according to its type, and a default element is built from them.
 * Later descriptor notifications in AnalyseMessage update the shared descriptor table and rebuild
 * the element once the name descriptor arrives. Init must run before InitFromHardware, because the
 * microscope manager it fetches is what all descriptor reads go through.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using log4net;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlReflectorChangerWEGA : MTBCtrlCan29StandAloneChanger, IMTBReflectorChanger
    {
        /// <summary>
        /// Descriptor table keyed by descriptor number. InitFromHardware clears it for each
        /// position that lacks XML data, while notifications only add to or overwrite entries.
        /// </summary>
        protected Hashtable m_DescriptorEntries;
        /// <summary>
        /// Set in Init; descriptor reads in InitFromHardware and CreateReflectorType go through its
        /// device.
        /// </summary>
        private MTBCtrlMicroscopeManagerSycop3 m_MicroscopeManager;

        public MTBCtrlReflectorChangerWEGA(MTBCtrlDevice device) : base(device) 
        {
            this.m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
            m_DescriptorEntries = new Hashtable();
        }

        /// <summary>
        /// Byte 2 of the message is the descriptor number and is used as the table key. Nothing is
        /// rebuilt until the name descriptor arrives. The type then comes from the Magnification
        /// entry if present, or "None" if not, and the long name is taken from the table when it
        /// holds one.
        /// </summary>
        protected void DescriptorChanged(short position, byte[] msgBytes)
        {
            m_DescriptorEntries[(int)msgBytes[2]] = new MTBCan29Descriptor(msgBytes);
            // the reflector name (NOT THE LONG NAME) should be the last descriptor in the notification 
            // if the name is being changed. Create the type just now
            if (msgBytes[2] == (int)MTBCts30Descriptors.Name)
            {
                string id = ((MTBCan29Descriptor)m_DescriptorEntries[(int)MTBCts30Descriptors.Name]).StringVal;
 
                string reflType = "None";
                if (m_DescriptorEntries.ContainsKey((int)MTBCts30Descriptors.Magnification))
                {
                    reflType = ((MTBCan29Descriptor)m_DescriptorEntries[(int)MTBCts30Descriptors.Magnification]).StringVal;
                }
                CreateReflectorType(reflType, id, m_DescriptorEntries, position, true);
            }
        }


        /// <summary>
        /// Builds an element for a position from XML when a configuration node matches id.
        /// Otherwise it uses descriptorEntries and reflType. When id is null, or no node is found
        /// and descriptorEntries is null, it returns false without touching reflType, which is what
        /// allows the first call in InitFromHardware to pass a null type. A created element is
        /// announced through OnElementChanged.
        /// </summary>
        protected Boolean CreateReflectorType(string reflType, string id, Hashtable descriptorEntries, short position, Boolean readNewNames)
        {
            XmlNode reflectorNode = null;
            MTBCtrlChangerElement element = null;
            if (id != null)
            {
                // reflector doesnt have any id
                if (id == "Reflector.000000-0000-000" || id == "Reflector.none") 
                {
                    // Both placeholder ids are looked up as an empty id.
                    id = string.Empty;
                }
                reflectorNode = this.Device.Root.Configuration.ReadXMLComponentsNode("MTBComponents_Reflectors.xml", "Reflector", id);
            }
            if (reflectorNode != null)
            {
                // if Reflector/Contrast XML data available create Reflector/Contrast...
                element = CreateElementFromXML(position, reflectorNode);
                if (element != null && readNewNames == true && element is MTBCtrlReflector)
                {
                    // -> update long name for scope mode in MTBCtrlReflector object
                    MTBCtrlReflector reflector = (MTBCtrlReflector)element;
                    // For a reflector from XML, the long name comes from the descriptor table when
                    // it has one. Otherwise it is read from the hardware descriptor at node 5377 +
                    // position, with the string starting at buffer offset 4.
                    if (descriptorEntries == null || !descriptorEntries.ContainsKey((int)MTBCts30Descriptors.LongName))
                    {
                        // get long name from hardware
                        byte[] buffer = (byte[])((MTBCtrlCan29Device)this.m_MicroscopeManager.Device).ReadDescriptor(true, (short)((ushort)(5377 + position)), (byte)((ushort)MTBCts30Descriptors.LongName), null);
                        reflector.LongName = MTBTool.ConvertCan29String(buffer, 4);
                    }
                    else
                    {
                        // notification contains long name -> use that one
                        reflector.LongName = ((MTBCan29Descriptor)descriptorEntries[(int)MTBCts30Descriptors.LongName]).StringVal;
                    }
                    // Rebuilds the display name after the long name changes.
                    reflector.BuildName();
                }
            }
            else
            {
                if (descriptorEntries != null)
                {
                    // else create default reflector object (e.g. for newly detected reflectors without XML data
                    switch (reflType.Trim().ToLower())
                    {
                        case "reflector":
                            element = new MTBCtrlReflectorCan29Stands(this, position, descriptorEntries);
                            break;
                        case "none":
                            element = new MTBCtrlChangerElementCan29Stands(this, position, descriptorEntries);
                            break;
                        case "contrast":
                            element = new MTBCtrlContrastCan29Stands(this, position, descriptorEntries);
                            break;
                        case "optovar":
                            element = new MTBCtrlOptovarCan29Stands(this, position, descriptorEntries);
                            break;
                        case "filter":
                            element = new MTBCtrlFilterReflectorCan29Stands(this, position, descriptorEntries);
                            break;
                        case "beamsplitter":
                            element = new MTBCtrlBeamSplitterCan29Stands(this, position, descriptorEntries);
                            break;
                        default:
                            if (log.IsErrorEnabled) log.Error("Reflector element with unknown type '" + reflType + "' could not be created.");
                            break;
                    }
                }
            }

            if (element != null)
            {
                this.OnElementChanged(element, true);
                return true;
            }

            return false;
        }

        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            // read event message content
            byte[] data = null;
            // The base class sees every message, including empty or unrelated ones, before this
            // class filters them.
            base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
            if (!object.ReferenceEquals(message, System.DBNull.Value))
                data = (byte[])message;

            // no message content, nothings to do
            if (data == null || data.Length == 0)
                return;

            // Only CAN29 UNISPOT messages sent from the reflector changer component are looked at
            // further.
            if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || sourceAddr != (short)MTBCts30ComponentNumbers.ReflChanger || cmdNr != (short)MTBCtrlCmdNr.UNISPOT)
                return;

            if (cmdClass == (short)MTBCtrlMsgClass.PORTIO && cmdSubNr == (short)MTBCtrlCmdSubnr.GET)
            {
                object[] values = MTBTool.ConvertCan29Data(data, new Type[] { typeof(short), typeof(byte) });
                // The first short of a PORTIO GET is a node id; ids 5377 to 5380 map to positions
                // 0 to 3, so 5379 gives position 2.
                if ((short)values[0] >= 5377 && (short)values[0] <= 5380)
                {
                    DescriptorChanged((short)((short)values[0] - 5377), data);
                }
            }
        }
        public override void Init()
        {
            base.Init();
            // Resolves the microscope manager from the full configuration; it must be a
            // MTBCtrlMicroscopeManagerSycop3, or the cast throws.
            this.m_MicroscopeManager = (MTBCtrlMicroscopeManagerSycop3)this.Device.Root.GetComponentFullConfig("MTBMicroscopeManager");
        }
 
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware()) return false;
            try 
            {
                // In simulation no descriptors are read and no elements are built here.
                if (m_Device.Simulated == false)
                {
                    for (short i = 0; i < m_MaxPosition; i++)
                    {
                        // Each position has its own node id, the same mapping AnalyseMessage
                        // reverses: position 0 is 5377.
                        ushort nodeId = (ushort)(5377 + i);
                        byte[] buffer = (byte[])((MTBCtrlCan29Device)this.m_MicroscopeManager.Device).ReadDescriptor(true, (short)(nodeId), (byte)((ushort)MTBCts30Descriptors.Name), null);
                        string id = MTBTool.ConvertCan29String(buffer, 4);

                        // try to create reflector code from XML
                        if (!CreateReflectorType(null, id, null, i, true))
                        {
                            this.m_DescriptorEntries.Clear();
                            // The name descriptor read above seeds the table, so it is not read
                            // again.
                            m_DescriptorEntries[(int)MTBCts30Descriptors.Name] = new MTBCan29Descriptor(buffer);

                            // fill structure with information from microscope
                            for (int j = 0; j <= 6; j++)
                            {
                                if (j == 1)
                                    continue;

                                buffer = (byte[])((MTBCtrlCan29Device)this.m_MicroscopeManager.Device).ReadDescriptor(true, (short)(nodeId), (byte)((ushort)(16 + j)), null);
                                m_DescriptorEntries[(int)MTBCts30Descriptors.LongName + j] = new MTBCan29Descriptor(buffer);
                            }

                            string reflType = ((MTBCan29Descriptor)m_DescriptorEntries[(int)MTBCts30Descriptors.Magnification]).StringVal;
                            switch (reflType.Trim().ToLower())
                            {
                                case "reflector":
                                    // A reflector has four groups of five descriptors at 48 + j*16
                                    // + k. For example, j = 1 and k = 2 gives 66, and the groups
                                    // start at 48, 64, 80 and 96.
                                    for (int j = 0; j < 4; j++)
                                    {
                                        for (int k = 0; k <= 4; k++)
                                        {
                                            buffer = (byte[])((MTBCtrlCan29Device)this.m_MicroscopeManager.Device).ReadDescriptor(true, (short)(nodeId), (byte)((ushort)(48 + j * 16 + k)), null);
                                            m_DescriptorEntries[48 + j * 16 + k] = new MTBCan29Descriptor(buffer);
                                        }
                                    }
                                    buffer = (byte[])((MTBCtrlCan29Device)this.m_MicroscopeManager.Device).ReadDescriptor(true, (short)(nodeId), (byte)((ushort)MTBCts30Descriptors.ExcitationStrength), null);
                                    m_DescriptorEntries[(int)MTBCts30Descriptors.ExcitationStrength] = new MTBCan29Descriptor(buffer);
                                    break;
                                case "contrast":
                                    // A contrast element reads descriptors 33 to 37.
                                    for (int j = 0; j < 5; j++)
                                    {
                                        buffer = (byte[])((MTBCtrlCan29Device)this.m_MicroscopeManager.Device).ReadDescriptor(true, (short)(nodeId), (byte)((ushort)(33 + j)), null);
                                        m_DescriptorEntries[33 + j] = new MTBCan29Descriptor(buffer);
                                    }
                                    break;
                                case "optovar":
                                    buffer = (byte[])((MTBCtrlCan29Device)this.m_MicroscopeManager.Device).ReadDescriptor(true, (short)(nodeId), (byte)((ushort)MTBCts30Descriptors.MagnificationFactor), null);
                                    m_DescriptorEntries[(int)MTBCts30Descriptors.MagnificationFactor] = new MTBCan29Descriptor(buffer);
                                    break;
                                case "none":
                                    break;
                                case "filter":
                                    break;
                                case "beamsplitter":
                                    // A beam splitter reads descriptors 38 to 43.
                                    for (int j = 0; j < 6; j++)
                                    {
                                        buffer = (byte[])((MTBCtrlCan29Device)this.m_MicroscopeManager.Device).ReadDescriptor(true, (short)(nodeId), (byte)((ushort)(38 + j)), null);
                                        m_DescriptorEntries[38 + j] = new MTBCan29Descriptor(buffer);
                                    }
                                    break;
                                default:
                                    if (log.IsErrorEnabled) log.Error("Reflector element with unknown type '" + reflType + "' could not be read.");
                                    break;
                            }

                            // Passing null as id skips the XML lookup, so the element is built
                            // from the table just filled. The false readNewNames does not matter
                            // on this path.
                            if (CreateReflectorType(reflType, null, m_DescriptorEntries, i, false) == false)
                            {
                                if (log.IsErrorEnabled) log.Error("Error: Not possible to create reflector at position " + i);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure during the per-position reads aborts the whole init as a
                // control-ware mismatch.
                throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
                    MTBExceptionCode.ControlWareMissMatch, exc);
            }   
            return true; 
        }
        static private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
     }
}
