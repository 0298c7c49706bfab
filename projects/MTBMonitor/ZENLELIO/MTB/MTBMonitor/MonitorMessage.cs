/*
 * Holds one monitored message and renders it for display. The constructor copies the header fields
 * and turns the raw payload into display text according to the message type, using the MsgFilter
 * singleton for hex formatting. ToStringCol and ToString render the same fields in the same order:
 * the first adds RTF color and highlight control words, the second gives plain text. Both call
 * MayBeShown first and return null when the current filter rejects the message. Filtering happens
 * at render time, not at construction, so changing the filter settings changes how messages
 * already stored are shown.
 */
using System;
using System.Text;

using BelbeNia ;

namespace ZENLELIO.MTB.MTBMonitor
{
    [Serializable()]
    public class MonitorMessage
    {
        #region members

        /// <summary>
        /// Decides the direction arrow: "-&gt;" for received, "&lt;-" for sent; any other mode
        /// prints no arrow.
        /// </summary>
        private CZCom_MonitorMode m_MonMode;
        /// <summary>
        /// Ports 30583 and 30582 are printed as "( MTB)" and "(Info)", any other port as four hex
        /// digits.
        /// </summary>
        private short m_PortNbr;
        private string m_stTime;
        private ZENLELIO.MTB.MTBMonitor.MessageType m_MsgType;
        /// <summary>
        /// Printed through ToHex for CAN29 and as a letter for CAN11; the address filter passes the
        /// message if either this or the source address is accepted.
        /// </summary>
        private short m_DestAddr;
        private short m_SourceAddr;
        private short m_CmdClass;
        private short m_CmdNbr;
        private short m_CmdSubNbr;
        private short m_sPID;
        /// <summary>
        /// Taken from byte 2 of a CAN29 payload and printed only when m_DataLen is greater than 2.
        /// </summary>
        private short m_DevID;
        /// <summary>
        /// Display text built by the constructor; for CAN29 and HID it is a run of " XX" hex pairs.
        /// It stays null when the payload's type does not fit the message type, and for Heartbeat.
        /// </summary>
        private string m_Data;
        /// <summary>
        /// Length of the whole raw payload in bytes or characters; for CAN29 this includes the
        /// three leading bytes that are not part of m_Data.
        /// </summary>
        private short m_DataLen;
        /// <summary>
        /// Written as the RTF \cf color-table index; starts as the colIdx argument but a Palm
        /// message refused by the device overrides it.
        /// </summary>
        private int m_Color;
        /// <summary>
        /// The three MTB name fields are set only by the longer constructor (null otherwise) and
        /// are used only for MTB_Message filtering and rendering.
        /// </summary>
        private string m_MTBInstance;
        private string m_MTBClass;
        private string m_MTBFunction;

        #endregion // members

        #region constructor

        /// <summary>
        /// Shorter overload for messages without MTB names; passes null for instance, class and
        /// function.
        /// </summary>
        public MonitorMessage(int colIdx, CZCom_MonitorMode MonMode, short PortNbr, string stTime, 
                       ZENLELIO.MTB.MTBMonitor.MessageType MsgType, short DestAddr, short SourceAddr, 
                       short CmdClass, short CmdNbr, short CmdSubNbr, short sPID, Object vData)
        {
            Constructor(colIdx, MonMode, PortNbr, stTime, MsgType, DestAddr, SourceAddr,
                       CmdClass, CmdNbr, CmdSubNbr, sPID, vData, null, null, null);
        }

        public MonitorMessage(int colIndex, CZCom_MonitorMode MonMode, short PortNbr, string stTime, 
                       ZENLELIO.MTB.MTBMonitor.MessageType MsgType, short DestAddr, short SourceAddr, 
                       short CmdClass, short CmdNbr, short CmdSubNbr, short sPID, Object vData,
                       string Instance, string Class, string Function)
        {
            Constructor(colIndex, MonMode, PortNbr, stTime, MsgType, DestAddr, SourceAddr,
                       CmdClass, CmdNbr, CmdSubNbr, sPID, vData, Instance, Class, Function);
        }

