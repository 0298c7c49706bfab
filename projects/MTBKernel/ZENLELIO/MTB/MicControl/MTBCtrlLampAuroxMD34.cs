using System;
using System.Linq;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>A super-voltage halogen lamp</summary>
	public class MTBCtrlLampAuroxMD34 :  MTBCtrlLamp
	{
		/// <summary>ctor</summary>
		/// <param name="device">The parent device</param>
		public MTBCtrlLampAuroxMD34(MTBCtrlDevice device)
			: base(device)
		{
			// This lamp has no CAN29, remote, 3200K or on/off support.
			m_IsCan29 = false;
			m_HasRemote = false;
			m_Has3200K = false;
			m_HasOnOff=false;
		}

		/// <summary>handle position monitoring</summary>
		/// <param name="oldPosition">old position</param>
		/// <param name="newPosition">actual position</param>
		protected virtual void HandlePositionMonitoring(int oldPosition, int newPosition)
		{
            // A target settles as soon as newPosition equals it. Without a target, only a change
            // to a non-zero position is reported.
            if (m_TargetPosition != int.MinValue)
            {
                //check if new position is target position
                if (newPosition == m_TargetPosition)
                {
                    OnSettled(newPosition);
                    m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);

                    //the component was in busy mode
                    m_SettledEvent.Set();
                }
            }
            else
            {
                if ((newPosition != 0) && (oldPosition != newPosition))
                {
                    OnSettled(newPosition);
                }
            }
		}

		/// <summary>
		/// Monitoring goes back to primary priority before the settled position is published.
		/// SetPositionCmd raises it to additional while moving.
		/// </summary>
		protected virtual void OnSettled(int position)
		{
			ChangePositionMonitoring(MTBMonitoringPriorities.High);
			UpdateSettled(position);
        }

		/// <summary>Allows a subclass to mod the position from controlID into MTB-based Value and vice versa</summary>
		/// <param name="position">The controlID based position</param>
		/// <param name="toDevice">true if the value has to go to device</param>
		/// <returns></returns>
		protected virtual int ConvertPosition(int position, bool toDevice)
		{
			//position 0 is undefined.
			//On mtbsoftware->device interface undefined is used for unknown. This would be to complicated.
			if (m_TargetPosition == int.MinValue && position == 0)
				return m_Position;
			// Any other value, and 0 while a target is pending, passes unchanged in both
			// directions.
			return position;
		}

		/// <summary>Send a position command to the device</summary>
		/// <param name="position">position</param>
		/// <param name="mode">command type (absolute, relative, ...)</param>
		/// <param name="timeout">in millisecs. 0: infinite , -1: use default timeout</param>
		/// <returns>true if succeeded, false on timeout (only in synchronous mode)</returns>
		public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			if (!base.SetPositionCmd(position, mode, timeout))
				return false;

			// Out-of-range values are refused before the target or any other state is changed.
			if ((position < m_MinPositionADValue) || (position > m_MaxPositionADValue))
				return false;

            // The target is stored before conversion, so a commanded 0 is sent as 0 instead of the
            // cached position.
            m_TargetPosition = position;
            OnTargetPositionChanged(position);

			int data2 = ConvertPosition(position, true);

			// The set command byte is the CAN ID plus 0x20. The converted position is cast to a
			// single byte.
			if (!((MTBCtrlAuroxMD34Device)m_Device).SendAurox((byte)(m_CanID + 0x20), (byte)data2))
				return false;

			// This stays at additional priority until OnSettled restores primary.
			ChangePositionMonitoring(MTBMonitoringPriorities.Normal);

			// A false result here comes after the command was already sent.
			if (!DoSynchronous(mode, timeout))
				return false;

            return true;
		}

        /// <summary>Read the actual position from device</summary>
		/// <returns>On controlled component: actual position. Otherwise 0</returns>
		public override int ReadPosition()
		{
			if (m_Motorization == MTBMotorization.None)
				return m_Position;
            
            byte[] answer;
            // The read command byte is the CAN ID plus 0x11, and answer[1] holds the device
            // position. A failed read returns -1.
            if(!((MTBCtrlAuroxMD34Device)m_Device).SendReadAurox((byte)(m_CanID + 0x11), 0, out answer))
				return -1;
			return ConvertPosition(answer[1], false);
		}

		/// <summary>start monitoring</summary>
		public override bool StartMonitoring(string clientID)
		{
			if (!base.StartMonitoring(clientID))
				return false;

			DoPositionChangedMonitoring();		//Ensure the event for position changed will fired in callers thread

			return true;
		}

        /// <summary>
        /// lock
        /// </summary>
        /// <param name="clientID">The clientID</param>
        public override bool Lock(string clientID)
        {
            if (!base.Lock(clientID))
                return false;

            // Buttons are switched only when accessibility has a bit of 0x06 set.
            if ((((int)m_Accessibility) & 0x06) != 0)
            {
                //Users other than Users with service rights can not control analysis
                if (!((MTBCtrlAuroxMD34Device)m_Device).SetButtonsOnOff(MTBOnOff.Off))
                    return false;
            }
            return true;
        }

        /// <summary>unlock</summary>
        public override bool Unlock(string clientID)
        {
            if (!base.Unlock(clientID))
                return false;

            if ((((int)m_Accessibility) & 0x06) != 0)
            {
                //Users other than Users with service rights can not control analysis
                if (!((MTBCtrlAuroxMD34Device)m_Device).SetButtonsOnOff(MTBOnOff.On))
                    return false;
            }
            return true;
        }

		/// <summary>Read the actual position to recognize a change and inform clients about this. Locks or unlocks functions, if neccessary</summary>
		public override void DoPositionChangedMonitoring()
		{
			// Exceptions are swallowed so a failing read never propagates to the monitoring
			// caller.
			try
			{
				int newPosition = ReadPosition();
				if (newPosition == -1)
					return;
				// Captured before UpdatePosition overwrites m_Position, so the handler sees the
				// change.
				int oldPos = m_Position;

                UpdatePosition(newPosition);
				HandlePositionMonitoring(oldPos, newPosition);
			}
			catch (Exception)
			{
			}
		}

		public override void DoStatusByteMonitoring(int byteNr, int position, bool dummy1, bool dummy2)
		{
			try
			{
				// Only this component's status byte is handled. The two flag arguments are
				// ignored.
				if (byteNr == m_PositionStatusByte)
				{
					position = ConvertPosition(position, false);
					int oldPos = m_Position;

                    UpdatePosition(position);
					HandlePositionMonitoring(oldPos, position);
				}
			}
			catch (Exception)
			{
			}
		}
    }
}
