using System;
using System.Linq;
using ZENLELIO.MTB.Api;
using System.Threading;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>A touch led changer</summary>
	public class MTBCtrlChangerAuroxSD62 : MTBCtrlChanger
	{
		protected int m_UndefinedPosition;				//Defines, which position is reached, if the device is at 0
        protected MTBCtrlChangerAuroxSD62 m_OnOffChanger;               //The onOffChanger for beeing checked while a movemode changer is positioned to reset position

		/// <summary>ctor</summary>
		/// <param name="device">The parent device</param>
		public MTBCtrlChangerAuroxSD62(MTBCtrlDevice device)
			: base(device)
		{
			m_IsCan29 = false;
		}

		/// <summary>handle position monitoring</summary>
		/// <param name="oldPosition">old position</param>
		/// <param name="newPosition">actual position</param>
		protected virtual void HandlePositionMonitoring(int oldPosition, int newPosition)
		{
            if (m_TargetPosition != int.MinValue)
			{
				//both conditions are checked, because a preset Touch-LED could switch off and on immediately. 
				//This difference is caught with oldpos==newpos. This occured on BXFM
				if ((newPosition == m_TargetPosition) && (oldPosition == newPosition))
				{
					OnSettled(newPosition);
					m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);

					//the component was in busy mode
					m_SettledEvent.Set();
				}
			}
			else
			{
				// Without a pending target, only a real change to a defined (non-zero) position
				// counts as settled.
				if ((newPosition != 0) && (oldPosition != newPosition))
				{
					OnSettled(newPosition);
				}
			}
		}

		/// <summary>
		/// Restores the primary monitoring priority that was raised during a move, then publishes
		/// the settled position.
		/// </summary>
		protected virtual void OnSettled(int position)
		{
			ChangePositionMonitoring(MTBMonitoringPriorities.High);
			UpdateSettled(position);
		}

		/// <summary>Allows a subclass to mod the position from Aurox into MTB-based Value and vice versa</summary>
		/// <param name="position">The Aurox based position</param>
		/// <param name="toDevice">true if the value has to go to device</param>
		/// <returns></returns>
		protected virtual int ConvertPosition(int position, bool toDevice)
		{
			//position 0 is undefined.
			//On mtbsoftware->device interface undefined is used for unknown. This would be to complicated.
			if (position == 0x7f) //This is the position, if the switch is in reset-position
				return m_Position;
			// 0 becomes the cached position only while no target is pending, so a commanded 0
			// still reaches the device.
			if (m_TargetPosition == int.MinValue && position == 0)
				return m_Position;
			return position;
		}

        private void CheckOnOff()
        {
            //Some changers need to be moved back to the closed position if the onOffChanger was set to OnOff, because otherwise, the new position never would be reached because the reset position can't be left.
            //This is done only, if the changer is positioned on OnOff, because we otherwise would be set in busy state, if both changers are positioned on reset (both are one CAN-message...).
            if ((m_OnOffChanger != null) && (m_OnOffChanger.Position == 2))
                m_OnOffChanger.SetPositionCmd(1, MTBCmdSetModes.Wait, -1);
        }

        public override void Init()
        {
            base.Init();
            // The on/off changer gets no reference to itself, so CheckOnOff never moves it from
            // its own SetPositionCmd.
            if (m_ID != "MTBAuroxSD62OnOffChanger")
                m_OnOffChanger = (MTBCtrlChangerAuroxSD62)this.Device.Root.GetComponentFullConfig("MTBAuroxSD62OnOffChanger");
        }

		/// <summary>Send a position command to the device</summary>
		/// <param name="position">position</param>
		/// <param name="mode">command type (absolute, relative, ...)</param>
		/// <param name="timeout">in millisecs. 0: infinite , -1: use default timeout</param>
		/// <returns>true if succeeded, false on timeout (only in synchronous mode)</returns>
		protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			if (!base.SetPositionCmd(position, mode, timeout))
				return false;

			#region Calculate the target position

			// While monitoring, the cached position avoids a bus read. Otherwise the value is
			// read, which gives -1 on failure.
			int actpos;
			if (IsMonitoring)
				actpos = m_Position;
			else
				actpos = ReadPosition();

            // This runs before the target checks, so the on/off changer may be moved even if this
            // command is then refused.
            CheckOnOff();

			int target = position;
			if ((((int)mode) & (int)MTBCmdSetModes.mtbAdd) != 0)
			{
                // Relative moves add to a pending target if there is one, otherwise to the current
                // position.
                if (m_TargetPosition != int.MinValue)
					target = m_TargetPosition + position;
				else
					target = actpos + position;
				// Wraps into 1..m_MaxPosition. With max 4: from 3, +2 gives 5 % 4 = 1. From 1, -1
				// gives 0, then 4.
				target %= m_MaxPosition;
				if (target <= 0)
					target += m_MaxPosition;
			}

			//prevent wrong position
			if ((target <= 0) || (target > m_MaxPosition))
				return false;
			#endregion

            //prevent set same position
            if (target == actpos)
                return false;

            // The target is set before ConvertPosition, so a 0 is not replaced by the cached
            // position.
            m_TargetPosition = target;
            OnTargetPositionChanged((short)target);

			int data2 = ConvertPosition(target, true);

			// The set command byte is the CAN ID plus 0x20, and the converted position is sent as
			// one byte.
			if (!((MTBCtrlAuroxSD62Device)m_Device).SendAurox((byte)(m_CanID + 0x20), (byte)data2))
				return false;

			// Monitoring stays at additional priority until OnSettled restores primary.
			ChangePositionMonitoring(MTBMonitoringPriorities.Normal);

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
            if(!((MTBCtrlAuroxSD62Device)m_Device).SendReadAurox((byte)(m_CanID + 0x11), 0, out answer))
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

            // Front buttons are switched only when accessibility has a bit of 0x06 set. Devices
            // without button control just return true.
            if ((((int)m_Accessibility) & 0x06) != 0)
            {
                //Users other than Users with service rights can not control analysis
                if (!((MTBCtrlAuroxSD62Device)m_Device).SetButtonsOnOff(MTBOnOff.Off))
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
                if (!((MTBCtrlAuroxSD62Device)m_Device).SetButtonsOnOff(MTBOnOff.On))
                    return false;
            }
            return true;
        }

		/// <summary>Read the actual position to recognize a change and inform clients about this. Locks or unlocks functions, if neccessary</summary>
		public override void DoPositionChangedMonitoring()
		{
			// Exceptions are swallowed so the monitoring caller keeps running.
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
				// Status bytes of other components are ignored. Device values go through
				// ConvertPosition before updating.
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
