namespace ZENLELIO.MTB.MicControl {
	using System;
	using System.Xml;
	using System.Threading;
	using System.Diagnostics;

	using ZENLELIO.MTB.Api;
	using ZENLELIO.MTB.ClientLayer;
	using BelbeNia;
	
	/** 
	 * Provides access to an REO Axis device
	 */
	public class MTBCtrlAxisREO : MTBCtrlCan29Axis {

		/** 
		 * Provides message access to the REO System. 
		 */
		public MTBCtrlComponentREO	m_BaseREOComponent;
		
		/**
		 * The actual offset of the device to the software values.
		 */
		private int					m_CalibratePositionOffset;

		/**
		 * The position of the measurement zero point in user scaled values.
		 */
		protected int					m_DeviceMeasurementOrigin;
		/**
		 * The actual measurement position in user scaled values.
		 */
		protected int					m_DeviceMeasurementPosition;
		/** 
		 * Simulates the settled event
		 */
		private	bool					m_FakeSettled;

		/// <summary>
		/// Nonzero while the raw calibration sequence runs; claimed with Interlocked.Exchange so a
		/// second raw calibration request is rejected instead of running alongside.
		/// </summary>
		private int						m_CalibrationRunning;
		/// <summary>
		/// Set by StopCmd or a failed limit check; the calibration sequence polls it between moves
		/// and aborts, restoring the previous speed.
		/// </summary>
		private bool					m_CalibrationIsToStop;

		/// <summary>
		/// Speed scales read from the SpeedScales node with Version 300; they replace the default
		/// speed scales once firmware 3.0 or later is detected.
		/// </summary>
		protected MTBScales				m_SpeedScales300;	
		protected string				m_SpeedDefaultUnit300;

		public MTBCtrlAxisREO(MTBCtrlDevice device):base(device) {
			m_BaseREOComponent				= new MTBCtrlComponentREO(this, 0); 
			m_CalibratePositionOffset		= 0;
			m_FakeSettled					= true;
			m_SpeedDefaultUnit300			= string.Empty;
		}

		/** 
		 * Read the position offset from AxisREO
		 */
		public int PositionOffset {
			get {
				return m_CalibratePositionOffset;
			}
			set {
				m_CalibratePositionOffset = value;
			}
		}

		/**
		 * Update all positions for a new offset value.
		 * The raising of events depends on the flag.
		 * @param offset	Actual REO offset.
		 * @param raiseEvents Flag for raising events.
		 */
		public void UpdateAllPositions(int offset, bool raiseEvents) {
			// Every stored value is shifted by the same offset, so measurement position (position
			// minus origin) would come out unchanged; it is still recomputed and announced.
			// Example: origin 1000, position 5000, offset 200 give 800, 4800 and measurement
			// position 4000.
			int tmpValue = m_MeasurementOrigin - offset;
			if (raiseEvents)
				OnMeasurementOriginChanged(tmpValue);
			m_MeasurementOrigin = tmpValue;

			tmpValue = m_Position - offset;
			if (raiseEvents)
				base.OnPositionChanged(tmpValue);
			m_Position = tmpValue;

			// Must run after both origin and position are updated, otherwise it mixes old and new
			// values.
			int tmpMeasPosValue = m_Position - m_MeasurementOrigin;
			if (raiseEvents)
				OnMeasurementPositionChanged(tmpMeasPosValue);
			m_MeasurementPosition = tmpMeasPosValue;

			// Int32.MaxValue and Int32.MinValue mark a limit that is not set; shifting them would
			// overflow or turn the marker into a real limit.
			if (m_UpperSWLimit < Int32.MaxValue) {
				tmpValue = m_UpperSWLimit - offset;
				if (raiseEvents)
					OnSWLimitChanged(true, tmpValue);
				m_UpperSWLimit = tmpValue;
			}
			if (m_LowerSWLimit > Int32.MinValue) {
				tmpValue = m_LowerSWLimit - offset;
				if (raiseEvents)
					OnSWLimitChanged(false, tmpValue);
				m_LowerSWLimit = tmpValue;
			}
		}

