/*
 * Reads one descriptor entry over CAN 29 from the port of the connection chosen earlier by
 * connectionUsed. The parameters are a hex service address followed by pairs of a hex descriptor
 * ID and an entry number. The pairs are tried in order until one reply gives a non-empty value,
 * which is formatted by the reply's type code. The last pair tried stays in DescrID and EntryNbr
 * for subclasses to use.
 */
namespace ZENLELIO.MTB.Config
{
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Windows.Forms;
    using BelbeNia;
    using ZENLELIO.MTB.MicControl;

    /// <summary>
    /// Scan for descriptor entry
    /// </summary>
    public class AutoConfig_PhxDescriptor : AutoConfig_Base
    {
        /// <summary>
        /// Each Scan overwrites both fields. After a hit they hold the pair that produced the
        /// result; otherwise they hold the last pair tried.
        /// </summary>
        private ushort m_descrID;
        private byte m_entryNbr;

        /// <summary>Descriptor ID</summary>
        public ushort DescrID
        {
            get
            {
                return m_descrID;
            }
            set
            {
                m_descrID = value;
            }
        }

        /// <summary>Entry number</summary>
        public byte EntryNbr
        {
            get
            {
                return m_entryNbr;
            }
            set
            {
                m_entryNbr = value;
            }
        }

        /// <summary>
        /// Create instance 
        /// </summary>
        public AutoConfig_PhxDescriptor()
        {
        }




        /// <summary>Scan connection</summary>
        /// <param name="connections">Connections</param>
        /// <param name="connectionUsed">Connection used</param>
        /// <param name="parameters">'Descriptor entry'</param>
        /// <returns>Test result</returns>
        public override string Scan(Collection<AutoConfigConnection> connections, ref int connectionUsed, string[] parameters)
        {
            // Relies on connectionUsed pointing at a connected entry, as set by an earlier scan.
            IPort port = connections[connectionUsed].Port;
            short procId = connections[connectionUsed].ProcID;

            if ((port.FormatFilter != CZCom_FormatFilter.CZCom_FormatFilter_Can29) &&
                (port.FormatFilter != CZCom_FormatFilter.CZCom_FormatFilter_Can))
            {
                // Returns empty text here, not null, when the port is not CAN filtered.
                return string.Empty;
            }

            string result = "";
            // For example, the parameters {"19", "1234", "12"} give service address 0x19, DescrID
            // 0x1234 and entry 0x12.
            byte srvcAdr = byte.Parse(parameters[0], System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);

            // The parameters after the first are read two at a time as ID and entry number.
            for (int i = 1; i < parameters.Length; i += 2)
            {
                m_descrID = ushort.Parse(parameters[i], System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                m_entryNbr = byte.Parse(parameters[i + 1], System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);

                // Create service data
                byte[] sDat = MTBTool.ConvertCan29Data(new object[] { m_descrID, m_entryNbr });
                object infoDat;

                // Process scan message
                if (port.SendReadCan29Msg((short)srvcAdr, 0x10, 0x18, 0x15, 0x04, sDat, out infoDat, procId, 500))
                {
                    byte[] infoData = (byte[])infoDat;
                    // Reply byte 3 is a type code and the value starts at byte 4. Integer types
                    // are written as uppercase hex without a prefix (255 becomes "FF"), while
                    // float and double are written as invariant decimals. Unknown codes leave
                    // result empty.
                    switch (infoData[3])
                    {
                        case 1: result = MTBTool.ConvertCan29String(infoData, 4); break;
                        case 2: result = ((sbyte[])infoDat)[4].ToString("X", CultureInfo.InvariantCulture); break;
                        case 3: result = infoData[4].ToString("X", CultureInfo.InvariantCulture); break;
                        case 4: result = MTBTool.ConvertCan29Short(infoData, 4).ToString("X", CultureInfo.InvariantCulture); break;
                        case 5: result = MTBTool.ConvertCan29UShort(infoData, 4).ToString("X", CultureInfo.InvariantCulture); break;
                        case 6: result = MTBTool.ConvertCan29Long(infoData, 4).ToString("X", CultureInfo.InvariantCulture); break;
                        case 7: result = MTBTool.ConvertCan29ULong(infoData, 4).ToString("X", CultureInfo.InvariantCulture); break;
                        case 16: result = MTBTool.ConvertCan29Float(infoData, 4).ToString(CultureInfo.InvariantCulture); break;
                        case 17: result = MTBTool.ConvertCan29Double(infoData, 4).ToString(CultureInfo.InvariantCulture); break;
                        default: break;
                    }
                    // An empty value, such as empty text, counts as a miss, and the next pair is
                    // tried.
                    if (result.Length > 0)
                    {
                        break;
                    }
                }
            }

            return result;
        }
    }
}
