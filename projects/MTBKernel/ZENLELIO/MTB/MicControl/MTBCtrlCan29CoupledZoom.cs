/*
 * Drives a coupled zoom over CAN29 with only the base class's behaviour, and routes CAN messages
 * from both the asynchronous and the synchronous receive path into one decoder that does nothing.
 */
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// CAN29 implementation of the MTB component CoupledZoom. It implements the interface
	/// <see cref="IMTBCtrlCoupledZoom"/>.
	/// </summary>
	public class MTBCtrlCan29CoupledZoom : MTBCtrlCoupledZoom
	{
		public MTBCtrlCan29CoupledZoom(MTBCtrlDevice device) : base(device)
		{
		}

		#region Internal functions

		/// <summary>
		/// This decoder is empty, so no received message changes this component's state unless a
		/// subclass overrides it.
		/// </summary>
		protected virtual void AnalyseMessage(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
        }

        /// <summary>
        /// Both receive paths call the same decoder.
        /// </summary>
        protected virtual void OnCanMessageReceived(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
        }

        protected virtual void OnCanMessageReceivedSync(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
        }
		#endregion

	}
}