		/** 
		 * Updates the object state depending on the specified event. 
		 */
		protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message) {
			byte[] data = null;
			// DBNull means the acknowledge carried no payload; data stays null, and the
			// sub-commands below that index it expect a payload.
			if (message != System.DBNull.Value) 
				data = (byte[])message;
			// is it my action?
			if ((msgType != CZCom_MessageType.CZCom_MessageType_CAN29) || (sourceAddr != (short)m_Device.CanNodeAddress) || (cmdNr != m_BaseREOComponent.CmdNr))
				return;

			int	position, offset;
			bool enable;
			bool busy;
			switch (cmdClass) {
				case 7:
					switch (cmdSubNr) {
						case 1:	// Moving state
							// The low three bits all signal motion; any of them set counts as
							// busy.
							busy = ((data[0] & 0x07) != 0);
							if (busy) {
								// A real moving message clears the fake flag, so SetSettledState
								// will not emit a second, simulated settled notice for this move.
								m_FakeSettled = false;
							} else if (IsBusy) {
								DoSettled();
								m_FakeSettled = true;
							}
							// During raw calibration the busy state is owned by the calibration
							// sequence, so per-move reports must not overwrite it.
							if (m_CalibrationRunning == 0)
								m_Device.UpdateComponentIsBusy(m_ID, busy ? BusyState.Busy : BusyState.NotBusy);
							break;
						case 3:
							ProcessLimitStatus(data[0]);
							break;
						case 6:	
							position = MTBTool.ConvertCan29Long(data, 0);
							UpdatePosition(position);
							break;
						case 21:  // Lower sw limit enabled
							enable = (data[0] == 1);
							OnSWLimitEnabled(false, enable);
							m_IsLowerSWLimitEnabled = enable;
							// Lower sw limit value
							position = MTBTool.ConvertCan29Long(data, 1);
							// Firmware below 3.0 reports positions in a different unit; dividing
							// by 2.8935 and rounding brings them to the scale used here, e.g.
							// 28935 becomes 10000.
							if (m_Device.ApplicationVersion < 3.0)
								position = (int)System.Math.Round((double)position / 2.8935);
							OnSWLimitChanged(false, position);
							m_LowerSWLimit = position;
							break;
						case 28:  // "Zero platform" command
							// REO ClosedLoop has a problem with the measurement origin in comparison to the real offset	
							position = MTBTool.ConvertCan29Long(data, 0);
							if (m_Device.ApplicationVersion < 3.0)
								position = (int)System.Math.Round((double)position / 2.8935);
							// The reported value is added to the current origin rather than
							// replacing it.
							offset = m_DeviceMeasurementOrigin + position;
							SetMeasurementOriginCmd(offset);
							break;
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Completion callback of the absolute move; it stands in for the settled message only when
		/// no real moving message cleared m_FakeSettled.
		/// </summary>
		public void SetSettledState(MsgParams parms) {
			if (!m_FakeSettled)
				return;
			
			// Mimik for a settled message
			Thread.Sleep(100);
			DoSettled();
			m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
		}

		public void DoSettled() {
			m_SettledEvent.Set();
			UpdateSettled(m_Position);
		}

		public void ProcessLimitStatus(int status) {
			// Bit 0 is the upper hardware limit, bit 1 the lower, bit 2 the lower software limit.
			// Upper takes precedence if both hardware bits are set. Events fire only when the
			// state changes.
			if ((status & 0x01) == 0x01) {
				if (m_IsOnLimit != MTBLimits.Upper)
					OnHWLimitReached(true, MTBLimits.Upper);
				m_IsOnLimit = MTBLimits.Upper;
			} else if (((status >> 1) & 0x01) == 0x01) {
				if (m_IsOnLimit != MTBLimits.Lower)
					OnHWLimitReached(true, MTBLimits.Lower);
				m_IsOnLimit = MTBLimits.Lower;
			} else {
				// The leave event reports the limit that was active before, so it is raised before
				// the state is reset to Off.
				if (m_IsOnLimit != MTBLimits.None)
					OnHWLimitReached(false, m_IsOnLimit);
				m_IsOnLimit = MTBLimits.None;
			}
			if (((status >> 2) & 0x01) == 0x01) {
				if (m_IsOnSWLimit != MTBLimits.Lower)
					OnSWLimitReached(true, MTBLimits.Lower);
				m_IsOnSWLimit = MTBLimits.Lower;
			} else {
				if (m_IsOnSWLimit != MTBLimits.None)
					OnSWLimitReached(false, m_IsOnSWLimit);
				m_IsOnSWLimit = MTBLimits.None;
			}
		}

		public bool ReadLimitStatus(out int status) {
			status = 0;
			// send the message
			object returnValue;
			if (m_BaseREOComponent.SendReadMsg(0x18, 0x03, null, out returnValue, 0, new int[] {-1}) == false)
				return false;
			
			// Only the first byte of the reply carries the status bits.
			status = ((byte[])returnValue)[0];
			return true;
		}

		public bool SetContinualSpeedCmd(int speed, MTBCmdSetModes cmdMode) {
			// Speed commands are only sent to stepper drives; any other motorization reports
			// failure.
			if (m_Motorization != MTBMotorization.Stepper)
				return false;
			
			// convert the params to a can message data array, shifting right should set lowest byte first
			byte[] buffer = MTBTool.ConvertCan29Data(new object[] {(byte)(speed)});
			// send the message
			return m_BaseREOComponent.SendMsg(cmdMode, 0x19, 0x04, buffer, null, new int[] {0});
		}

		private int ReadZeroMoveDistance() {

			int result = 0;

			// Without motorization there is no drive to ask, so the distance is 0 and the final
			// calibration move goes to position 0.
			if (m_Motorization == MTBMotorization.None)
				return 0;

			object returnValue;
			if (m_BaseREOComponent.SendReadMsg(0x18, 0x1C, null, out returnValue, 0, new int[] {-1}) == false)
				return 0;

			result = MTBTool.ConvertCan29Long((byte[])returnValue, 0);

			if (m_Device.ApplicationVersion < 3.0)
				result = (int)System.Math.Round((double)result / 2.8935);

			return result;
		}

		/// <summary>
		/// Timer callback for synchronous raw calibration; StopCmd sets m_CalibrationIsToStop, so
		/// the running sequence aborts at its next check.
		/// </summary>
		private void OnCalibrationTimeout(object state) {
			StopCmd();
		}

		/// <summary>
		/// Raw calibration sequence: stop, drive to the upper end at full speed, check the upper
		/// limit was hit, back off and return 2000 digits at a tenth of the speed, repeat the 0x07
		/// command, then move by the zero move distance. Each step waits up to 60 s. Every exit
		/// releases m_CalibrationRunning and the busy state.
		/// </summary>
		private void CalibrateCmd(object data) {
			// Stop
			byte[] buffer = MTBTool.ConvertCan29Data(new object[] {0});
			object valuePH;
			m_BaseREOComponent.SendReadMsg(0x19, 0x0007, buffer, out valuePH, 60000, new int[] {0});
			
			// Speed for rough movement
			int oldSpeed = m_ContinualSpeed;
			if (IsCalibrationToStop(oldSpeed))
				return;
			m_ContinualSpeed = m_MaxContinualSpeedADValue;

			SetPositionCmd(m_MaxPositionADValue, MTBCmdSetModes.WaitForMessage, 60000);
			int roughStatus;
			ReadLimitStatus(out roughStatus);
			// If the upper hardware limit is not reported after the rough move, the reference is
			// unusable and the sequence stops.
			if ((roughStatus & 0x01) != 0x01)
				m_CalibrationIsToStop = true;
			
			// Speed for fine movement
			if (IsCalibrationToStop(oldSpeed))
				return;
			// A tenth of full speed for the approach, e.g. a maximum of 250 gives 25.
			m_ContinualSpeed = m_MaxContinualSpeedADValue / 10;

			SetPositionCmd(ReadPosition() - 2000, MTBCmdSetModes.WaitForMessage, 60000);
	
			// Move one direction for unlocking
			if (IsCalibrationToStop(oldSpeed))
				return;
			SetPositionCmd(ReadPosition() + 2000, MTBCmdSetModes.WaitForMessage, 60000);

			// Count calibration, results in a shift of the zero position of 200 steps
			if (IsCalibrationToStop(oldSpeed))
				return;
			m_BaseREOComponent.SendReadMsg(0x19, 0x0007, buffer, out valuePH, 60000, new int[] {0});

			m_ContinualSpeed = m_MaxContinualSpeedADValue;
			SetPositionCmd(ReadZeroMoveDistance(), MTBCmdSetModes.WaitForMessage, 60000);
			
			// Restore settings
			m_ContinualSpeed = oldSpeed;
			// The drive's speed is only written by the next move command, so the old speed is also
			// sent now to restore it on the device.
			SetContinualSpeedCmd(oldSpeed, MTBCmdSetModes.WaitForMessage);

			// Released before the busy state is cleared so a new calibration can be accepted as
			// soon as clients see the drive as free.
			Interlocked.Exchange(ref m_CalibrationRunning, 0);

			OnCalibrationChanged(MTBCalibrationModes.Raw);
			m_CalibrationMode = MTBCalibrationModes.Raw;

			m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
		}

		/// <summary>
		/// Abort check between calibration steps; on abort it restores speed and releases the
		/// running flag and busy state just as normal completion does.
		/// </summary>
		private bool IsCalibrationToStop(int oldSpeed) {
			if (m_CalibrationIsToStop == true) {
				m_ContinualSpeed = oldSpeed;
				SetContinualSpeedCmd(oldSpeed, MTBCmdSetModes.WaitForMessage);
				Interlocked.Exchange(ref m_CalibrationRunning, 0);
				m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
				return true;
			}
			return false;
		}

		/** 
		 * Initialize the object from a given xml node.
		 * The node must have the structure from the REO Zenlelio DevInit.xml file.
		 * @param node The xml node of the REO Zenlelio DevInit.xml file.
		 * @param toCompare The init objekt to check for configuration changes. Can be null.
		 * @exception MTBException Throws specially the InvalidPositionValue in case of invalid position scales position values.
		 * @seealso MTBScales
		 */
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare) {
			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose) {
				Trace.WriteLine("InitFromXML", "MTBCtrlAxisREO");
				Trace.Indent();
			}
			//	Call base method
			base.InitFromXML (node, toCompare);
	
			// Read local settings
			try {
				XmlNode lXmlNode = node.SelectSingleNode("SpeedScales[@Version='300']");
				if (lXmlNode != null) {
					m_SpeedScales300 = new MTBScales();
					m_SpeedScales300.InitFromXML(lXmlNode, ref m_SpeedDefaultUnit300);
				}
			}
			catch (Exception e) {
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, e, "AxisREO \"" + Name + "\"");
			}

			// check for changes in the configuration
			//
			// If a have something to compare with...
			if (toCompare != null) {
				// The cast assumes toCompare is an AxisREO; any other type throws
				// InvalidCastException.
				MTBCtrlAxisREO lFocusToCompare = (MTBCtrlAxisREO)toCompare;
				if ((m_SpeedScales300 != lFocusToCompare.m_SpeedScales300) ||
						(m_SpeedDefaultUnit300 != lFocusToCompare.m_SpeedDefaultUnit300)) {
					ConfigurationHasChanged = true;
				}
			}

			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
				Trace.Unindent();	
		}

