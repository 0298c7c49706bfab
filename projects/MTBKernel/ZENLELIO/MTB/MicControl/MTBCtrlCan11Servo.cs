using log4net;
using System;
using System.Reflection;
using System.Timers;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Servo for CAN protocol below version 2.9.
	/// </summary>
	public class MTBCtrlCan11Servo : MTBCtrlServo
	{
		#region - implementation -

		/// <summary>
		/// Logging instance.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Indicates a move command started (like focus move)
		/// </summary>
		protected bool m_MoveStarted;

		/// <summary>
		/// Forces a velocity command in motions to ending limits.
		/// </summary>
		protected bool m_VelocityMoveForced;

		/// <summary>
		/// Saves the timer instance while wait for stop.
		/// </summary>
		private Timer m_SettledTimer = null;

		/// <summary>
		/// Status bit position for the sub bus position changed bit.
		/// </summary>
		protected short m_SubBusPositionStatusBit;

		#endregion - implementation -

		#region - ctor's -

		/// <summary>
		/// Constructor of Can11Servo. 
		/// </summary>
		/// <param name="device">Device instance of MTBCtrlDevice type.</param>
		public MTBCtrlCan11Servo(MTBCtrlDevice device) : base (device)
		{
			m_IsCan29 = false;
			m_MoveStarted = false;
			m_VelocityMoveForced = true; // always use velocity as long as motor has not stopped
			// Stays -1 until set. Sub-bus handling runs only when the reported bit number equals
			// this value.
			m_SubBusPositionStatusBit = -1;
		}

		#endregion - ctor's -

		#region - MTBCtrl.Continual -

		/// <summary>
		/// Set absolute position with specified mode and timeout.
		/// </summary>
		/// <param name="position">Position to go.</param>
		/// <param name="mode">Set function option.</param>
		/// <param name="timeout">Maximum time for the command to finish.</param>
		/// <returns>State of operation.</returns>
		public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			// The base can reject the command before the range check runs.
			if (!base.SetPositionCmd(position, mode, timeout))
				return false;

			if ((position < m_MinPositionADValue) || (position > m_MaxPositionADValue))
				return false;

			if (IsMonitoring)
			{
				if (position == m_Position)
					return false; // component has reached position already
			}
			else if (position == this.ReadPosition())
				return false; // component has reached position already

			// The target is set before sending so that monitoring can detect arrival.
			m_TargetPosition = position;
			OnTargetPositionChanged(position);

			// For example, CAN ID 5 and position 1200 give "CS5,1200".
			string cmd = "CS" + m_CanID + "," + position;
			if (!this.SendMessage(0, 0, 0, cmd))
				return false;

			// Raised to settle-delay priority while moving. OnSettledTimer lowers it to
			// posChgSettled.
			ChangePositionMonitoring(MTBMonitoringPriorities.High);

			if (!DoSynchronous(mode, timeout))
				return false;

			return true;
		}

		#endregion - MTBCtrl.Continual -

		#region - MTBCtrl.IMTBCtrlComponent2 -

		/// <summary>
		/// Initialize from xml.
		/// </summary>
		/// <param name="node">XML node of component.</param>
		/// <param name="toCompare">Component identifier to compare from previous settings if available.</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if (log.IsDebugEnabled)
				log.Debug("InitFromXML");

			base.InitFromXML(node, toCompare);

			// toCompare not used, because can bus address is handled with DeviceDefinition.XML
			try
			{
				base.InitSimulationComponent(node, (object)m_Device.SimulationDevice, CanID.ToString(), ((int)Motorization).ToString(), (short)(m_MinPositionADValue), (short)(m_MaxPositionADValue));
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
							unchecked((MTBExceptionCode)0x80041003), ex, "Can11Servo \"" + Name + "\"");
			}
		}

		/// <summary>
		/// Initializes the servo from hardware.
		/// </summary>
		/// <returns>If communication failed false will be returned otherwise true.
		/// If returns false, the object must not be used, destroy it directly.</returns>
		/// <remarks>Can be called by monitoring thread.</remarks>
		public override bool InitFromHardware()
		{
			if (!base.InitFromHardware())
				return false;

			// "Cs<id>,0" reads the motorization code from hardware.
			object obj = string.Empty;
			string tmp = "Cs" + m_CanID + ",0";
			bool ret = false;
			try
			{
				ret = this.SendReadMessage(0, 0, 0, tmp, out obj);
			}
			catch (Exception)
			{
				// overwritten class can throw notimplemented exception
				ret = false;
			}

			if (ret)
			{
				int hw = int.Parse((string)obj);

				// A mismatch flags the configuration as changed and returns false, so the object
				// must be discarded.
				if (hw != (int)this.Motorization)
				{
					ConfigurationHasChanged = true;
					TraceConfigChanged("Motorization", hw.ToString(), m_Motorization.ToString());
					return false;
				}
			}
			else
			{
				// No reply is treated like a mismatch.
				ConfigurationHasChanged = true;
				TraceConfigChanged("Communication error", "", "");
				return false;
			}

			return true;
		}

		#endregion - MTBCtrl.IMTBCtrlComponent2 -

		#region - MTBCtrl.IMTBCtrlComponent3 -

		/// <summary>
		/// Starts the monitoring.
		/// </summary>
		/// <param name="clientID">The client identifier.</param>
		/// <returns>Returns false is monitoring already running.</returns>
		public override bool StartMonitoring(string clientID)
		{
			if (!base.StartMonitoring(clientID))
				return false;

			// Polls once at start so position and limit state are current before the first status
			// change.
			DoPositionChangedMonitoring();

			return true;
		}

		/// <summary>
		/// Reads the current position of the servo from hardware
		/// and raises limit events if a limit is reached or left.
		/// </summary>
		/// <returns>Returns position of component or -1 on excption.</returns>
		public override int ReadPosition()
		{
			int pos = 0;

			// A non-motorized servo has no readable position. The cached value is returned and no
			// limit events are raised.
			if (m_Motorization == MTBMotorization.None)
				return m_Position;

			object obj;
			string param = "Cs" + m_CanID + ",1";
			if (!SendReadMessage(0, 0, 0, param, out obj))
				return -1;
			pos = int.Parse((string)obj);

			// Max is checked first, so if both limits lie within the deviation, max wins. Events
			// fire only on transitions, and leaving a limit reports the limit that was left.
			if (MTBTool.IsInRange(pos, m_MaxPositionADValue, m_MaxADDeviation))
			{
				if (m_IsOnLimit != MTBLimits.Upper)
					OnHWLimitReached(true, MTBLimits.Upper);
				m_IsOnLimit = MTBLimits.Upper;
			}
			else if (MTBTool.IsInRange(pos, m_MinPositionADValue, m_MaxADDeviation))
			{
				if (m_IsOnLimit != MTBLimits.Lower)
					OnHWLimitReached(true, MTBLimits.Lower);
				m_IsOnLimit = MTBLimits.Lower;
			}
			else
			{
				if (m_IsOnLimit != MTBLimits.None)
					OnHWLimitReached(false, m_IsOnLimit);
				m_IsOnLimit = MTBLimits.None;
			}

			return pos;
		}

		#endregion - MTBCtrl.IMTBCtrlComponent3 -

		#region - MTBCtrl.Move -

		/// <summary>
		/// Moves the servo to its minimum or maximum position, determined by the sign of speed.
		/// To stop the drive use StopCmd.
		/// </summary>
		/// <param name="speed">Signed value specifying the speed.</param>
		/// <returns>True if movement started otherwise false.</returns>
		public override bool MoveCmd(int speed)
		{
			if (!base.MoveCmd(speed))
				return false;

			// The sign picks the end limit, and zero picks max. A limit target with
			// m_VelocityMoveForced set makes monitoring skip target settling.
			m_TargetPosition = (speed >= 0 ? m_MaxPositionADValue : m_MinPositionADValue);
			m_Speed = speed;

			string tmp = "CG" + m_CanID + "," + speed;

			if (!SendMessage(0, 0, 0, tmp))
				return false;

			// Speed 0 stops the drive, so the flags are set only for real movement.
			if (speed != 0)
			{
				m_MoveStarted = true;
				m_VelocityMoveForced = true; // always use velocity as long as motor has not stopped
				m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
			}

			return true;
		}

		/// <summary>
		/// Stops the servo from moving.
		/// </summary>
		/// <returns>True if success.</returns>
		public override bool StopCmd()
		{
			// m_MoveStarted is cleared even if the stop command failed. MoveCmd(0) leaves the
			// target at the max limit.
			bool ret = MoveCmd(0);
			m_MoveStarted = false;

			return ret;
		}

		/// <summary>
		/// Called if the position change was detected.
		/// Event is raised to listnerers.
		/// </summary>
		/// <param name="state">True if reached otherwise false.</param>
		/// <param name="limit">Specify wich limit is reached wenn state is true.</param>
		/// <remarks>The method MUST call the method IMTBCtrlCalled.OnPositionChanged().</remarks>
		public override void OnHWLimitReached(bool state, MTBLimits limit)
		{
			base.OnHWLimitReached(state, limit);
			if (state)
				m_MoveStarted = false; // overwrite, has no meaning to set position in case of limit reached (besides manual adjustment)
		}

		#endregion - MTBCtrl.Move -

		#region - local methods -

		/// <summary>
		/// Read the sub buf position status byte for multiposition sources.
		/// </summary>
		/// <returns>On success the status byte, otherwise -1.</returns>
		public int ReadSubBusPositionStatusByte()
		{
			object obj;

			// CAN IDs below 32 read node 8, all others node 9. ID 12 gives "Cc8,2" and ID 40 gives
			// "Cc9,2".
			string param = "Cc" + (m_CanID < 32 ? 8 : 9) + ",2";

			if (!SendReadMessage(0, 0, 0, param, out obj))
				return -1;

			// The reply is hex.
			return int.Parse((string)obj, System.Globalization.NumberStyles.AllowHexSpecifier);
		}

		/// <summary>
		/// Reads the current position of the drive and updates the internal member.
		/// If the position differs from current target position, a monitoring is emitted.
		/// Supports velocity during continual mode.
		/// </summary>
		public override void DoPositionChangedMonitoring()
		{
			// Any exception ends this poll silently.
			try
			{
				int position = this.ReadPosition();
				if (position == -1)
					return;
				// The previous position is kept to detect movement since the last poll.
				int actual = m_Position;
				UpdatePosition(position);

				// supports velocity during continual mode
				if ((m_TargetPosition != int.MinValue) &&
					(!m_VelocityMoveForced || (m_TargetPosition != m_MinPositionADValue && m_TargetPosition != m_MaxPositionADValue)))
				{
					// Reached with a fixed target, or with a limit target once velocity forcing
					// has been cleared.
					if (MTBTool.IsInRange(position, m_TargetPosition, m_MaxADDeviation))
					{
						m_VelocityMoveForced = false; // prevents setting to PosChgSettled again (because there have be a position change after velocity move, there will be no position change after settling)

						// A wait time of zero settles at once on this thread. Otherwise each
						// further movement restarts the timer.
						if (m_SettleWaitTime > 0)
						{
							if (m_SettledTimer == null)
							{
								m_SettledTimer = new Timer(m_SettleWaitTime);
								m_SettledTimer.AutoReset = false;
								m_SettledTimer.Enabled = true;
								m_SettledTimer.Elapsed += new ElapsedEventHandler(OnSettledTimer);
							}
							else if (actual != position)
								m_SettledTimer.Interval = m_SettleWaitTime; // restart timer
						}
						else
							OnSettledTimer(this, null); // handle as timer elapsed
					}
					else
					{
						// there is no status change anymore. motor is out of target position (may the target position was to near to the current position)
						if (m_SettledTimer != null)
						{
							// Leaving tolerance cancels a pending settle, so none is reported for
							// this target.
							m_SettledTimer.Enabled = false;
							m_SettledTimer = null;
						}
					}
				}
				else if (!m_MoveStarted && MTBTool.IsOutRange(position, actual, m_MaxADDeviation))
				{
					m_VelocityMoveForced = false; // prevents setting to PosChgSettled again (because there have be a position change after velocity move, there will be no position change after settling)

					// out of range detection only if drive has not been started by speed
					if (m_SettleWaitTime <= 0)
						OnSettledTimer(this, null); // handle as timer elapsed
					else if (m_SettledTimer == null)
					{
						// The timer is created once, and continued movement keeps restarting it
						// while it runs.
						m_SettledTimer = new Timer(m_SettleWaitTime);
						m_SettledTimer.AutoReset = false;
						m_SettledTimer.Enabled = true;
						m_SettledTimer.Elapsed += new ElapsedEventHandler(OnSettledTimer);
					}
					if (m_SettledTimer != null && m_SettledTimer.Enabled)
						m_SettledTimer.Interval = m_SettleWaitTime; // restart timer
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Function is called when settling timer is elapsed (only if new position is settled)
		/// </summary>
		/// <param name="source">The source of event</param>
		/// <param name="e">EventArgs</param>
		private void OnSettledTimer(object source, ElapsedEventArgs e)
		{
			// is true if a velocity command has been polled after actual velocity move has finished
			if (m_VelocityMoveForced)
				return;

			// if drive has fixed target position lower the monitoring level
			ChangePositionMonitoring(MTBMonitoringPriorities.Normal);

			// raise event, with current position
			UpdateSettled(m_Position);

			// The timer is discarded so the next move creates a new one. On a direct call, no
			// timer exists.
			if (m_SettledTimer != null)
			{
				m_SettledTimer.Enabled = false;
				m_SettledTimer = null;
			}

			// Waiters are released after settled has been reported.
			m_SettledEvent.Set();
		}

		/// <summary>
		/// Generic DoStatusByteMonitoring implementation for specific bit nr of rotary encoder
		/// </summary>
		public override void DoStatusByteMonitoring(int byteNr, int bitNr, bool isSet, bool wasSet)
		{
			// Only bits that are newly set in the position status byte trigger monitoring. wasSet
			// is not used.
			if (byteNr == m_PositionStatusByte && isSet)
			{
				// position occured?
				if (bitNr == m_PositionStatusBit)
					DoPositionChangedMonitoring();
				else if (bitNr == m_SubBusPositionStatusBit)
					DoSubBusPositionChangedMonitoring();
			}
		}

		/// <summary>
		/// Reads the sub bus status byte and monitors the position if the sub bus position bit is set.
		/// </summary>
		public void DoSubBusPositionChangedMonitoring()
		{
			// A negative value means the read failed.
			int subBusStatus = ReadSubBusPositionStatusByte();
			if (subBusStatus < 0)
				return;

			int subBusStatusBit;
			// Bits 32 and above map onto the same 32-bit value. Bit 35 gives mask 8, and bit 5
			// gives mask 32.
			if (m_SubBusPositionStatusBit <= 31)
				subBusStatusBit = 1 << m_SubBusPositionStatusBit;
			else
				subBusStatusBit = 1 << (m_SubBusPositionStatusBit - 32);

			if ((subBusStatus & subBusStatusBit) != 0)
				DoPositionChangedMonitoring();
		}

		#endregion - local methods -
	}
}
