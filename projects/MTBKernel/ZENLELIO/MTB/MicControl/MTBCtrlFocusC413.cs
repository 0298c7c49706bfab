/*
 * Moves one focus axis on the shared controller, naming the axis by its CAN ID in each command.
 * Values are converted between controller units and integer AD values with a factor of 1000, so
 * 1.234 becomes 1234. Moves wait for a ready flag that each DoPositionChangedMonitoring poll
 * refreshes and mirrors into a manual-reset event. The same poll reads a motion bitmask, updates
 * the position and hardware-limit state, and calls FinishMovement once motion stops.
 * SetPositionCmd raises the monitoring priority for a move, and FinishMovement lowers it again.
 */
using System;
using System.Linq;
using ZENLELIO.MTB.MicControl;
using ZENLELIO.MTB.Api;
using System.Globalization;
using System.Threading;

namespace ZENLELIO.MTB.MicControl
{
    class MTBCtrlFocusC413 : MTBCtrlAxis, IMTBFocus
    {
        /// <summary>
        /// Starts signalled, so a wait before the first poll returns at once.
        /// </summary>
        private ManualResetEvent m_ControllerIsReadyEvent;
        /// <summary>
        /// Compared with the previous poll's value so that only transitions touch the event.
        /// </summary>
        private bool m_ControllerIsReady;
        private bool m_ControllerWasReady;

        public MTBCtrlFocusC413(MTBCtrlDevice device)
            : base(device)
        {
            m_IsCan29 = false;
            m_CalibrationModes = MTBCalibrationModes.None;
            m_CalibrationMode = MTBCalibrationModes.Mechanical;
            m_HasSWLimit = MTBLimits.None;
            m_IsOnSWLimit = MTBLimits.None;
            m_IsUpperSWLimitEnabled = false;
            m_IsLowerSWLimitEnabled = false;
            m_ControllerIsReadyEvent = new ManualResetEvent(true);
        }

        public bool SendReadCmd(string cmdString, out string answer, params Object[] parameter)
        {
            string parameterString = String.Join(" ", parameter);
            // With CAN ID 1 and no parameters, "POS?" becomes "POS? 1 ", including a trailing
            // space.
            var cmd = String.Format("{0} {1} {2}", cmdString, m_CanID, parameterString);
            if (!((MTBCtrlDeviceC413)m_Device).SendReadCmd(cmd, out answer))
            {
                return false;
            }
            // The reply must look like "id=value" with this axis's ID: "1=2.5" gives "2.5", while
            // "2=2.5" or a reply without '=' fails.
            string[] strs = answer.Split(new char[] { '=' });
            if (strs.Length < 2 || strs[0] != m_CanID.ToString())
            {
                return false;
            }
            answer = strs[1];
            return true;
        }

        public bool SendCmd(string cmdString, string parameter = "")
        {
            // SendCmd("VEL", "0.5") with ID 1 sends "VEL 1 0.5".
            string cmd = string.Format("{0} {1} {2}",cmdString,m_CanID,parameter);
            return ((MTBCtrlDeviceC413)m_Device).SendCmd(cmd);
        }

        private bool ReadControllerIsReady()
        {
            String answer;
            // Sent without the axis ID and read raw, not through the "id=value" parser.
            if (!((MTBCtrlDeviceC413)m_Device).SendReadCmd("\x07", out answer)) return false;
            if (answer.Length == 0) return false;

            // Ready only when the reply's first character has code 177; an empty reply or a failed
            // read counts as not ready.
            return answer[0] == 177;
        }

        private bool WaitForControllerIsReady()
        {
            // Skips the wait if the last poll saw the controller ready; otherwise blocks up to
            // 5000 until a poll sets the event, and returns false on timeout.
            if (m_ControllerIsReady) return true;
            
            return m_ControllerIsReadyEvent.WaitOne(5000);
        }

        public bool FinishMovement()
        {
            ChangePositionMonitoring(MTBMonitoringPriorities.Normal);
            // int.MinValue, set by StopCmd, means there is no target, so the axis settles at its
            // last read position.
            var targetPosition = m_TargetPosition == int.MinValue ? m_Position : m_TargetPosition;
            UpdatePosition(targetPosition);
            UpdateSettled(targetPosition);
            m_SettledEvent.Set();

            return true;
        }

        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware()) return false;

            SendCmd("SVO", "1");//position control loop (1) or not (0)
            // The axis runs at maximum continual speed from here until MoveCmd changes it.
            m_ContinualSpeed = m_MaxContinualSpeedADValue;
            SetContinualSpeedCmd(m_ContinualSpeed);

            // Initialisation fails if the controller does not report ready within the wait's
            // timeout after this command.
            SendCmd("FRF");

            if (!WaitForControllerIsReady()) return false;

