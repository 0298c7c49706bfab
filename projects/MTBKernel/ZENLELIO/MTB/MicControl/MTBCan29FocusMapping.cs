using System;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Focus mapping of a CAN29 focus: follows the mapping state the controller reports under
	/// its command number.
	/// </summary>
	public class MTBCan29FocusMapping : MTBFocusMapping
	{
		/// <summary>
		/// Command number of the mapping messages.
		/// </summary>
		private short m_CmdNr;

		public MTBCan29FocusMapping(MTBCtrlContinual focus, MTBCtrlAxis xAxis, MTBCtrlAxis yAxis, short cmdNr)
			: base(focus, xAxis, yAxis)
		{
			m_CmdNr = cmdNr;
		}

		/// <summary>
		/// An event (class 0x05) under the mapping command number carries the mapping on/off state
		/// in its first byte.
		/// </summary>
		public void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			byte[] msg = message as byte[];
			if (cmdClass != 0x05 || cmdNr != m_CmdNr || msg == null || msg.Length == 0)
				return;
			MTBOnOff onOff = msg[0] != 0 ? MTBOnOff.On : MTBOnOff.Off;
			OnMappingOnOffChanged(onOff);
			m_OnOff = onOff;
		}
	}
}
