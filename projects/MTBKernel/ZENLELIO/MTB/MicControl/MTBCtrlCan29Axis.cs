using System;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MTBCtrlCan29Axis
	/// </summary>
	public class MTBCtrlCan29Axis : MTBCtrlAxis
	{
		public MTBCtrlCan29Axis(MTBCtrlDevice device) : base(device)
		{
		}

		/// <summary>
		/// Defines return value type of a method.
		/// </summary>
		public enum UseOffsetReturn
		{
			/// <summary>
			/// Device Layer Values
			/// </summary>
			DeviceValue = 0,
			/// <summary>
			/// Microscope User Values
			/// </summary>
			UserValue = 1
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
		protected virtual void OnCanMessageReceived(CZCom_MessageType msgType, short destAddr, short sourceAddr, 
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

		/// <summary>
		/// Calculate the move mode from the MTBCmdSetModes argument for CAN29.
		/// </summary>
		protected virtual byte GetPositionMoveMode(MTBCmdSetModes mode)
		{
			// Only one wait mode is taken, in the priority order WaitUntilReady, then
			// ExecuteAsync, then WaitUntilCompleted. If none of them is set the base mode is 0.
			// BreakOnNewPosition and CancelOnError are OR-ed on top of whichever wait mode was
			// chosen.
			byte moveMode = 0;
			// Look for the first up to 2 bits and combine them with CAN29 move mode bits.
			if(((mode) & MTBCmdSetModes.Wait) == MTBCmdSetModes.Wait)
			{
				moveMode= (byte)CanPositionMoveMode.WaitWithReturn;
			}
			else if(((mode) & MTBCmdSetModes.Async) == MTBCmdSetModes.Async)
			{
				moveMode= (byte)CanPositionMoveMode.ReturnNoWait;
			}
			else if(((mode) & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
			{
				moveMode= (byte)CanPositionMoveMode.WaitNoReturn;
			}
			if (((mode) & MTBCmdSetModes.BreakOnNewPosition) == MTBCmdSetModes.BreakOnNewPosition)
			{
				moveMode |= (byte)CanPositionMoveMode.BreakOnNewTarget;
			}
			if (((mode) & MTBCmdSetModes.CancelOnError) == MTBCmdSetModes.CancelOnError)
			{
				moveMode |= (byte)CanPositionMoveMode.CancelOnError;
			}
			return moveMode;
		}

		/// <summary>
		/// Returns the value from the MTB Api or the Device Layer based on the use offset state.
		/// This base class's implementation is empty and return the passed original value.
		/// <param name="originalValue">Value in the MTB API or Device Layer</param>
		/// <param name="returnType">Return the converted value</param>
		// </summary>
		// <returns>Return the converted value depending on the parameter returnType</returns>
		public virtual Int32 UseOffset(Int32 originalValue, UseOffsetReturn returnType)
		{
			// Empty base class implementation
			return originalValue;
		}

	}
}
