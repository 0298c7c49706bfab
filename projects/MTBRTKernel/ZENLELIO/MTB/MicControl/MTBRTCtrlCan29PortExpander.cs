/*
 * Drives one port expander, addressed by a CAN id, on a CAN29 device. It reads and resets the
 * expander's status word, switches status monitoring on and off, and filters incoming messages for
 * status reports. The CAN id, the sub-command used for state reads and resets, and an optional
 * enum type for the status bits all come from InitFromXML, so that call must come before the
 * hardware calls. Every request carries the CAN id as its first data byte, and answers and events
 * are decoded from byte 1 on.
 */
using System;
using System.Text;
using ZENLELIO.MTB.Api;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTCtrlCan29PortExpander : MTBCtrlCan29Component, IMTBRTPortExpander
    {
        private Type enumType;
        /// <summary>
        /// Sub-command for GetState and Reset; it stays 2 unless the configuration has a SubCommand
        /// element.
        /// </summary>
        private byte subCommand = 0x02;

        public MTBRTCtrlCan29PortExpander(MTBCtrlCan29Device device) : base(device)
        { }

        #region IMTBRTPortExpander Members

        public Type StatusEnumType
        {
            get { return enumType; }
        }

        /// <summary>
        /// Finds the lowest set bit of enumMask, masks the status and shifts the field down to bit
        /// 0, e.g. state 0x00003400 with mask 0x0000FF00 gives offset 8 and value 0x34. Fields
        /// wider than 16 or 8 bits are then passed through the CAN29 ulong or ushort conversion of
        /// their BitConverter bytes.
        /// </summary>
        public UInt32 ExtractStatusValue(UInt32 state, UInt32 enumMask)
        {
            int offset = 0;
            while ((enumMask & (1 << offset)) == 0)
                offset++;
            UInt32 val = ((UInt32)(state & enumMask)) >> offset;
            if (MTBTool.BitCount((long)enumMask) > 16L)
                val = MTBTool.ConvertCan29ULong(BitConverter.GetBytes(val), 0);
            else if (MTBTool.BitCount((long)enumMask) > 8L)
                val = MTBTool.ConvertCan29UShort(BitConverter.GetBytes(val), 0);
            return val;
        }

        #endregion

        private byte CanID
        {
            // Narrows the base CAN id to the single byte that is placed first in each message.
            get { return (byte)base.CanID; }
        }

        private MTBCtrlCan29Device Device
        {
            get { return (MTBCtrlCan29Device)base.Device; }
        }

        #region MTBCtrlCan29Component Members

        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr,
            short cmdSubNr, short PID, object message)
        {

            byte[] range = null;

            // A DBNull payload is treated like an empty one and ignored.
            if (message != System.DBNull.Value)
            {
                range = (byte[])message;
            }
            if (range == null || range.Length == 0)
            {
                return;
            }
            // auf can29 Nachricht testen
            if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || sourceAddr != this.Device.CanNodeAddress
                || cmdNr != 84 || range[0] != this.CanID)
                return;
            // Only cmdClass 7 with sub-number 1 (state) or 31 (monitoring event) carries a status;
            // the value is read from byte 1 on, after the id byte.
            switch (cmdClass)
            {
                case 7:
                    if (cmdSubNr == 1 || cmdSubNr == 31)
                    {
                        uint stateValue = BitConverter.ToUInt32(range, 1);
                        OnStatusChanged(stateValue);
                    }
                    break;
                default:
                    break;
            }
        }

        protected void OnStatusChanged(UInt32 status)
        {

        }
        
        public UInt32 GetState()
        {
            object answer;
            // A failed send returns 0. On success the status is the four bytes after the echoed id
            // byte.
            if (Device.CanPort.SendReadCan29Msg((short)Device.CanNodeAddress, 16, 24, 84, subCommand, new byte[] { CanID }, out answer, Device.CanProcID, 0) == false)
            {
                return (0);
            }

            return (BitConverter.ToUInt32((byte[])answer, 1));
        }

        public void Reset(byte resetmode = 1)
        {
            object answer;
            // Sends the id and the reset mode (default 1) with the configured sub-command. Unlike
            // GetState, a failed send raises an MTBException.
            if (Device.CanPort.SendReadCan29Msg((short)Device.CanNodeAddress, 16, 25, 84, subCommand, new byte[] { CanID, resetmode }, out answer, Device.CanProcID, 0) == false)
            {
                throw new MTBException("unable to reset PortExpander");
            }

            return;
        }


        public override bool StartMonitoring(string clientID)
        {
            object answer;
            // Uses sub-number 31, the same number AnalyseMessage accepts for events. The data
            // differs from StopMonitoring only in the second byte (2 here, 0 there), and the last
            // byte is this process's id. An answer of seven bytes or more carries a word at offset
            // 5; a non-zero word there counts as failure.
            if (Device.CanPort.SendReadCan29Msg((short)Device.CanNodeAddress, 16, 25, 84, 31, new byte[] { CanID, 2, 0, 100, 16, (byte)Device.CanProcID }, out answer
                , Device.CanProcID, 0) == false)
                return false;
            if (answer == null)
                return false;
            if (((byte[])answer).Length >= 7 && MTBTool.ConvertCan29UShort((byte[])answer, 5) != 0)
                return false;
            return true;
        }

        public override bool StopMonitoring(string clientID)
        {
            object answer;
            // Same request and answer checks as StartMonitoring, with 0 as the second data byte.
            if (Device.CanPort.SendReadCan29Msg((short)Device.CanNodeAddress, 16, 25, 84, 31, new byte[] { CanID, 0, 0, 100, 16, (byte)Device.CanProcID }, out answer
                , Device.CanProcID, 0) == false)
                return false;
            if (answer == null)
                return false;
            if (((byte[])answer).Length >= 7 && MTBTool.ConvertCan29UShort((byte[])answer, 5) != 0)
                return false;
            return true;
        }

        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
                return false;
            return true;
        }

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            base.InitFromXML(node, toCompare);

            // Ne weitere Eigenschaft ist die CAN-ID
            XmlNode xmlID = node.Attributes["CANId"];
            // CANId is parsed as hexadecimal without a prefix, so "1A" gives 26, and an empty
            // attribute gives 0. If the attribute is missing, the id set by the base is kept.
            if (xmlID != null)
                this.m_CanID = byte.Parse(
                    (xmlID.InnerXml.Length <= 0) ? "0" : xmlID.InnerXml,
                    NumberStyles.AllowHexSpecifier);
            XmlNode enumTypeNode = node["StatusEnumClass"];
            if (enumTypeNode != null)
                enumType = Type.GetType(enumTypeNode.InnerText);

            XmlNode subCommandNode = node["SubCommand"];
            if (subCommandNode != null)
                subCommand = byte.Parse(subCommandNode.InnerText);

        }

        #endregion
    }

}
