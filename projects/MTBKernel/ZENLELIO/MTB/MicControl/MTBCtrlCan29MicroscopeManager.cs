using ZENLELIO.MTB.ClientLayer;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MicroscopeManagerCtrl
	/// </summary>
	public class MTBCtrlCan29MicroscopeManager : MTBCtrlMicroscopeManager
	{
		public MTBCtrlCan29MicroscopeManager(MTBCtrlDevice device) : base(device)
		{
		}

		#region Handling of incoming can messages

		/// <summary>
		/// This function analyses messages from CAN-Server. called by OnCanMessageReceivedSync()
		/// The function is overwritten in the derived hw type specific driver.
		/// </summary>
		protected virtual void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, 
			short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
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
			// Both receive paths, the one from MTBConnectionCenter and the one from the message
			// loop, funnel into the same AnalyseMessage.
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
