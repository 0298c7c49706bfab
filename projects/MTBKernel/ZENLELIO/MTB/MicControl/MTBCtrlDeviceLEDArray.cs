/*
 * Controls an LED array device on the CAN29 bus by starting and stopping monitoring for named
 * clients and by reading status values. Start registers the client and sends the start command
 * only when IsMonitoring was false. Stop unregisters the client and sends the stop command only
 * when IsMonitoring is then false. Both status reads cache their first successful result, and
 * sentinel values mark a value that has not been read yet.
 */
namespace ZENLELIO.MTB.MicControl {

	using BelbeNia;

	/// <summary>Device control of the LED array controller on the CAN29 bus.</summary>
	public class MTBCtrlDeviceLEDArray : MTBCtrlCan29Device {
		const short DestPortManual = 16;
		const short SrcPortMonitoring = 27;
		const short SrcPortStatus = 24;
		const short SrcPortMonitoringStatus = 21;
		const short Can29ClassDevSpec = 180;
		const short CmdGetState = 65;
		const short CmdStartMonitoring = 68;
		const short CmdStopMonitoring = 69;
		const short CmdGetIsMonitoring = 68;
		const byte MonitoringPort = 16;

		/// <summary>
		/// Holds ulong.MaxValue until ReadStatus succeeds; after that ReadStatus returns this
		/// cached value without querying the bus.
		/// </summary>
		ulong m_Status;
		/// <summary>
		/// int.MinValue means the value has not been read yet; otherwise it holds the 1 or 0 set by
		/// ReadMonitoringStatus.
		/// </summary>
		int m_MonitoringStatus;

		/// <summary>Constructor.</summary>
		public MTBCtrlDeviceLEDArray(MTBCtrlRoot root)
			: base(root) {
			m_ApplicationNameDefine = "App_LED_Control";
			m_Status = ulong.MaxValue;
			m_MonitoringStatus = int.MinValue;
		}

		public bool SendStartMonitoring(string clientID) {
			bool result;
			// When monitoring is already active, the client is only registered and no start
			// command is sent.
			if (IsMonitoring) {
				result = RegisterClientMonitoring(clientID);
				if (result == false) {
					return false;
				}
				return true;
			}
			result = RegisterClientMonitoring(clientID);
			if (result == false) {
				return false;
			}
			// The second payload byte carries the monitoring port.
			byte[] data = new byte[] { 0, MonitoringPort };
			return m_CanPort.SendMessage(
					CZCom_MessageType.CZCom_MessageType_CAN29,
					(short)m_CanNodeAddress,
					DestPortManual,			// Dest port
					SrcPortMonitoring, // Src port
					Can29ClassDevSpec,
					CmdStartMonitoring,				// Cmd
					m_CanProcID,
					data);
		}
		public bool SendStopMonitoring(string clientID) {
			bool result = UnregisterClientMonitoring(clientID);
			if (result == false) {
				return false;
			}
			// If IsMonitoring is still true after unregistering, no stop command is sent.
			if (IsMonitoring) {
				return true;
			}
			byte[] data = new byte[] { 0, MonitoringPort };
			return m_CanPort.SendMessage(
					CZCom_MessageType.CZCom_MessageType_CAN29,
					(short)m_CanNodeAddress,			// Channel
					DestPortManual,			// Dest port
					SrcPortMonitoring,	// Src port
					Can29ClassDevSpec,
					CmdStopMonitoring,				// Cmd
					m_CanProcID,
					data);
		}

		public bool ReadStatus(out ulong status) {
			if (m_Status != ulong.MaxValue) {
				status = m_Status;
				return true;
			}
			status = 0;
			object data;
			// Selectors 0 and 1 build the value: the first result is ORed in unshifted and the
			// second is shifted left by 32, so replies 5 and 2 give 0x0000000200000005.
			for (byte i = 0; i < 2; ++i) {
				byte[] cmd = new byte[1];
				cmd[0] = i;
				if (m_CanPort.SendReadCan29Msg((short)m_CanNodeAddress, DestPortManual, SrcPortStatus, Can29ClassDevSpec, CmdGetState, (object)cmd, out data, m_CanProcID, 0) == false) {
					// A failed read leaves m_Status unset, so the next call retries.
					return false;
				}
				status |= ((MTBTool.ConvertCan29ULong((byte[])data, 1) << i*32));
			}
			m_Status = status;
			return true; // Return true if it works, otherwise false.
		}

		public ulong Status {
			get { return m_Status; }
		}

		public bool ReadMonitoringStatus(out int status) {
			if (m_MonitoringStatus != int.MinValue) {
				status = m_MonitoringStatus;
				return true;
			}
			status = 0;
			object data;
			byte[] cmd = new byte[1];
			if (this.SendReadMultipleCan29Msg((short)m_CanNodeAddress, DestPortManual,
												SrcPortMonitoringStatus, 
												Can29ClassDevSpec, 
												CmdGetIsMonitoring, (object)cmd, out data, m_CanProcID, 0) == false) {
				return false;
			}
			// Status becomes 1 if any reply's second byte equals MonitoringPort; otherwise it
			// stays 0.
			foreach(byte[] info in (object[])data) {
				if (info[1] == MonitoringPort) {
					status = 1;
					break;
				}
			}
			m_MonitoringStatus = status;
			return true; // Return true if it works, otherwise false.
		}
	}
}
