using System;
using System.Reflection;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// The CAN axis object for a specific driver, e.g. for MS2000.
    /// </summary>
    public class MTBCtrlStageAxisMS2000 : MTBCtrlStageAxis
    {
        /// <summary>
        /// Returns the single instance of a log4net logger for this class
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region member

        /// <summary>
        /// Ramp time used for fast movements.
        /// </summary>
        protected const int RAMPTIME_FAST = 103;

        /// <summary>
        /// Ramp time used for movements with synchronsicing with CLC.
        /// </summary>
        protected const int RAMPTIME_SMOOTH = 1242;

        #region monitoring
        /// <summary>
        /// The current monitoring priority.
        /// </summary>
        protected MTBMonitoringPriorities m_MonitoringPriority;
        #endregion

        #region calibration
        /// <summary>
        /// Switch for calibration period. While calibration is active (Calibrating == true),
        /// variable is '2'. After calibration finishes, variable will be reset to '0'.
        /// '1' specifies the calibration start phase. Purpose of this is to avoid intermediate
        /// settled states at the start phase, caused by state estimation in MTBCtrlStageAxis.
        /// </summary>
        private int m_Calibrating;

        /// <summary>
        /// Synchronisation event for waiting for calibration in asynchronous mode.
        /// </summary>
        private ManualResetEvent m_CalibSyncEvent;

        /// <summary>
        /// Position at calibration limit.
        /// </summary>
        protected int m_CalibrationPosition;
        /// <summary>
        /// Switch for store calibration position while position monitoring.
        /// </summary>
        protected bool m_StoreCalibrationPosition;
        #endregion

        /// <summary>
        /// continual speed to be restored after end of MoveCmd.
        /// </summary>
        protected int m_SpeedToRestore;

        /// <summary>
        /// Lock object for speed handling.
        /// </summary>
        private object m_Locker;
        #endregion

        #region c'tor
        /// <summary>
        /// Creates a new Instance of MTBCtrlStageAxisMS2000.
        /// </summary>
        /// <param name="device">The parent device handling this axis.</param>
        /// <param name="axisNum">Axis number, in this case 1 or 2.</param>
        public MTBCtrlStageAxisMS2000(MTBCtrlDevice device, int axisNum)
            : base(device)
        {
            // The CAN ID is axisNum + 23, so axis 1 gets 24 and axis 2 gets 25. Every text command
            // below sends "X" for ID 24 and "Y" for any other ID.
            m_IsCan29 = false;
            // CAN-IDs for X, Y of MS2000 stage.
            m_CanID = axisNum + 23;

            m_HasOnOff = true;
            m_OnOff = MTBOnOff.On;
            // Three calibration modes are offered. The current mode stays none until a calibration
            // or origin reset succeeds.
            m_CalibrationModes = MTBCalibrationModes.UpperLimit |
                                 MTBCalibrationModes.LowerLimit |
                                 MTBCalibrationModes.MTBMeasurementOrigin;
            m_CalibrationMode = MTBCalibrationModes.None;
            m_HasLoadWork = false;
            m_LoadWorkType = MTBLoadWorkPosition.MTBLoadWorkLeft;
            m_HasContinualAcceleration = false;

            // Both software limits are supported. Their values start at 0 until StartMonitoring
            // reads the real ones from the controller.
            m_HasSWLimit = MTBLimits.Upper | MTBLimits.Lower;
            m_UpperSWLimit = 0;
            m_LowerSWLimit = 0;
            m_IsOnSWLimit = MTBLimits.None;

            m_MeasurementOrigin = 0;

            m_CoordinateDirection = MTBDirection.None;

            // Monitoring startup with lower priority.
            m_MonitoringPriority = MTBMonitoringPriorities.High;

            // init sync event for calibration waiting in asychronous mode
            m_CalibSyncEvent = new ManualResetEvent(false);
            // force stop in calibration state
            m_Calibrating = 0;
            m_CalibrationPosition = 0;
            m_StoreCalibrationPosition = false;

            m_AvailableCmdSetModes["SETPOSITION"] |= (MTBCmdSetModes.MTBContinueOnIrregular |
                MTBCmdSetModes.MTBContinueOnError);

            // Guards m_SpeedToRestore, which MoveCmd writes and OnSettled restores and clears.
            m_Locker = new object();
        }
        #endregion

        #region private helper methods

        /// <summary>
        /// Reads status and position and processes settled movements.
        /// </summary>
        protected void ReadAndProcessStatus()
        {
            byte[] response;
            // Reads a single status byte. If the read fails, the previous state is kept and no
            // events are raised.
            if (!((MTBCtrlDeviceMS2000)m_Device).LowLevelSendReadCommand((byte)m_CanID, (byte)126, 1, out response))
            {
                return;
            }

            ProcessStatus(response[0]);
        }

        /// <summary>
        /// Process status byte. Separate method because this is required in feedback monitoring.
        /// </summary>
        /// <param name="statusByte">Status byte after MS2000 read status CAN protocol command.</param>
        protected void ProcessStatus(byte statusByte)
        {
            // Bits 0x01 or 0x04 mean the motor is moving, 0x02 gives the on/off state, 0x10
            // settles an idle busy axis, and 0x40/0x80 report the upper/lower end switch.
            bool bm = (statusByte & 0x01) == 0x01;
            bool homed = (statusByte & 0x02) == 0x02;
            bool jm = (statusByte & 0x04) == 0x04;
            bool sb = (statusByte & 0x10) == 0x10;
            bool plus = (statusByte & 0x40) == 0x40;
            bool minus = (statusByte & 0x80) == 0x80;

            // The previous moving state must be saved before it is overwritten, because the start
            // and stop checks below compare both values.
            m_MotorWasMoving = m_MotorIsMoving;
            m_MotorIsMoving = bm || jm;

            // start of motor movement?
            // => raise monitoring priority
            if (m_MotorIsMoving && !m_MotorWasMoving)
            {
                // During calibration the axis is marked MTBCompTesting, and the start of each
                // calibration move must not replace that with running.
                if (m_IsBusy != BusyState.Busy)
                {
                    m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
                }
                ChangeMonitoring(MTBMonitoringPriorities.Normal);
            }

            // If both switch bits are set, only the upper switch is handled because of the
            // else-if.
            if (plus)
            {
                // The software limit counts as reached within m_TypADDeviation of it. For example,
                // an upper limit of 100000 with a deviation of 50 triggers from position 99950 on.
                if (m_IsUpperSWLimitEnabled && (m_Position >= (m_UpperSWLimit - m_TypADDeviation)))
                {
                    OnSWLimitReached(true, MTBLimits.Upper);
                    m_IsOnSWLimit = MTBLimits.Upper;
                }

                // The hardware limit event is raised only on entering a limit, not on every status
                // read while the switch stays active.
                if (m_IsOnLimit == MTBLimits.None)
                {
                    OnHWLimitReached(true, MTBLimits.Upper);
                    m_IsOnLimit = MTBLimits.Upper;
                }
            }
            else if (minus)
            {
                if (m_IsLowerSWLimitEnabled && (m_Position <= (m_LowerSWLimit + m_TypADDeviation)))
                {
                    OnSWLimitReached(true, MTBLimits.Lower);
                    m_IsOnSWLimit = MTBLimits.Lower;
                }

                if (m_IsOnLimit == MTBLimits.None)
                {
                    OnHWLimitReached(true, MTBLimits.Lower);
                    m_IsOnLimit = MTBLimits.Lower;
                }
            }
            else
            {
                // With neither switch active, any stored limit state is cleared and the matching
                // "left" events are raised.
                if (m_IsOnSWLimit != MTBLimits.None)
                {
                    OnSWLimitReached(false, m_IsOnSWLimit);
                    m_IsOnSWLimit = MTBLimits.None;
                }

                if (m_IsOnLimit != MTBLimits.None)
                {
                    // The calibration position is captured once, at the read where the switch is
                    // first seen released. This must happen before m_IsOnLimit is reset, and
                    // DoCalibration reads the value afterwards.
                    if (m_StoreCalibrationPosition)
                    {
                        m_CalibrationPosition = m_Position;
                        m_StoreCalibrationPosition = false;
                    }
                    OnHWLimitReached(false, m_IsOnLimit);
                    m_IsOnLimit = MTBLimits.None;
                }
            }

            // base.OnOnOffChanged is called on every status read, whether or not the state
            // changed.
            MTBOnOff enable = homed ? MTBOnOff.On : MTBOnOff.Off;
            base.OnOnOffChanged(enable);
            m_OnOff = enable;

            // stop or not moving => back to normal monitoring
            if (!m_MotorIsMoving && m_MotorWasMoving)
            {
                // The transition from moving to stopped ends the movement.
                FinishMovement();
            }

            // Covers a command that left the axis busy without a moving state ever being seen
            // between two reads.
            if (sb && (m_IsBusy != BusyState.NotBusy) && !m_MotorIsMoving && !m_MotorWasMoving)
            {
                FinishMovement();
            }
        }

        /// <summary>
        /// Reads position and status as a combined call. This may prevent some concurrency
        /// conflicts, hopefully.
        /// </summary>
        /// <returns>True if functioning, false otherwise.</returns>
        protected bool ReadPositionAndStatus(out int position, out byte statusByte)
        {
            // These values are placeholders for a failed read, so callers must check the return
            // value before using them.
            position = -1;
            statusByte = 0x00;

            byte[] response;

            if (!((MTBCtrlDeviceMS2000)m_Device).LowLevelSendReadCommand((byte)m_CanID,
                                                            (byte)108,
                                                            4,
                                                            out response))
            {
                return false;
            }

            try
            {
                // The first three bytes hold the position and the fourth holds the status. A short
                // reply throws, which is reported as false.
                position = ((MTBCtrlDeviceMS2000)m_Device).LowLevelAnswerToInt32(response, 0, 3);
                statusByte = response[3];
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Do tasks related to settled movements.
        /// </summary>
        private void FinishMovement()
        {
            // change monitoring back to normal priority
            ChangeMonitoring(MTBMonitoringPriorities.High);

            // update all data
            DoStatusMonitoring();

            // While calibrating, only the settled event is signalled so the waits in DoCalibration
            // can continue. Position is not reported as settled and the speed is not restored.
            if (m_Calibrating != 0)
            {
                // set event to finish waiting while calibrating 
                m_SettledEvent.Set();
                return;
            }

            int pos;
            if (IsMonitoring)
            {
                // position is already updated in monitoring mode
                pos = m_Position;
            }
            else
            {
                // not updated in monitoring mode
                pos = ReadPosition();
            }

            OnSettled(pos);
        }

        /// <summary>
        /// Do settled tasks.
        /// </summary>
        /// <param name="position">Settled position.</param>
        private void OnSettled(int position)
        {
            // The speed saved by MoveCmd is restored once and then cleared, under the same lock
            // MoveCmd uses to save it.
            lock (m_Locker)
            {
                if (m_SpeedToRestore != 0)
                {
                    SetContinualSpeedCmd(m_SpeedToRestore);
                }
                m_SpeedToRestore = 0;
            }

            m_LoadWorkMovePending = false;
            UpdatePosition(position);
            UpdateSettled(position);
            // The event is signalled last, so waiters see the position and settled state already
            // updated.
            m_SettledEvent.Set();
        }
        
        /// <summary>
        /// Change the monitoring priority.
        /// </summary>
        /// <param name="priority">New monitoring priority.</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ChangeMonitoring(MTBMonitoringPriorities priority)
        {
            // Repeated requests for normal priority are ignored, so each status read during a move
            // does not call ChangePositionMonitoring again. A switch back to light ultrafast is
            // always passed on.
            if ((priority == MTBMonitoringPriorities.Normal)
                && (m_MonitoringPriority == MTBMonitoringPriorities.Normal))
            {
                return;
            }

            // start or change monitoring
            ChangePositionMonitoring(priority);

            // set new priority
            m_MonitoringPriority = priority;
        }

        /// <summary>
        /// Continual axis calibration with sensitized coder wheel.
        /// </summary>
        /// <param name="calMode">Calibration mode.</param>
        public void DoCalibration(object calMode)
        {
            // Runs on the caller's thread in blocking mode or on a thread-pool thread. The object
            // parameter fits the WaitCallback signature.
            m_SettledEvent.Reset();
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
            // set state
            Interlocked.Exchange(ref m_Calibrating, 2);

            // The start position and measurement position are saved here and written back at the
            // end.
            int posStart = m_Position;
            int measposStart = m_MeasurementPosition;
            // Negative-limit mode starts in the +1 direction and every other mode in -1, then the
            // sign is multiplied by m_InvertDirectionSimulated. For example, negative limit with
            // an inversion of -1 moves in the -1 direction.
            int cal = ((MTBCalibrationModes)calMode == MTBCalibrationModes.LowerLimit) ? 1 : -1;
            cal *= m_InvertDirectionSimulated;

            // go to limit and calibrate
            m_TargetPosition = 0;
            // The axis runs at maximum speed toward the switch. The wait ends on the settled event
            // or after 60 s.
            if (!MoveCmd(cal * m_MaxSpeedADValue))
            {
                FinishCalibration(m_ContinualSpeed);
                return;
            }
            m_SettledEvent.WaitOne(60000, false);

            // If no end switch is active after the wait, including after a 60 s timeout,
            // calibration ends here.
            if (m_IsOnLimit == MTBLimits.None)
            {
                FinishCalibration(m_ContinualSpeed);
                return;
            }

            // go further away into other direction
            cal *= -1;
            m_SettledEvent.Reset();
            // The continual speed is saved now because the following steps overwrite it. Every
            // later exit restores this value.
            int contspeed = m_ContinualSpeed;
            SetContinualSpeedCmd(m_MaxContinualSpeedADValue);
            // Backs off 30000 steps in the opposite direction at maximum speed, blocking for up to
            // 20 s.
            if (!SetPositionCmd(m_Position + cal * 30000,
                         MTBCmdSetModes.Synchronous, 20000))
            {
                FinishCalibration(contspeed);
                return;
            }
            
            // then approach limit and calibrate at instance of entering limit
            cal *= -1;
            m_SettledEvent.Reset();
            // Approaches the switch again at speed 1000, so the switch is entered slowly.
            if (!MoveCmd(cal * 1000))
            {
                FinishCalibration(contspeed);  
                return;
            }
            m_SettledEvent.WaitOne(60000, false);

            // release limit switch and finish calibration
            // (switch on only turned off after leaving 7500 steps)
            cal *= -1;
            m_SettledEvent.Reset();
            // This flag must be set before the move, because ProcessStatus stores the position at
            // the moment the switch releases during this slow 7500-step move at speed 200.
            m_StoreCalibrationPosition = true;
            SetContinualSpeedCmd(200);
            if (!SetPositionCmd(m_Position + cal * 7500,
                         MTBCmdSetModes.Synchronous, 20000))
            {
                FinishCalibration(contspeed);
                return;
            }

            m_SettledEvent.Reset();
            // hold calibrated position
            SetContinualSpeedCmd(m_MaxContinualSpeedADValue);
            // Drives back to the position the calibration started from.
            SetPositionCmd(posStart,
                         MTBCmdSetModes.Synchronous, -1);

            // The offset is from the switch-release position to the current position. For example,
            // release at 12000 and current 50000 gives 38000, which is sent as the new value for
            // this axis.
            int measPositionOffset = m_Position - m_CalibrationPosition;

            // use motorized controller calibration command
            if (!((MTBCtrlDeviceMS2000)m_Device).HighLevelSendCommand(
                    string.Format("H {0}={1}", m_CanID == 24 ? "X" : "Y", measPositionOffset)))
            {
                FinishCalibration(contspeed);
                return;
            }

            //wait until command is finished => ASI strange behaviour !!!!
            System.Threading.Thread.Sleep(400);

            // Writes back the measurement position saved at the start, so calibration does not
            // shift it.
            SetMeasurementPositionCmd(measposStart);
            OnCalibrationChanged((MTBCalibrationModes)calMode);
            m_CalibrationMode = (MTBCalibrationModes)calMode;

            FinishCalibration(contspeed);
        }

        /// <summary>
        /// Finishing calibration at end or when failure.
        /// </summary>
        private void FinishCalibration(int speedToRestore)
        {
            // The flag is cleared before FinishMovement, so that FinishMovement reports the
            // settled position normally instead of only signalling the event.
            Interlocked.Exchange(ref m_Calibrating, 0);
            FinishMovement();
            m_ContinualSpeed = speedToRestore;
            SetContinualSpeedCmd(m_ContinualSpeed);
            // Only monitoring started by CalibrateCmd under this client ID is stopped. Monitoring
            // held by other clients continues.
            if (IsMonitoringForClient("MTBCtrlAxisMS2000"))
            {
                StopMonitoring("MTBCtrlAxisMS2000");
            }
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
        }

        /// <summary>
        /// Call spin drive with given speed.
        /// </summary>
        /// <param name="speed">Speed for spin drive, negative means reverse. If speed 0, Spin stops</param>
        /// <returns>true if driver was able to process command and false otherwise</returns>
        public bool Spin(int speed)
        {
            //NOTE - For whatever reason Spin using Backlash requires a command in this format....
            m_TargetPosition = (speed >= 0) ? m_MaxPositionADValue : m_MinPositionADValue;
            m_Speed = speed;

            string response;
            // Speed 0 stops the axis. Otherwise the target is set to the travel end in the
            // direction of the speed's sign.
            if (!((MTBCtrlDeviceMS2000)m_Device).HighLevelSendReadCommand(
                  string.Format("@ {0}={1}", m_CanID == 24 ? "X" : "Y", speed), out response))
            {
                m_Speed = speed;
                m_TargetPosition = Int32.MinValue;

                return false;
            }

            return true;
        }
        #endregion

        #region public overrides

        /// <summary>
        /// Does additionaly stuff for the axis: setup monitoring and read additional values.
        /// </summary>
        public override bool StartMonitoring(string clientID)
        {
            if (!base.StartMonitoring(clientID))
            {
                return false;
            }

            // Status is processed once here, so on/off and limit states are set without waiting
            // for the first monitoring cycle.
            ReadAndProcessStatus();

            // read values once
            m_Position = ReadPosition();
            // software limits
            m_UpperSWLimit = ReadSWLimit(true);
            m_LowerSWLimit = ReadSWLimit(false);
            // measurement origin and position
            m_MeasurementOrigin = ReadMeasurementOrigin();
            m_MeasurementPosition = ReadMeasurementPosition();
            // ramp time and continual speed
            m_ContinualSpeed = ReadContinualSpeed();
            m_ContinualAcceleration = ReadContinualAcceleration();

            return true;
        }

        /// <summary>
        /// Send set on/off.
        /// </summary>
        /// <param name="onOff"></param>
        /// <returns></returns>
        protected override bool SetOnOffCmd(MTBOnOff onOff)
        {
            string response;
            if (!((MTBCtrlDeviceMS2000)m_Device).HighLevelSendReadCommand(
                  string.Format("MC {0}{1}", m_CanID == 24 ? "X" : "Y", onOff == MTBOnOff.On ? "+" : "-"), out response))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Read OnOff state.
        /// </summary>
        /// <returns></returns>
        protected override MTBOnOff ReadOnOff()
        {
            // read status when monitoring not active
            if (!IsMonitoring)
            {
                ReadAndProcessStatus();
            }
            return m_OnOff;
        }

        /// <summary>        
        /// Reading current position from MS2000. Position A und D value
        /// must take care of the direction.
        /// </summary>        
        /// <returns>Current position</returns>
        public override int ReadPosition()
        {
            byte[] response;
            // Reads a three-byte position. Returns -1 if the read fails.
            if (!((MTBCtrlDeviceMS2000)m_Device).LowLevelSendReadCommand((byte)m_CanID, (byte)97, 3, out response))
            {
                return -1;
            }

            // convert the returned answer to an integer position value.
            return ((MTBCtrlDeviceMS2000)m_Device).LowLevelAnswerToInt32(response);
        }

        /// <summary>
        /// Set position. Method overrides set position of MTBCtrlContinual due to optional
        /// use of maximum speed for controller movement =>
        /// Calling SetContinualSpeedCmd().
        /// </summary>
        /// <param name="position">Target position.</param>
        /// <param name="mode">Movement mode (USB, smooth animation)</param>
        /// <param name="timeout">Timeout.</param>
        /// <returns>True on success, false otherwise.</returns>
        public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            // The base checks run first. Their rejection ends the command before anything is sent.
            if (!base.SetPositionCmd(position, mode, timeout))
            {
                return false;
            }

            // Targets outside the min/max travel are rejected.
            if ((position < m_MinPositionADValue) || (position > m_MaxPositionADValue))
            {
                return false;
            }

            // A target equal to the current position returns false and sends nothing, so no
            // settled event follows. With monitoring active the cached position is compared,
            // otherwise a fresh read.
            if (IsMonitoring)
            {
                if (position == m_Position)
                {
                    return false;
                }
            }
            else
            {
                if (position == ReadPosition())
                {
                    return false;
                }
            }

            // Approach mode uses the long ramp and every other mode the short one.
            int accelTime = RAMPTIME_FAST;
            if ((mode & MTBCmdSetModes.MTBApproach) == MTBCmdSetModes.MTBApproach)
            {
                accelTime = RAMPTIME_SMOOTH;
            }
            // The ramp is sent before every target, so each move uses the ramp for its own mode.
            if (!SetContinualAccelerationCmd(accelTime))
            {
                return false;
            }

            // The target is announced before the move command is sent.
            m_TargetPosition = position;
            OnTargetPositionChanged(position);
            byte[] parameters = ((MTBCtrlDeviceMS2000)m_Device).LowLevelInt32ToParameters(position, 3);
            if (!((MTBCtrlDeviceMS2000)m_Device).LowLevelSendCommand((byte)m_CanID, (byte)84, parameters))
            {
                return false;
            }

            // raise monitoring priority
            ChangeMonitoring(MTBMonitoringPriorities.Normal);

            // DoSynchronous applies the blocking or non-blocking wait that the mode requests.
            if (!DoSynchronous(mode, timeout))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Given a continual speed. Method overrides set position of MTBCtrlContinual due to optional
        /// use of maximum speed for controller movement =>
        /// Calling SetContinualSpeedCmd().
        /// </summary>
        /// <param name="speed">Movement speed.</param>
        /// <returns>True on success, false otherwise.</returns>
        public override bool MoveCmd(int speed)
        {
            if (!base.MoveCmd(speed))
            {
                return false;
            }

            // Speeds whose magnitude is below the minimum, including 0, stop the axis instead of
            // moving it.
            if (Math.Abs(speed) < m_MinContinualSpeedADValue)
            {
                // speed too low => stop movement instead
                return StopCmd();
            }

            lock (m_Locker)
            {
                // change speed if different to continual speed
                if (speed != m_ContinualSpeed)
                {
                    // The old speed is saved so OnSettled restores it once the move ends.
                    m_SpeedToRestore = m_ContinualSpeed;
                    SetContinualSpeedCmd(Math.Abs(speed));
                }

                // move to maximum position
                m_TargetPosition = (speed >= 0) ? m_MaxPositionADValue : m_MinPositionADValue;
                // A continual move is sent as a position move to the travel end in the direction
                // of the speed's sign.
                m_Speed = speed;
                if (!SetPositionCmd(m_TargetPosition, MTBCmdSetModes.Default, -1))
                {
                    // On failure, the speed and target are reset so no move is shown as pending.
                    m_Speed = 0;
                    m_TargetPosition = Int32.MinValue;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Simply stop the movement.
        /// </summary>
        /// <returns></returns>
        public override bool StopCmd()
        {
            // Stopping is done through Spin with speed 0.
            return Spin(0);
        }

        /// <summary>
        /// Read continual speed from controller.
        /// </summary>
        /// <returns>Continual speed in A/D values.</returns>
        public override int ReadContinualSpeed()
        {
            int continualSpeed = -1;

            byte[] response;
            // Reads a two-byte speed. Returns -1 if the read or the conversion fails.
            if (!((MTBCtrlDeviceMS2000)m_Device).LowLevelSendReadCommand((byte)m_CanID, (byte)115, 2, out response))
            {
                return continualSpeed;
            }
            
            try
            {
                continualSpeed = ((MTBCtrlDeviceMS2000)m_Device).LowLevelAnswerToInt32(response);
            }
            catch
            {
            };
            return continualSpeed;
        }

        /// <summary>
        /// Set continual speed in controller.
        /// </summary>
        /// <param name="speed">Continual speed in A/D values.</param>
        /// <returns>True on success, false otherwise.</returns>
        public override bool SetContinualSpeedCmd(int speed)
        {
            // Sends a two-byte value and does not update m_ContinualSpeed. Callers that need it
            // changed set it themselves.
            byte[] parameters = ((MTBCtrlDeviceMS2000)m_Device).LowLevelInt32ToParameters(speed, 2);
            return ((MTBCtrlDeviceMS2000)m_Device).LowLevelSendCommand((byte)m_CanID, (byte)83, parameters);
        }

        /// <summary>
        /// Read ramp time. 
        /// </summary>
        /// <returns>Ramp time in A/D values.</returns>
        public override int ReadContinualAcceleration()
        {
            int acceleration = -1;
            string response;
            if (!((MTBCtrlDeviceMS2000)m_Device).HighLevelSendReadCommand(
                  string.Format("AC {0}?", m_CanID == 24 ? "X" : "Y"), out response))
            {
                return acceleration;
            }
            // Skips a two-character prefix in the reply. A non-numeric rest makes Int32.Parse
            // throw a FormatException.
            acceleration = Int32.Parse(response.Substring(2, response.Length - 2), System.Globalization.NumberFormatInfo.InvariantInfo);
            return acceleration;
        }

        /// <summary>
        /// Set ramp time.
        /// </summary>
        /// <param name="accel">Ramp time in A/D values.</param>
        /// <returns>True on success, false otherwise.</returns>
        public override bool SetContinualAccelerationCmd(int accel)
        {
            string response;
            if (!((MTBCtrlDeviceMS2000)m_Device).HighLevelSendReadCommand(
                  string.Format("AC {0}={1}", m_CanID == 24 ? "X" : "Y", accel), out response))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Set software limits.
        /// </summary>
        /// <param name="upper">Flag indicating upper/lower limit.</param>
        /// <param name="limit">Software limit.</param>
        protected override bool SetSWLimitCmd(bool upper, int limit)
        {
            // 10000 steps per mm (1000 steps per inch)
            double value = (double)limit / 10000.0;

            // Worked example: a limit of 123456 steps is sent as "12.346". Three decimals in
            // invariant culture give a resolution of 10 steps.
            string response;
            if (!((MTBCtrlDeviceMS2000)m_Device).HighLevelSendReadCommand(
                  string.Format(CultureInfo.InvariantCulture, "{0} {1}={2:F3}",
                                 upper ? "SU" : "SL", m_CanID == 24 ? "X" : "Y", value),
                     out response))
            {
                return false;
            }

            // Setting a limit also enables it, and the events are raised before the fields change.
            OnSWLimitChanged(upper, limit);
            if (upper)
            {
                m_UpperSWLimit = limit;
            }
            else
            {
                m_LowerSWLimit = limit;
            }
            base.OnSWLimitEnabled(upper, true);
            if (upper)
            {
                m_IsUpperSWLimitEnabled = true;
            }
            else
            {
                m_IsLowerSWLimitEnabled = true;
            }
            return true;
        }

        /// <summary>
        /// Read software limit.
        /// </summary>
        /// <param name="upper">Flag indication upper/lower software limit.</param>
        /// <returns>Software limit in A/D value.</returns>
        protected override int ReadSWLimit(bool upper)
        {
            string response;
            if (!((MTBCtrlDeviceMS2000)m_Device).HighLevelSendReadCommand(
                              string.Format("{0} {1}?", upper ? "SU" : "SL",
                                                        m_CanID == 24 ? "X" : "Y"),
                     out response))
            {
                return -1;
            }
            // The reverse conversion turns "12.346" into 123460, so a round trip can differ from
            // the value set by up to 5 steps.
            return (int)Math.Round(Double.Parse(response.Substring(2, response.Length - 2),
                              System.Globalization.NumberFormatInfo.InvariantInfo) * 10000.0);
        }

        /// <summary>
        /// Switching surveillance on/off at not existing/existing software limit.
        /// </summary>
        /// <param name="upper">Flag indicating upper/lower software limit.</param>
        /// <param name="enable">Switch for on/off</param>
        /// <returns>True on success, false otherwise.</returns>
        protected override bool EnableSWLimitCmd(bool upper, bool enable)
        {
            int limit;
            if (enable)
            {
                limit = upper ? m_UpperSWLimit : m_LowerSWLimit;
            }
            else
            {
                // Disabling writes the travel extreme as the limit. The stored limit is kept, so
                // enabling again sends it back.
                limit = upper ? m_MaxPositionADValue : m_MinPositionADValue;
            }
            // 10000 steps per mm (1000 steps per inch)
            double value = (double)limit / 10000.0;

            string response;
            if (!((MTBCtrlDeviceMS2000)m_Device).HighLevelSendReadCommand(
              string.Format(CultureInfo.InvariantCulture, "{0} {1}={2:F3}",
                  upper ? "SU" : "SL", m_CanID == 24 ? "X" : "Y", value),
              out response))
            {
                return false;
            }

            base.OnSWLimitEnabled(upper, enable);
            if (upper)
            {
                m_IsUpperSWLimitEnabled = enable;
            }
            else
            {
                m_IsLowerSWLimitEnabled = enable;
            }
            return true;
        }

        /// <summary>
        /// Controlling calibration.
        /// </summary>
        /// <param name="calMode">Mode for calibration.</param>
        /// <param name="cmdMode">Mode for command execution.</param>
        /// <param name="timeout">Maximum idle time.</param>
        /// <returns>True if calibration initialised, false otherwise.</returns>
        protected override bool CalibrateCmd(MTBCalibrationModes calMode, MTBCmdSetModes cmdMode, int timeout)
        {
            // calibration of measurement position need handling in axis
            // because "command set measurement position" is directly mapped on
            // "get position" command
            if (calMode == MTBCalibrationModes.MTBMeasurementOrigin)
            {
                // Origin calibration does not move the axis. It only resets the controller
                // position and then writes back the saved measurement position.
                int measpos;
                if (IsMonitoring)
                {
                    measpos = m_MeasurementPosition;
                }
                else
                {
                    measpos = ReadMeasurementPosition();
                }
                if (!((MTBCtrlDeviceMS2000)m_Device).HighLevelSendCommand(
                     string.Format("H {0}", m_CanID == 24 ? "X" : "Y")))
                {
                    return false;
                }

                //wait until command is finished => ASI strange behaviour !!!!
                System.Threading.Thread.Sleep(400);

                SetMeasurementPositionCmd(measpos);
                OnCalibrationChanged(MTBCalibrationModes.MTBMeasurementOrigin);
                m_CalibrationMode = MTBCalibrationModes.MTBMeasurementOrigin;
                return true;
            }

            // Monitoring is started under this client ID because the settled events that
            // DoCalibration waits on come from status monitoring. FinishCalibration stops it
            // again.
            if (!IsMonitoring)
            {
                StartMonitoring("MTBCtrlAxisMS2000");
            }

            try
            {
                // Sets the start phase. If another calibration is already starting or
                // running, this request returns false.
                if (Interlocked.CompareExchange(ref m_Calibrating, 1, 0) != 0)
                {
                    return false;
                }

                // execute calibration
                if ((cmdMode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
                {
                    DoCalibration(calMode);
                }
                else if (ThreadPool.QueueUserWorkItem(DoCalibration, calMode))
                {
                    // In asynchronous mode the wait lasts until DoCalibration sets 2, or until the
                    // timeout (m_SyncTimeout if negative), polling every 20 ms. The int
                    // subtraction of TickCount stays correct when the counter wraps.
                    int tick = System.Environment.TickCount;
                    while (m_Calibrating != 2 &&
                              (System.Environment.TickCount - tick) <
                                         (timeout >= 0 ? timeout : m_SyncTimeout))
                    {
                        Thread.Sleep(20);
                    }
                }
            }
            catch
            {
                throw;
            }
            return true;
        }

        /// <summary>
        /// This method gets called if a position change has occured. We could continue as usual,
        /// but to obtain a faster propagation of the event we proceed a little bit more than usual.
        /// </summary>
        public override void DoPositionChangedMonitoring()
        {
            try
            {
                int newPos;
                byte statusByte;
                // Position and status come from one reply, so ProcessStatus works with the
                // position read together with that status.
                if (ReadPositionAndStatus(out newPos, out statusByte))
                {
                    UpdatePosition(newPos);
                    ProcessStatus(statusByte);
                }

                base.DoPositionChangedMonitoring();
            }
            catch (Exception)
            {
                // Noting to do here. We will catch the next error somewhere else!!!
            }
        }
        #endregion

        #region dispose
        /// <summary>
        /// Reset drive properties.
        /// </summary>
        /// <param name="disposing"></param>
        /// <returns></returns>
        protected override void Dispose(bool disposing)
        {
            // Before base disposal, the limits are opened to full travel and the ramp and speed
            // are reset on the controller. Any exception is ignored, and base.Dispose always runs
            // in finally.
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Dispose");
                }

                // release limits
                EnableSWLimitCmd(true, false);
                EnableSWLimitCmd(false, false);

                // restore standard values
                SetContinualAccelerationCmd(RAMPTIME_FAST);
                SetContinualSpeedCmd(m_MaxContinualSpeedADValue);
                return;
            }
            catch
            {
                // catch all possible exceptions, because we release resources!
                return;
            }
            finally
            {
                // call base dispose
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
