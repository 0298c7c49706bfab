/*
 * Controls one axis of a CAN-connected motor controller by sending text commands, each starting
 * with a letter chosen by the axis number. It also tracks motion, hardware limits, the load/work
 * state and calibration. Each status monitoring pass calls ReadLoadWork and then ReadStatus.
 * ReadStatus decodes the moving and limit bits from the "m1" reply, raises the busy state and
 * monitoring priority when motion starts, and calls FinishMovement when motion stops.
 * FinishMovement either wakes a waiting calibration through m_SettledEvent or reports the position
 * as settled. DoCalibration, reached through CalibrateCmd for coarse and reference modes, chains
 * moves that each wait on that event, so status monitoring has to be running while it executes.
 */
using System;
using System.Xml;
using System.Threading;

using ZENLELIO.MTB.Api;

using log4net;
using System.Reflection;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlAxisMCU28 : MTBCtrlCan11Axis, IMTBStageAxis
    {
        #region Attribute
        /// <summary>
        /// Set in Init from the device's "MTBStage" component, so Init must run before IsBusyState
        /// is set or OnPositionSettled is called.
        /// </summary>
        protected MTBCtrlStage m_Stage;

        /// <summary>
        /// Samplingtime of the motorcontroller
        /// </summary>
        protected double m_SamplePeriod;

        /// <summary>
        /// Type of the load and work position
        /// </summary>
        protected LoadPosition m_LoadPosition;

        /// <summary>
        /// is the command load work  pending
        /// </summary>
        protected bool m_LoadWorkMovePending;
        /// <summary>	
        /// last work position
        /// </summary>
        protected Int32 m_WorkPosition;

        /// <summary>
        /// Lets ReadStatus skip one pass after a forced-busy command before it treats a motor that
        /// is not moving as finished. FinishMovement sets it back to true.
        /// </summary>
        private bool m_FirstRun = true;

        /// <summary>
        /// is the command calibration pending
        /// </summary>
        protected bool m_CalibrationPending = false;
        /// <summary>
        /// Position read by ReadStatus as the axis leaves a limit during calibration. DoCalibration
        /// subtracts it from the start position to get the new controller position.
        /// </summary>
        protected Int32 m_CalibrationPosition = 0;
        /// <summary>
        /// DoCalibration sets this before its last slow move off the limit, so ReadStatus captures
        /// m_CalibrationPosition once and then clears the flag.
        /// </summary>
        protected bool m_StoreCalibrationPosition = false;

        /// <summary>
        /// Tracks the priority last passed to ChangeStatusMonitoring, so ReadStatus raises it only
        /// once per move.
        /// </summary>
        protected MTBMonitoringPriorities m_MonitoringPriority = MTBMonitoringPriorities.Normal;
        /// <summary>
        /// True after SetPositionCmd starts a move. A later SetPositionCmd stops that move first,
        /// and FinishMovement clears the flag.
        /// </summary>
        private bool m_TrapezMoveRunning = false;
        #endregion

        #region Konstruktor
        public MTBCtrlAxisMCU28(MTBCtrlDevice device, int axisNum) : base(device)
        {
            // Init uses the CAN ID to derive the command prefix letter.
            m_CanID = axisNum;
            m_HasOnOff = true;
            m_OnOff = MTBOnOff.On;
            m_CalibrationModes = MTBCalibrationModes.MTBCalibrationModes_Fine | MTBCalibrationModes.MTBCalibrationModes_Coarse | MTBCalibrationModes.MTBCalibrationModes_Reference;
            m_CalibrationMode = MTBCalibrationModes.Undefined;
            m_HasLoadWork = true;
            m_LoadWorkType = MTBLoadWorkPosition.None;
            m_UpperSWLimit = 0;
            m_LowerSWLimit = 0;
            m_IsOnSWLimit = MTBLimits.None;
            m_MeasurementOrigin = 0;
            m_CoordinateDirection = MTBDirection.MTBDirection_Negative;
            m_HasHandwheelOnOff = true;
            // With this value, MoveCmd sends "IV" only from about 962 steps upward, because
            // (int)(961.5 * 0.00052 + 0.5) = 1.
            m_SamplePeriod =0.00052;

            m_LoadPosition = LoadPosition.NegativeLimit;
            m_LoadWorkMovePending = false;
            m_WorkPosition = Int32.MinValue;
        }
        #endregion

        #region Methoden
        /// <summary>
        /// Ends the movement of an axis
        /// </summary>
        private void FinishMovement(int posVal)
        {
            // Drops the priority raised in ReadStatus and resets the move flags before signalling,
            // so a woken waiter sees the axis idle.
            ChangeStatusMonitoring(MTBMonitoringPriorities.Normal);
            m_MonitoringPriority = MTBMonitoringPriorities.Normal;
            m_TrapezMoveRunning = false;
            m_FirstRun = true;

            // During calibration only the event is set, so DoCalibration can chain its next move
            // without the position being reported as settled or the busy state cleared.
            if (m_CalibrationPending)
                m_SettledEvent.Set();
            else
            {
                // set the IsBusy state back to 0
                OnSettled(posVal);
            }
        }


        /// <summary>
        /// settles the movement of an axis
        /// </summary>
        private void OnSettled(int position)
        {
            // Clearing this lets ReadLoadWork report WORK instead of None on the next pass when no
            // load limit is active.
            m_LoadWorkMovePending = false;
            UpdatePosition(position);
            UpdateSettled(position);
            // Signal Dll that movement has finished (Timeout!)
            m_SettledEvent.Set();
        }


        /// <summary>
        /// Reads the status of the axis
        /// </summary>
        protected void ReadStatus()
        {
            object result;
            // If the read fails, the whole pass is skipped and the moving and limit state stay
            // unchanged.
            if (!SendReadMessage(0, 0, 0, m_CommandPrefix + "m1", out result))
                return;

            // The reply is a decimal number: bit 0 means moving, bit 1 the negative limit, bit 2
            // the positive limit. For example, "5" (binary 101) means moving and on the positive
            // limit. Non-numeric text throws, and DoStatusMonitoring swallows that exception.
            byte Status = Byte.Parse((string)result);

            bool movingnow = ((Status & 0x1) == 1);

            bool positiveHWLimit = ((Status >> 2 & 0x1) == 1);

            bool negativeHWLimit = ((Status >> 1 & 0x1) == 1);

            // The previous value is kept so that start and stop edges can be detected below.
            m_MotorWasMoving = m_MotorIsMoving;
            m_MotorIsMoving = movingnow;

            // On the start edge the axis is marked busy and polled at high priority while it
            // moves.
            if (m_MotorIsMoving && !m_MotorWasMoving)
            {
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
                if (m_MonitoringPriority == MTBMonitoringPriorities.Normal)
                {
                    ChangeStatusMonitoring(MTBMonitoringPriorities.High);
                    m_MonitoringPriority = MTBMonitoringPriorities.High;
                }
            }

            // if the positive hardware limit is reached
            if (positiveHWLimit)
            {
                // A limit is reported only on the change from None, so repeated polls on the
                // switch raise no further events. If both bits are set, the positive limit wins.
                if (m_IsOnLimit == MTBLimits.None)
                {
                    // OnHWLimitReached pos.
                    OnHWLimitReached(true, MTBLimits.Upper);
                    m_IsOnLimit = MTBLimits.Upper;
                }
            }
            else
            {
                // if the negative hardware limit is reached
                if (negativeHWLimit)
                {
                    if (m_IsOnLimit == MTBLimits.None)
                    {
                        // OnHWLimitReached neg.
                        OnHWLimitReached(true, MTBLimits.Lower);
                        m_IsOnLimit = MTBLimits.Lower;
                    }
                }
                else
                {
                    // On leaving a limit during calibration, the first position read after the
                    // switch releases becomes the reference for DoCalibration.
                    if (m_IsOnLimit != MTBLimits.None)
                    {
                        if (m_StoreCalibrationPosition)
                        {
                            m_CalibrationPosition = ReadPosition();
                            m_StoreCalibrationPosition = false;
                        }
                        // OnHWReset
                        OnHWLimitReached(false, m_IsOnLimit);
                        m_IsOnLimit = MTBLimits.None;
                    }
                }
            }
          
            // On the stop edge the move is finished with a freshly read position.
            if (!m_MotorIsMoving && m_MotorWasMoving)
                FinishMovement(ReadPosition());
            // workaround CanMonitoring works to fast!
            else if (!m_MotorIsMoving && IsBusy)
            {
                // The motor was never seen moving but the axis is busy, so the command may not
                // have started yet. With BusyForced set, the first such pass is skipped and the
                // next one finishes the move.
                if (((m_IsBusy & BusyState.BusyForced) == BusyState.BusyForced) && m_FirstRun)
                {
                    m_FirstRun = false;
                    return;
                }
                FinishMovement(ReadPosition());
            }
        }

        #region Kalibration
        /// <summary>
        /// Executes the function "DoCalibration", to calibrate the axis
        /// </summary>
        /// <param name="calMode"></param>
        public void DoCalibration(Object calMode)
        {
            // Resetting the event before the first move means only a FinishMovement from this
            // sequence releases the wait below.
            m_SettledEvent.Reset();
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.BusyForced);
            
            int currPos = m_Position;                       // save actual Position
            int oldMP = m_MeasurementPosition;

            // Reference mode starts with a positive speed and the other modes with a negative one;
            // both are then multiplied by the simulation inversion factor.
            int invertDirection = ((MTBCalibrationModes)calMode == MTBCalibrationModes.MTBCalibrationModes_Reference) ? 1 : -1;
            invertDirection = invertDirection * m_InvertDirectionSimulated;

            m_CalibrationPending = true;
            m_TargetPosition = 0;

            // drive to limit!
            if (!MoveCmd(invertDirection * m_MaxSpeedADValue))
            {
                m_CalibrationPending = false;
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                return;
            }
            // Waits up to 60 s. The result is ignored; the limit check below decides whether
            // calibration goes on.
            m_SettledEvent.WaitOne(60000, false);

            // If the axis stopped anywhere other than a limit, calibration ends without changing
            // anything.
            if (m_IsOnLimit == MTBLimits.None)
            {
                m_CalibrationPending = false;
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                return;
            }

            // Reverses and backs off 3000 / m_StepSize positions at full continual speed,
            // synchronously, with a 20 s timeout. For example, a step size of 0.5 gives 6000.
            invertDirection *= -1;
            m_SettledEvent.Reset();

            int contSpeed = m_ContinualSpeed;      // save old contSpeed
            m_ContinualSpeed = m_MaxContinualSpeedADValue;  // set contSpedd for setCmd

            // drive away from limit
            if (!SetPositionCmd(m_Position + invertDirection * (int)(3000 / m_StepSize), MTBCmdSetModes.Synchronous, 20000))
            {
                m_ContinualSpeed = contSpeed;
                m_CalibrationPending = false;
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                return;
            }

            invertDirection *= -1;
            m_SettledEvent.Reset();

            // drive slowly to limit
            if (!MoveCmd(invertDirection * 2000 * 10000))
            {
                m_ContinualSpeed = contSpeed;
                m_CalibrationPending = false;
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                return;
            }
            m_SettledEvent.WaitOne(60000, false);

            invertDirection *= -1;

            m_SettledEvent.Reset();
            // Leaves the limit at the minimum continual speed, so the position that ReadStatus
            // stores when the switch releases is as precise as possible.
            m_StoreCalibrationPosition = true;
            m_ContinualSpeed = 1;           // set contSpeed to minimum

            // drive away from limit
            if (!SetPositionCmd(m_Position + invertDirection * (int)(1000 / m_StepSize), MTBCmdSetModes.Synchronous, 20000))
            {
                m_StoreCalibrationPosition = false;
                m_ContinualSpeed = contSpeed;
                m_CalibrationPending = false;
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                return;
            }

            m_SettledEvent.Reset();
            m_ContinualSpeed = m_MaxContinualSpeedADValue;
            // Returns to the starting position at full speed with no timeout.
            SetPositionCmd(currPos, MTBCmdSetModes.Synchronous, -1);

            m_ContinualSpeed = contSpeed;

            // For example, a start position of 5000 and a calibration position of 1200 give 3800,
            // which is written to the controller as its new position.
            int calPosition = -m_CalibrationPosition + currPos;

            string NewCalPosCmd = calPosition.ToString("X6");
            // A negative value formats as eight hex digits, so only the last six are kept. For
            // example, -1 gives "FFFFFFFF" and then "FFFFFF".
            if (NewCalPosCmd.Length > 6)
            {
                NewCalPosCmd = NewCalPosCmd.Substring(NewCalPosCmd.Length - 6);
            }

            m_SettledEvent.Reset();
            SendMessage(0, 0, 0, m_CommandPrefix + "P" + NewCalPosCmd);
            // Allows up to 2 s for the controller to take the new position; the result is not
            // checked.
            m_SettledEvent.WaitOne(2000, false);

            // Restores the measurement position saved at the start.
            SetMeasurementPositionCmd(oldMP);

            OnCalibrationChanged((MTBCalibrationModes)calMode);
            m_CalibrationMode = (MTBCalibrationModes)calMode;
            // Cleared before FinishMovement, so it reports calPosition as settled and clears the
            // busy state instead of only signalling.
            m_CalibrationPending = false;

            FinishMovement(calPosition);

            // Removes the monitoring client added by CalibrateCmd, if it is still registered.
            if (IsMonitoringForClient("MTBCtrlAxisMCU28"))
                StopMonitoring("MTBCtrlAxisMCU28");
        }
        #endregion


        #endregion


        #region Overrider

        #region Properties
        public override BusyState IsBusyState
        {
            get
            {
                return base.IsBusyState;
            }
            set
            {
                // When becoming busy, the stage is told first. When becoming NotBusy, the axis
                // state is cleared first, so the stage is told only after this axis already
                // reports NotBusy.
                if (value != BusyState.NotBusy)
                {
                    m_Stage.UpdateBusy(value);
                    base.IsBusyState = value;
                }
                else
                {
                    base.IsBusyState = value;
                    m_Stage.UpdateBusy(value);
                }
            }
        }
        #endregion //Properties

        #region Methoden
        #region Kommunikation
        public override void OnPositionSettled(int position) 
        { 
             base.OnPositionSettledRaw(position); 
             
             // Reports NotBusy only while the stage updates its settled state, then restores the
             // field before the device clears the busy state.
             BusyState tmpBusyState = IsBusyState; 
             m_IsBusy = BusyState.NotBusy; 
             m_Stage.UpdateSettled(); 
             m_IsBusy = tmpBusyState; 
             
             m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy); 
        }
        /// <summary>
        /// Reads the initial data of the axis out of a xmlnode
        /// </summary>
        /// <param name="node">xmlnode with the inital data of the axis</param>
        /// <param name="toCompare">Axis with the config to compare</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");
            base.InitFromXML(node, toCompare);

            //get Info out of the node
            try
            {
                // The optional LoadPosition element is parsed case-insensitively after trailing
                // spaces and commas are trimmed. If it is absent, the constructor's NegativeLimit
                // stays. A bad value becomes an MTBException with the config-file error code.
                XmlNode tempNode = node["LoadPosition"];
                if (tempNode != null)
                    m_LoadPosition = (LoadPosition)Enum.Parse(typeof(LoadPosition), tempNode.InnerXml.TrimEnd(' ', ','), true);
            }
            catch (Exception ex)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, "AxisMCU28 \"" + this.Name + "\"");
            }

            // A load position that differs from the compared configuration marks the configuration
            // as changed.
            if (toCompare != null)
            {
                MTBCtrlAxisMCU28 tempAxis = (MTBCtrlAxisMCU28)toCompare;
                if (m_LoadPosition != tempAxis.m_LoadPosition)
                {
                    ConfigurationHasChanged = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Initialises the component by calling the functions InitFromXml...
        /// To create the component and start the thread all needed data has to be set in the object (see AttributList)
        /// </summary>
        public override void Init()
        {
            base.Init();
            // Prefix letter from the CAN ID: 1 gives "X", 2 gives "Y", 3 gives "Z". Every command
            // string starts with it.
            m_CommandPrefix = ((char)('X' + m_CanID - 1)).ToString();   // Set Prefix for messages

            m_Stage = (MTBCtrlStage)m_Device.GetComponentFullConfig("MTBStage");
        }

        /// <summary>
        /// Reads the configuration data out of the hardware and sets the axis
        /// </summary>
        /// <returns>Operation was sucessful</returns>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
                return false;

            // Any exception while reading the hardware marks the configuration as changed and
            // returns false.
            try
            {
                m_OnOff = ReadOnOff();
                SendMessage(0, 0, 0, m_CommandPrefix + "M5,0");  // reset handwheel
                m_HandwheelOnOff = ReadHandwheelOnOff();
            }
            catch
            {
                ConfigurationHasChanged = true;
                TraceConfigChanged("Communication error", "", "");
                return false;
            }
            return true;
        }
        #endregion

        protected override bool SetOnOffCmd(MTBOnOff onOff)
        {
            // The event and the field are updated only after the "M2" command was sent
            // successfully.
            if (!SendMessage(0, 0, 0, m_CommandPrefix + "M2," + (onOff == MTBOnOff.On ? "1" : "0")))
                return false;
            OnOnOffChanged(onOff);
            m_OnOff = onOff;
            return true;
        }

        protected override MTBOnOff ReadOnOff()
        {
            object Resp;
            if (!SendReadMessage(0, 0, 0x0000, m_CommandPrefix + "m2", out Resp))
                throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);

            // Any nonzero reply counts as On.
            if (int.Parse((string)Resp) != 0)
                return MTBOnOff.On;

            return MTBOnOff.Off;
        }

        protected override double ReadStepSize()
        {
            // Returns the stored step size without querying the controller.
            return m_StepSize;
        }

        /// <summary>
        /// Positions an axis to the destined position with choosable velocity profile
        /// </summary>
        /// <param name="position">Destined position</param>
        /// <param name="mode">velocity profile for positioning</param>
        /// <param name="timeout">timeout in [ms], -1 for no timeout</param>
        /// <returns>Operation was sucessful</returns>
        public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            // A move started earlier is stopped first. The flag is cleared again on failure here,
            // and by FinishMovement when the move ends.
            if (m_TrapezMoveRunning)
                StopSetPositionCmd();

            m_TrapezMoveRunning = true;
            if (!base.SetPositionCmd(position, mode, timeout))
            {
                m_TrapezMoveRunning = false;
                return false;
            }

            return true;
        }

        private void StopSetPositionCmd()
        {
            // Monitoring is needed so that m_SettledEvent can be set while this method waits.
            if (!IsMonitoring)
                StartMonitoring("MTBCtrlAxisMCU28_1");

            // Sets zero speed, sends "R0,0" and waits up to 2 s. It then restores the speed and
            // issues an asynchronous move to the current position.
            SetContinualSpeedCmd(0);
            SendMessage(0, 0, 0, m_CommandPrefix + "R0,0");
            m_SettledEvent.WaitOne(2000, false);
            SetContinualSpeedCmd(m_ContinualSpeed);
            base.SetPositionCmd(m_Position, MTBCmdSetModes.Async, -1);

            if (IsMonitoringForClient("MTBCtrlAxisMCU28_1"))
                StopMonitoring("MTBCtrlAxisMCU28_1");
        }

        /// <summary>
        /// Sets an axis to move continously
        /// </summary>
        /// <param name="speed">moving velocity in [mV]</param>
        /// <returns>Operation was sucessful</returns>
        public override bool MoveCmd(int speed)
        {
            if (!base.MoveCmd(speed))
                return false;

            // The target is the travel end in the direction of the speed.
            m_TargetPosition = (speed >= 0) ? m_MaxPositionADValue : m_MinPositionADValue;
            m_Speed = speed;

            string text;
            // For example, speed 10,000,000 with step size 1 gives 1000 steps and Tv (int)(0.52 +
            // 0.5) = 1, so "IV1" is sent. Speed 0 always sends "IV0".
            double steps = Math.Abs((speed / 10000d) / m_StepSize);
            int Tv = (int)(steps * m_SamplePeriod + 0.5);
            // BusyForced is set before sending, so the first-pass skip in ReadStatus applies to
            // this move.
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.BusyForced);
            
            if (Tv >= 1 || speed == 0)
            {
                int sign = Math.Sign(speed);

                text = m_CommandPrefix + "IV" + (sign * Tv);

                if (!SendMessage(0, 0, 0, text))
                    return false;
            }
            else
            {
                // Rates below the "IV" threshold stop the axis and use a "JV" value instead. 500
                // steps gives (int)(25 - 2.99 + 0.5) = 22; 100 steps gives (int)(23 + 1.67 + 0.5)
                // = 25.
                StopCmd();
                if (steps > 167)
                {
                    Tv = (int)(25 - (steps / 167) + 0.5);
                }
                else
                {
                    Tv = (int)(23 + (167 / steps) + 0.5);
                }

                text = m_CommandPrefix + "JV" + Tv.ToString();

                if (!SendMessage(0, 0, 0, text))
                    return false;

                if (speed > 0)
                {
                    text = m_CommandPrefix + "J7FFFFF";
                }
                else
                {
                    text = m_CommandPrefix + "J800000";
                }

                if (!SendMessage(0, 0, 0, text))
                    return false;
            }
            return true;
        }

        public override void OnHWLimitReached(bool state, MTBLimits limit)
        {
            base.OnHWLimitReached(state, limit);
        }

        public override int ReadContinualSpeed()
        {
            object Resp;
            if (!SendReadMessage(0, 0, 0x0000, m_CommandPrefix + "v", out Resp))
                throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);

            // The reply is parsed as a decimal integer; a failed read throws.
            return int.Parse((string)Resp);
        }

        public override bool SetContinualSpeedCmd(int speed)
        {
            if (!SendMessage(0, 0, 0, m_CommandPrefix + "V" + speed))
                return false;

            return true;
        }

        protected override MTBLoadWorkPosition ReadLoadWork()
        {
            // LOAD means the axis rests on the Upper limit for NegativeLimit, or on the Lower
            // limit for PositiveLimit. Otherwise the result is None while a load/work move is
            // pending, else WORK.
            if (m_LoadPosition == LoadPosition.NegativeLimit && m_IsOnLimit == MTBLimits.Upper)
                return MTBLoadWorkPosition.LOAD;
            else if (m_LoadPosition == LoadPosition.PositiveLimit && m_IsOnLimit == MTBLimits.Lower)
                return MTBLoadWorkPosition.LOAD;
            else if (m_LoadWorkMovePending)
                return MTBLoadWorkPosition.None;
            else
                return MTBLoadWorkPosition.WORK;
        }

        /// <summary>
        /// Calibrates the axis
        /// </summary>
        /// <param name="calMode">calibrationmode</param>
        /// <param name="cmdMode">synchronous- or asynchronous function</param>
        /// <param name="timeout">timeout in [ms], -1 for no timeout</param>
        /// <returns>Operation was sucessful</returns>
        protected override bool CalibrateCmd(MTBCalibrationModes calMode, MTBCmdSetModes cmdMode, int timeout)
        {
            // Fine mode does not move: it writes position 0 in place, waits 200 ms, then restores
            // the measurement position.
            if (calMode == MTBCalibrationModes.MTBCalibrationModes_Fine)
            {
                int MP;
                // The cached value is used when monitoring keeps it current; otherwise it is read
                // from the hardware.
                if (IsMonitoring)
                    MP = m_MeasurementPosition;
                else
                    MP = ReadMeasurementPosition();

                SendMessage(0, 0, 0, m_CommandPrefix + "P000000");     // Set Position to 0
                System.Threading.Thread.Sleep(200);

                SetMeasurementPositionCmd(MP);
                OnCalibrationChanged(MTBCalibrationModes.MTBCalibrationModes_Fine);
                m_CalibrationMode = MTBCalibrationModes.MTBCalibrationModes_Fine;

                return true;
            }
            else
            {
                // Coarse and reference modes need monitoring, because DoCalibration waits on
                // events set from ReadStatus.
                if (!IsMonitoring)
                    StartMonitoring("MTBCtrlAxisMCU28");

                try
                {
                    if ((cmdMode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
                    {
                        DoCalibration(calMode);
                    }
                    else
                    {
                        // In asynchronous mode the calibration runs on the thread pool. This
                        // method polls every 20 ms until m_CalibrationPending is set or the
                        // timeout (m_SyncTimeout when negative) runs out, and returns true either
                        // way.
                        if (ThreadPool.QueueUserWorkItem(new WaitCallback(DoCalibration), calMode))
                        {
                            int startTime = Environment.TickCount;
                            while (!m_CalibrationPending && (Environment.TickCount - startTime) < ((timeout >= 0) ? timeout : m_SyncTimeout))
                            {
                                Thread.Sleep(20);
                            }
                        }
                    }
                }
                catch
                {
                    throw;
                }

                return true;
            }
        }

        protected override bool SetLoadWorkCmd(MTBLoadWorkPosition type, MTBCmdSetModes mode, int timeout)
        {
            // Requesting the current state returns false without moving.
            if (type == m_LoadWorkType)
                return false;

            if (type == MTBLoadWorkPosition.LOAD)
            {
                // Stores the current position for the later return, then drives at maximum speed:
                // positive speed for NegativeLimit, which ends on the Upper limit that
                // ReadLoadWork treats as LOAD.
                m_WorkPosition = m_Position;

                m_LoadWorkMovePending = true;
                int speed = (m_LoadPosition == LoadPosition.NegativeLimit) ? 1 : -1;
                m_SettledEvent.Reset();
                if (!MoveCmd(speed * m_MaxSpeedADValue))
                    return false;

                if (!DoSynchronous(mode, timeout))
                    return false;
            }
            else if (type == MTBLoadWorkPosition.WORK)
            {
                // WORK can only be reached after a LOAD has stored a position.
                if (m_WorkPosition == Int32.MinValue)
                    return false;

                m_LoadWorkMovePending = true;

                int contspeed = m_ContinualSpeed;      // save old contSpeed
                // The return move runs at full continual speed.
                m_ContinualSpeed = m_MaxContinualSpeedADValue;  // set contSpedd for setCmd

                mode &= ~MTBCmdSetModes.MTBCmdSetModes_SetPositionTrajectory;
                if (!SetPositionCmd(m_WorkPosition, mode, timeout))
                    return false;

                m_ContinualSpeed = contspeed;
                // The stored position is used only once.
                m_WorkPosition = Int32.MinValue;
            }

            return true;
        }

        protected override bool SetHandwheelOnOffCmd(MTBOnOff onOff)
        {
            if (!base.SetHandwheelOnOffCmd(onOff))
                return false;

            // A request that matches the current handwheel state returns false.
            if (onOff == m_HandwheelOnOff)
                return false;

            // Both "M8" and "M4" are sent; ReadHandwheelOnOff reads the state back from "m8".
            if (!SendMessage(0, 0, 0, m_CommandPrefix + "M8," + (onOff == MTBOnOff.On ? "1" : "0")))
                return false;

            if (!SendMessage(0, 0, 0, m_CommandPrefix + "M4," + (onOff == MTBOnOff.On ? "1" : "0")))
                return false;

            OnHandwheelOnOffChanged(onOff);
            m_HandwheelOnOff = onOff;
            return true;
        }

        protected override MTBOnOff ReadHandwheelOnOff()
        {
            object Resp;
            if (!SendReadMessage(0, 0, 0x0000, m_CommandPrefix + "m8", out Resp))
                throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);

            if (int.Parse((string)Resp) == 0)
                return MTBOnOff.Off;
            else
                return MTBOnOff.On;
        }

        public override void DoStatusMonitoring()
        {
            try
            {
                // The load/work state is published before ReadStatus updates the limits, so it
                // reflects the limit state from the previous pass. Any exception ends the pass
                // silently.
                MTBLoadWorkPosition currType = ReadLoadWork();
                OnLoadWorkChanged(currType);
                m_LoadWorkType = currType;
                ReadStatus();
                base.DoStatusMonitoring();

            }
            catch (Exception)
            {
            }
        }

        public override void DoPositionChangedMonitoring()
        {
            try
            {
                // Any exception, such as a failed read, ends this pass without updating the
                // position.
                int position = ReadPosition();
                UpdatePosition(position);
                base.DoPositionChangedMonitoring();
            }
            catch (Exception)
            {
                // an error occured, do nothing
            }
        }
        #endregion

        #endregion

        #region Log4Net Definition

        /// <summary>
        /// Logger for this class, used by InitFromXML for debug output.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
   }
}
