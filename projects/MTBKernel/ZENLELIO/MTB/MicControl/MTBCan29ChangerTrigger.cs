using System;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Trigger of a stand-alone CAN29 changer (additional function module).
	/// Reports the trigger mode the module sends on the changer's command number.
	/// </summary>
	public class MTBCan29ChangerTrigger : MTBChangerTrigger
	{
		private short m_CmdNr;

		public MTBCan29ChangerTrigger(MTBCtrlChanger changer, short cmdNr)
			: base(changer)
		{
			m_CmdNr = cmdNr;
		}

		public void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			byte[] msg = message as byte[];
			if (msg == null || msg.Length < 2 || cmdNr != m_CmdNr || cmdClass != (short)CmdClass.MiscC)
				return;
			// TRIGGER_MODE report, sub-command 0x60 as for the axis trigger
			if (cmdSubNr == 0x60 && msg[0] == m_OwnerChanger.CanID)
			{
				OnTriggerModeChanged((MTBTriggerMode)msg[1]);
				m_TriggerMode = (MTBTriggerMode)msg[1];
			}
		}
	}
}