            return true;
        }

        protected override MTBOnOff ReadClosedLoop()
        {
            // Reports the loop as on without asking the controller.
            return MTBOnOff.On;
        }

        public override bool StopMonitoring(String clientID)
        {
            if (!base.StopMonitoring(clientID)) return false;
            // Also stops the device-level position monitoring and clears its ID, so a later call
            // does not stop it twice.
            if (!String.IsNullOrEmpty(m_PositionChangedMonitoringID))
            {
                m_Device.StopMonitoringInternal(m_PositionChangedMonitoringID);
                m_PositionChangedMonitoringID = String.Empty;
            }

            return true;
        }

        public override int ReadPosition()
        {
            //Z-Achse: Position in mm, µm
            String answer;         
            if (!SendReadCmd("POS?", out answer))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);
            }

            float position;
            if (!Single.TryParse(answer, NumberStyles.Float, CultureInfo.InvariantCulture, out position))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);
            }

            // "12.3456" becomes 12345.6, which rounds to 12346.
            return (int)Math.Round(position * 1000);
        }

        public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            if (!WaitForControllerIsReady()) return false;
            if (!base.SetPositionCmd(position, mode, timeout)) return false;

            // Positions outside the range, or equal to the current one, return false with nothing
            // sent.
            if (position < m_MinPositionADValue || position > m_MaxPositionADValue) return false;
            if (position == m_Position) return false;

            if (!SetContinualSpeedCmd(m_ContinualSpeed)) return false;

            m_TargetPosition = position;
            OnTargetPositionChanged(position);

            // 1500 is sent as "1.5".
            var strPosition = ((float)(position / 1000.0)).ToString(CultureInfo.InvariantCulture);
            if (!SendCmd("MOV", strPosition)) return false;

            m_MotorIsMoving = true;
            // Polled at high priority so the stop is seen promptly; on failure the priority drops
            // back here, and otherwise FinishMovement lowers it.
            ChangePositionMonitoring(MTBMonitoringPriorities.High);
            if (!DoSynchronous(mode, timeout))
            {
                ChangePositionMonitoring(MTBMonitoringPriorities.Normal);
                return false;
            }
            
            return true;
        }

        public override int ReadContinualSpeed()
        {
            String answer;
            if (!SendReadCmd("VEL?", out answer))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);
            }

            float speed;
            if (!Single.TryParse(answer, NumberStyles.Float, CultureInfo.InvariantCulture, out speed))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);
            }

            return (int)Math.Round(speed * 1000);
        }

        public override bool SetContinualSpeedCmd(Int32 speed)
        {
            var strSpeed = ((float)(speed / 1000.0)).ToString(CultureInfo.InvariantCulture);
            return (SendCmd("VEL", strSpeed));
        }

        public override bool MoveCmd(int speed)
        {
            if (!WaitForControllerIsReady()) return false;

            // The sign gives the direction and the magnitude is the speed; the speed command is
            // skipped when the speed is unchanged.
            if ((speed != m_Speed) && !SetContinualSpeedCmd(Math.Abs(speed))) return false;

            m_Speed = speed;
            // Runs toward the end of the range in that direction; MOV is sent only when that end
            // differs from the current target, so repeated calls with the same sign only change
            // the speed.
            var targetPosition = speed > 0 ? m_MaxPositionADValue : m_MinPositionADValue;
            if (targetPosition != m_TargetPosition)
            {
                m_TargetPosition = targetPosition;
                if (!SendCmd("MOV", ((float)(m_TargetPosition / 1000.0)).ToString(CultureInfo.InvariantCulture))) return false;
                
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
                m_MotorIsMoving = true;
            }

            return true;
        }

        public override bool StopCmd()
        {
            m_Speed = 0;
            // Clearing the target makes FinishMovement settle at the read position; the wait of up
            // to 1000 does not affect the result, which reflects only the HLT send.
            m_TargetPosition = int.MinValue;
            var result = SendCmd("HLT");
            m_SettledEvent.WaitOne(1000);
            return result;
        }

        public override void DoPositionChangedMonitoring()
        {
            m_ControllerWasReady = m_ControllerIsReady;
            m_ControllerIsReady = ReadControllerIsReady();
            if (m_ControllerIsReady && !m_ControllerWasReady)
            {
                m_ControllerIsReadyEvent.Set();
            }
            else if (!m_ControllerIsReady && m_ControllerWasReady)
            {
                m_ControllerIsReadyEvent.Reset();
            }
            string reply;
            if (!((MTBCtrlDeviceC413)m_Device).SendReadCmd("\x05", out reply)) return;
            if (reply.Length == 0) return;

            // Since '-' binds tighter than '<<', bit (ID-1) of the decimal reply is tested; ID 2
            // with reply "3" tests 3 & 2, which means moving.
            bool isMoving = (byte.Parse(reply) & 1 << m_CanID - 1) != 0;
            
            m_MotorWasMoving = m_MotorIsMoving;
            m_MotorIsMoving = isMoving;

            // The poll right after motion stops also reads the position, so the final position is
            // captured.
            if (m_MotorIsMoving || m_MotorWasMoving)
            {
                int position = ReadPosition();       

                UpdatePosition(position);

                // Being within m_MaxADDeviation of an end counts as on a limit; entry is reported
                // only from no limit, and leaving is reported once the axis is clear of both ends.
                bool isOnUp = MTBTool.IsInRange(position, m_MaxPositionADValue, m_MaxADDeviation);
                bool isOnDown = MTBTool.IsInRange(position, m_MinPositionADValue, m_MaxADDeviation);
                if (isOnUp && (m_IsOnLimit == MTBLimits.None))
                {
                    OnHWLimitReached(true, MTBLimits.Upper);
                    m_IsOnLimit = MTBLimits.Upper;
                }

                if (isOnDown && (m_IsOnLimit == MTBLimits.None))
                {
                    OnHWLimitReached(true, MTBLimits.Lower);
                    m_IsOnLimit = MTBLimits.Lower;
                }

                if (!isOnDown && !isOnUp && (m_IsOnLimit != MTBLimits.None))
                {
                    OnHWLimitReached(false, m_IsOnLimit);
                    m_IsOnLimit = MTBLimits.None;
                }

                // A falling edge of the moving bit completes the move.
                if (m_MotorWasMoving && !m_MotorIsMoving)
                {
                    FinishMovement();
                }
            }
        }

        public IMTBFocusMapping Mapping
        {
            // No mapping is provided; this always returns null.
            get { return null; }
        }
    }
}
