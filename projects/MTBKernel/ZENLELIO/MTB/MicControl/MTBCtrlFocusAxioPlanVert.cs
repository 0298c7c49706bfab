/*
 * Drives a vertical focus axis by sending short text commands through the inherited message calls,
 * with positions encoded as six hex digits in 24-bit two's complement. StartMonitoring switches
 * device news on with "NO" and StopMonitoring switches it off with "NR". While monitoring runs,
 * DoStatusMonitoring polls one news item through ReadNews, which hands the value to ProcessStatus,
 * limit and origin updates, JoinStartedMovement or FinishMovement. Together these keep busy state,
 * monitoring priority, position and the settled flags in step. Calibration and load/work moves
 * rely on two events: the inherited m_SettledEvent and m_CalibSyncEvent, which news handling sets
 * and CalibrationReturn waits on from a thread-pool thread.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Threading;

using log4net;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

#endregion
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlFocusAxioPlanVert : MTBCtrlCan11Focus
    {
		#region Member
        /// <summary>
        /// Bit meanings for the low 16 bits of a status news value. ProcessStatus reads only
        /// MOVING, SETTLE, LIMDN, LIMUP, STPDN, STPUP and VELTGT.
        /// </summary>
        [Flags]
        private enum ZmStatFlags
        {
            ZMSF_DIRUP  = 0x0001,
            ZMSF_MOVING = 0x0002,
            ZMSF_SETTLE = 0x0004,
            ZMSF_VELTGT = 0x0008,
            ZMSF_LIMDN  = 0x0010,
            ZMSF_LIMUP  = 0x0020,
            ZMSF_STPDN  = 0x0040,
            ZMSF_STPUP  = 0x0080,
            ZMSF_CTRLON = 0x0100,
            ZMSF_MCDYN  = 0x0200,
            ZMSF_RES0400= 0x0400,
            ZMSF_CALIB  = 0x0800,
            ZMSF_RES1000= 0x1000,
            ZMSF_RES2000= 0x2000,
            ZMSF_MODESET= 0x4000,
            ZMSF_EXC    = unchecked((int)0x8000)
        }
        /// <summary>
        /// Values found in bits 16–23 of a status news value. ProcessStatus acts on WORK, LOAD,
        /// GOLOAD and GOWORK; any other state is reported as WORK because that is the default of
        /// lwpos.
        /// </summary>
        private enum ZmWorkState
        {
			ZMWS_MVKNOB = 0,
			ZMWS_WORK = 1,
			ZMWS_OBJOUT = 2,
			ZMWS_GOLOAD = 3,
			ZMWS_LOAD = 4,
			ZMWS_LOADMAN = 5,
			ZMWS_GOWORK = 6,
			ZMWS_MVLOAD = 7,
			ZMWS_MVINTER = 10,
			ZMWS_MVTGT = 11,
			ZMWS_VELCTRL = 12,
			ZMWS_CALIB1 = 17,
			ZMWS_CALIB2 = 18,
			ZMWS_CALIB3 = 19,
			ZMWS_CALIB4 = 20,
			ZMWS_SUSP = 31,
        }
        static private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Mirrors the priority last passed to ChangeStatusMonitoring. JoinStartedMovement
        /// therefore lowers it to Normal only once per movement, and FinishMovement restores High.
        /// </summary>
        protected MTBMonitoringPriorities m_MonitoringPriority = MTBMonitoringPriorities.High;
        /// <summary>
        /// Set when a movement-start news arrives and cleared by OnSettled, so
        /// DoPositionChangedMonitoring polls the position only while a movement is running.
        /// </summary>
        protected bool m_DoPositionChangedMonitoring = false;
        /// <summary>
        /// Set by event code 0x21 and by a change into the WORK state. CalibrateCmd resets it
        /// before the calibration command, and CalibrationReturn waits on it twice.
        /// </summary>
        private ManualResetEvent m_CalibSyncEvent = new ManualResetEvent(false); // Event to synchronize calibration
        /// <summary>
        /// Set by a relative SetPositionCmd and cleared by FinishMovement. While it is set,
        /// JoinStartedMovement publishes each reported position as the target.
        /// </summary>
        protected bool m_MovingRelative = false;

		#endregion // Member
		
        #region Construction

        //----------------------------------------------------------------
        // Construction

        //----------------------------------------------------------------
        public MTBCtrlFocusAxioPlanVert(MTBCtrlDevice device)
            : base(device)
        {
            m_HasOnOff = false;
            m_OnOff = MTBOnOff.On;
            // Absolute and ExpLoad are the modes that can be requested. The current mode starts as
            // Relative until CalibrateCmd or CalibrationReturn changes it.
            m_CalibrationModes = MTBCalibrationModes.Absolute | MTBCalibrationModes.ExpLoad;
            m_CalibrationMode = MTBCalibrationModes.Relative;
            m_HasLoadWork = true;
            m_LoadWorkType = MTBLoadWorkPosition.None;
            m_HasSWLimit = MTBLimits.Lower | MTBLimits.Upper;
            m_UpperSWLimit = 0;
            m_LowerSWLimit = 0;
            m_IsOnSWLimit = MTBLimits.None;
            m_MeasurementOrigin = 0;
            m_CoordinateDirection = MTBDirection.Positive;
            m_HasContinualAcceleration = true;
            m_HasRelativePositioning = true;
        }

        #endregion // Construction

        #region Methods

        //----------------------------------------------------------------		
        // Methods

        //----------------------------------------------------------------
        // Methods - Private
        
        //----------------------------------------------------------------        
        private bool StartNewsReporting()
        {
            // Sends "NO" and succeeds only if the reply parses as hex FF (255). A reply that is
            // not hex text makes int.Parse throw instead of returning false.
            object answer;

            if (!SendReadMessage(0, 0, 0, "NO", out answer, 0))
            {
                return false;
            }

            if (int.Parse(
                (string)answer,
                NumberStyles.AllowHexSpecifier) != (int)(255))
            {
                return false;
            }

            return true;
        }

        //----------------------------------------------------------------
        private void ReadNews()
        {
            // Fetches one news item with "Nr". The first character gives its kind: '-' means there
            // is nothing new, and '!' means reporting was lost and must be started again. Any
            // other kind is followed by a hex value.
            int newsval;	// news value
            int intVal;		// position value
            object answer;	// can message
            char status;

            if (!SendReadMessage(0, 0, 0, "Nr", out answer, 0))
            {
                return;
            }

            //Check if there is news at all
            status = ((string)answer)[0];
            if (status == '-')
            {
                return;
            }
            else if (status == '!')
            {
                // Reestablish position reporting
                StartNewsReporting();
                return;
            }

            string str = (string)answer;

            // newsval keeps the raw bits for status and event decoding, and intVal is the signed
            // copy used for positions.
            newsval = int.Parse(
                str.Substring(1), NumberStyles.AllowHexSpecifier);

            intVal = newsval;
            // Values from 0x7FFFFF upward are read as negative 24-bit numbers. For example,
            // "FFFFFE" = 16777214 becomes 16777214 − 16777216 = −2.
            if(intVal >= 0x7FFFFF)
            {
                intVal -= 0x1000000;
            }

			// The kind letter is lowercased so both cases dispatch alike. Each handler is raised
			// before its field is overwritten, so during the callback the field still holds the
			// previous value.
			switch (Char.ToLower(str[0]))
            {
			case 'a':
				ProcessStatus((int)newsval);
            	break;
			case 'b':
				OnSWLimitChanged(false, intVal);
				m_LowerSWLimit = intVal;
				break;
			case 'c':
				OnSWLimitChanged(true, intVal);
				m_UpperSWLimit = intVal;
				break;
			case 'd':
                // After storing the new origin, ReadMeasurementPosition either queries the device
                // (when not monitoring) or returns the cached m_DeviceMeasurementPosition.
                OnMeasurementOriginChanged(intVal);
                m_MeasurementOrigin = intVal;
                intVal = ReadMeasurementPosition();
                OnMeasurementPositionChanged(intVal);
                m_MeasurementPosition = intVal;
				break;
			case 'e':
			case '_':
				break;
			case '@':
			case '^':
			case '`':
				// The event code is bits 16–23 of the raw value; for example, 0x210000 gives 0x21.
				// Code 0x21 wakes both event waiters, 0x60 finishes at the last known position and
				// stops, and 0x64 only finishes. Any code of 0x80 or above also calls Stop.
				int eventCode = (newsval & 0x00FF0000) >> 16;
				switch (eventCode)
				{
					case 0x21:
						// The axis has stopped moving and reached the settled state.
						m_CalibSyncEvent.Set();
						m_SettledEvent.Set();
						break;
					case 0x60:
						FinishMovement(m_Position);
						Stop();
						break;
					case 0x64:
						FinishMovement(m_Position);
						break;
				}
				if (eventCode >= 0x80)
				{
					Stop();
				}
				break;
			case 'f':
				// 'f' carries the position at a movement start and 'g' the position at its end.
				JoinStartedMovement(intVal);
				break;
			case 'g':
				FinishMovement(intVal);
				break;
            }
        }

        //----------------------------------------------------------------
        private void JoinStartedMovement(int posVal)
        {
            // Ignored until a status news has marked the motor as moving, and also when the
            // reported position equals the current one.
            if (!m_MotorIsMoving)
            {
                return;
            }
            if (posVal == m_Position) // Dont overwrite status before movement is finished in hardware if stop button is pressed (but no movement)
            {
                return;
            }
            // Lowered only if still High, so repeated start news within one movement do not call
            // ChangeStatusMonitoring again.
            if (m_MonitoringPriority == MTBMonitoringPriorities.High)
            {
                ChangeStatusMonitoring(MTBMonitoringPriorities.Normal);
                m_MonitoringPriority = MTBMonitoringPriorities.Normal;
            }
            // Set device busy
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
            // Get position               
            m_DoPositionChangedMonitoring = true;
            // During relative movement some gui components are not enabled taking into account the moving status in DoStatusMonitoring;
            if (m_MovingRelative)
            {
                this.m_TargetPosition = posVal;
                OnTargetPositionChanged(posVal);
            }
        }
        //----------------------------------------------------------------
        private void FinishMovement(int posVal)
        {
            // The position is always updated. The settling work runs only if a movement or busy
            // state is pending, so a stray end news does not raise OnSettled twice.
            UpdatePosition(posVal);

            if (! m_MotorIsMoving && ! IsBusy)
            {
                return;
            }

            m_MovingRelative = false;

            ChangeStatusMonitoring(MTBMonitoringPriorities.High);
            m_MonitoringPriority = MTBMonitoringPriorities.High;

            OnSettled(posVal);
        }

        //----------------------------------------------------------------
        private void ProcessStatus(int status)
        {
            // Status layout is work state in bits 16–23 and flags in the low 16 bits. For example,
            // 0x010002 means state 1 (WORK) with the MOVING flag set.
            MTBLoadWorkPosition lwpos = MTBLoadWorkPosition.WORK;
            MTBLimits swlim = MTBLimits.None;
            MTBLimits hwlim = MTBLimits.None;

			switch ((ZmWorkState)((status & 0x00FF0000) >> 16))
			{
				case ZmWorkState.ZMWS_WORK:
					// Only a change into WORK sets both events. This wakes CalibrationReturn and
					// any settled waiter once the axis reaches the work position.
					if (m_LoadWorkType != MTBLoadWorkPosition.WORK)
					{
						m_SettledEvent.Set();
						lwpos = MTBLoadWorkPosition.WORK;
						m_CalibSyncEvent.Set();
                    }
					break;
				case ZmWorkState.ZMWS_LOAD:
					if (m_LoadWorkType != MTBLoadWorkPosition.LOAD)
					{
						m_SettledEvent.Set();
                    }
					// LOAD sets m_SettledEvent only on a change, but still records LOAD every
					// time.
					lwpos = MTBLoadWorkPosition.LOAD;
					break;
				case ZmWorkState.ZMWS_GOLOAD:
				case ZmWorkState.ZMWS_GOWORK:
					lwpos = MTBLoadWorkPosition.None;
					break;
			}
            // OnLoadWorkChanged is raised on every status news, even when the position has not
            // changed.
            OnLoadWorkChanged(lwpos);
            m_LoadWorkType = lwpos;

			ZmStatFlags flags = (ZmStatFlags)(status & 0x0000FFFF);
			// If both bits are set, the lower limit wins. Only changes between None and a limit
			// raise OnSWLimitReached. While a limit is held, news carrying the other limit bit
			// leave m_IsOnSWLimit unchanged.
			if ((flags & ZmStatFlags.ZMSF_LIMDN) == ZmStatFlags.ZMSF_LIMDN)
			{
				swlim = MTBLimits.Lower;
			}
			else if ((flags & ZmStatFlags.ZMSF_LIMUP) == ZmStatFlags.ZMSF_LIMUP)
			{
				swlim = MTBLimits.Upper;
			}

            if (swlim != MTBLimits.None)
			{
				if (m_IsOnSWLimit == MTBLimits.None)
				{
					OnSWLimitReached(true, swlim);
					m_IsOnSWLimit = swlim;
				}
			}
			else
			{
				if (m_IsOnSWLimit != MTBLimits.None)
				{
					OnSWLimitReached(false, m_IsOnSWLimit);
					m_IsOnSWLimit = MTBLimits.None;
				}
			}
			
			m_MotorWasMoving = m_MotorIsMoving;
			// Both MOVING and SETTLE count as moving. The device is marked Busy only on the rising
			// edge from not moving to moving.
			m_MotorIsMoving = ((ZmStatFlags)status & (ZmStatFlags.ZMSF_MOVING | ZmStatFlags.ZMSF_SETTLE)) != 0;
			if (m_MotorIsMoving && !m_MotorWasMoving)
			{
				m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
			}

			// STPDN takes precedence over STPUP. Leaving the opposite hardware limit is reported
			// before the new one is reached, and None releases whichever limit was held.
			if ((flags & ZmStatFlags.ZMSF_STPDN) == ZmStatFlags.ZMSF_STPDN)
			{
				hwlim = MTBLimits.Lower;
			}
			else if ((flags & ZmStatFlags.ZMSF_STPUP) == ZmStatFlags.ZMSF_STPUP)
			{
				hwlim = MTBLimits.Upper;
			}
			switch (hwlim)
			{
				case MTBLimits.Upper:
					if (m_IsOnLimit == MTBLimits.Lower)
					{
						OnHWLimitReached(false, MTBLimits.Lower);
						m_IsOnLimit = MTBLimits.None;
                    }
					if (m_IsOnLimit != MTBLimits.Upper)
					{
						OnHWLimitReached(true, MTBLimits.Upper);
						m_IsOnLimit = MTBLimits.Upper;
					}
					break;
				case MTBLimits.Lower:
					if (m_IsOnLimit == MTBLimits.Upper)
					{
						OnHWLimitReached(false, MTBLimits.Upper);
						m_IsOnLimit = MTBLimits.None;
                    }
					if (m_IsOnLimit != MTBLimits.Lower)
					{
						OnHWLimitReached(true, MTBLimits.Lower);
						m_IsOnLimit = MTBLimits.Lower;
					}
					break;
				case MTBLimits.None:
					if (m_IsOnLimit != MTBLimits.None)
					{
						OnHWLimitReached(false, m_IsOnLimit);
						m_IsOnLimit = MTBLimits.None;
					}
					break;
			}
			// OnMoveSpeedSettled is raised on every status news that carries VELTGT, not only when
			// the bit first appears.
			if (((ZmStatFlags)status & ZmStatFlags.ZMSF_VELTGT) == ZmStatFlags.ZMSF_VELTGT)
			{
				OnMoveSpeedSettled();
			}
	    }

        //----------------------------------------------------------------
        private void OnSettled(int position)
        {
            // Polling is stopped first, and m_SettledEvent is set last, so waiters woken by it
            // already see the final position and cleared moving flags.
            m_DoPositionChangedMonitoring = false;
            UpdatePosition(position);
            m_MotorWasMoving = false;
            m_MotorIsMoving = false;
            UpdateSettled(position);
            m_SettledEvent.Set();
        }
        //----------------------------------------------------------------
        public void CalibrationReturn(object param)
        {
            // Calibration Return make a problem if Reset motor (crash),
            // releasing the Position CANBusNews C5 or DeviceNews C5 -/+
            // Need to link the work position with the motor crash event,
            // to organize the calib syncronization before Work.
            m_CalibSyncEvent.WaitOne(60000, false);
            // The first wait's result is ignored, so after 60000 ms the sequence continues anyway.
            // Resetting here makes the second wait need a fresh signal from the WORK transition or
            // event 0x21.
            m_CalibSyncEvent.Reset();
            SetLoadWorkCmd(MTBLoadWorkPosition.WORK, MTBCmdSetModes.Async, -1);
            m_CalibSyncEvent.WaitOne(60000, false);
            OnCalibrationChanged(MTBCalibrationModes.Absolute);
            m_CalibrationMode = MTBCalibrationModes.Absolute;
        }
        // Methods - Protected

        protected override double ReadStepSize()
        {
            // A fixed constant returned without querying the device.
            return 0.025f;
        }
        //----------------------------------------------------------------
        public override bool StartMonitoring(string clientID)
        {
            // The base class is started first. If enabling news then fails, false is returned
            // while base monitoring remains started.
            if (!base.StartMonitoring(clientID))
            {
                return false;
            }

            if (!StartNewsReporting())
            {
                return false;
            }
            return true;
        }

        //----------------------------------------------------------------
        public override bool StopMonitoring(string clientID)
        {
		    if (!base.StopMonitoring(clientID))
		    {
				return false;
		    }

            object answer;
            // Switching news off is confirmed only by a reply that parses as 0.
            if (!SendReadMessage(0, 0, 0, "NR", out answer, 0))
            {
                return false;
            }

            if (int.Parse(
                (string) answer,
                NumberStyles.AllowHexSpecifier) != (int)(0))
            {
                return false;
            }

            return true;
        }

        //----------------------------------------------------------------
        public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            // absolute
			if (((byte)(mode) & (byte)MTBCmdSetModes.Relative) != (byte)MTBCmdSetModes.Relative)
            {
                // Without the Relative bit, the base result is returned directly, and the
                // DoSynchronous call below is reached only on the relative path.
                return base.SetPositionCmd(position, mode, timeout);
            }
            // relative
            else            
			{
				// Set before any command is sent, so it stays set after a failed send until
				// FinishMovement clears it.
				m_MovingRelative = true;

                // The stored continual speed is sent again before each relative move.
                if (!SetContinualSpeedCmd(m_ContinualSpeed))
                {
                    return false;
                }
                
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
                // Negative distances become 24-bit two's complement. For example, −100 → 16777116
                // = "FFFF9C", while 255 → "FF" padded to "0000FF".
                if (position < 0)
                {
                    position += 0x1000000;
                }

                string posText = position.ToString("X");
                posText = posText.PadLeft(6, '0');

                if (!SendMessage(0, 0, 0, "ZB" + posText))
                {
                    return false;
                }
            }
            
            if (!DoSynchronous(mode, timeout))
            {
                return false;
            }

            return true;
        }

        //----------------------------------------------------------------
        public override bool MoveCmd(int speed)
        {
            if (!base.MoveCmd(speed))
            {
                return false;
            }

            // speed 0 sets the target to the maximum but sends "ZS-" below. Speed −300 sends
            // "ZG00012C" then "ZS-" and targets the minimum.
            m_TargetPosition = speed >= 0 ?
                               m_MaxPositionADValue : m_MinPositionADValue;
            m_Speed = speed;
			string dataMess;
			string speedStr = Math.Abs(speed).ToString("X6");
			dataMess = "ZG" + speedStr;
			
            if (!SendMessage(0, 0, 0, dataMess))
            {
                return false;
            }

            if (!SendMessage(0, 0, 0, speed>0 ? "ZS+" : "ZS-"))
            {
                return false;
            }
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy); // Very slow movement, no indicator signals.
            return true;
        }
        //----------------------------------------------------------------
        public override void OnPositionChanged(int position)
        {
            // Unchanged positions are dropped. The measurement position is the raw position minus
            // the origin; for example, 5000 − 1200 = 3800.
            if (position == m_Position)
            {
                return;
            }

            m_DeviceMeasurementPosition = position - m_MeasurementOrigin;
            OnMeasurementPositionChanged(m_DeviceMeasurementPosition);
            m_MeasurementPosition = m_DeviceMeasurementPosition;
            
            base.OnPositionChanged(position);
        }
	
		public override int ReadContinualSpeed()
		{
			object	answer;

			// The reply is parsed as decimal, unlike the hex positions, and a failed exchange
			// throws instead of returning a value.
			if (!SendReadMessage(0, 0,0, "Zv", out answer, 0))
			{
				throw new MTBException(
                    MTBResource.Instance.GetResString("errCanCommunication"),
                    MTBExceptionCode.CanCommunication);
			}

            return int.Parse((string)answer);
        }

        //----------------------------------------------------------------
        public override bool SetContinualSpeedCmd(int speed)
        {
            // speed unit: steps/sec
            
            // write message to device
            if (!SendMessage(0, 0, 0, "ZV" + (speed)))
            {
                // The speed goes out as decimal text after "ZV", matching the decimal parse in
                // ReadContinualSpeed.
                return false;
            }
            
            return true;
        }

        //----------------------------------------------------------------
        public override int ReadContinualAcceleration()
        {
            object	answer;

            // send message
            if (!SendReadMessage(0, 0,0, "Za", out answer, 0))
            {
                throw new MTBException(
                    MTBResource.Instance.GetResString("errCanCommunication"),
                    MTBExceptionCode.CanCommunication);
            }

            // Decimal parse, as in ReadContinualSpeed; a failed exchange throws.
            return int.Parse((string)answer);
        }

        //----------------------------------------------------------------
        public override bool SetContinualAccelerationCmd(int accel)
        {
            // acceleration unit: steps/sec
            
            // write message to device
            if (!SendMessage(0, 0, 0,
                "ZA" + (accel)))
            {
                // The acceleration is sent as decimal text after "ZA".
                return false;
            }
            
            return true;
        }

        //----------------------------------------------------------------
        protected override MTBLoadWorkPosition ReadLoadWork()
        {
            MTBLoadWorkPosition position;
            object	answer;

            if (!SendReadMessage(0, 0,0, "Zw", out answer, 0))
            {
                return MTBLoadWorkPosition.None;
            }
            // The hex reply 1 maps to WORK and 4 to LOAD, the same values as ZmWorkState. Every
            // other value, as well as a failed exchange, yields None.
            switch (int.Parse((string)answer, NumberStyles.AllowHexSpecifier))
            {
                case 0:
                    position = MTBLoadWorkPosition.None;
                    break;
                case 1:
                    position = MTBLoadWorkPosition.WORK;
                    break;
                case 4:
                    position = MTBLoadWorkPosition.LOAD;
                    break;
                default:
                    position = MTBLoadWorkPosition.None;
                    break;
            }
            return position;
        }

        //----------------------------------------------------------------       
        protected override bool SetMeasurementPositionCmd(int position)
        {
            // Requests outside the raw AD range are refused. The origin sent with "ZO" is the raw
            // position minus the requested value. For example, raw 10000 and requested 2500 give
            // 7500 = "001D4C", while raw 100 and requested 300 give −200 = "FFFF38".
            if ((position < m_MinPositionADValue) ||
                (position > m_MaxPositionADValue))
            {
                return false;
            }

            // if reporting is switched off, read position to be able to bild the offset
            int posVal;
            // Without monitoring, the cached m_Position may be stale, so the raw position is read
            // from the device.
            if (!IsMonitoring)
            {
                posVal = ReadPosition();
            }
            else
            {
                posVal = m_Position;
            }
            int measPos = posVal - position;
            if (measPos < 0)
            {
                measPos += 0x1000000;
            }
            string posText = measPos.ToString("X");
            posText = posText.PadLeft(6, '0');
            string message = "ZO" + posText;

            if (!SendMessage(0, 0, 0, message))
            {
                return false;
            }
            // Only the cached measurement position is set here. m_MeasurementOrigin changes when
            // ReadNews receives an origin news ('d').
            m_DeviceMeasurementPosition = position;
            return true;
        }

        //----------------------------------------------------------------       
        protected override int ReadMeasurementPosition()
        {
            // Without monitoring, both raw position and origin are queried and the cache is
            // refreshed. With monitoring, the cached value kept by OnPositionChanged and the
            // setters is returned.
            if (!IsMonitoring)
            {
                int posVal         = ReadPosition();
                int measOriginPosVal = ReadMeasurementOrigin();
                m_MeasurementOrigin   = measOriginPosVal;
                m_DeviceMeasurementPosition = posVal - m_MeasurementOrigin;
            }
            return m_DeviceMeasurementPosition;
        }

        //----------------------------------------------------------------       
        protected override bool SetMeasurementOriginCmd(int origin)
        {
            if ((origin < m_MinPositionADValue) || (origin > m_MaxPositionADValue))
            {
                return false;
            }
            // Uses the same 24-bit encoding as positions; the command is sent before the raw
            // position is read.
            int meOrPosVal = origin;
            if (meOrPosVal < 0)
            {
                meOrPosVal += 0x1000000;
            }
            string posText = meOrPosVal.ToString("X");
            posText = posText.PadLeft(6, '0');
            string message = "ZO" + posText;
            if (!SendMessage(0, 0, 0, message))
            {
                return false;
            }

            int posVal;
            if (!IsMonitoring)
            {
			    posVal = ReadPosition();
            }
            else
            {
                posVal = m_Position;
            }
           
			int measPos = posVal-origin;
            m_DeviceMeasurementPosition = measPos;
            return true;
        }

        //----------------------------------------------------------------       
        protected override int ReadMeasurementOrigin()
        {
            int origin = 0;
            object answer;

            if (!SendReadMessage(0, 0,0, "Zo", out answer, 0))
            {
                throw new MTBException(
                    MTBResource.Instance.GetResString("errCanCommunication"),
                    MTBExceptionCode.CanCommunication);
            }

			// Sign-extended like news values, so "FFFF38" becomes −200. A failed exchange throws.
			origin = int.Parse((string)answer, NumberStyles.AllowHexSpecifier);
            if (origin >= 0x7FFFFF)
            {
                origin -= 0x1000000;
            }
            
            return origin;
        }

        //----------------------------------------------------------------
        protected override bool SetSWLimitCmd(bool upper, int limit)
        {
            // Software limits in axis coordinate k / 100000 [m]
            // UPPER: Sets by umbilical position always
            // LOWER: if positioned, the cmd set the work position
            
            if (limit < 0)
            {
                // Uses the same 24-bit encoding; upper limits use "ZU" and lower limits "ZL".
                limit += 0x1000000;
            }

            string posText = limit.ToString("X");
            posText = posText.PadLeft(6, '0');

            // write to device
            string message = ((upper==true) ? "ZU" : "ZL") + posText;

            bool ret = SendMessage(0, 0, 0, message);
            
            if (!ret)
            {
                return false;
            }

            return ret;
        }

        //----------------------------------------------------------------
        protected override int ReadSWLimit(bool upper)
        {
            // get a new limit from device
            int limit = 0;
            object answer;

            // send and receive can message
            if (!SendReadMessage(0, 0,0, (upper==true) ? "Zu" : "Zl", out answer, 0))
            {
                // A failed exchange throws. The reply is then sign-extended like other 24-bit
                // values.
                throw new MTBException(
                    MTBResource.Instance.GetResString("errCanCommunication"),
                    MTBExceptionCode.CanCommunication);
            }

			limit = int.Parse((string)answer, NumberStyles.AllowHexSpecifier);
  
            if (limit >= 0x7FFFFF)
            {
                limit -= 0x1000000;
            }

            return limit;
        }

        //----------------------------------------------------------------
        protected override bool EnableSWLimitCmd(bool upper, bool enable)
        {
            // One enable bit (0x0010) covers both limits, so the upper argument is not used. Both
            // enable notifications are raised and both fields are set.
            if (!SendMessage(0, 0, 0, "ZF" + (enable==true ? "+": "-") + "0010"))
            {
                return false;
            }

            OnSWLimitEnabled(true, enable);
            OnSWLimitEnabled(false, enable);

            m_IsUpperSWLimitEnabled = enable;
            m_IsLowerSWLimitEnabled = enable;
            
            return true;
        }

        //----------------------------------------------------------------
        protected override bool ReadEnableSWLimit(bool upper)
        {
            object	answer;

            // send and receive can message
			//overall SW limit enable - so always use Lower limit!
            if (!SendReadMessage(0, 0,0, "ZFc", out answer, 0))
            {
                throw new MTBException(
                    MTBResource.Instance.GetResString("errCanCommunication"),
                    MTBExceptionCode.CanCommunication);
            }

			// Tests bit 0x10 whichever limit is asked for. For example, reply "0030" gives 0x30 &
			// 0x10 ≠ 0, which is true.
			return (((int.Parse((string)answer,NumberStyles.AllowHexSpecifier)) & 0x10) != 0);
		}

        //----------------------------------------------------------------       
        protected override bool CalibrateCmd(MTBCalibrationModes calMode, MTBCmdSetModes cmdMode, int timeout)
        {
            if (calMode == MTBCalibrationModes.Absolute)
            {
                // Both events are cleared before the command, so only news arriving after it can
                // wake the waiters.
                m_CalibSyncEvent.Reset();
                m_SettledEvent.Reset();

                if (!SendMessage(0, 0, 0, "ZGI2,1"))
                {
                    return false;
                }

                m_TargetPosition = m_Position;

                if ((cmdMode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
				{
				    if (!DoSynchronous(cmdMode, timeout))
                    {
                        return false;
                    }

                    // In synchronous mode, the move to WORK follows the calibration wait. Its
                    // result is not checked before the mode is set to Absolute.
                    SetLoadWorkCmd(MTBLoadWorkPosition.WORK, cmdMode, timeout);
                    
                    OnCalibrationChanged(MTBCalibrationModes.Absolute);
				    m_CalibrationMode = MTBCalibrationModes.Absolute;
				}
				else
                { 
                    // Threadpool: calib event resetting work position avoiding the GUI freeze
                    ThreadPool.QueueUserWorkItem(new WaitCallback(CalibrationReturn));
                }
            }
            else if (calMode == MTBCalibrationModes.ExpLoad)
            {
                // ExpLoad sends "ZP0" and switches the mode at once. Any other mode sends nothing
                // and returns true.
                if (!SendMessage(0, 0, 0, "ZP0"))
                {
                    return false;
                }
                OnCalibrationChanged(MTBCalibrationModes.ExpLoad);
				m_CalibrationMode = MTBCalibrationModes.ExpLoad;
            }

            return true;
        }

        //----------------------------------------------------------------       
        protected override bool SetLoadWorkCmd(MTBLoadWorkPosition type, MTBCmdSetModes mode, int timeout)
        {
            // Cleared before the command so a signal left from an earlier move does not remain
            // set. ProcessStatus and event 0x21 set it again.
            m_SettledEvent.Reset();
            
            // Only LOAD sends "D"; WORK and None both send "ZWU".
            string message = "ZW" + (type==MTBLoadWorkPosition.LOAD ? "D" : "U");

            // send message via can server
            if (!SendMessage(0, 0,0, message))
            {
                return false;
            }
			if (!DoSynchronous(mode, timeout))
			{
				return false;
			}

            return true;	
        }

        //----------------------------------------------------------------
        public override void DoStatusMonitoring()
        {
            // Any exception, including parse or communication errors, silently ends this poll, and
            // the next poll tries again.
            try
            {
                // status monitoring
                ReadNews();
            }
            catch (Exception)
            {
            }
        }

        //----------------------------------------------------------------
        public override void DoPositionChangedMonitoring()
        {
            try
            {
                // Runs only between a movement-start news and OnSettled. It reads the raw position
                // from the device before calling the base implementation.
                if (!m_DoPositionChangedMonitoring)
                {
                    return;
                }
                // NewsReport by Device not working, poling the hardware.
                int posVal = ReadPosition();
                UpdatePosition(posVal);
                
                base.DoPositionChangedMonitoring();
            }
            catch (Exception)
            {
            }
        }

	    //----------------------------------------------------------------
	    protected override void Dispose(bool disposing)
	    {
		    try
		    {
                if (log.IsDebugEnabled) log.Debug("Dispose");

                // The base Dispose in finally runs whether or not closing the event throws; the
                // exception itself is discarded.
                m_CalibSyncEvent.Close();
			    return;
		    }
		    catch
		    {}
			finally
			{
				base.Dispose(disposing);
			}
	    }

		#endregion // Methods
    }
}
