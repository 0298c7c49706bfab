using System;

using BelbeNia;
using log4net;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Lamp on an 11-bit CAN bus. The position is the intensity value. In status byte 9, bit 0
	/// signals a position change and bit 1 a lamp-mode change.
	/// </summary>
	public class MTBCtrlCan11Lamp: MTBCtrlLamp
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="T:MTBCtrlCan11Lamp"/> class.
		/// </summary>
		/// <param name="device"> The device. </param>
		public MTBCtrlCan11Lamp(MTBCtrlDevice device)
			: base(device)
		{
			m_IsCan29			= false;
			m_PositionStatusByte = 0x09;
			m_PositionStatusBit = 0;

			// Reads always use this command, while writes address "CV" + m_CanID. It is protected
			// so subclasses can change it.
			m_LampReadCmd	= "Cv1";
		}

		#endregion Constructor

		#region Status

		/// <summary>
		/// read lamp status bits and raise events
		/// </summary>
		protected void ReadLampStatus()
		{
			object result;
			// The "Ct10" reply is a decimal bit mask. Bit 0 is inverted (0 = on), bit 1 is remote
			// and bit 2 is 3200K, so "6" means on, remote on and 3200K on. A failed read returns
			// silently, and a non-numeric reply throws.
			if (!SendReadMessage(0, 0, 0, "Ct10", out result, 0))
				return;

			short s = short.Parse((string)result);

			bool bit;
			if (m_HasOnOff)
			{
				bit = ((s & (short)0x0001) == (short)0x0001);
				bit = !bit; // invert bit
				// The change handler runs before the stored field is updated, so it still sees the
				// old value.
				OnOnOffChanged(bit ? MTBOnOff.On : MTBOnOff.Off);
				m_OnOff = bit ? MTBOnOff.On : MTBOnOff.Off;
			}

			if (m_HasRemote)
			{
				bit = ((s & (short)0x0002) == (short)0x0002);
				OnRemoteChanged(bit ? MTBOnOff.On : MTBOnOff.Off);
				m_Remote = bit ? MTBOnOff.On : MTBOnOff.Off;
			}

			if (m_Has3200K)
			{
				bit = ((s & (short)0x0004) == (short)0x0004);
				On3200KChanged(bit ? MTBOnOff.On : MTBOnOff.Off);
				m_3200K = bit ? MTBOnOff.On : MTBOnOff.Off;
			}
		}

		#endregion Status

		#region SetPosition, ReadPosition

		/// <summary>
		/// Excecute the set position command.
		/// </summary>
		/// <param name="position"> New position (integer values). </param>
		/// <param name="mode"> Set synchronous or asynchronous (->Arrived event) </param>
		/// <param name="timeout"> Time to wait in milliseconds for return if synchronous (0=no timeout supervision). (Ignored if CmdSetModes = Async) </param>
		/// <returns> True if setting of position was executed properly </returns>
		public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			// in range
			if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
				return false;

			// position different
			if (IsMonitoring)
			{
				if (position == m_Position)
					return false;
			}
			else
			{
				if (position == ReadPosition())
					return false;
			}

			m_TargetPosition = position;
			OnTargetPositionChanged(position);

			// switch on lamp
			MTBOnOff onOff = (IsMonitoring ? m_OnOff : ReadOnOff());
			// The lamp is switched on before the intensity is sent. The state is polled up to 10
			// times every 20 ms (about 200 ms at most), and the intensity is sent even if the lamp
			// is still off.
			if (onOff == MTBOnOff.Off)
			{
				SetOnOffCmd(MTBOnOff.On, MTBCmdSetModes.Synchronous, 0);

				// wait some time until lamp is switched on
				for (int iReady = 0; iReady < 10; iReady++)
				{
					System.Threading.Thread.Sleep(20);
					onOff = (IsMonitoring ? m_OnOff : ReadOnOff());
					if (onOff == MTBOnOff.On) break;
				}
			}

			// The value is sent in decimal: CAN ID 1 and position 150 give "CV1,150".
			string message = "CV" + m_CanID + "," + position;
			if (!SendMessage(0, 0, 0, message))
				return false;

			if (!DoSynchronous(mode, timeout)) // wait for settled?
				return false;

			return true;
		}

		/// <summary>
		/// Reads the current position.
		/// </summary>
		/// <returns> value of position or -1 if error </returns>
		public override int ReadPosition()
		{
			object result;
			if (!SendReadMessage(0, 0, 0, m_LampReadCmd, out result, 0))
				return -1;

			// A failed exchange gives -1, and a non-numeric reply throws FormatException.
			return int.Parse((string)result);
		}

		#endregion SetPosition, ReadPosition

		#region Set and Read Properties

		/// <summary>
		/// Set 3200K filter
		/// </summary>
		/// <param name="onOff"> On or off </param>
		/// <param name="mode"> Mode synchronous or asynchronous </param>
		/// <param name="timeout"> The timeout. </param>
		/// <returns> True if it succeeds, false if it fails. </returns>
		protected override bool Set3200KCmd(ZENLELIO.MTB.Api.MTBOnOff onOff, ZENLELIO.MTB.Api.MTBCmdSetModes mode, int timeout)
		{
			// Writes the same register as on/off and remote, so it is read first and only bit 2
			// (value 4), which selects 3200K, is changed.
			object result;
			if (!SendReadMessage(0, 0, 0, "Ct10", out result, 0))
				return false;
			short s = short.Parse((string)result);
			string message = "CT10," + (onOff == MTBOnOff.On ? s | 0x0004 : s & ~0x0004);
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

			if (!SendMessage(0, 0, 0, message))
				return false;

			if (!DoSynchronous(mode, timeout)) // wait for settled?
				return false;

			return true;
		}

		/// <summary>
		/// Sets the on off.
		/// </summary>
		/// <param name="onOff"> On or off </param>
		/// <param name="mode"> Mode synchronous or asynchronous </param>
		/// <param name="timeout"> The timeout. </param>
		/// <returns> True if it succeeds, false if it fails. </returns>
		protected override bool SetOnOffCmd(ZENLELIO.MTB.Api.MTBOnOff onOff, ZENLELIO.MTB.Api.MTBCmdSetModes mode, int timeout)
		{
			MTBOnOff currOnOff = (IsMonitoring ? m_OnOff : ReadOnOff());
			// A request equal to the current state returns false and sends nothing.
			if (onOff == currOnOff)
				return false;

			// Only bit 0 of the register read is changed, inverted like in the status mask: clear
			// switches on and set switches off.
			object result;
			if (!SendReadMessage(0, 0, 0, "Ct10", out result, 0))
				return false;
			short s = short.Parse((string)result);
			string message = "CT10," + (onOff == MTBOnOff.On ? s & ~0x0001 : s | 0x0001);
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

            if (!SendMessage(0, 0, 0, message))
				return false;

			if (!DoSynchronous(mode, timeout)) // wait for settled?
				return false;

			return true;
		}

		/// <summary>
		/// Sets the remote.
		/// </summary>
		/// <param name="onOff"> On or off. </param>
		/// <returns> True if it succeeds, false if it fails. </returns>
		protected override bool SetRemoteCmd(ZENLELIO.MTB.Api.MTBOnOff onOff)
		{
			// Only bit 1 of the register read is changed, keeping on/off and 3200K.
			object result;
			if (!SendReadMessage(0, 0, 0, "Ct10", out result, 0))
				return false;
			short s = short.Parse((string)result);
			string message = "CT10," + (onOff == MTBOnOff.On ? s | 0x0002 : s & ~0x0002);

            m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

            return SendMessage(0, 0, 0, message);
		}
		
		/// <summary>
		/// Read status of 3200K filter
		/// </summary>
		/// <returns> 3200K if lamp has this property, otherwise false </returns>
		protected override MTBOnOff Read3200K()
		{
			object result;
			if (!SendReadMessage(0, 0, 0, "Ct7", out result, 0))
				return MTBOnOff.Off;

			short s = short.Parse((string)result);
			if (s != (short)0)
				return MTBOnOff.On;

			return MTBOnOff.Off;
		}

		/// <summary>
		/// Reads the on off.
		/// </summary>
		/// <returns> the current on/off status </returns>
		protected override MTBOnOff ReadOnOff()
		{
			object result;
			if (!SendReadMessage(0, 0, 0, "Ct8", out result, 0))
				return MTBOnOff.Off;

			// Inverted: 0 means on and any non-zero value means off. A failed read reports Off,
			// which makes SetPositionCmd try to switch the lamp on.
			short s = short.Parse((string)result);
			if (s != (short)0)
				return MTBOnOff.Off;

			return MTBOnOff.On;
		}

		/// <summary>
		/// Read status of remote mode
		/// </summary>
		/// <returns> In remote mode if lamp has this property, otherwise false </returns>
		protected override MTBOnOff ReadRemote()
		{
			object result;
			if (!SendReadMessage(0, 0, 0, "Ct6", out result, 0))
				return MTBOnOff.Off;

			short s = short.Parse((string)result);
			if (s != (short)0)
				return MTBOnOff.On;

			return MTBOnOff.Off;
		}

		#endregion Set and Read Properties

		#region Monitoring

		/// <summary>
		/// local device monitoring because ASCII protocol has no guarantee
		/// that following messages will have ascending CAN message IDs
		/// </summary>
		public void DoStatusMonitoringLocal()
		{
			// Inactive lamps are ignored. Exceptions are swallowed so the monitoring caller keeps
			// running.
			if (!m_IsActive)
				return;

			try
			{
				ReadLampStatus();
				DoStatusMonitoring();
			}
			catch (Exception)
			{
            }
		}

		/// <summary>
		/// Override position changed monitoring.
		/// </summary>
		public override void DoPositionChangedMonitoring()
		{
			if (!m_IsActive)
				return;

			try
			{
				int position = ReadPosition();
				if (position == -1)
					return;
				
				// Captured before UpdatePosition so that a change can be detected afterwards.
				int oldPos = m_Position;
                UpdatePosition(position);

				// test if target position is reached
				if (m_TargetPosition != Int32.MinValue)
				{
					// Within m_MaxADDeviation of the target, settling waits m_SettleWaitTime.
					// Setting Interval restarts a running System.Timers.Timer, so settled fires
					// only after the position has been stable for the full wait.
					if (MTBTool.IsInRange(position, m_TargetPosition, m_MaxADDeviation))
					{
						if (m_SettleWaitTime > 0)
						{
							// create event firing timer
							if (m_SettledTimer == null)
							{
								m_SettledTimer = new System.Timers.Timer(m_SettleWaitTime);
								m_SettledTimer.AutoReset = false;
								m_SettledTimer.Enabled = true;
								m_SettledTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnSettledTimer);
							}
							else
							{
								// leave the value unchanged if the position has not changed
								if(oldPos != position)
									m_SettledTimer.Interval = m_SettleWaitTime; // restart delay processing
							}
						}
						else
						{
							// A wait of zero or less fires at once on the monitoring thread.
							OnSettledTimer(this, null); // fire immediately
						}
					}
				}
				// fire settled event if hardware has been initialized with a different position,
				// after receiving a error result on target position change or if component is not BusyState.None
				else if (MTBTool.IsOutRange(position, oldPos, m_MaxADDeviation) || IsBusyState == BusyState.Busy)
                {
                    if (m_SettleWaitTime <= 0)
                        OnSettledTimer(this, null); // fire immediately
                    else if (m_SettledTimer == null)
                    {
                        m_SettledTimer = new System.Timers.Timer(m_SettleWaitTime);
                        m_SettledTimer.AutoReset = false;
                        m_SettledTimer.Enabled = true;
                        m_SettledTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnSettledTimer);
                    }
                    // A timer that has already fired is not restarted.
                    if (m_SettledTimer != null && m_SettledTimer.Enabled)     // delay only if it is active
                        m_SettledTimer.Interval = m_SettleWaitTime; // restart delay processing
                }
			}
			catch (Exception)
			{
            }
		}

		/// <summary>
		/// Handles the timeout Event of the m_SettledTimer by updating the position and triggering the settled event.
		/// </summary>
		/// <param name="source"> The source. </param>
		/// <param name="e"> The <see cref="T:System.Timers.ElapsedEventArgs"/> instance containing the event data. </param>
		private void OnSettledTimer(object source, System.Timers.ElapsedEventArgs e)
		{
			// notify changed position and BusyStateNone
			UpdateSettled(m_Position); 

			// With AutoReset off, the timer fires once. Dropping it lets the next settle phase
			// create a fresh timer.
			if (m_SettledTimer != null)
			{
				m_SettledTimer.Enabled = false;
				m_SettledTimer = null; // timer no longer needed
			}

			// notify WaitSettled
			m_SettledEvent.Set();
		}

		/// <summary>
		/// Handles set status bits for position and lamp mode changes.
		/// </summary>
		public override void DoStatusByteMonitoring(int byteNr, int bitNr, bool isSet, bool wasSet)
		{
			if (!m_IsActive)
				return;

			// Only reacts when a bit becomes or stays set, never when it clears. The position bit
			// is handled first and returns.
			if (byteNr == m_PositionStatusByte & isSet)
			{
				if (bitNr == m_PositionStatusBit)
				{
					DoPositionChangedMonitoring();
                    return;
				}
				if(bitNr == m_LampModeStatusBit)
				{
					DoStatusMonitoringLocal();
				}
			}
		}

		#endregion Monitoring

		#region Members

		protected string m_LampReadCmd;

		protected const short m_LampModeStatusBit = 0x01;

		// timer for event ComponentSettled on initialization
		private System.Timers.Timer m_SettledTimer;

		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion Members
	}
}