		public override bool InitFromHardware() {
			if (!base.InitFromHardware())
				return false; 

			try {
				// The version is multiplied by 100 and rounded so floating point noise such as
				// 2.9999 still counts as 3.00.
				if (System.Math.Round(m_Device.ApplicationVersion * 100) >= 300.0 && m_SpeedScales300 != null) {	
					// An empty version-300 scale list has no default entry, so the min and max
					// speed could not be looked up.
					if (m_SpeedScales300.Count == 0) {
						throw new MTBException(
							MTBResource.Instance.GetResString("errDefaultScale"),
							MTBExceptionCode.DRVScaleMissing,
							m_ID);
					}
					m_SpeedScales = m_SpeedScales300;
					m_SpeedDefaultUnit = m_SpeedDefaultUnit300; 
					m_MinSpeedADValue = m_SpeedScales[m_SpeedDefaultUnit].MinADValue;
					m_MaxSpeedADValue = m_SpeedScales[m_SpeedDefaultUnit].MaxADValue;
				}

				// Force busy state by set value (e.g. in case of a not available focus drive)
				int nodeStates;
				// -1 means the node states are unknown; the availability checks are then skipped.
				if ((nodeStates = ((MTBCtrlDeviceREO)m_Device).NodeStates) != -1) {
					// Bit 0 says whether the device is present, and the bit at StatusBitNr whether
					// this component is; if either is missing, init fails and the configuration is
					// flagged as changed.
					if ((nodeStates & 0x01) == 0) {
						ConfigurationHasChanged = true;
						TraceConfigChanged("Device available", "false", "true");
						return false;
					} else if (((nodeStates >> m_BaseREOComponent.StatusBitNr) & 0x01) == 0) {
						ConfigurationHasChanged = true;
						TraceConfigChanged("Component available", "false", "true");
						return false;
					} else {
						// read monitoring state
						if (m_BaseREOComponent.ReadMonitoringIsOn())
							StartMonitoring("MainCtrl");
					}
				}
			}
			catch (Exception e) {			
				ConfigurationHasChanged = true;
				TraceConfigChanged("General failure", "", "");
				throw new MTBException(
					MTBResource.Instance.GetResString("errInitFromHW"),
					MTBExceptionCode.ControlWareMissMatch,
					e);
			}
			return true;
		}

