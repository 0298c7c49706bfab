// Stand-in for the simulated firmware (assembly MTBSimulation): a stand-alone CAN29 changer that
// also answers the multiple-requester monitoring query (class 21) the 020 changers with
// MultipleClientMonitoring send (e.g. 031 Lyra): one answer part (0x05) with its monitoring
// state, then the end of the answer (0x09).
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimCan29MultipleClientChanger : MTBSimCan29Changer
	{
		public MTBSimCan29MultipleClientChanger(IMTBSimDevice device, string canId, string motorization, short maxPos)
			: base(device, canId, motorization, maxPos)
		{
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdClass != 21)
			{
				base.Handle(node, host, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			Send(reply, node, host, (short)0x05, cmdNr, subNr, pid, m_CanID, (byte)(m_Monitor != null ? DriveMonitoring.ON : DriveMonitoring.OFF));
			Send(reply, node, host, (short)0x09, cmdNr, subNr, pid, m_CanID, (byte)0);
		}
	}
}
