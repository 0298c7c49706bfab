/*
 * A CAN29 device that runs extra steps once the base hardware initialization has succeeded. It
 * sends the host's current local date and time to the node. On firmware newer than version 1.123
 * it also creates statistics for three branches. On older firmware, or when base initialization
 * fails, m_Statistics stays null. In that case GetComponentInfoXML returns an empty string and
 * Statistics returns null. Each successful InitFromHardware call on new enough firmware creates
 * the statistics anew.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlInterfaceDeviceVitro :
    MTBCtrlCan29Device, IMTBCan29StatisticsDevice
    {
        private MTBCan29Statistics m_Statistics;

        public MTBCtrlInterfaceDeviceVitro(MTBCtrlRoot root)
            :base(root)
        {
            m_ApplicationNameDefine = "Objektiv-LED-IF";
        }

        public MTBCan29Statistics Statistics
        {
            get { return m_Statistics; }
        }

        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
            {
                return false;
            }
            // The clock is read once, so the date message and the time message describe the same
            // instant.
            DateTime now = DateTime.Now;
            // The date payload holds month and day as single bytes, then the year as an unsigned
            // 16-bit value, packed by ConvertCan29Data.
            Byte[] a_Data = MTBTool.ConvertCan29Data(new object[] { (byte)now.Month, (byte)now.Day, (ushort)now.Year });
            CanPort.SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_CanBIOSNodeAddress, (short)16,
                            (Int16)(CZCROOTLib.MessageAddress.mcProcNetNodeInfoAddr | CZCROOTLib.MessageAddress.mcObjAppl | (ushort)CZCROOTLib.MessageAddress.mcCmdSet), 
                            (short)CZCROOTLib.CommandSetTypes.mcCmdSetSetTime, (short)CZCROOTLib.NMTCommandNo.mcSetLocalTimeDate, base.CanProcID, a_Data);
            // The time payload is three raw bytes for hour, minute and second. It goes to the same
            // address and command set type but uses a different command number.
            a_Data = new Byte[] { (byte)now.Hour, (byte)now.Minute, (byte)now.Second };
            CanPort.SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_CanBIOSNodeAddress, (short)16,
                            (Int16)(CZCROOTLib.MessageAddress.mcProcNetNodeInfoAddr | CZCROOTLib.MessageAddress.mcObjAppl | (ushort)CZCROOTLib.MessageAddress.mcCmdSet),
                            (short)CZCROOTLib.CommandSetTypes.mcCmdSetSetTime, (short)3, base.CanProcID, a_Data);


            // The threshold is parsed with the invariant culture so the decimal point is read the
            // same on any locale. Version 1.123 itself does not qualify; only versions above it
            // do.
            if (this.ApplicationVersion > Convert.ToSingle("1.123", CultureInfo.InvariantCulture))
            {
                // determine branch to verify
                Dictionary<UInt16, String> a_Branches = new Dictionary<UInt16, string>();
                a_Branches.Add((UInt16)(CZCROOTLib.MessageAddress.mcProcApplRangeMin | CZCROOTLib.MessageAddress.mcObjECU | (UInt16)CZCROOTLib.MessageAddress.mcCmdReset), "Main Control");
                a_Branches.Add((UInt16)(CZCROOTLib.MessageAddress.mcProcApplRangeMin | CZCROOTLib.MessageAddress.mcObjAxis0 | (UInt16)CZCROOTLib.MessageAddress.mcCmdReset), "Nosepiece");
                a_Branches.Add((UInt16)(CZCROOTLib.MessageAddress.mcProcApplRangeMin | CZCROOTLib.MessageAddress.mcObjAxis1 | (UInt16)CZCROOTLib.MessageAddress.mcCmdReset), "Aurox SD module");

                m_Statistics = new MTBCan29Statistics(this, a_Branches); 
            }


            return true;
        }

        public override string GetComponentInfoXML()
        {
            // In this device we have only statistics as additional information, but we have no list of components like the light path
            if (m_Statistics != null)
            {
                return (m_Statistics.GetComponentInfoXML());
            }
            return String.Empty;
        }
    }
}