		/** 
		 * Change the value of Position.
		 * To raise events and set internal variables.
		 * @param position	New position value.
		 */
		public override void OnPositionChanged(int position) {
			// Unchanged positions raise no events, so listeners are only told about real moves.
			if (position == m_Position)
				return;

			// The measurement position is derived from the device origin and announced before the
			// base updates m_Position.
			m_DeviceMeasurementPosition = position - m_DeviceMeasurementOrigin;
			OnMeasurementPositionChanged(m_DeviceMeasurementPosition);
			m_MeasurementPosition = m_DeviceMeasurementPosition;

			// Overwrite because the offset values are transformed. And events for the user interface can be raised.
			base.OnPositionChanged(position);
		}

		/** 
		 * Moves the component to a passed absolute position.
		 * Position coordinated with focustop - REO focus: 0.0 = 25.0 = 500000 ; 0.01 = 30.0 = 900000.
		 * The microscope moves in direction of sample if value increases.
		 * @param position The absolute position in digits that shall be reached.
		 * @param mode The mode of this instance. Can be a combination of MTBCmdSetModes values. The first evaluated value is WaitForMessage.
		 * @param timeout Timeout in ms for this function. If value is <0, then the timeout is not considered. Only in case of WaitForMessage.
		 * @return true = successfull, false = failed
		 */
		public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout) {
			// The base check runs first; then targets outside the configured range are rejected
			// before anything is sent.
			if (!base.SetPositionCmd(position, mode, timeout))
				return false;
			if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
				return false;

			// The current continual speed is sent before each move, so the move uses the last
			// speed set in software.
			if (SetContinualSpeedCmd(m_ContinualSpeed, mode) == false)
				return false;
			
			m_TargetPosition = position;
			OnTargetPositionChanged(position);

			// convert the params to a can message data array, shifting right should set lowest byte first
			byte[] buffer = MTBTool.ConvertCan29Data(new object[] {position});

			// send the message
			if (m_BaseREOComponent.SendMsg(mode, 0x19, 0x09, buffer, new CompletionFuncDelegate(SetSettledState), new int[] {0}) == false)
				return false;

			return DoSynchronous(mode, timeout);
		}

		/** 
		 * Reads the actual position value from the microscope.
		 * @return The actual position
		 */
		public override int ReadPosition() {
			int result = 0;

			// Without motorization the cached position is returned without asking the device.
			if (m_Motorization == MTBMotorization.None)
				return m_Position;

			// send the message
			object returnValue;
			if (m_BaseREOComponent.SendReadMsg(0x18, 0x06, null, out returnValue, 0, new int[] {-1}) == false)
				return -1;
			
			result = MTBTool.ConvertCan29Long((byte[])returnValue, 0);
			return result;
		}

		/**
		 * Moves the REO focus in a given speed.
		 * @param speed	Move speed. Negative values moves the stage in the opposite direction.
		 * @return true = successfull, false = failed
		*/
		public override	bool MoveCmd(int speed) {
			if (!base.MoveCmd(speed))
				return false;

			// Full speed in case limits are not reached
			m_TargetPosition = (speed >= 0) ? m_MaxPositionADValue : m_MinPositionADValue;
			m_Speed = speed;

			// send the message
			bool flag;
			// Firmware below 3.0 takes the speed as one byte (plus a flag) with command 0x0B; 3.0
			// and later take a signed 16-bit value with command 0x0F.
			if (m_Device.ApplicationVersion < 3.0) {
				byte[] buffer = MTBTool.ConvertCan29Data(new object[] {(byte)speed, false});
				flag = m_BaseREOComponent.SendMsg(MTBCmdSetModes.Async, 0x19, 0x0B, buffer, null, new int[] {0, 4});
			} else {
				byte[] buffer = MTBTool.ConvertCan29Data(new object[] {(short)speed});
				flag = m_BaseREOComponent.SendMsg(MTBCmdSetModes.Async, 0x19, 0x0F, buffer, null, new int[] {0, 4}); 
			}
			
			return flag;
		}

		/**
		 * Stops the current move.
		 * @return true = successfull, false = failed
		*/
		public override bool StopCmd() {
			if (m_Motorization != MTBMotorization.Stepper)
				return false;

			// Stopping during raw calibration also cancels the calibration sequence.
			if (m_CalibrationRunning == 1)
				m_CalibrationIsToStop = true;

			// Remember as stop position
			m_TargetPosition = int.MinValue;
			m_Speed = 0;

			// send the message
			return m_BaseREOComponent.SendMsg(MTBCmdSetModes.Async, 0x19, 0x0C, null, null, new int[] {-1});
		}

		/** 
		 * Reads the continual speed value from the microscope.
		 * @return The actual continual speed
		 */
		public override int ReadContinualSpeed() {
			// send the message
			object returnValue;
			if (m_BaseREOComponent.SendReadMsg(0x18, 0x05, null, out returnValue, 0, new int[] {-1}) == false)
				return m_MinContinualSpeedADValue;
			
			int result = ((byte[])returnValue)[0];
			return result;
		}

		/** 
		 * Set the continual speed value to the microscope.
		 * @param speed The continual speed to set
		 * @return true = successfull, false = failed
		 */
		public override bool SetContinualSpeedCmd(int speed) {
			return SetContinualSpeedCmd(speed, MTBCmdSetModes.Async);
		}

		/** 
		 * Execute calibration.
		 * @return true = successfull, false = failed
		*/
		protected override bool CalibrateCmd(MTBCalibrationModes calMode, MTBCmdSetModes cmdMode, int timeout) {
			switch (calMode) {
				case MTBCalibrationModes.Park:
					// Stop
					byte[] buffer = MTBTool.ConvertCan29Data(new object[] {0});
					m_BaseREOComponent.SendMsg(MTBCmdSetModes.Async, 0x19, 0x0007, buffer, null, new int[] {0});

					OnCalibrationChanged(MTBCalibrationModes.Park);
					m_CalibrationMode = MTBCalibrationModes.Park;
					break;

				case MTBCalibrationModes.Raw:
					// Synchronize access
					if (Interlocked.Exchange(ref m_CalibrationRunning, 1) == 1)
						return false;

					OnCalibrationChanged(MTBCalibrationModes.NotDone);
					m_CalibrationMode = MTBCalibrationModes.NotDone;
					// The Error busy state is shown for the whole calibration and cleared by the
					// sequence when it ends.
					m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

					// Here the synchronous part of the operation ends and we can return
					m_CalibrationIsToStop = false;

					// Asynchronous part may run in thread
					if ((cmdMode & MTBCmdSetModes.WaitForMessage) == MTBCmdSetModes.WaitForMessage) {
						// In synchronous mode the timer limits the whole sequence; when it fires
						// it stops the drive and the call returns false.
						Timer timer = new Timer(new TimerCallback(OnCalibrationTimeout));
						timer.Change((timeout >= 0) ? timeout : m_SyncTimeout, Timeout.Infinite);
						CalibrateCmd(null);
						timer.Dispose();
						if (m_CalibrationIsToStop)
							return false;
					} else {
						// In asynchronous mode the sequence runs on the thread pool, the timeout
						// is passed as the state object, and no timeout timer is started.
						ThreadPool.QueueUserWorkItem(new WaitCallback(CalibrateCmd), (timeout >= 0) ? timeout : m_SyncTimeout);
					}
					break;	
			}
			return true; 
		}

		/** 
		 * Sets the software limit.
		 * @param upper Indicates whether the upper (true) or lower (false) limit shall be set.
		 * @param limit	upper or lower limit in digits
		 * @return true = successfull, false = failed
		*/
		protected override bool SetSWLimitCmd(bool upper, int limit) {
			// Only a lower software limit exists; requests for the upper one fail. The limit
			// argument is not sent; modes 1 and 2 go out with command 0x14.
			if (upper)
				return false;

			// Enable and set lower sw limit
			byte[] buffer = MTBTool.ConvertCan29Data(new object[] {(byte)0x1});
			if (m_BaseREOComponent.SendMsg(MTBCmdSetModes.Async, 0x19, 0x14, buffer, null, new int[] {0}) == false)
				return false;
			buffer = MTBTool.ConvertCan29Data(new object[] {(byte)0x2});
			if (m_BaseREOComponent.SendMsg(MTBCmdSetModes.Async, 0x19, 0x14, buffer, null, new int[] {0}) == false)
				return false;
			
			return true;
		}

		/** 
		 * Gets the software limit.
		 * @param upper Indicates whether the upper (true) or lower (false) limit shall be set.
		 * @return lower or upper sw limit in digits
		*/
		protected override int ReadSWLimit(bool upper) {
			if (upper)
				return m_MaxPositionADValue;
	
			// send the message
			object returnValue;
			if (m_BaseREOComponent.SendReadMsg(0x18, 0x15, null, out returnValue, 0, new int[] {-1}) == false)
				return m_MinPositionADValue;

			// Byte 0 of the reply is the enable mode; the limit value starts at byte 1.
			int result = MTBTool.ConvertCan29Long((byte[])returnValue, 1);
			if (m_Device.ApplicationVersion < 3.0)
				result = (int)System.Math.Round((double)result / 2.8935);
			return result;
		}

		/** 
		 * Enables or disables the software limit check.
		 * @param upper	Indicates whether the upper (true) or the lower (false) limit shall be set.
		 * @param enable Indicates whether the sw limit shall be enabled (true) or not (false).
		 * @return true = successfull, false = failed
		*/
		protected override bool EnableSWLimitCmd(bool upper, bool enable) {
			if (upper)
				return false;

			byte[] buffer = MTBTool.ConvertCan29Data(new object[] {(byte)((enable == true) ? 1 : 0)});
			if (m_BaseREOComponent.SendMsg(MTBCmdSetModes.Async, 0x19, 0x14, buffer, null, new int[] {0}) == false)
				return false;

			return true;
		}
		
		/** 
		 * Reads the enable state of the software limit.
		 * @param upper	Indicates whether the upper (true) or the lower (false) limit shall be read.
		 * @return Indicates whether the sw limit is enabled (true) or not (false).
		 */
		protected override bool ReadEnableSWLimit(bool upper) {
			if (upper)
				return false;
			
			object returnValue;
			if (m_BaseREOComponent.SendReadMsg(0x18, 0x15, null, out returnValue, 0, new int[] {-1}) == false)
				return false;
			
			byte result = ((byte[])returnValue)[0];
			// Modes 1 and 2 both mean enabled.
			if (result == 2)
				return true;
			else if (result == 1)
				return true;
			return false;
		}

		/** 
		 * Sets a new measurement position and origin value.
		 * @param position The value of the measurment position.
		 * @return true = successfull, false = failed
		 */
		protected override bool SetMeasurementPositionCmd(int position) {
			// New offset in case the position is greater than (less than) the real position
			int curPosition;
			// While monitoring, the cached position is current; otherwise it is read from the
			// device.
			if (!IsMonitoring)
				curPosition = ReadPosition();
			else
				curPosition = m_Position;
			// Example: current position 5000 and requested measurement position 1000 give origin
			// 4000.
			m_DeviceMeasurementOrigin = curPosition - position;
			m_DeviceMeasurementPosition = position;

			OnMeasurementOriginChanged(m_DeviceMeasurementOrigin);
			m_MeasurementOrigin = m_DeviceMeasurementOrigin; 
			OnMeasurementPositionChanged(m_DeviceMeasurementPosition);
			m_MeasurementPosition = m_DeviceMeasurementPosition;

			return true;
		}

		/** 
		 * Reads the current measurement position value. Position value is necessary because it is scheduled during monitoring.
		 * @return The actual measurement position.
		 */
		protected override int ReadMeasurementPosition() {
			// Only when not monitoring is the position read to refresh the cached value; while
			// monitoring the cached value is returned.
			if (!IsMonitoring) {
				// Current position
				int curPosition = ReadPosition(); 

				// New offset 
				m_DeviceMeasurementPosition = curPosition - m_MeasurementOrigin;
			}
			
			return m_DeviceMeasurementPosition;
		}

		/** 
		 * Sets a new measurement origin value.
		 * @param origin The new measurement origin value.
		 * @return true = successfull, false = failed
		 */
		protected override bool SetMeasurementOriginCmd(int origin) {
			// New offset in case the position is greater than (less than) the real position
			int curPosition;
			if (!IsMonitoring)
				curPosition = ReadPosition();
			else
				curPosition = m_Position;
			// Example: position 5000 and origin 4000 give measurement position 1000.
			int measPosition = curPosition - origin;

			m_DeviceMeasurementOrigin = origin;
			m_DeviceMeasurementPosition = measPosition;
			OnMeasurementOriginChanged(m_DeviceMeasurementOrigin);
			m_MeasurementOrigin = m_DeviceMeasurementOrigin; 
			OnMeasurementPositionChanged(m_DeviceMeasurementPosition);
			m_MeasurementPosition = m_DeviceMeasurementPosition;

			return true;
		}

		/** 
		 * Reads the measurement origin.
		 * @return The measurement origin
		 */
		protected override int ReadMeasurementOrigin() {
		    return m_DeviceMeasurementOrigin;
		}

		/** 
		 * Starts the subscription.
		 * @param clientID Indicates the client that has requested the operation.
		 * @return true = successfull, false = failed
		 */
		public override bool StartMonitoring(string clientID) {
			if (!base.StartMonitoring(clientID))
				return false;
			if (!m_BaseREOComponent.StartMonitoring(clientID))
				return false;

			// read the current position
			UpdatePosition(ReadPosition());
			
			// read the current status of the sw limit
			int position = ReadSWLimit(false);
			OnSWLimitChanged(false, position);
			m_LowerSWLimit = position;
						
			// read the current measure position offset
			position = ReadMeasurementOrigin();
			OnMeasurementOriginChanged(position);
			m_MeasurementOrigin = position;

			// read the current measure position
			position = ReadMeasurementPosition();
			OnMeasurementPositionChanged(position);
			m_MeasurementPosition = position;

			// read current state of the continual speed
			position = ReadContinualSpeed();
			OnContinualSpeedChanged(position);
			m_ContinualSpeed = position;

			// read current state of the limit
			ReadLimitStatus(out position);
			ProcessLimitStatus(position);

			return true;
		}

		/** 
		 * Stops the subscription.
		 * @param clientID Indicates the client that has requested the operation.
		 * @return true = successfull, false = failed
		 */
		public override bool StopMonitoring(string clientID) {
			if (!base.StopMonitoring(clientID))
				return false;
			if (!m_BaseREOComponent.StopMonitoring(clientID))
				return false;

			return true;
		}
	} // class MTBCtrlAxisREO
} // namespace
