// Stand-in for the simulated coupling module (053, assembly MTBRTSimulation): a CAN29 node whose
// shutters keep the position set with class 0x19, command 0x52 (answered with the completion,
// class 9); the main shutter's (set with sub 1; the laser shutters use sub 2) shows in the shutter
// status: open is the control signal (bit 10) with the safety shutter open (bit 9), closed is the
// mechanical shutter closed (bit 8).
// Reads (class 0x18, answered with class 5): command 0x52 sub 1 the device status (ready),
// sub 2 the position; command 0x54 sub 0x1F the monitoring status (off), sub 2 the shutter status
// (0x01) or the port expander status (0x10). Values are sent most significant byte first.
using System.Collections;
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBRTSimKoppelmodul : MTBRTSimCan29Device
	{
		private Hashtable m_Positions = new Hashtable();
		private byte m_MainShutter = 1;

		public MTBRTSimKoppelmodul(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			byte[] bytes = data as byte[];
			byte[] answer = null;
			if (bytes == null || bytes.Length == 0)
			{
				base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			lock (m_Positions)
			{
				byte position = m_Positions.ContainsKey(bytes[0]) ? (byte)m_Positions[bytes[0]] : (byte)1;
				uint status = m_MainShutter == 2 ? 0x600u : 0x100u;
				if (cmdClass == 0x19 && cmdNr == 0x52 && bytes.Length > 1)
				{
					m_Positions[bytes[0]] = bytes[1];
					if (subNr == 1)
						m_MainShutter = bytes[1];
					answer = new byte[] { bytes[0], bytes[1] };
				}
				else if (cmdClass == 0x18 && cmdNr == 0x52 && subNr == 1)
					answer = new byte[] { bytes[0], 0, 1 };
				else if (cmdClass == 0x18 && cmdNr == 0x52 && subNr == 2)
					answer = new byte[] { bytes[0], position };
				else if (cmdClass == 0x18 && cmdNr == 0x54 && subNr == 0x1F)
					answer = new byte[] { bytes[0], 0 };
				else if (cmdClass == 0x18 && cmdNr == 0x54 && subNr == 2)
				{
					if (bytes[0] != 1)
						status = 0;
					answer = new byte[] { bytes[0], (byte)(status >> 24), (byte)(status >> 16), (byte)(status >> 8), (byte)status };
				}
			}
			if (answer == null)
				base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
			else
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, (short)(cmdClass == 0x19 ? 9 : 5), cmdNr, subNr, pid, answer);
		}
	}
}
