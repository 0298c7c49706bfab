/*
 * Drives a lamp over CAN29 and adds hardware-limit tracking to position updates. Messages from
 * both receive paths go to an empty decoder.
 */
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// CAN29 implementation of the MTB component Lamp. It implements the interface
	/// <see cref="IMTBCtrlLamp"/>.
	/// </summary>
	public class MTBCtrlCan29Lamp : MTBCtrlLamp
	{
		public MTBCtrlCan29Lamp(MTBCtrlDevice device) : base(device)
		{
		}

		#region Internal functions

		protected virtual void AnalyseMessage(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
        }

        protected virtual void OnCanMessageReceived(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
        }

        protected virtual void OnCanMessageReceivedSync(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
        }
		#endregion

        /// <summary>
        /// After the base update, the upper limit is checked first, then the lower, each within
        /// m_MaxADDeviation as MTBTool.IsInRange judges it; if both match, upper wins.
        /// OnHWLimitReached(true, ...) fires only on entering a limit, not on every update while at
        /// it.
        /// </summary>
        public override void UpdatePosition(int position)
        {
            base.UpdatePosition(position);

            if (MTBTool.IsInRange(position, m_MaxPositionADValue, m_MaxADDeviation))
            {
                if (m_IsOnLimit != MTBLimits.Upper)
                {
                    this.OnHWLimitReached(true, MTBLimits.Upper);
                }
                m_IsOnLimit = MTBLimits.Upper;
                return;
            }
            if (MTBTool.IsInRange(position, m_MinPositionADValue, m_MaxADDeviation))
            {
                if (m_IsOnLimit != MTBLimits.Lower)
                {
                    this.OnHWLimitReached(true, MTBLimits.Lower);
                }
                m_IsOnLimit = MTBLimits.Lower;
                return;
            }
            
            // Leaving a limit reports false with the limit that was left. For example, moving off
            // Upper raises OnHWLimitReached(false, Upper) once.
            if (m_IsOnLimit != MTBLimits.None)
            {
                this.OnHWLimitReached(false, m_IsOnLimit);
            }
            m_IsOnLimit = MTBLimits.None;
        }
	}
}