        /// <summary>
        /// Shared body of both constructors. It copies the header fields and then converts vData by
        /// m_MsgType. For the byte-array types, a vData that is not exactly byte[] makes the case
        /// break early, so m_Data stays null and m_DataLen 0.
        /// </summary>
        void Constructor(int colIndex, CZCom_MonitorMode MonMode, short PortNbr, string stTime, 
                       ZENLELIO.MTB.MTBMonitor.MessageType MsgType, short DestAddr, short SourceAddr, 
                       short CmdClass, short CmdNbr, short CmdSubNbr, short sPID, Object vData,
                       string Instance, string Class, string Function)
        {
            m_Color = colIndex;
            m_MonMode = MonMode;
            m_PortNbr = PortNbr;
            m_stTime = stTime;
            m_MsgType = MsgType;
            m_DestAddr = DestAddr;
            m_SourceAddr = SourceAddr;
            m_CmdClass = CmdClass;
            m_CmdNbr = CmdNbr;
            m_CmdSubNbr = CmdSubNbr;
            m_sPID = sPID;

            m_MTBInstance = Instance;
            m_MTBClass = Class;
            m_MTBFunction = Function;

            // The singleton supplies ToHex, which turns each byte into a " XX" string from a
            // precomputed table.
            MsgFilter mf = MsgFilter.Instance();

            switch (m_MsgType)
            {
                case ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_CAN29:
                    {
                        // check if the sent object is really a byte array        
                        if (vData.GetType() != typeof(byte[]))
                            break;

                        byte[] tmp = (byte[])vData;
                        // Example: payload {01, 02, 05, AA, BB} gives m_DataLen 5, m_DevID 5 and
                        // m_Data " AA BB"; bytes 0 and 1 are not kept.
                        m_DataLen = (short)tmp.Length;
                        // With only two bytes or fewer there is no device ID, and m_DevID keeps
                        // its default of 0.
                        if (m_DataLen > 2)
                            m_DevID = (short)(byte)tmp[2];

                        if (m_DataLen > 3)
                        {
                            StringBuilder sb = new StringBuilder();
                            // The hex text starts at index 3, after the bytes read as device ID
                            // and before it; a payload of exactly three bytes leaves m_Data empty.
                            for (int i = 3; i < m_DataLen; i++)
                            {
                                sb.Append(mf.ToHex((byte)tmp[i]));
                            }
                            m_Data = sb.ToString();
                        }
                        else
                            m_Data = string.Empty;
                    }
                    break;

                case ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_CAN11:
                    {
                        // check if the sent object is really a byte array        
                        if (vData.GetType() != typeof(byte[]))
                            break;

                        byte[] tmp = (byte[])vData;
                        m_DataLen = (short)tmp.Length;
                        // CAN11 payloads are shown as ASCII text, not hex, so ToStringCol must
                        // escape them for RTF.
                        m_Data = System.Text.Encoding.ASCII.GetString(tmp);
                    }
                    break;

                case ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_HID:
                    {
                        // check if the sent object is really a byte array        
                        if (vData.GetType() != typeof(byte[]))
                            break;

                        byte[] tmp = (byte[])vData;
                        m_DataLen = (short)tmp.Length;

                        // HID payloads are shown entirely as hex, starting at byte 0, with no
                        // header bytes split off.
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < m_DataLen; i++)
                        {
                            sb.Append(mf.ToHex((byte)tmp[i]));
                        }
                        m_Data = sb.ToString();
                    }
                    break;

                case ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_String:
                    {
                        // String messages accept either ready text or bytes; for any other type
                        // both fields keep their defaults.
                        if (vData.GetType() == typeof(string))
                        {
                            m_Data = (string)vData;
                            m_DataLen = (short)m_Data.Length;
                        }
                        else if (vData.GetType() == typeof(byte[]))
                        {
                            byte[] bytearray = (byte[])vData;
                            m_DataLen = (short)bytearray.Length;

                            // Bytes are decoded by the shared MTBEncoder; m_DataLen holds the byte
                            // count, which can differ from the decoded string's length.
                            m_Data = MTBEncoder.Instance.GetString(bytearray);
                        }
                    }
                    break;

                case ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_Palm:
                    {
                        if (vData.GetType() == typeof(string))
                        {
                            m_Data = (string)vData;
                            m_DataLen = (short)m_Data.Length;
                        }
                        else if (vData.GetType() == typeof(byte[]))
                        {
                            byte[] bytearray = (byte[])vData;
                            m_DataLen = (short)bytearray.Length;

                            // check if refused by device
                            bool refusedByDevice;
                            // This overload also reports whether the device refused the message,
                            // which picks the color below.
                            m_Data = MTBEncoder.Instance.GetString(bytearray, out refusedByDevice);

                            if (refusedByDevice)
                            {
                                // Replaces the color passed to the constructor, so a refused Palm
                                // message always shows in the refusal color.
                                m_Color = (int)MTBMonitorColorIndex.MessageRefusedByDevice;
                            }

                        }
                    }
                    break;

                // MTB messages accept only string payloads; any other type leaves m_Data null.
                case ZENLELIO.MTB.MTBMonitor.MessageType.MTB_Message:
                    {
                        if (vData.GetType() == typeof(string))
                        {
                            m_Data = (string)vData;
                            m_DataLen = (short)m_Data.Length;
                            break;
                        }
                    }
                    break;

                case ZENLELIO.MTB.MTBMonitor.MessageType.MTB_Info:
                    {
                        if (vData.GetType() == typeof(string))
                        {
                            m_Data = (string)vData;
                            m_DataLen = (short)m_Data.Length;                            
                        }
                    }
                    break;

                // Heartbeats carry no payload; only the header fields are kept.
                case ZENLELIO.MTB.MTBMonitor.MessageType.Heartbeat:
                    break;
            }
        }
        #endregion // constructor

