using log4net;
using System;
using System.Reflection;
using System.Timers;
using System.Xml;
using ZENLELIO.MTB.Api;
using Timer = System.Timers.Timer;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Fluorescence lamp for CAN protocol below version 2.9.
	/// </summary>
	public class MTBCtrlCan11FluorescenceLamp : MTBCtrlFluorescenceLamp
	{
		#region - implementation -

		/// <summary>
		/// Logging instance.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Saves the timer instance while wait for stop.
		/// </summary>
		private Timer m_SettledTimer = null;

		#endregion - implementation -

		#region - ctor's -

		/// <summary>
		/// Constructor of Can11FluorescenceLamp. 
		/// </summary>
		/// <param name="device">Device instance of MTBCtrlDevice type.</param>
		public MTBCtrlCan11FluorescenceLamp(MTBCtrlDevice device)
			: base (device)
		{
			// Marks this component as not using protocol version 2.9, which matches the command
			// strings used below.
			m_IsCan29 = false;
		}

		#endregion - ctor's -

		#region - hardware access methods -

		/// <summary>
		/// Reads the warming up state of the lamp from hardware while it is warming up
		/// and monitoring is not running. The state is raised as an event to the listeners
		/// and stored in a class member.
		/// </summary>
		/// <returns>true if object is in warming up state otherwise false.</returns>
		private bool UpdateIsWarmingUp()
		{
			// Hardware is polled only while monitoring is off, because DoStatusMonitoring keeps
			// m_IsWarmingUp current otherwise. Once the flag is false it is never read again here,
			// so a lamp that has warmed up is assumed to stay warm.
			if (!IsMonitoring && m_IsWarmingUp)
			{
				bool isWarmingUp = this.ReadWarmingUp();
				// Listeners are notified on every read, even when the state did not change.
				this.OnFluorescenceLampWarmingUpChanged(isWarmingUp);
				m_IsWarmingUp = isWarmingUp;
			}
			return m_IsWarmingUp;
		}

		/// <summary>
		/// Read the intensity reached flag, which means the target position is reached.
		/// This only works after setting target position with level.
		/// </summary>
		/// <returns>true if target position reached otherwise false.</returns>
		protected bool ReadIntensityReached()
		{
			object obj;
			// A failed read counts as not reached, so OnSettledTimer keeps polling until its limit.
			if (!SendReadMessage(0, 0, 0, "Sb3", out obj))
				return false;

			return int.Parse((string)obj, System.Globalization.NumberStyles.AllowHexSpecifier) == 0;
		}

		#endregion - hardware access methods -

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

			try
			{
				// Any failure building the simulation component is reported as a configuration
				// file error that names this lamp.
				base.InitSimulationComponent(node, (object)m_Device.SimulationDevice);
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					unchecked((MTBExceptionCode)0x80041003), ex, "Can11FluorescenceLamp \"" + Name + "\"");
			}
		}

		/// <summary>
		/// Initializes the lamp from hardware.
		/// </summary>
		/// <remarks>Only hardware settings are initialized from hardware. 
		/// User settings (like LoadPositions, BrightnessPositions) will be
		/// initialized from XML configuration or from command tool. 
		/// Is used for components which are not created from an XML configuration.
		/// </remarks>
		public override bool InitFromHardware()
		{
			if (!base.InitFromHardware())
				return false;

			// Refreshes the warm-up flag so that position and level commands are refused while the
			// lamp is still warming up.
			UpdateIsWarmingUp();

			return true;
		}

		#endregion - MTBCtrl.IMTBCtrlComponent2 -

		#region - MTBCtrl.Continual -

		/// <summary>
		/// Set absolute position with specified mode and timeout.
		/// </summary>
		/// <param name="position">Position to go.</param>
		/// <param name="mode">Set function option.</param>
		/// <param name="timeout">Maximum time for the command to finish.</param>
		/// <returns>True if success.</returns>
		public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			// Positions outside the configured AD range are rejected before anything is sent.
			if ((position < m_MinPositionADValue) || (position > m_MaxPositionADValue))
				return false;

			if (UpdateIsWarmingUp())
				return false;

			// While monitoring, the cached position is used; otherwise hardware is asked. An
			// already reached position returns false and raises no target change.
			if (IsMonitoring)
			{
				if (position == m_Position)
					return false; // component has reached position already
			}
			else if (position == this.ReadPosition())
				return false; // component has reached position already

			// The target is set before sending so that DoPositionChangedMonitoring can detect
			// arrival and start settling.
			m_TargetPosition = position;
			OnTargetPositionChanged(position);

			// For example, CAN ID 20 and position 500 give "CV20,500".
			string cmd = "CV" + m_CanID + "," + position;
			if (!this.SendMessage(0, 0, 0, cmd))
				return false;

			if (!DoSynchronous(mode, timeout))
				return false;

			return true;
		}
	
		/// <summary>
		/// Local read position.
		/// </summary>
		/// <returns>-1 = on excption otherise the position</returns>
		public override int ReadPosition()
		{
			object obj;
			if (!SendReadMessage(0, 0, 0, "Cv" + m_CanID, out obj))
				return -1;
			return int.Parse((string)obj);
		}

		#endregion - MTBCtrl.Continual -

		#region - MTBCtrl.SingleDigitalSource -

		/// <summary>
		/// set the level .
		/// </summary>
		/// <param name="level">The level to set.</param>
		/// <param name="mode">Set function option.</param>
		/// <param name="timeout">Maximum time for the command to finish.</param>
		/// <returns>True if success.</returns>
		protected override bool SetLevelCmd(int level, MTBCmdSetModes mode, int timeout)
		{
			if (UpdateIsWarmingUp())
				return false;

			if (!base.SetLevelCmd(level, mode, timeout))
				return false;

			// The level command always goes to address 20, unlike position commands, which use
			// m_CanID.
			string cmd = "CT20," + level;

			// Reset before the command so that only the settle following this change signals it
			// again.
			m_SettledEvent.Reset();
			
			m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

			if (!SendMessage(0, 0, 0, cmd))
				return false;

			// If both level positions are equal, switching levels moves nothing and no settle
			// follows. It returns false although the level was sent. Array indices 0 and 1 are
			// levels 1 and 2.
			if (IsMonitoring)
			{
				if (m_LevelPositions[0] == m_LevelPositions[1])
					return false; // no position change, just setting level
			}
			else if (this.ReadLevelPosition(1) == this.ReadLevelPosition(2))
				return false; // no position change, just setting level

			if (!DoSynchronous(mode, timeout))
				return false;

			return true;
		}
	
		#endregion - MTBCtrl.SingleDigitalSource -

		#region - MTBCtrl.FluorescenceLamp -

		/// <summary>
		/// Read current level
		/// </summary>
		/// <returns>-1 = on excption otherise the level</returns>
		protected override int ReadLevel()
		{
			object obj;
			if (!SendReadMessage(0, 0, 0, "Ct20", out obj))
				return -1;
			return int.Parse((string)obj);
		}

		/// <summary>
		/// Sets the position for selected intensity level
		/// </summary>
		/// <param name="position">Position to set.</param>
		/// <param name="level">level to set</param>
		/// <param name="mode">Set function option.</param>
		/// <param name="timeout">Maximum time for the command to finish.</param>
		/// <returns>True if success.</returns>
		protected override bool SetLevelPositionCmd(int position, int level, MTBCmdSetModes mode, int timeout)
		{
			if (UpdateIsWarmingUp())
				return false;

			if (!base.SetLevelPositionCmd(position, level, mode, timeout))
				return false;

			if ((position < m_MinPositionADValue) || (position > m_MaxPositionADValue))
				return false;

			// An unchanged position returns false without sending.
			if (IsMonitoring)
			{
				if (position == m_LevelPositions[level - 1])
					return false;
			}
			else if (position == this.ReadLevelPosition(level))
				return false;

			// Editing an inactive level does not move the lamp, so waiting is removed from the
			// mode.
			if (level != m_ActualLevel)
				mode &= ~(MTBCmdSetModes.Wait);

			// Level n is addressed as n + 1. Level 1 with position 300 gives "CV2,300".
			string cmd = "CV" + (level + 1) + "," + position;

			if (!SendMessage(0, 0, 0, cmd))
				return false;

			if (!DoSynchronous(mode, timeout))
				return false;

			// For the active level, DoPositionChangedMonitoring updates the cache instead.
			if (level != m_ActualLevel)
			{
				OnFluorescenceLampLevelPositionChanged(position, level);
				m_LevelPositions[level - 1] = position;
			}

			return true;
		}
	
		/// <summary>
		/// Read the position of selected intensity level .
		/// </summary>
		/// <param name="level"></param>
		/// <returns>-1 = on excption otherise the position</returns>
		protected override int ReadLevelPosition(int level)
		{
			// A level rejected by the base returns -1 without asking hardware.
			if (base.ReadLevelPosition(level) == -1)
				return -1;

			object obj;

			if (!SendReadMessage(0, 0, 0, "Cv" + (level + 1), out obj))
				return -1;
			return int.Parse((string)obj);
		}
		#endregion - MTBCtrl.FluorescenceLamp -

		#region - local methods -

		/// <summary>
		/// Read the lamp hours.
		/// </summary>
		/// <returns>-1 = on excption otherise the lamp hours</returns>
		protected override int ReadLampHours()
		{
			object obj;
			if (!SendReadMessage(0, 0, 0, "Ch20", out obj))
				return -1;
			return int.Parse((string)obj);
		}

		/// <summary>
		/// Read whether lamp is warming up.
		/// </summary>
		/// <returns>True if warming up otherwise false.</returns>
		protected override bool ReadWarmingUp()
		{
			object obj;
			if (!SendReadMessage(0, 0, 0, "Sb4", out obj))
				return false;

			// The status reply is hex, and any nonzero value means warming up.
			int actualState = int.Parse((string)obj, System.Globalization.NumberStyles.AllowHexSpecifier);

			if (actualState == 0)
				return false;
			else
				return true;
		}

		#endregion - local methods -

		#region - MTBCtrl.IMTBCtrlComponent3 -

		/// <summary>
		/// Monitors the warming up state and the level.
		/// </summary>
		public override void DoStatusMonitoring()
		{
			// Any exception ends this poll silently.
			try
			{
				// Level reads are skipped until warm-up has ended.
				if (m_IsWarmingUp)
				{
					bool isWarmingUp = this.ReadWarmingUp();
					this.OnFluorescenceLampWarmingUpChanged(isWarmingUp);
					m_IsWarmingUp = isWarmingUp;
				}

				if (m_IsWarmingUp)
					return;

				int level = this.ReadLevel();
				if (level == -1)
					return;
				this.OnFluorescenceLampLevelChanged(level);
				m_ActualLevel = level;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Monitors the position and the position of the actual level.
		/// </summary>
		public override void DoPositionChangedMonitoring()
		{
			try
			{
				// Position is not polled during warm-up.
				if (m_IsWarmingUp)
					return;

				int position = this.ReadPosition();
				if (position == -1)
					return;
				// The previous position is kept so that movement since the last poll can be
				// detected.
				int actual = m_Position;
				UpdatePosition(position);

				// int.MinValue means no target is set.
				if (m_TargetPosition != int.MinValue)
				{
					if (MTBTool.IsInRange(position, m_TargetPosition, m_MaxADDeviation))
					{
						// The timer starts once, and each further movement restarts it. Settled is
						// reported only after the position has stayed within tolerance for
						// m_SettleWaitTime milliseconds. A wait time of zero settles at once on
						// this thread.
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
				}
				else if (MTBTool.IsOutRange(position, actual, m_MaxADDeviation))
				{
					// Movement without a target also starts settling.
					if (m_SettledTimer == null && m_SettleWaitTime <= 0)
						OnSettledTimer(this, null); // handle as timer elapsed
					else if (m_SettledTimer == null)
					{
						m_SettledTimer = new Timer(m_SettleWaitTime);
						m_SettledTimer.AutoReset = false;
						m_SettledTimer.Enabled = true;
						m_SettledTimer.Elapsed += new ElapsedEventHandler(OnSettledTimer);
					}
					if (m_SettledTimer != null && m_SettledTimer.Enabled)
						m_SettledTimer.Interval = m_SettleWaitTime; // restart timer
				}

				// update level
				OnFluorescenceLampLevelPositionChanged(position, m_ActualLevel);
				// m_ActualLevel is 1-based. A level below 1 throws here, and the catch ends the
				// poll.
				m_LevelPositions[m_ActualLevel - 1] = position;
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
			// Blocks the calling thread in 10 ms steps until hardware reports intensity reached,
			// at most m_SyncTimeout, since it may never come after a failed read or a target set
			// without level. When called directly from monitoring, this blocks monitoring too.
			int startTime = Environment.TickCount;
			while (!ReadIntensityReached() && (Environment.TickCount - startTime) < m_SyncTimeout)
				System.Threading.Thread.Sleep(10);

			// raise event, with current position
			UpdateSettled(m_Position);

			// The timer is dropped so that the next target creates a new one.
			if (m_SettledTimer != null)
			{
				m_SettledTimer.Enabled = false;
				m_SettledTimer = null;
			}

			// Signalled last, so waiters wake after the settled position has been reported.
			m_SettledEvent.Set();
		}


		#endregion - MTBCtrl.IMTBCtrlComponent3 -
	}
}
