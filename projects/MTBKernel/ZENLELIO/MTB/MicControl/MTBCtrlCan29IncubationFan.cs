using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MTBCtrlCan29IncubationFan: fan of a CAN29 incubation system, its speed the position.
	/// </summary>
	public class MTBCtrlCan29IncubationFan : MTBCtrlContinual
	{
		public MTBCtrlCan29IncubationFan(MTBCtrlDevice device) : base(device)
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

		protected virtual void OnCanMessageReceived(CZCom_MessageType msgType, short destAddr, short sourceAddr, 
										   short cmdClass, short cmdNr, short cmdSubNr, short PID, 
										   object message)
		{
			AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
		}

		protected virtual void OnCanMessageReceivedSync(CZCom_MessageType msgType, short destAddr, short sourceAddr, 
										   short cmdClass, short cmdNr, short cmdSubNr, short PID, 
										   object message)
		{
			AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
		}

		#endregion
	}
}
