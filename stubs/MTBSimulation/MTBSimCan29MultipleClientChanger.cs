// Stand-in for the simulated firmware (assembly MTBSimulation): a stand-alone CAN29 changer that
// also answers the multiple-requester monitoring query (class 21) the 020 changers with
// MultipleClientMonitoring send (e.g. 031 Lyra, 043 DL450/WEGA): one answer part (0x05) per
// requester holding the monitoring set-up it sent (class 27: version 1 has the state at position
// 1, version 2 at position 4), then the end of the answer (0x09), an empty record. Likewise a
// stand-alone CAN29 servo or lamp (021) with UseMultipleClientMonitoring (008 ApoTome phase and
// servo, 016 lamps): its part holds the subscription (monitoring subscription command) it was sent.
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimCan29MultipleClientChanger : MTBSimCan29Changer
	{
		private byte[] m_Requester;

		public MTBSimCan29MultipleClientChanger(IMTBSimDevice device, string canId, string motorization, short maxPos)
			: base(device, canId, motorization, maxPos)
		{
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdClass == 27)
				m_Requester = data;
			if (cmdClass != 21)
			{
				base.Handle(node, host, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			if (m_Monitor != null && m_Requester != null)
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, host, node, 0x05, cmdNr, subNr, pid, m_Requester);
			Send(reply, node, host, (short)0x09, cmdNr, subNr, pid, m_CanID, (byte)0, (byte)0, (byte)0, (byte)DriveMonitoring.OFF);
		}
	}

	public class MTBSimCan29MultipleClientServo : MTBSimCan29Servo
	{
		private byte[] m_Requester;

		public MTBSimCan29MultipleClientServo(IMTBSimDevice device, string canId, string motorization, short minAD, short maxAD, short typADDeviation, short maxADDeviation)
			: base(device, canId, motorization, minAD, maxAD, typADDeviation, maxADDeviation)
		{
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdClass != 21)
			{
				if (subNr == (short)CZCOMServerLib.CAN29_CMD.CAN29_CMD_MONITORING_SUBSCRIPTION && data.Length > 1)
					m_Requester = data[1] == 0 ? null : data;
				base.Handle(node, host, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			if (m_Requester != null)
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, host, node, 0x05, cmdNr, subNr, pid, m_Requester);
			Send(reply, node, host, (short)0x09, cmdNr, subNr, pid, m_CanID, (byte)0, (byte)0, (byte)0, (byte)0);
		}
	}
}
