using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class to control a MTB device of type fluorescence led
    /// </summary>
    public class MTBCtrlDeviceFluorescenceLED : MTBCtrlCan29Device
    {
        #region Members
        /// <summary>Time-out (ms) of reads that wait for the load driver.</summary>
        private const int CANSERVER_TIMEOUT_LARGE = 5000;

        /// <summary>
        /// int.MinValue marks "not read yet". Once read, both values are cached and never cleared
        /// here, so later reads return the cached value.
        /// </summary>
        private int m_Status; // monitoring status of the fluorescence lamp
        private int m_MonitoringStatus; // monitoring status of the MCU

        #endregion Members

        #region Construction

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="root">MTB ctrl root. </param>
        public MTBCtrlDeviceFluorescenceLED(MTBCtrlRoot root)
            : base(root)
        {
            m_ApplicationNameDefine = "FLLED";
            m_Status = int.MinValue;
            m_MonitoringStatus = int.MinValue;
        }

        #endregion Construction
        
        /// <summary>
        /// Sends the "start monitoring" command for the attached MCU.
        /// </summary>
        /// <param name="clientID">The client ID.</param>
        /// <returns>success flag</returns>
        public bool SendStartMonitoring(string clientID)
        {
            // Each client is registered, but the start command is sent only when monitoring was
            // not already active. Stop mirrors this: the stop command is sent only after the last
            // client unregisters.
            if (IsMonitoring)
            {
                if (!RegisterClientMonitoring(clientID))
                {
                    return false;
                }
                return true;
            }
            if (!RegisterClientMonitoring(clientID))
            {
                return false;
            }
            byte[] data = new byte[2];
            data[0] = 0x00;				// all nodes
            data[1] = (byte)CAN29DeviceID.FLLOADDRIVER;	// load driver id
            return m_CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_CanNodeAddress,
                (short)CAN29DeviceID.FLLOADDRIVER, (short)CAN29CmdClass.Monitoring, (short)CAN29CmdGroup.LED_Light, (short)CAN29SubCmdGroup.Start,
                m_CanProcID, data);
        }

        /// <summary>
        /// Sends the "stop monitoring" command for the attached MCU.
        /// </summary>
        /// <param name="clientID">The client ID.</param>
        /// <returns>success flag</returns>
        public bool SendStopMonitoring(string clientID)
        {
            if (!UnregisterClientMonitoring(clientID))
            {
                return false;
            }
            if (IsMonitoring)
            {
                return true;
            }
            byte[] data = new byte[2];
            data[0] = 0x00;				// all nodes
            data[1] = (byte)CAN29DeviceID.FLLOADDRIVER;	// load driver id
            return m_CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_CanNodeAddress, 
                (short)CAN29DeviceID.FLLOADDRIVER, (short)CAN29CmdClass.Monitoring, (short)CAN29CmdGroup.LED_Light, (short)CAN29SubCmdGroup.Stop, m_CanProcID,
                data);
        }

        public bool ReadStatus(out int status)
        {
            if (m_Status != int.MinValue)
            {
                status = m_Status;
                return true;
            }
            status = 0;
            object readMessage;
            byte[] data = new byte[1];
            data[0] = (byte)CAN29DeviceID.FLLOADDRIVER;
            if (!m_CanPort.SendReadCan29Msg((short)m_CanNodeAddress, (short)CAN29DeviceID.FLLOADDRIVER,
                (short)CAN29CmdClass.General, (short)CAN29CmdGroup.LED_Light, (short)CAN29SubCmdGroup.Get, data, out readMessage, m_CanProcID, CANSERVER_TIMEOUT_LARGE))
            {
                return false;
            }

            status = MTBTool.ConvertCan29Long((byte[])readMessage, 1);

            m_Status = status;
            return true;
        }

        public int Status
        {
            get { return m_Status; }
        }

        /// <summary>
        /// Queries all nodes for their monitoring state. The result is 1 if any response names the
        /// load driver, else 0. A successful query with no matching response still caches 0.
        /// </summary>
        public bool ReadMonitoringStatus(out int status)
        {
            if (m_MonitoringStatus != int.MinValue)
            {
                status = m_MonitoringStatus;
                return true;
            }
            status = 0;
            object readMessage;
            byte[] data = new byte[1];
            if (!SendReadMultipleCan29Msg((short)CAN29DeviceID.SRVMCU_XNODE, (short)CAN29DeviceID.FLLOADDRIVER, 
                (short)CAN29CmdClass.Monitoring, (short)CAN29CmdGroup.LED_Light, (short)CAN29SubCmdGroup.Start, data, out readMessage, m_CanProcID, CANSERVER_TIMEOUT_LARGE))
            {
                return false;
            }
            object[] resp = (object[])readMessage;
            foreach ( byte[] currentResp in resp )
            {
                if (currentResp[1] == (byte)CAN29DeviceID.FLLOADDRIVER)
                {
                    status = 1;
                    break;
                }
            }
            m_MonitoringStatus = status;
            return true;
        }
    }
}
