using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Used for ApoTome move unit (phase actuator) CAN-Bus-11 control units.
	/// Most of the implementation is done in the base class with CAN-Bus 2.0.
	/// </summary>
	public class MTBCtrlCan11ApoTomePhase : MTBCtrlCan11ApoTomeServo, IMTBApoTomePhase
	{
		private int m_PhaseWobbleSpeed;
		private int m_PhaseWobbleMinPos;
		private int m_PhaseWobbleMaxPos;

		public MTBCtrlCan11ApoTomePhase(MTBCtrlDevice device)
			: base(device)
		{
			// Status: Bit 0: Servo Error Bit 1: Ref state Bit 2: Position state Bit 3: Fast Fault Overheat Bit 4: Fault Overheat Bit 5:No Battery
			m_PositionStatusByte = 2;
			// Position state is taken from bit 2 of status byte 2, the Position state bit in the layout
			// above.
			m_PositionStatusBit = 2;

			// for phase wobble
			m_PhaseWobbleSpeed = 0;
			m_PhaseWobbleMinPos = 0;
			m_PhaseWobbleMaxPos = 0;

			// Domain-ID of control unit
			m_ServoID = "Y";
		}

		protected void OnMTBPhaseWobbleChangedEvent(int speed, int minPosition, int maxPosition)
		{
			// Subscribers are notified only when at least one of speed, min or max differs from
			// the stored values, so callers must update the members after this call, not before.
			if ((speed == m_PhaseWobbleSpeed) && (minPosition == m_PhaseWobbleMinPos) && (maxPosition == m_PhaseWobbleMaxPos))
				return;

			// Subscribers receive positions scaled through the first position scale, while the
			// members keep raw AD values.
			double min = m_PositionScales.GetByIndex(0).GetScaledValue(minPosition);
			double max = m_PositionScales.GetByIndex(0).GetScaledValue(maxPosition);

			// there are subscribers
			if (MTBPhaseWobbleChangedEvent != null)
			{
				// Each handler is fired separately so one failing subscriber does not stop the
				// others; a handler that throws while being queued is unsubscribed.
				foreach (MTBApoTomePhaseWobbleChangedHandler del in MTBPhaseWobbleChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName, del, new object[] { speed, min, max });
					}
					catch (Exception ex)
					{
						// remove the subscriber, which threw the exception
						MTBPhaseWobbleChangedEvent -= del;
						AsyncHelper.TraceEventException(ex, MTBPhaseWobbleChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// Retrieves the current phase wobble speed from hardware.
		/// </summary>
		/// <returns>Wobble speed.</returns>
		protected int ReadPhaseWobbleSpeed()
		{
			string info;
			// A failed read reports speed 0 rather than throwing; a reply that is not an integer
			// makes Int32.Parse throw.
			if (!m_Device.CanPort.SendReadCan11Msg((short)m_Device.CanNodeAddress, (short)16, "Cw1", out info, m_Device.CanProcID))
				return 0;

			int speed = Int32.Parse(info);
			return speed;
		}

		/// <summary>
		/// Retrieves the current phase wobble min and max positions from hardware.
		/// </summary>
		/// <param name="minPosition">min pahse wobble position</param>
		/// <param name="maxPosition">max pahse wobble position</param>
		protected void ReadPhaseWobblePositions(out int minPosition, out int maxPosition)
		{
			// -1 marks positions that could not be read; if the first read fails neither value is
			// updated, if only the second fails min is set but max stays -1.
			minPosition = -1;
			maxPosition = -1;
			string info;

			if (!m_Device.CanPort.SendReadCan11Msg((short)m_Device.CanNodeAddress, (short)16, "Cw2", out info, m_Device.CanProcID))
				return;

			// The hardware stores positions one below the API value; SetPhaseWobbleCmd writes
			// value - 1, so reading adds 1 back (hardware 99 becomes 100).
			minPosition = Int32.Parse(info) + 1;

			if (!m_Device.CanPort.SendReadCan11Msg((short)m_Device.CanNodeAddress, (short)16, "Cw3", out info, m_Device.CanProcID))
				return;

			maxPosition = Int32.Parse(info) + 1;
		}

		/// <summary>
		/// Write speed and minPos/maxPos values to hardware.
		/// </summary>
		/// <param name="speed">The speed.</param>
		/// <param name="minPosition">The minimum position.</param>
		/// <param name="maxPosition">The maximum position.</param>
		/// <returns><b>true</b> on success.</returns>
		/// <exception cref="MTBException">Thrown when the parameters are out of range.
		/// ExceptionCode = ApplicationException</exception>
		protected bool SetPhaseWobbleCmd(int speed, int minPosition, int maxPosition)
		{
			// Speed must lie in 0..10 and both positions inside the AD range with min not above
			// max; equal min and max is accepted.
			if ((speed < 0) || (speed > 10) || (minPosition < m_MinPositionADValue) || (minPosition > m_MaxPositionADValue)
				|| (maxPosition < m_MinPositionADValue) || (maxPosition > m_MaxPositionADValue) || (minPosition > maxPosition))
				throw new MTBException(MTBResource.Instance.GetResString("errCommand"), MTBExceptionCode.ERR_COMMAND_FAILED, new object[] { MTBResource.Instance.GetResString("apoTomeWobbleParameter") });

			// send cmd speed
			if (!m_Device.CanPort.SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN11,
											(short)m_Device.CanNodeAddress, (short)16, 0, 0, 0, m_Device.CanProcID, "CW1," + speed))
				return false;

			// send cmd minPos
			if (!m_Device.CanPort.SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN11,
											(short)m_Device.CanNodeAddress, (short)16, 0, 0, 0, m_Device.CanProcID, "CW2," + (minPosition - 1)))
				return false;

			// send cmd maxPos
			if (!m_Device.CanPort.SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN11,
											(short)m_Device.CanNodeAddress, (short)16, 0, 0, 0, m_Device.CanProcID, "CW3," + (maxPosition - 1)))
				return false;

			return true;
		}

		/// <summary>
		///	GetPhaseWobble - retrieves phase wobble speed, min Position and max position from hardware
		///	via L2, LL and CAN-Bus.
		///	Returned positions are in LL-Type Units.
		/// </summary>
		/// <param name="speed"></param>
		/// <param name="minPosition"></param>
		/// <param name="maxPosition"></param>
		public void GetPhaseWobble(out int speed, out double minPosition, out double maxPosition)
		{
			int cmdSpeed, cmdMinPos, cmdMaxPos;

			cmdSpeed = m_PhaseWobbleSpeed;
			// While monitoring is running the cached speed is used and not read from the bus,
			// while positions are always read fresh.
			if (!IsMonitoring)
				cmdSpeed = ReadPhaseWobbleSpeed();

			ReadPhaseWobblePositions(out cmdMinPos, out cmdMaxPos);

			// Fired before the members are overwritten so the change check compares against the
			// previous values.
			OnMTBPhaseWobbleChangedEvent(cmdSpeed, cmdMinPos, cmdMaxPos);

			// write member
			if (!IsMonitoring)
				m_PhaseWobbleSpeed = cmdSpeed;

			m_PhaseWobbleMinPos = cmdMinPos;
			m_PhaseWobbleMaxPos = cmdMaxPos;

			speed = m_PhaseWobbleSpeed;
			minPosition = m_PositionScales.GetByIndex(0).GetScaledValue(m_PhaseWobbleMinPos);
			maxPosition = m_PositionScales.GetByIndex(0).GetScaledValue(m_PhaseWobbleMaxPos);
		}

		/// <summary>	
		///	SetPhaseWobble sets the phase wobble speed, min Position and max position at hardware via
		///	L2, LL and CAN-Bus
		///	Locking control must be done in L2
		///	Passed positions are in LL-Type Units
		/// </summary>
		/// <param name="speed"></param>
		/// <param name="minPosition"></param>
		/// <param name="maxPosition"></param>
		/// <returns></returns>
		public bool SetPhaseWobble(int speed, double minPosition, double maxPosition)
		{
			// IsLocked?
			if (IsLocked)
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

			// transform back to ADValues
			int cmdMinPos = m_PositionScales.GetByIndex(0).GetADValue(minPosition);
			int cmdMaxPos = m_PositionScales.GetByIndex(0).GetADValue(maxPosition);

			// The event and the stored positions below are updated even when a write fails, so the
			// cache can hold values the hardware did not accept; an out-of-range argument throws
			// before any of this.
			bool ret = SetPhaseWobbleCmd(speed, cmdMinPos, cmdMaxPos);

			OnMTBPhaseWobbleChangedEvent(speed, cmdMinPos, cmdMaxPos);

			// Speed is not cached here; it is refreshed by GetPhaseWobble or DoStatusMonitoring.
			m_PhaseWobbleMinPos = cmdMinPos;
			m_PhaseWobbleMaxPos = cmdMaxPos;

			return ret;
		}

		/// <summary>
		///	SetPhaseWobble sets the phase wobble speed, min Position and max position at hardware via
		///	L2, LL and CAN-Bus
		///	Locking control must be done in L2
		///	Passed positions are in LL-Type Units
		/// </summary>
		/// <param name="clientID">string: ClientID for locking check, if empty no check is done</param>
		/// <param name="speed"></param>
		/// <param name="minPosition"></param>
		/// <param name="maxPosition"></param>
		/// <returns></returns>
		public bool SetPhaseWobble(string clientID, int speed, double minPosition, double maxPosition)
		{
			// IsLockedForOtherClient?
			if (IsLockedForOtherClient(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

			// transform back to ADValues
			int cmdMinPos = m_PositionScales.GetByIndex(0).GetADValue(minPosition);
			int cmdMaxPos = m_PositionScales.GetByIndex(0).GetADValue(maxPosition);

			// Same order as the unlocked overload: write, notify, then cache positions regardless
			// of the write result.
			bool ret = SetPhaseWobbleCmd(speed, cmdMinPos, cmdMaxPos);

			OnMTBPhaseWobbleChangedEvent(speed, cmdMinPos, cmdMaxPos);

			m_PhaseWobbleMinPos = cmdMinPos;
			m_PhaseWobbleMaxPos = cmdMaxPos;

			return ret;
		}

		/// <summary>
		/// Occurs when the phase wobble settings changed.
		/// </summary>
		public event MTBApoTomePhaseWobbleChangedHandler MTBPhaseWobbleChangedEvent;

		/// <summary>
		/// Called first time when the MTBStatusMonitoring gets started. Initializes monitoring for an enabled component.
		/// </summary>
		public override void DoStatusMonitoring()
		{
			try
			{
				//read speed
				int cmdSpeed = ReadPhaseWobbleSpeed();

				// Only speed is read here; positions are passed unchanged from the cache so a
				// change event fires only for a speed change.
				OnMTBPhaseWobbleChangedEvent(cmdSpeed, m_PhaseWobbleMinPos, m_PhaseWobbleMaxPos);

				// store actual values
				m_PhaseWobbleSpeed = cmdSpeed;

				// Any exception, including from the base monitoring start, is swallowed so
				// monitoring startup does not fail.
				base.DoStatusMonitoring();
			}
			catch
			{
			}
		}
	}
}
