using System;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MTBCtrlCan29Servo
	/// </summary>
	public class MTBCtrlCan29Servo : MTBCtrlServo
	{
		public MTBCtrlCan29Servo(MTBCtrlDevice device) : base(device)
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

		///<summary>
		/// Sets the 'IsOnLimit' property by checking whether the current position
		/// lies close to a limit or not. The client is informed via event about changes.
		///</summary>
		// overwrite base class method
		public override void UpdatePosition(Int32 position)
		{
			// The upper limit is checked first, so a position within range of both limits is
			// reported as upper. The limit event fires only when the limit state changes.
			base.UpdatePosition(position);
			if (MTBTool.IsInRange(position, m_MaxPositionADValue, m_MaxADDeviation))
			{
				if (m_IsOnLimit != MTBLimits.Upper)
				{
					OnHWLimitReached(true, MTBLimits.Upper);
				}
				m_IsOnLimit = MTBLimits.Upper;
			}
			else if (MTBTool.IsInRange(position, m_MinPositionADValue, m_MaxADDeviation))
			{
				if (m_IsOnLimit != MTBLimits.Lower)
				{
					OnHWLimitReached(true, MTBLimits.Lower);
				}
				m_IsOnLimit = MTBLimits.Lower;
			}
			else
			{
				// On leaving a limit, the event reports the limit that was left, with the reached
				// flag set to false. The old m_IsOnLimit value is passed before it is overwritten.
				if (m_IsOnLimit != MTBLimits.None)
				{
					OnHWLimitReached(false, m_IsOnLimit);
				}
				m_IsOnLimit = MTBLimits.None;
			}
		}

	}
}
