/*
 * Drives one stage axis of a MiniMot device by sending short text commands through
 * MTBCtrlDeviceMiniMot and parsing the hex or binary replies. Moves start in SetPositionCmd,
 * MoveCmd, CalibrateCmd or SetLoadWorkCmd, which usually call PrepareMove first so that the
 * monitoring poll treats the axis as moving. DoPositionChangedMonitoring then polls for the
 * reached state and the position and arms a one-shot timer; when it fires, FinishMovement
 * re-enables the joystick and sets the settled and calibration events. Joystick speed modes on
 * firmware 50 and above are kept in step with the paired axis found in Init.
 */
using System;
using System.Xml;
using System.Threading;
using System.Timers;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// This class contains functions to control a stage miniMOT axis.
	/// </summary>
	public class MTBCtrlStageMiniMotAxis : MTBCtrlStageAxis
	{
		/// <summary> 
		/// Internal move modes of the stage.
		/// </summary>
		public enum InternalMoveMode : int
		{
			/// <summary>
			/// The numbers are compared with the hex field that ReadStageStatus parses from the
			/// status reply, so each value must match the device's own number for that mode.
			/// </summary>
			None = 0, // No move mode is valid.
			HWLimitMove = 4,
			SuperPositioning = 9,
			FastJoystick = 12, // The stage is moved by the joystick in fast mode.
			ReferenceMove = 14,
			Positioning = 19,
			SlowJoystick = 22 // The stage is moved by the joystick in slow mode.
		}

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Last speed sent with the 1VP command; SetContinualSpeedCmd skips the send when asked for
		/// this same value.
		/// </summary>
		private int m_CurrentSpeed; // intern speed value.
		private int m_CurrentAcceleration; // intern acceleration value.
		private string m_DefaultPulseParameters; // default pulse parameters.
		private string m_CurrentPulseParameters; // current pulse parameters.
		private bool m_ContinualSpeedWasRead; // indicates, whether the continual speed had been read already.
		private bool m_ContinualAccelerationWasRead; // indicates, whether the continual acceleration had been read already.

		/// <summary>
		/// Released by PositionReached on a 1GY reply and by FinishMovement; CalibrationReturn
		/// waits on it twice, up to 60 s each time.
		/// </summary>
		private ManualResetEvent m_CalibSyncEvent = new ManualResetEvent(false);
		private InternalMoveMode m_CurrentMoveMode; // current move mode.
		/// <summary>
		/// Joystick mode to restore after a velocity move has switched modes; it is only
		/// FastJoystick or SlowJoystick.
		/// </summary>
		private InternalMoveMode m_LastJoystickMoveMode; // last joystick move mode.
		/// <summary>
		/// Set by SetMoveMode when MoveCmd picks a mode, and reset to None once SetJoystickCmd or a
		/// joystick-off call has used it.
		/// </summary>
		private InternalMoveMode m_DesiredMoveMode = InternalMoveMode.None; // desired move mode.

		protected MTBScales m_SpeedScales050; // allowed movement speeds for device version 50.
		protected string m_SpeedDefaultUnit050; // default unit for speed.
		protected MTBScales m_SpeedScales070; // allowed movement speeds for device version 70.
		protected string m_SpeedDefaultUnit070; // default unit for speed.
		protected MTBScales m_SpeedScales097; // allowed movement speeds for device version 97.
		protected string m_SpeedDefaultUnit097; // default unit for speed.

		protected bool m_VelocityMoveRunning; // variable to indicate that a velocity move is going.
		protected bool m_MovingForced; // indicates that the device is moving, and not settled.
		private MTBCtrlStageMiniMotAxis m_OtherAxis; // the other axis of the stage.
		/// <summary>
		/// Set by PositionReached and reset by SetPositionCmd before it stops a running move, so
		/// SetPositionCmd can wait up to 1.5 s for the stop.
		/// </summary>
		private ManualResetEvent m_PositionReachedEvent = new ManualResetEvent(false);
		/// <summary>
		/// 0 when idle and 1 while calibrating; Interlocked.Exchange swaps it so that only one
		/// CalibrateCmd can run at a time.
		/// </summary>
		private int m_Calibrating = 0;
		private bool m_JoystickAvailable = false;
		/// <summary>
		/// One-shot settle timer created by the position monitor; OnSettledTimer drops it after
		/// firing so the next move builds a new one.
		/// </summary>
		private System.Timers.Timer m_SettledTimer = null;
		private object m_SynchronizeThis = new object();

		/// <summary>
		/// Constructor of the class. 
		/// </summary>
		/// <param name="device">idents of the device this component belongs to. Note: This must not be null.</param>
		/// <param name="axisNum">the CAN-ID of the axis.</param>
		public MTBCtrlStageMiniMotAxis(
			MTBCtrlDevice device,
			int axisNum
			)
			: base(device)
		{
			m_IsCan29 = false;
			m_CanID = axisNum;
			m_HasContinualAcceleration = true;
			m_CalibrationModes = MTBCalibrationModes.CalibrationReturn | MTBCalibrationModes.StageIsHome;
			m_CalibrationMode = MTBCalibrationModes.None;
			m_HasSWLimit = MTBLimits.Upper | MTBLimits.Lower;
			m_IsUpperSWLimitEnabled = true;
			m_IsLowerSWLimitEnabled = true;
			m_HasLoadWork = true;
			m_HasHandwheelOnOff = true;
			m_CurrentSpeed = 0;
			m_CurrentAcceleration = 0;
			m_DefaultPulseParameters = string.Empty;
			m_CurrentPulseParameters = string.Empty;
			m_ContinualSpeedWasRead = false;
			m_ContinualAccelerationWasRead = false;
			m_CurrentMoveMode = InternalMoveMode.FastJoystick;
			m_LastJoystickMoveMode = InternalMoveMode.FastJoystick;

			m_SpeedScales050 = null;
			m_SpeedDefaultUnit050 = string.Empty;
			m_SpeedScales070 = null;
			m_SpeedDefaultUnit070 = string.Empty;
			m_SpeedScales097 = null;
			m_SpeedDefaultUnit097 = string.Empty;
			m_VelocityMoveRunning = false;
			m_MovingForced = true; // the settled event should be fired at the beginning from a monitoring that does not know anything more precise.
		} // MTBCtrlStageMiniMotAxis

		/// <summary>
		/// Returns true only when the 0po reply differs from the request and is not 1GY; a 1GY
		/// reply releases the settled and calibration waits and returns false instead.
		/// </summary>
		protected bool PositionReached()
		{
			string szResult;
			string szResultWS;
			if (!((MTBCtrlDeviceMiniMot)m_Device).SendReadWS((short)m_CanID, "0po", out szResult, out szResultWS))
				return false;

			if (!szResult.Equals("0po"))
			{
				if (szResult == "1GY")
				{
					m_SettledEvent.Set();
					m_CalibSyncEvent.Set();
					return false;
				}

				m_PositionReachedEvent.Set();
				return true;
			}

			return false;
		} // private PositionReached

		/// <summary>
		/// Refreshes the joystick-available flag, the current move mode and the hardware limit
		/// state from the 0IN reply, and raises a limit event only when the limit state changes.
		/// </summary>
		protected void ReadStageStatus()
		{
			lock(m_SynchronizeThis)
			{
				string szResult;
				string szResultWS;
				if (!((MTBCtrlDeviceMiniMot)m_Device).SendReadWS((short)m_CanID, "0IN", out szResult, out szResultWS))
					return;

				// The first four characters are read as binary, e.g. "0101" gives 5: bit 0 set
				// means a joystick is present, bit 1 lower limit is clear, bit 2 upper limit is
				// set.
				int num = Convert.ToInt32(szResultWS.Substring(0, 4), 2);
				m_JoystickAvailable = (num & 0x1) == 1;
				bool onLowerHWLimit = ((num >> 1) & 0x1) == 1; // Bit 1
				bool onUpperHWLimit = ((num >> 2) & 0x1) == 1; // Bit 2
				// From firmware 50 on, characters 4 to 7 hold the move mode in hex, e.g. "000C"
				// gives 12, which is FastJoystick.
				if (m_Device.ApplicationVersion >= 50.0f)
				{
					InternalMoveMode nMoveMode = (InternalMoveMode)ushort.Parse(szResultWS.Substring(4, 4), System.Globalization.NumberStyles.HexNumber);
					m_CurrentMoveMode = nMoveMode;
				}

				// Upper is tested first, so when both limit bits are set only Upper is recorded;
				// the state is cleared again only when neither bit is set.
				if (onUpperHWLimit && m_IsOnLimit == MTBLimits.None)
				{
					OnHWLimitReached(true, MTBLimits.Upper);
					m_IsOnLimit = MTBLimits.Upper;
				}

				if (onLowerHWLimit && m_IsOnLimit == MTBLimits.None)
				{
					OnHWLimitReached(true, MTBLimits.Lower);
					m_IsOnLimit = MTBLimits.Lower;
				}

				if (!onLowerHWLimit && !onUpperHWLimit && m_IsOnLimit != MTBLimits.None)
				{
					OnHWLimitReached(false, m_IsOnLimit);
					m_IsOnLimit = MTBLimits.None;
				}
			}
		} // ReadStageStatus

		/// <summary>
		/// Called before a move: the settled event is reset, the joystick is switched off unless
		/// the locking has already disabled it, and m_MovingForced tells the monitor to wait for
		/// the reached state.
		/// </summary>
		private void PrepareMove()
		{
			m_SettledEvent.Reset();
			if (!m_HandwheelDisabledByLocking)
				SetHandwheelOnOffCmd(MTBOnOff.Off);
			m_MovingForced = true;
		} // PrepareMove

		/// <summary>
		/// Uses the hardware position range unless the software limit on that side is enabled; then
		/// it takes the cached limit while monitoring runs, and otherwise reads the limit from the
		/// device.
		/// </summary>
		protected int GetMoveLimit(bool upper)
		{
			int limit = upper ? m_MaxPositionADValue : m_MinPositionADValue;
			if (upper)
			{
				if (m_IsUpperSWLimitEnabled)
				{
					limit = m_UpperSWLimit;
					if (!IsMonitoring)
					{
						limit = ReadSWLimit(true);
					}
				}
			}
			else
			{
				if (m_IsLowerSWLimitEnabled)
				{
					limit = m_LowerSWLimit;
					if (!IsMonitoring)
					{
						limit = ReadSWLimit(false);
					}
				}
			}
			return limit;
		} // GetMoveLimit

		/// <summary>
		/// Both bounds come from GetMoveLimit, so enabled software limits take the place of the
		/// hardware range.
		/// </summary>
		protected int LimitMoveRange(int position)
		{
			int LowerLimit = GetMoveLimit(false);
			int UpperLimit = GetMoveLimit(true);

			return MTBTool.LimitToRange(position, LowerLimit, UpperLimit);

		} // private LimitMoveRange

		/// <summary>
		/// Sends 1KW only when the parameters differ from the last ones sent; the cache is updated
		/// only after a successful send.
		/// </summary>
		protected bool SetPulseParametersCmd(string pulseParams)
		{
			if (m_CurrentPulseParameters == pulseParams)
				return true;

			if (!((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, "1KW" + pulseParams))
				return false;

			m_CurrentPulseParameters = pulseParams;

			return true;
		} // SetPulseParametersCmd

		protected bool SetFastPulseParameters()
		{
			string szFastPulseParams = m_DefaultPulseParameters;
			// Every occurrence of the text formed by the first four characters of the default
			// parameters is replaced with "0000"; the rest of the string stays as read by 1kW in
			// InitFromHardware.
			szFastPulseParams = szFastPulseParams.Replace(szFastPulseParams.Substring(0, 4), "0000");
			return SetPulseParametersCmd(szFastPulseParams);

		} // SetFastPulseParameters

		protected int GetNominalIndexPosition()
		{
			int nominalIndexPos;
			// A 360000 range uses fixed values, -185000 when m_InvertDirectionSimulated is
			// negative and 175000 otherwise; any other range gives sign times half range, e.g.
			// range 100000 with -1 gives -50000.
			if (m_MaxMoveRange == 360000)
			{
				if (m_InvertDirectionSimulated < 0)
					nominalIndexPos = -185000;
				else
					nominalIndexPos = 175000;
			}
			else
				nominalIndexPos = m_InvertDirectionSimulated * (m_MaxMoveRange / 2);

			return nominalIndexPos;
		}

		/// <summary>
		/// This function is called, when the stage must be moved back after an auto-calibration.
		/// </summary>
		/// <param name="startPos">The start position of the stage.</param>
		public void CalibrationReturn(object startPos)
		{
			// Runs on a pool thread in asynchronous calibration. It waits for the calibration run
			// to end, moves back to the start-relative position and waits again before it clears
			// m_Calibrating and reports CalibrationReturn.
			m_CalibSyncEvent.WaitOne(60000, false);
			int calibReturnPosition = GetCalibrationReturnPosition((int)startPos);
			m_CalibSyncEvent.Reset();
			SetPositionCmd(calibReturnPosition, MTBCmdSetModes.Async, -1);
			m_CalibSyncEvent.WaitOne(60000, false);
			Interlocked.Exchange(ref m_Calibrating, 0);
			OnCalibrationChanged(MTBCalibrationModes.CalibrationReturn);
			m_CalibrationMode = MTBCalibrationModes.CalibrationReturn;
		} // CalibrationReturn

		protected int GetCalibrationReturnPosition(int startPos)
		{
			int nominalIndexPos = GetNominalIndexPosition();

			string szResult;
			string szResultWS;
			if (!((MTBCtrlDeviceMiniMot)m_Device).SendReadWS((short)m_CanID, "1IA", out szResult, out szResultWS))
				return 0;

			// The 1IA reply is hex; AllowHexSpecifier turns values with the top bit set into
			// negative numbers.
			int nominalIndexCurrentPos = Int32.Parse(szResultWS, System.Globalization.NumberStyles.AllowHexSpecifier);
			// Shifts the start position by the difference between the nominal index position and
			// the index position read from the device, e.g. start 20000, read 3000, nominal 50000
			// gives 67000.
			return startPos - nominalIndexCurrentPos + nominalIndexPos;
		} // private GetCalibrationReturnPosition

		public bool SetJoystickCmd(MTBOnOff onOff, bool useStop)
		{
			// Turns joystick control on or off. It returns false when the base call refuses, or
			// when the state equals m_HandwheelOnOff, so repeating the current state sends
			// nothing.
			lock(m_SynchronizeThis)
			{
				if (!base.SetHandwheelOnOffCmd(onOff))
					return (false);

				// The comparison is against the state recorded by UpdateHandwheelOnOff; the base
				// call above has already run by this point.
				if (onOff == m_HandwheelOnOff)
					return (false);

				if (onOff == MTBOnOff.On)
				{
					if ((IsBusy) && (useStop))
						StopAndFinishCmd(false);
					if (m_Device.ApplicationVersion < 50.0f)
					{
						SetPulseParametersCmd(m_DefaultPulseParameters);
						((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, "1Cj");
					}
					else
					{
						// From firmware 50 on, the joystick mode is chosen here rather than sent
						// directly: it starts from the last joystick mode, may be flipped, and may
						// be aligned with the other axis.
						InternalMoveMode lastJoystickMoveMode = m_LastJoystickMoveMode;
						InternalMoveMode otherAxisCurrentMoveMode = m_OtherAxis.m_CurrentMoveMode;

						// When the device is not in the mode MoveCmd asked for, the last joystick
						// mode is toggled between Fast and Slow.
						if (m_CurrentMoveMode != m_DesiredMoveMode)
							lastJoystickMoveMode = m_LastJoystickMoveMode == InternalMoveMode.FastJoystick ? InternalMoveMode.SlowJoystick : InternalMoveMode.FastJoystick;
						// If the paired axis is idle and already in a joystick mode, that mode is
						// taken so that both axes answer the joystick at the same speed.
						if ((!m_OtherAxis.IsBusy) && (otherAxisCurrentMoveMode != lastJoystickMoveMode))
						{
							if (otherAxisCurrentMoveMode == InternalMoveMode.SlowJoystick || otherAxisCurrentMoveMode == InternalMoveMode.FastJoystick)
								lastJoystickMoveMode = otherAxisCurrentMoveMode;
						}

						SetMoveMode(lastJoystickMoveMode, true);
						m_DesiredMoveMode = InternalMoveMode.None;
					}
				}
				else
				{
					m_DesiredMoveMode = InternalMoveMode.None;
					((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, "1CS");
					ReadStageStatus();
				}

				UpdateHandwheelOnOff(onOff);
			}
			return (true);
		} // SetJoystickCmd

		private void UpdateHandwheelOnOff(MTBOnOff onOff)
		{
			OnHandwheelOnOffChanged(onOff);
			m_HandwheelOnOff = onOff;
		} // private UpdateHandwheelOnOff

		/// <summary>
		/// Firmware below 50 gets 1BR and the handwheel is marked off; newer firmware gets 1Cc with
		/// a zero speed byte, the same format MoveCmd uses. The optional finish step runs only
		/// after a 100 ms pause.
		/// </summary>
		public bool StopAndFinishCmd(bool finishMove)
		{
			m_Speed = 0;
			if (m_Device.ApplicationVersion < 50.0f)
			{
				if (!((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, "1BR"))
					return (false);
				UpdateHandwheelOnOff(MTBOnOff.Off);
			}
			else if (!((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, "1Cc00"))
				return (false);
			// Leaves the device time to act on the stop before FinishMovement re-enables the
			// joystick or sends 1CS.
			Thread.Sleep(100);

			if (finishMove && !FinishMovement(false))
				return (false);
			m_VelocityMoveRunning = false;
			return (true);
		} // StopAndFinishCmd

	    /// <summary>
	    /// Completes any move. The joystick is re-enabled unless locking disabled it, position
	    /// monitoring returns to high priority, and the settled and calibration events are set so
	    /// that waiters are released.
	    /// </summary>
	    public bool FinishMovement(bool useStop)
		{
	        // When the handwheel is locked, the joystick is left off; only a running velocity move
	        // on firmware 50 or above gets 1CS.
	        if (m_HandwheelDisabledByLocking)
	        {
	            if (m_Device.ApplicationVersion >= 50.0f && m_VelocityMoveRunning)
	            {
	                ((MTBCtrlDeviceMiniMot) m_Device).SendWS((short) m_CanID, "1CS");
	            }
	        }
	        else
	            SetJoystickCmd(MTBOnOff.On, useStop);
	        m_LoadWorkMovePending = false;
	        ChangePositionMonitoring(MTBMonitoringPriorities.High);
	        UpdateSettled(m_Position);
	        m_SettledEvent.Set();
	        m_CalibSyncEvent.Set();
	        return (true);
		} // FinishMovement

	    /// <summary>
	    /// Only FastJoystick and SlowJoystick are accepted; any other mode returns false. Nothing
	    /// is sent when the device already reports the requested mode.
	    /// </summary>
	    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected bool SetMoveMode(InternalMoveMode moveMode, bool setForJoystick)
	    {
	        lock (m_SynchronizeThis)
	        {
	            switch (moveMode)
	            {
	                case InternalMoveMode.FastJoystick:
	                case InternalMoveMode.SlowJoystick:
	                    if (moveMode != m_CurrentMoveMode)
	                    {
	                        if (!((MTBCtrlDeviceMiniMot) m_Device).SendWS((short) m_CanID, "1BR"))
	                            return (false);
	                        UpdateHandwheelOnOff(MTBOnOff.Off);
	                        // A call from MoveCmd records the mode it wants and saves the current
	                        // joystick mode, so that SetJoystickCmd can restore it later.
	                        if (!setForJoystick)
	                        {
	                            m_DesiredMoveMode = moveMode;
	                            if (m_CurrentMoveMode == InternalMoveMode.FastJoystick ||
	                                m_CurrentMoveMode == InternalMoveMode.SlowJoystick)
	                                m_LastJoystickMoveMode = m_CurrentMoveMode;
	                        }
	                        string szResult;
	                        string szResultWS;
	                        bool sent = ((MTBCtrlDeviceMiniMot) m_Device).SendReadWS((short) m_CanID,
	                                                                          moveMode == InternalMoveMode.SlowJoystick
	                                                                              ? "1Cj"
	                                                                              : "1CJ", out szResult, out szResultWS);
	                        // A non-empty WS reply counts as an error: after a 1 s wait the same
	                        // command is sent once more without reading a reply, and only that
	                        // second send result is kept.
	                        if (szResultWS.Length > 0) // Error Message
	                        {
	                            Thread.Sleep(1000);
	                            sent = ((MTBCtrlDeviceMiniMot) m_Device).SendWS((short) m_CanID,
	                                                                          moveMode == InternalMoveMode.SlowJoystick
	                                                                              ? "1Cj"
	                                                                              : "1CJ");
	                        }
	                        if (!sent)
	                            return (false);
	                        // Re-reads the status so that m_CurrentMoveMode shows the mode the
	                        // device actually took.
	                        ReadStageStatus();
	                    }
	                    break;

	                default:
	                    return (false);
	            }
	            return true;
	        }
	    } // SetMoveMode

		/// <summary>
		/// Loads the optional speed scale sets for firmware 050, 070 and 097; any exception while
		/// parsing is rethrown as a configuration error that names this axis.
		/// </summary>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if (log.IsDebugEnabled)
				log.Debug("InitFromXML");

			base.InitFromXML(node, toCompare);

			try
			{
				// Read all "SpeedScales" items.
				XmlNode nSpeedScales = node.SelectSingleNode("SpeedScales[@Version='050']");
				if (nSpeedScales != null)
				{
					m_SpeedScales050 = new MTBScales();
					m_SpeedScales050.InitFromXML(nSpeedScales, ref m_SpeedDefaultUnit050);
				}
				nSpeedScales = node.SelectSingleNode("SpeedScales[@Version='070']");
				if (nSpeedScales != null)
				{
					m_SpeedScales070 = new MTBScales();
					m_SpeedScales070.InitFromXML(nSpeedScales, ref m_SpeedDefaultUnit070);
				}
				nSpeedScales = node.SelectSingleNode("SpeedScales[@Version='097']");
				if (nSpeedScales != null)
				{
					m_SpeedScales097 = new MTBScales();
					m_SpeedScales097.InitFromXML(nSpeedScales, ref m_SpeedDefaultUnit097);
				}
			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex,
					"StageMiniMotAxis \"" + Name + "\"");
			}

			// Any speed scale or default unit that differs from the compared item marks the
			// configuration as changed.
			if (toCompare != null)
			{
				// Check special values against the other item.
				MTBCtrlStageMiniMotAxis item = (MTBCtrlStageMiniMotAxis)toCompare;
				if ((m_SpeedScales050 != item.m_SpeedScales050) ||
					(m_SpeedDefaultUnit050 != item.m_SpeedDefaultUnit050) ||
					(m_SpeedScales070 != item.m_SpeedScales070) ||
					(m_SpeedDefaultUnit070 != item.m_SpeedDefaultUnit070) ||
					(m_SpeedScales097 != item.m_SpeedScales097) ||
					(m_SpeedDefaultUnit097 != item.m_SpeedDefaultUnit097))
					ConfigurationHasChanged = true;
			}
		} // InitFromXML

		public override void Init()
		{
			base.Init();
			// The paired axis is looked up by name: CAN-ID 1 takes "MTBStageAxisY" and any other
			// ID takes "MTBStageAxisX". SetJoystickCmd reads its move mode, so Init must run
			// before the joystick is used.
			m_OtherAxis = (MTBCtrlStageMiniMotAxis)m_Device.GetComponentFullConfig("MTBStageAxis" + (m_CanID == 1 ? "Y" : "X"));
		} // Init

		/// <summary>
		/// Initializes the axis from the hardware.
		/// </summary>
		/// <returns> false, if the communication timed out. </returns>
		public override bool InitFromHardware()
		{
			base.InitFromHardware();

			StopAndFinishCmd(false);

			// Picks the scale set for the highest version threshold the firmware reaches. An empty
			// set throws, and a missing set for that threshold keeps the base scales without
			// falling back to a lower version.
			if (m_Device.ApplicationVersion >= 97.0f)
			{
				if (m_SpeedScales097 != null)
				{
					if (m_SpeedScales097.Count == 0)
					{
						throw new MTBException(MTBResource.Instance.GetResString("errDefaultScale"), MTBExceptionCode.DRVScaleMissing,
							m_ID);
					}
					// Set the scales, which depend on the device version.
					m_SpeedScales = m_SpeedScales097;
					m_SpeedDefaultUnit = m_SpeedDefaultUnit097;
					m_MinSpeedADValue = m_SpeedScales[m_SpeedDefaultUnit].MinADValue;
					m_MaxSpeedADValue = m_SpeedScales[m_SpeedDefaultUnit].MaxADValue;
				}
			}
			else if (m_Device.ApplicationVersion >= 70.0f)
			{
				if (m_SpeedScales070 != null)
				{
					if (m_SpeedScales070.Count == 0)
					{
						throw new MTBException(MTBResource.Instance.GetResString("errDefaultScale"), MTBExceptionCode.DRVScaleMissing,
							m_ID);
					}
					// Set the scales, which depend on the device version.
					m_SpeedScales = m_SpeedScales070;
					m_SpeedDefaultUnit = m_SpeedDefaultUnit070;
					m_MinSpeedADValue = m_SpeedScales[m_SpeedDefaultUnit].MinADValue;
					m_MaxSpeedADValue = m_SpeedScales[m_SpeedDefaultUnit].MaxADValue;
				}
			}
			else if (m_Device.ApplicationVersion >= 50.0f && m_SpeedScales050 != null)
			{
				if (m_SpeedScales050.Count == 0)
				{
					throw new MTBException(MTBResource.Instance.GetResString("errDefaultScale"), MTBExceptionCode.DRVScaleMissing,
						m_ID);
				}
				// Set the scales, which depend on the device version.
				m_SpeedScales = m_SpeedScales050;
				m_SpeedDefaultUnit = m_SpeedDefaultUnit050;
				m_MinSpeedADValue = m_SpeedScales[m_SpeedDefaultUnit].MinADValue;
				m_MaxSpeedADValue = m_SpeedScales[m_SpeedDefaultUnit].MaxADValue;
			}

			string szResult;
			string szResultWS;
			if (!((MTBCtrlDeviceMiniMot)m_Device).SendReadWS((short)m_CanID, "1kW", out szResult, out szResultWS))
				return false;

			// The pulse parameters read here are the template that SetFastPulseParameters and slow
			// MoveCmd edit, and they are also recorded as the ones in effect now.
			m_DefaultPulseParameters = szResultWS;
			m_CurrentPulseParameters = szResultWS;
			((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, "0pe");

			m_CurrentSpeed = ReadContinualSpeed();
			m_CurrentAcceleration = ReadContinualAcceleration();
			m_UpperSWLimit = ReadSWLimit(true);
			m_LowerSWLimit = ReadSWLimit(false);

			m_MeasurementOrigin = ReadMeasurementOrigin();
			m_MeasurementPosition = ReadMeasurementPosition();

			// The status must be read before the handwheel call, because SetHandwheelOnOffCmd
			// returns false until ReadStageStatus has found a joystick.
			ReadStageStatus();
			SetHandwheelOnOffCmd(MTBOnOff.On);

			return true;
		} // InitFromHardware

		/// <summary>
		/// After the base update, the software limit state is re-evaluated: being within
		/// m_MaxADDeviation of a limit or beyond it counts as on the limit. Lower is tested first,
		/// and a change raises OnSWLimitReached, which may stop the move.
		/// </summary>
		public override void UpdatePosition(int position)
		{
			if (position == m_Position)
				return;

			base.UpdatePosition(position);

			if (MTBTool.IsInRange(position, m_LowerSWLimit, m_MaxADDeviation) || position < m_LowerSWLimit)
			{
				if (m_IsOnSWLimit == MTBLimits.None)
				{
					OnSWLimitReached(true, MTBLimits.Lower);
					m_IsOnSWLimit = MTBLimits.Lower;
				}
			}
			else if (MTBTool.IsInRange(position, m_UpperSWLimit, m_MaxADDeviation) || position > m_UpperSWLimit)
			{
				if (m_IsOnSWLimit == MTBLimits.None)
				{
					OnSWLimitReached(true, MTBLimits.Upper);
					m_IsOnSWLimit = MTBLimits.Upper;
				}
			}
			else if (m_IsOnSWLimit != MTBLimits.None)
			{
				OnSWLimitReached(false, m_IsOnSWLimit);
				m_IsOnSWLimit = MTBLimits.None;
			}
		} // UpdatePosition

		/// <summary>
		/// This function is used to read the stage position.
		/// </summary>
		/// <returns> The position. </returns>
		public override int ReadPosition()
		{
			string szResult;
			string szResultWS;

			if (!((MTBCtrlDeviceMiniMot)m_Device).SendReadWS((short)m_CanID, "1PA", out szResult, out szResultWS))
				throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);

			// The 1PA reply is eight hex digits in two's complement, e.g. "FFFFFC18" parses as
			// -1000.
			return Int32.Parse(szResultWS, System.Globalization.NumberStyles.AllowHexSpecifier);
		} // public ReadPosition

		/// <summary>
		/// This function sets the position of the axis.
		/// </summary>
		/// <param name="position">the position in [AD-values] to be set to.</param>
		/// <param name="mode">the modus to be done the set command: synchron, asynchron. </param>
		/// <param name="timeout">the timeout in seconds which is applied in synchronous mode.</param>
		/// <returns> false, if the communication timed out. </returns>
		public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			// Returns false without moving when the position is outside the hardware range or
			// equals the current position, using the cached value while monitoring and a fresh
			// read otherwise.
			if (!base.SetPositionCmd(position, mode, timeout))
				return (false);

			// Test limits.
			if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
				return(false);
			if (IsMonitoring)
			{
				if (position == m_Position)
					return (false);
			}
			else
			{
				if (position == ReadPosition())
					return (false);
			}

			// A busy positioning move, not a velocity move and not during calibration, is stopped
			// first, with a wait of up to 1.5 s for the reached state.
			if (IsBusy && !m_VelocityMoveRunning && m_Calibrating == 0)
			{
				m_PositionReachedEvent.Reset();
				StopAndFinishCmd(false);
				m_PositionReachedEvent.WaitOne(1500, false);
			}
			if (!SetContinualSpeedCmd(m_ContinualSpeed))
				return (false);
			if (!SetContinualAccelerationCmd(m_ContinualAcceleration))
				return (false);
			PrepareMove();
			if (!SetFastPulseParameters())
				return (false);

			m_TargetPosition = position;
			OnTargetPositionChanged(position);

			// Listeners receive the requested target, but the device is sent the target clamped to
			// the enabled software limits, in eight hex digits.
			position = LimitMoveRange(position);
			string szPosition = position.ToString("X8");

			string szResult;
			string szResultWS;
			if (!((MTBCtrlDeviceMiniMot)m_Device).SendReadWS((short)m_CanID, "1SA" + szPosition, out szResult, out szResultWS))
				return (false);

			// These three reply codes end the call at once: with m_MovingForced cleared,
			// OnSettledTimer finishes the movement and the method returns false.
			if (szResultWS == "0015" ||
				szResultWS == "0019" ||
				szResultWS == "001A")
			{
				m_MovingForced = false;
				OnSettledTimer(this, null);
				return false;
			}
			// Normal priority polling keeps track of the move until FinishMovement sets it back to
			// high.
			ChangePositionMonitoring(MTBMonitoringPriorities.Normal);
			if (!DoSynchronous(mode, timeout))
				return (false);
			return (true);
		} // SetPositionCmd

		/// <summary>
		/// Starts a velocity move.
		/// </summary>
		/// <param name="speed">The moving speed in [AD-values]. Descriping with negative values.</param>
		/// <returns> false, if the communication timed out. </returns>
		public override bool MoveCmd(int speed)
		{
			// Starts a velocity move toward the end of the range given by the sign of the speed;
			// m_Speed keeps the requested signed value while the device receives a magnitude
			// recoded per firmware.
			if (!base.MoveCmd(speed))
				return false;

			// A zero speed gives sign 0, so the target is the maximum position and the magnitude
			// stays 0.
			int sign = Math.Sign(speed);
			m_TargetPosition = sign >= 0 ? m_MaxPositionADValue : m_MinPositionADValue;

			int requestedSpeed = speed;
			speed *= sign;

			lock (m_SynchronizeThis)
			{
				// Firmware below 50 has no velocity mode. Magnitudes up to 20 are sent as pulse
				// parameters, and larger ones become a positioning move to the limit.
				if (m_Device.ApplicationVersion < 50.0f)
				{
					// No velocity move mode: use pulse parameters

					// Check, if the speed is in the just representable range.
					if (speed <= 20)
					{
						// Lower speeds give larger values, e.g. magnitude 5 gives 17, written as
						// "0017" in place of the first four characters of the default parameters.
						speed = (-speed) + 22;
						string szFaktor = m_DefaultPulseParameters;
						szFaktor = szFaktor.Replace(szFaktor.Substring(0, 4), speed.ToString("D4", System.Globalization.CultureInfo.InvariantCulture));

						if (!SetPulseParametersCmd(szFaktor))
							return (false);

						// The 1K7 or 1K8 start is sent only when idle, when the direction changes
						// or when the running speed was above 20; otherwise the new parameters act
						// on the running move.
						if (!IsBusy || (IsBusy && Math.Sign(m_Speed) != sign) || Math.Abs(m_Speed) > 20)
						{
							m_VelocityMoveRunning = true;
							m_MovingForced = true;
							if (!((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, sign < 0 ? "1K8" : "1K7"))
								return (false);
						}
					}
					else
					{
						// Magnitudes above 20 are shifted down, e.g. 35 becomes continual speed
						// 15, and the stage drives via 1SA toward the software or hardware limit
						// in the move direction.
						speed -= 20;
						if (!SetContinualSpeedCmd(speed))
							return (false);
						PrepareMove();

						int Limit;
						if (sign >= 0)
							Limit = GetMoveLimit(true);
						else
							Limit = GetMoveLimit(false);

						string limit = Limit.ToString("X8");

						if (!SetFastPulseParameters())
							return (false);

						if (IsBusy)
							StopAndFinishCmd(false);

						m_VelocityMoveRunning = true;
						if (!((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, "1SA" + limit))
							return (false);
					}
				}
				else
				{
					InternalMoveMode newMoveMode;
					// Magnitudes up to 14 use SlowJoystick unchanged. Larger ones use FastJoystick
					// and are reduced by 14 on firmware 70 and above, by 13 below 70, e.g. 30 on
					// firmware 70 gives 16, sent as "10".
					if (speed <= 14)
					{
						newMoveMode = InternalMoveMode.SlowJoystick;
					}
					else
					{
						if (m_Device.ApplicationVersion >= 70.0f)
							speed -= 14;
						else
							speed -= 13;
						newMoveMode = InternalMoveMode.FastJoystick;
					}

					// ~(speed - 1) negates the value in two's complement, so reverse 3 becomes -3,
					// and the byte cast sends "FD".
					if (sign < 0)
						speed = ~(speed - 1);
					string increase = ((byte)speed).ToString("X2");
					if (!SetMoveMode(newMoveMode, false))
						return (false);
					m_SettledEvent.Reset();
					m_VelocityMoveRunning = true;
					m_MovingForced = true;
					if (!((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, "1Cc" + increase))
						return (false);
				}

				m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
				m_Speed = requestedSpeed;
			}
			return (true);
		} // MoveCmd

		/// <summary>
		/// Stops a move immediately.
		/// </summary>
		/// <returns> false, if the communication timed out. </returns>
		public override bool StopCmd()
		{
			return (StopAndFinishCmd(true));
		} // StopCmd

		/// <summary>
		/// This function reads the continual speed.
		/// </summary>
		/// <returns> Return int. </returns>
		public override int ReadContinualSpeed()
		{
			// The first successful 1vP read is cached and later calls return the cache; a failed
			// read returns Int32.MinValue and leaves the cache empty.
			if (!m_ContinualSpeedWasRead)
			{
				string szResult;
				string szResultWS;
				if (!((MTBCtrlDeviceMiniMot)m_Device).SendReadWS((short)m_CanID, "1vP", out szResult, out szResultWS))
					return Int32.MinValue;
				m_ContinualSpeed = Int32.Parse(szResultWS, System.Globalization.NumberStyles.AllowHexSpecifier);
				m_ContinualSpeedWasRead = true;
				return m_ContinualSpeed;
			}
			else
				return m_ContinualSpeed;
		} // ReadContinualSpeed

		/// <summary>
		/// This function reads the continual acceleration.
		/// </summary>
		/// <returns> Return int. </returns>
		public override int ReadContinualAcceleration()
		{
			if (!m_ContinualAccelerationWasRead)
			{
				string szResult;
				string szResultWS;
				if (!((MTBCtrlDeviceMiniMot)m_Device).SendReadWS((short)m_CanID, "1aP", out szResult, out szResultWS))
					return Int32.MinValue;
				m_ContinualAcceleration = Int32.Parse(szResultWS, System.Globalization.NumberStyles.AllowHexSpecifier);
				m_ContinualAccelerationWasRead = true;
				return m_ContinualAcceleration;
			}
			else
				return m_ContinualAcceleration;
		} // ReadContinualAcceleration

		/// <summary>
		/// This function sets the continual speed in AD.
		/// </summary>
		/// <param name="speed">Speed in AD.</param>
		/// <returns> false, if the communication timed out. </returns>
		public override bool SetContinualSpeedCmd(int speed)
		{
			if (speed == m_CurrentSpeed)
				return true;

			// Sent as four hex digits, e.g. 300 becomes "012C".
			string szSpeed = speed.ToString("X4");

			bool Ret = ((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, "1VP" + szSpeed);
			m_CurrentSpeed = speed;

			return Ret;
		} // SetContinualSpeedCmd

		/// <summary>
		/// This function sets the continual acceleration in AD.
		/// </summary>
		/// <param name="accel">Acceleration in AD.</param>
		/// <returns> false, if the communication timed out. </returns>
		public override bool SetContinualAccelerationCmd(int accel)
		{
			if (accel == m_CurrentAcceleration)
				return true;

			string szAccel = accel.ToString("X4");
			bool Ret = ((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, "1AP" + szAccel);
			m_CurrentAcceleration = accel;

			return Ret;
		} // SetContinualAccelerationCmd

		/// <summary>
		/// Calibrates the stage.
		/// </summary>
		/// <param name="calMode">the calibration modus.</param>
		/// <param name="mode">the modus to do the set command: synchron, asynchron.</param>
		/// <param name="timeout">the timeout, which should occur in synchronous mode.</param>
		/// <returns> false, if something went wrong. </returns>
		protected override bool CalibrateCmd(MTBCalibrationModes calMode, MTBCmdSetModes mode, int timeout)
		{
			try
			{
				// If another calibration already holds the flag, this call returns false at once;
				// every exit path below sets the flag back to 0.
				if (Interlocked.Exchange(ref m_Calibrating, 1) == 1)
					return (false);

				if (calMode == MTBCalibrationModes.CalibrationReturn)
				{
					int startPos = m_Position;
					if (!IsMonitoring)
					{
						ReadStageStatus();
						startPos = ReadPosition();
					}
					// move away from limit
					if (m_IsOnLimit == MTBLimits.Upper)
						SetPositionCmd(startPos - 50000, MTBCmdSetModes.Synchronous, 3000);
					else if (m_IsOnLimit == MTBLimits.Lower)
						SetPositionCmd(startPos + 50000, MTBCmdSetModes.Synchronous, 3000);

					// The reference run uses fast pulse parameters and the highest continual
					// speed; the start position captured above is where the axis returns to
					// afterwards.
					PrepareMove();
					if (!SetFastPulseParameters())
					{
						Interlocked.Exchange(ref m_Calibrating, 0);
						return (false);
					}
					if (!SetContinualSpeedCmd(m_MaxContinualSpeedADValue))
					{
						Interlocked.Exchange(ref m_Calibrating, 0);
						return (false);
					}

					// Set the reference move parameters.
					int distance = (m_MaxMoveRange / 2) + 100000;
					// The search distance is half the range plus 100000, e.g. range 100000 gives
					// 150000, sent as "000249F0".
					string szDistance = distance.ToString("X8");
					if (!((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, "1IW" + szDistance))
					{
						Interlocked.Exchange(ref m_Calibrating, 0);
						return (false);
					}
					if (!((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, "1IO00000000"))
					{
						Interlocked.Exchange(ref m_Calibrating, 0);
						return (false);
					}

					// The nominal index position sent here is the same one that
					// GetCalibrationReturnPosition later uses to work out the return position.
					int nominalIndexPos = GetNominalIndexPosition();
					string sNominalIndexPos = nominalIndexPos.ToString("X8");
					if (!((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, "1IP" + sNominalIndexPos))
					{
						Interlocked.Exchange(ref m_Calibrating, 0);
						return (false);
					}

					m_TargetPosition = 0;
					// Reset before the start command, so that only a 1GY reply or FinishMovement
					// after this point can release the wait.
					m_CalibSyncEvent.Reset();
					m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
					if (!((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, "1GY")) // Start Calibration
					{
						Interlocked.Exchange(ref m_Calibrating, 0);
						return (false);
					}

					// In synchronous mode the wait, the return move and the final report happen on
					// this thread; otherwise CalibrationReturn runs them on a pool thread and this
					// call returns true at once.
					if ((mode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
					{
						if (!DoSynchronous(mode, timeout))
						{
							Interlocked.Exchange(ref m_Calibrating, 0);
							return (false);
						}
						int calibReturnPosition = GetCalibrationReturnPosition(startPos);
						if (!SetPositionCmd(calibReturnPosition, mode, timeout))
						{
							Interlocked.Exchange(ref m_Calibrating, 0);
							return (false);
						}
						Interlocked.Exchange(ref m_Calibrating, 0);
						OnCalibrationChanged(MTBCalibrationModes.CalibrationReturn);
						m_CalibrationMode = MTBCalibrationModes.CalibrationReturn;
					}
					else
					{
						ThreadPool.QueueUserWorkItem(new WaitCallback(CalibrationReturn), startPos);
					}
				}
				else if (calMode == MTBCalibrationModes.StageIsHome)
				{
					// The homing path marks the axis busy, sends 1PR, pauses 500 ms, then finishes
					// the movement and reports busy off.
					m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
					PrepareMove();
					if (!((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, "1PR")) // Homing
					{
						Interlocked.Exchange(ref m_Calibrating, 0);
						return (false);
					}
					Thread.Sleep(500);
					Interlocked.Exchange(ref m_Calibrating, 0);
					FinishMovement(false);
					OnCalibrationChanged(MTBCalibrationModes.StageIsHome);
					m_CalibrationMode = MTBCalibrationModes.StageIsHome;

					m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
				}
				else
				{
					Interlocked.Exchange(ref m_Calibrating, 0);
					return false;
				}
			}
			catch
			{
				Interlocked.Exchange(ref m_Calibrating, 0);
				return false;
			}
			return true;
		} // CalibrateCmd

		protected override bool SetSWLimitCmd(bool upper, int limit)
		{
			// Sent as eight hex digits, so a negative limit goes as two's complement, e.g. -1000
			// becomes "FFFFFC18"; setting a limit also enables it.
			string limitIDa = limit.ToString("X8");

			if (!((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, upper ? "1L6" + limitIDa : "1L5" + limitIDa))
				return (false);

			OnSWLimitChanged(upper, limit);
			if (upper)
				m_UpperSWLimit = limit;
			else
				m_LowerSWLimit = limit;

			OnSWLimitEnabled(upper, true);
			if (upper)
				m_IsUpperSWLimitEnabled = true;
			else
				m_IsLowerSWLimitEnabled = true;

			return (true);
		} // SetSWLimitCmd

		protected override int ReadSWLimit(bool upper)
		{
			string szResult;
			string szResultWS;
			if (!((MTBCtrlDeviceMiniMot)m_Device).SendReadWS((short)m_CanID, upper ? "1l6" : "1l5", out szResult, out szResultWS))
				return Int32.MinValue;
			// A failed read returns Int32.MinValue; replies are parsed as signed hex like
			// positions.
			return Int32.Parse(szResultWS, System.Globalization.NumberStyles.AllowHexSpecifier);
		} // ReadSWLimit

		protected override bool EnableSWLimitCmd(bool upper, bool enable)
		{
			int limit;
			if (enable)
			{
				limit = upper ? m_UpperSWLimit : m_LowerSWLimit;
			}
			else
			{
				// Disabling writes the hardware range end as that side's device limit; enabling
				// writes the stored software limit back.
				limit = upper ? m_MaxPositionADValue : m_MinPositionADValue;
			}

			string limitIDa = limit.ToString("X8");
			if (!((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, upper ? "1L6" + limitIDa : "1L5" + limitIDa))
				return (false);

			OnSWLimitEnabled(upper, enable);
			if (upper)
				m_IsUpperSWLimitEnabled = enable;
			else
				m_IsLowerSWLimitEnabled = enable;

			return (true);
		} // EnableSWLimitCmd

		protected override bool SetLoadWorkCmd(MTBLoadWorkPosition type, MTBCmdSetModes mode, int timeout)
		{
			// Asking for the type already recorded returns false and sends nothing.
			if (type == m_LoadWorkType)
				return (false);
			if (type == MTBLoadWorkPosition.LOAD)
			{
				string pos = "1FX";
				if (m_LoadPosition == LoadPosition.PositiveLimit)
					pos = "1FY";

				if (!IsMonitoring)
					UpdatePosition(ReadPosition());

				// LOAD remembers the current position as the work position, refreshed first when
				// monitoring is off; 1FY is used when the load position is at the positive limit
				// and 1FX otherwise.
				m_WorkPosition = m_Position;
				m_LoadWorkMovePending = true;

				PrepareMove();
				if (!((MTBCtrlDeviceMiniMot)m_Device).SendWS((short)m_CanID, pos))
					return (false);
				m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

				if (!DoSynchronous(mode, timeout))
					return (false);
			}
			else if (type == MTBLoadWorkPosition.WORK)
			{
				// Int32.MinValue means no work position has been stored, so WORK needs a LOAD
				// first; after a successful return the value is cleared again.
				if (m_WorkPosition == Int32.MinValue)
					return (false);
				m_LoadWorkMovePending = true;

				m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

				// Don't test the movement direction (set and read moving state),
				// because this needs too much time in this critical situation.
				mode &= ~MTBCmdSetModes.TestMove;

				if (!SetPositionCmd(m_WorkPosition, mode, timeout))
					return (false);
				m_WorkPosition = Int32.MinValue;
			}
			return (true);
		} // SetLoadWorkCmd

		public override void OnHWLimitReached(bool state, MTBLimits limit)
		{
			base.OnHWLimitReached(state, limit);
			if (state)
			{
				m_VelocityMoveRunning = false;
				// Reaching a limit ends a velocity move; outside calibration the axis is stopped
				// and finished, while a calibration run is left to reach its limit.
				if (m_Calibrating == 0)
					StopAndFinishCmd(true);
			}
		}

		public override void OnSWLimitReached(bool state, MTBLimits limit)
		{
			base.OnSWLimitReached(state, limit);
			if (state)
			{
				m_VelocityMoveRunning = false;
				if (m_Calibrating == 0)
					StopAndFinishCmd(true);
			}
		}

		protected override bool SetHandwheelOnOffCmd(MTBOnOff onOff)
		{
			// Fails until ReadStageStatus has seen the joystick bit, then passes the request on to
			// SetJoystickCmd with stopping allowed.
			if (!m_JoystickAvailable)
				return false;

			if (!base.SetHandwheelOnOffCmd(onOff))
				return (false);

			return SetJoystickCmd(onOff, true);
		} // SetHandwheelOnOffCmd

		protected override MTBOnOff ReadHandwheelOnOff()
		{
			return m_HandwheelOnOff;
		} // ReadHandwheelOnOff

		/// <summary>
		/// Polls status and load/work state; exceptions are swallowed so that one failed poll does
		/// not stop the monitoring loop.
		/// </summary>
		public override void DoStatusMonitoring()
		{
			try
			{
				ReadStageStatus();
				MTBLoadWorkPosition type = ReadLoadWork();
				OnLoadWorkChanged(type);
				m_LoadWorkType = type;
				base.DoStatusMonitoring();
			}
			catch (Exception)
			{
			}
		} // DoStatusMonitoring

		public override void DoPositionChangedMonitoring()
		{
			try
			{
				// Reached state and position are read on each poll; m_MovingForced splits the
				// logic into waiting for the reached state after a commanded move and watching for
				// motion otherwise.
				bool positionReached = PositionReached();
				int currentPosition = ReadPosition();
				int lastPosition = m_Position;

				UpdatePosition(currentPosition);
				if (m_MovingForced)
				{
					// stage starts moving
					if (positionReached)
					{
						m_MovingForced = false;
						// SettledEvent will be generated if device is not moving anymore
						if (m_SettledTimer == null)
						{
							m_SettledTimer = new System.Timers.Timer(m_SettleWaitTime);
							m_SettledTimer.AutoReset = false;
							m_SettledTimer.Elapsed += OnSettledTimer;
							m_SettledTimer.Enabled = true;
						}
						else
						{
							// While the position still changes, setting Interval again restarts
							// the one-shot countdown, so settling is only reported after the stage
							// stops.
							if (lastPosition != currentPosition)
								m_SettledTimer.Interval = m_SettleWaitTime;
						}
					}
				}
				else
				{
					// Outside a velocity move, a reached state arms the timer at the settle time,
					// and motion beyond m_MaxADDeviation arms it at ten times that, e.g. 200 ms
					// becomes 2000 ms.
					double newInterval = -1;
					if (!m_VelocityMoveRunning)
					{
						if (positionReached)
							newInterval = (double)m_SettleWaitTime;
						else if (MTBTool.IsOutRange(currentPosition, lastPosition, m_MaxADDeviation))
							newInterval = (double)m_SettleWaitTime * 10;
					}

					if (newInterval >= 0)
					{
						m_MovingForced = false;
						if (m_SettledTimer == null)
						{
							m_SettledTimer = new System.Timers.Timer(newInterval);
							m_SettledTimer.AutoReset = false;
							m_SettledTimer.Enabled = true;
							m_SettledTimer.Elapsed += OnSettledTimer;
						}
						// A running timer is restarted with the new interval, so the settle report
						// keeps moving back while either condition repeats.
						if (m_SettledTimer.Enabled)
							m_SettledTimer.Interval = newInterval;
					}
				}

				base.DoPositionChangedMonitoring();
			}
			catch (Exception)
			{
			}
		} // DoPositionChangedMonitoring

		private void OnSettledTimer(Object source, ElapsedEventArgs e)
		{
			// Does nothing while a commanded move has not yet been confirmed; it is also called
			// directly by SetPositionCmd when a rejection code arrives.
			if (m_MovingForced)
				return;

			FinishMovement(true);
			if (m_SettledTimer != null)
			{
				m_SettledTimer.Enabled = false;
				m_SettledTimer = null;
			}
		} // OnSettledTimer

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (log.IsDebugEnabled)
					log.Debug("Dispose");
				base.Dispose(disposing);
				// After the base dispose, the configured continual speed is sent back to the
				// device and the calibration event is closed; errors are ignored.
				SetContinualSpeedCmd(m_ContinualSpeed);
				m_CalibSyncEvent.Close();
			}
			catch
			{
			}
		} // Dispose
	} // class MTBCtrlStageMiniMotAxis
} // namespace ZENLELIO.MTB.MicControl
