using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MTBCtrlCan29Component: a component that takes the CAN29 messages of its device's port.
	/// </summary>
	public class MTBCtrlCan29Component : MTBCtrlComponent
	{
		public MTBCtrlCan29Component(MTBCtrlDevice device) : base(device)
		{
		}

		/// <summary>
		/// This function analyses messages from CAN-Server; overwritten in the hw type specific driver.
		/// </summary>
		protected virtual void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr,
			short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
		}

		protected virtual void OnCanMessageReceived(CZCom_MessageType msgType, short destAddr, short sourceAddr,
			short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
		}

		protected virtual void OnCanMessageReceivedSync(CZCom_MessageType msgType, short destAddr, short sourceAddr,
			short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
		}
	}
}