        #region properties

        /// <summary>
        /// A new value set here takes effect the next time ToStringCol is called.
        /// </summary>
        public int TxtColorIdx
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
        #endregion // properties

        #region helper functions

        /// <summary>
        /// returns true if the message should be shown, according to the filter settings
        /// </summary>   
        private bool MayBeShown()
        {
            // The checks run in order and the first rejection returns false; command, PID and
            // device-ID checks apply only to CAN29, and the instance, class and function checks
            // only to MTB_Message.
            MsgFilter mf = MsgFilter.Instance();

            // check sender address     
            if (!mf.ShowAddress(m_SourceAddr) && !mf.ShowAddress(m_DestAddr))
                return false;

            // check port
            if (!mf.ShowPort(m_PortNbr))
                return false;

            // check text string
            if (!mf.ShowStrings(m_Data))
                return false;

            // check protocol specific 
            if (m_MsgType == ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_CAN29)
            {
                // check command class
                if (!mf.ShowCmdClass(m_CmdClass))
                    return false;

                // check command number
                if (!mf.ShowCmdNbr(m_CmdNbr))
                    return false;

                // check command sub id
                if (!mf.ShowSubID(m_CmdSubNbr))
                    return false;

                // check pid
                if (!mf.ShowProcID(m_sPID))
                    return false;

                // check device id
                if (!mf.ShowDevID(m_DevID))
                    return false;
            }
            else if (m_MsgType == ZENLELIO.MTB.MTBMonitor.MessageType.MTB_Message)
            {
                // check instance
                if (!mf.ShowMTBInstance(m_MTBInstance))
                    return false;

                // check class
                if (!mf.ShowMTBClass(m_MTBClass))
                    return false;

                // check function
                if (!mf.ShowMTBFunction(m_MTBFunction))
                    return false;


            }

            // Message types other than CAN29 and MTB_Message only have to pass the address, port
            // and string checks.
            return true;
        }

