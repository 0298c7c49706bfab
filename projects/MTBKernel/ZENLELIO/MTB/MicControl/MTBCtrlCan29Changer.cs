using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MTBCtrlCan29Changer
	/// </summary>
	public class MTBCtrlCan29Changer : MTBCtrlChanger
	{
		public MTBCtrlCan29Changer(MTBCtrlDevice device) : base(device)
		{
		}

		#region Handling of incoming can messages

		/// <summary>
		/// This function analyses messages from CAN-Server. called by OnCanMessageReceivedSync()
		/// The function is overwritten in the derived hw type specific driver.
		/// </summary>
		protected virtual void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, 
			short cmdClass, short cmdNr, short cmdSubNr, short PID, 
			object message)
		{
		}
		
		/// <summary>
		/// This event handler is called by MTBConnectionCenter.
		/// The function is overwritten in the derived hw type specific driver.
		/// </summary>
		protected virtual void OnCanMessageReceived (CZCom_MessageType msgType, short destAddr, short sourceAddr, 
			short cmdClass, short cmdNr, short cmdSubNr, short PID, 
			object message)
		{
			// The asynchronous and message-loop paths share one analysis routine, so an override
			// of AnalyseMessage covers both.
			AnalyseMessage(msgType, destAddr, sourceAddr, 
				cmdClass, cmdNr, cmdSubNr, PID, 
				message);
		}

		/// <summary>
		/// This event handler is called by the Windows message loop.
		/// The function is overwritten in the derived hw type specific driver.
		/// </summary>
		protected virtual void OnCanMessageReceivedSync(CZCom_MessageType msgType, short destAddr, short sourceAddr, 
			short cmdClass, short cmdNr, short cmdSubNr, short PID, 
			object message)
		{
			AnalyseMessage(msgType, destAddr, sourceAddr, 
				cmdClass, cmdNr, cmdSubNr, PID, 
				message);
		}

		#endregion
	}
}
