// Stand-in for a servo of the simulated LSM CAN29 node (054 MTBRTCtrlStandAloneServoLSM: laser
// attenuator, pinhole diameter and axes; assembly MTBRTSimulation): the stand-alone servo of
// MTBSimulation whose monitoring is on from power-up, its positioning states going to the host
// that talks to the node, until the host subscribes (or unsubscribes) itself.
using ZENLELIO.MTB.Api;
using BelbeNia;
using CZCOMServerLib;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBRTSimCan29Servo : MTBSimCan29Servo
	{
		private bool m_Subscribed;

		public MTBRTSimCan29Servo(IMTBSimDevice device, string canId, string motorization, short minAD, short maxAD, short typADDeviation, short maxADDeviation)
			: base(device, canId, motorization, minAD, maxAD, typADDeviation, maxADDeviation)
		{
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (subNr == (short)CAN29_CMD.CAN29_CMD_MONITORING_SUBSCRIPTION && cmdClass == (short)CZCOM_CMDID.CZCAN_CMD_EXT)
				m_Subscribed = true;
			else if (!m_Subscribed)
				m_Monitor = reply;
			base.Handle(node, host, cmdClass, cmdNr, subNr, pid, data, reply);
		}
	}
}