        /// <summary>
        /// returns the text with the RTF special characters backslash and braces escaped
        /// </summary>
        private static string RtfEscape(string text)
        {
            // A null input returns null, and appending null to a StringBuilder adds nothing.
            if (text == null)
                return null;
            // Backslashes are doubled first; doing it after the brace replacements would double
            // the backslashes just added. Example: a{b}\c becomes a\{b\}\\c.
            return text.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}");
        }
        #endregion // helper functions

        /// <summary>
        /// returns the message formatted for richtextbox as string including colors
        /// </summary>   
        public string ToStringCol()
        {
            // Null means the filter rejected the message, so callers must skip a null result
            // rather than append it.
            if (!MayBeShown())
                return null;

            MsgFilter mf = MsgFilter.Instance();
            StringBuilder sb = new StringBuilder();
            // \cf picks the foreground color from the RTF color table for the whole line.
            sb.AppendFormat("\\cf{0}", (int)m_Color);

            if (mf.ShowTime)
                sb.AppendFormat("\\highlight{0} {1:12} ", (int)CharAttribType.IdxTime, m_stTime);

            sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxPort);
            // 30583 is 0x7777 and 30582 is 0x7776, the values MsgFilter.SetPort puts in place of
            // the words MTB and INFO.
            if (m_PortNbr == 30583)
                sb.AppendFormat("( MTB)");
            else if (m_PortNbr == 30582)
                sb.AppendFormat("(Info)");
            else
                sb.AppendFormat("({0:X4})", m_PortNbr);

            // Switches back to the IdxTime highlight for the direction arrow.
            sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxTime);

            switch (m_MonMode)
            {
                case CZCom_MonitorMode.CZCom_MonitorMode_ReceiveMsg:
                    sb.Append("->");
                    break;

                case CZCom_MonitorMode.CZCom_MonitorMode_SendMsg:
                    sb.Append("<-");
                    break;
            }

            // Each header field gets its own highlight index, and the payload is written last.
            switch (m_MsgType)
            {
                case ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_CAN29:
                    {
                        // CAN29 order: destination, source, length, command class, command number,
                        // PID, sub ID, optional device ID, then payload. Each value goes through
                        // ToHex, which only handles 0 to 255.
                        sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxCAN29Add);
                        sb.Append(mf.ToHex(m_DestAddr));
                        sb.Append(mf.ToHex(m_SourceAddr));

                        sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxTime);
                        sb.Append(mf.ToHex(m_DataLen));

                        sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxCAN29Cmd);
                        sb.Append(mf.ToHex(m_CmdClass));

                        sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxCAN29Cmd2);
                        sb.Append(mf.ToHex(m_CmdNbr));

                        sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxCAN29PID);
                        sb.Append(mf.ToHex(m_sPID));

                        sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxCAN29SubId);
                        sb.Append(mf.ToHex(m_CmdSubNbr));

                        if (m_DataLen > 2)
                        {
                            sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxCAN29DevId);
                            sb.Append(mf.ToHex(m_DevID));
                        }

                        sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxTime);
                        // No RTF escaping is needed here, since CAN29 m_Data holds only spaces and
                        // hex digits.
                        sb.Append(m_Data);
                        break;
                    }

                case ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_CAN11:
                    {
                        sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxCAN29Add);
                        // Addresses are shown as letters counting from 'A': address 1 gives 'A', 2
                        // gives 'B'.
                        sb.Append((char)(m_DestAddr + 65 - 1));
                        sb.Append((char)(m_SourceAddr + 65 - 1));

                        sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxTime);
                        // ASCII payload text can contain backslashes or braces, so it is escaped
                        // before going into RTF.
                        sb.Append(RtfEscape(m_Data));
                        break;
                    }

                case ZENLELIO.MTB.MTBMonitor.MessageType.MTB_Message:
                    {
                        sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxMTBInstance);
                        sb.Append(m_MTBInstance);

                        sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxMTBClass);
                        // Renders as Instance::Class.Function followed by the payload.
                        sb.Append("::");
                        sb.Append(m_MTBClass);

                        sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxMTBFunction);
                        sb.Append(".");
                        sb.Append(m_MTBFunction);

                        sb.AppendFormat("\\highlight{0} ", (int)CharAttribType.IdxTime);
                        sb.Append(RtfEscape(m_Data));
                        break;
                    }

                case ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_String:
                case ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_Palm:
                case ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_HID:
                case ZENLELIO.MTB.MTBMonitor.MessageType.MTB_Info:
                    // These types show only the payload after the port and arrow; it is escaped
                    // because it may be free text.
                    sb.Append(RtfEscape(m_Data));
                    break;

                 case ZENLELIO.MTB.MTBMonitor.MessageType.Heartbeat:
                    break;    
            }

            // \par ends the RTF paragraph, so each message takes its own line.
            sb.Append("\\par");

            return sb.ToString();
        }

        /// <summary>
        /// returns the message formatted for richtextbox
        /// </summary>  
        public override string ToString()
        {
            // Plain-text version of ToStringCol, with the same filter check and field order but no
            // color codes or escaping. It returns null when the message is filtered out and ends
            // each message with CRLF.
            if (!MayBeShown())
                return null;

            MsgFilter mf = MsgFilter.Instance();
            StringBuilder sb = new StringBuilder();

            if (mf.ShowTime)
                sb.AppendFormat("{0:12} ", m_stTime);

            if (m_PortNbr == 30583)
                sb.AppendFormat("( MTB)");
            else if (m_PortNbr == 30582)
                sb.AppendFormat("(Info)");
            else
                sb.AppendFormat("({0:X4})", m_PortNbr);

            switch (m_MonMode)
            {
                case CZCom_MonitorMode.CZCom_MonitorMode_ReceiveMsg:
                    sb.Append("->");
                    break;

                case CZCom_MonitorMode.CZCom_MonitorMode_SendMsg:
                    sb.Append("<-");
                    break;
            }

            switch (m_MsgType)
            {
                case ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_CAN29:
                    {
                        sb.Append(mf.ToHex(m_DestAddr));
                        sb.Append(mf.ToHex(m_SourceAddr));
                        sb.Append(mf.ToHex(m_DataLen));
                        sb.Append(mf.ToHex(m_CmdClass));
                        sb.Append(mf.ToHex(m_CmdNbr));
                        sb.Append(mf.ToHex(m_sPID));
                        sb.Append(mf.ToHex(m_CmdSubNbr));

                        if (m_DataLen > 2)
                            sb.Append(mf.ToHex(m_DevID));

                        sb.Append(m_Data);
                    }
                    break;

                case ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_CAN11:
                    {
                        sb.Append((char)(m_DestAddr + 65 - 1));
                        sb.Append((char)(m_SourceAddr + 65 - 1));
                        sb.Append(m_Data);
                    }
                    break;

                case ZENLELIO.MTB.MTBMonitor.MessageType.MTB_Message:
                    {
                        sb.Append(m_MTBInstance);
                        sb.Append("::");
                        sb.Append(m_MTBClass);
                        sb.Append(".");
                        sb.Append(m_MTBFunction);
                        sb.Append(m_Data);
                    }
                    break;

                case ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_String:
                case ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_Palm:
                case ZENLELIO.MTB.MTBMonitor.MessageType.CZCom_MessageType_HID:
                case ZENLELIO.MTB.MTBMonitor.MessageType.MTB_Info:
                    sb.Append(m_Data);
                    break;

                case ZENLELIO.MTB.MTBMonitor.MessageType.Heartbeat:
                    break;
            }

            sb.Append("\r\n");

            return sb.ToString();
        }
    }
}
