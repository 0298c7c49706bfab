using System;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Analog control of a CAN29 axis: takes the on/off state the axis reports.
	/// </summary>
	public class MTBCan29AxisAnalogControl : MTBAxisAnalogControl
	{
		public MTBCan29AxisAnalogControl(MTBCtrlContinual axis)
			: base(axis)
		{
		}

		/// <summary>
		/// An on/off report (class 7, sub-command 0x70) of the owner axis from its node.
		/// </summary>
		public void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			byte[] msg = message as byte[];
			if (msg == null || msg.Length < 2 || cmdClass != 7 || cmdSubNr != 0x70)
				return;
			if (msg[0] != m_OwnerAxis.CanID || sourceAddr != m_OwnerAxis.Device.CanNodeAddress)
				return;
			MTBOnOff onOff = (msg[1] != 0) ? MTBOnOff.On : MTBOnOff.Off;
			OnAxisAnalogControlOnOffChanged(onOff);
			m_OnOff = onOff;
		}
	}
}
