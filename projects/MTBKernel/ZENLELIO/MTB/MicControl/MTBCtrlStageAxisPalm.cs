/*
 * Controls one axis, X or Y, of a two-axis stage through text commands to the device, and follows
 * the device's text replies in AnalyseMessage. AnalyseMessage updates limit, move-mode,
 * calibration and speed state from the reply prefix. Several commands reset m_SendReadSync, send a
 * command, and then wait with a timeout until AnalyseMessage sets the event for the matching
 * reply. Each axis finds its partner in Init, so Init must run before any move. Continuous moves
 * may stop and then restart the partner axis when the move mode or velocity range changes.
 * CalibrationPrepare resets the settle and calibration events, and FinishMovement sets them again.
 */
using System;
using System.Threading;
using System.Reflection;
using System.Runtime.CompilerServices;

using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlStageAxisPalm : MTBCtrlStageAxis
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region member

        /// <summary>
        /// Distance the position must move back from a recorded hardware limit before
        /// UpdatePosition reports that limit as left. The field is static, so it is shared by all
        /// axes.
        /// </summary>
        public static int HWLIMITDISTANCE = 10000;

        /// <summary>
        /// "X" or "Y". It is appended to every command and compared with the axis field of replies.
        /// </summary>
        private string m_AxisChar;

        /// <summary>
        /// The partner axis is assigned in Init, and CheckMoveMode and MoveCmd use it without a
        /// null check.
        /// </summary>
        private MTBCtrlStageAxisPalm m_OtherAxis;

        /// <summary>
        /// Reset by CalibrationPrepare and set on each path of FinishMovement that ends without an
        /// exception, so other code can wait for the end of a movement.
        /// </summary>
        private ManualResetEvent m_CalibSyncEvent;
        /// <summary>
        /// Signed position of largest magnitude seen since CalibrationPrepare set it to zero.
        /// </summary>
        protected int m_CalibrationDistance;

        /// <summary>
        /// Set briefly by a limit reply and read by CheckLimitReached, which records
        /// m_HWLimitPosition and puts the flag back to None.
        /// </summary>
        protected MTBLimits m_HWLimitReached;
        protected int m_HWLimitPosition;
        protected MTBLimits m_SWLimitReached;
        protected int m_SWLimitPosition;

        /// <summary>
        /// Move mode confirmed by the last 0MN, 0MC or 0MZ reply, and the velocity range last sent
        /// by PrepareMove.
        /// </summary>
        protected MTBCtrlStagePalm.MoveMode m_MoveMode;
        protected int m_MoveModeVelRange;

        /// <summary>
        /// Handshake event: reset before a command is sent, set by AnalyseMessage when the expected
        /// reply arrives, and waited on with a timeout.
        /// </summary>
        private ManualResetEvent m_SendReadSync;
        /// <summary>
        /// Cleared when a move or calibration starts and set by a 0VC reply. While it is false,
        /// FinishMovement only signals the calibration event.
        /// </summary>
        private bool m_FinishAllowed;
        /// <summary>
        /// Lock shared by SetPositionCmd, MoveCmd and StopCmd. StopCmd does not have the
        /// Synchronized attribute, so this lock is what serialises it with the other two.
        /// </summary>
        private object m_SynchronizeThis = new object();
        #endregion

        #region constructor

        public MTBCtrlStageAxisPalm(MTBCtrlDevice device, int axisNum)
            : base(device, axisNum)
        {
            // axisNum 1 gives X; any other number gives Y.
            m_AxisChar = (axisNum == 1) ? "X" : "Y";
            // Both events start signalled, so a wait before any command returns at once.
            m_CalibSyncEvent = new ManualResetEvent(true);
            m_SendReadSync = new ManualResetEvent(true);
        }

        #endregion

        #region properties

        public ManualResetEvent CalibSyncEvent
        {
            get { return m_CalibSyncEvent; }
        }

        public int CalibrationDistance
        {
            get { return m_CalibrationDistance; }
        }

        public bool FinishAllowed
        {
            get { return m_FinishAllowed; }
            set { m_FinishAllowed = value; }
        }

        #endregion

        #region methods

        // event handler if new message was received
        // -> call analysing of messages and updates component
        protected virtual void OnCanMessageReceived(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
        }

        // event handler if new message was received
        // -> call analysing of messages and updates component
        protected virtual void OnCanMessageReceivedSync(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
        }

        // analyse received messages and call appropriate methods
        protected virtual void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            // Only Palm-format messages are handled, and a DBNull payload carries no text.
            if (msgType != CZCom_MessageType.CZCom_MessageType_Palm)
                return;

            if (message == DBNull.Value)
                return;

            string msg = null;

            // The payload is read as a byte array, and trailing newlines are removed so that
            // prefix and field comparisons match exactly.
            msg = MTBTool.ByteArrayToString((byte[])message);
            msg = msg.TrimEnd('\n');

            String[] values;

            // Each branch is chosen by the reply prefix. SplitAnswer yields the fields, where
            // values[0] is the axis letter and values[1] is the side, L or R.
            if(msg.StartsWith("0LHW"))
            {
                if (MTBCtrlStagePalm.SplitAnswer(msg, "0LHW", out values))
                {
                    if (values[0] == m_AxisChar)
                    {
                        switch (values[1])
                        {
                            case "L":
                                m_HWLimitReached = MTBLimits.Lower;
                                CheckLimitReached(true);
                                break;
                            case "R":
                                m_HWLimitReached = MTBLimits.Upper;
                                CheckLimitReached(true);
                                break;
                        }
                    }

                }
            }
            else if (msg.StartsWith("0PC"))
            {
                if (MTBCtrlStagePalm.SplitAnswer(msg, "0PC", out values))
                {
                    // Replies whose first field begins with C are ignored, and the waiter is not
                    // signalled.
                    if (values[0].StartsWith("C"))
                        return;
                    if (values[0] == m_AxisChar)
                    {
                        int lower = Int32.Parse(values[1]);
                        int upper = Int32.Parse(values[2]);

                        // Limits of 0 and 0 mean that software limits are off, which matches what
                        // EnableSWLimitCmd sends when it disables them.
                        if (lower == 0 && upper == 0)
                        {
                            OnSWLimitEnabled(false, false);
                            OnSWLimitEnabled(true, false);

                            m_IsLowerSWLimitEnabled = false;
                            m_IsUpperSWLimitEnabled = false;
                        }
                        else
                        {
                            OnSWLimitEnabled(false, true);
                            OnSWLimitEnabled(true, true);

                            m_IsLowerSWLimitEnabled = true;
                            m_IsUpperSWLimitEnabled = true;

                            // During the OnSWLimitChanged calls the fields hold values one above
                            // the reported limits, and the reported values are stored afterwards.
                            // For example, "X,100,900" gives 101 and 901 during the calls, then
                            // 100 and 900.
                            m_LowerSWLimit = lower + 1;
                            m_UpperSWLimit = upper + 1;

                            OnSWLimitChanged(false, lower);
                            OnSWLimitChanged(true, upper);

                            m_LowerSWLimit = lower;
                            m_UpperSWLimit = upper;

                        }
                        // Wakes ReadSWLimit, which waits on this event after sending its read
                        // request.
                        m_SendReadSync.Set();
                    }
                }
            }
            else if (msg.StartsWith("0LSW"))
            {
                if (MTBCtrlStagePalm.SplitAnswer(msg, "0LSW", out values))
                {
                    if (values[0] == m_AxisChar)
                    {
                        switch (values[1])
                        {
                            case "L":
                                m_SWLimitReached = MTBLimits.Lower;
                                CheckLimitReached(false);
                                break;
                            case "R":
                                m_SWLimitReached = MTBLimits.Upper;
                                CheckLimitReached(false);
                                break;
                        }
                    }
                }
            }
            else if (msg.StartsWith("0STAT"))
            {
                if (MTBCtrlStagePalm.SplitAnswer(msg, "0STAT", out values))
                {
                    if (values.Length > 2)
                    {
                        // A third field of "0" means calibration is needed; any other value means
                        // it is done. The event is raised before the field changes.
                        MTBCalibrationModes calibrationMode = (values[2] == "0") ? MTBCalibrationModes.MTBCalibrationNecessary : MTBCalibrationModes.CalibrationDone;

                        OnCalibrationChanged(calibrationMode);
                        m_CalibrationMode = calibrationMode;
                    }
                }
            }
            else if (msg.StartsWith("0MN"))
            {
                // 0MN and 0MZ replies are applied whatever axis they come from, while 0MC is
                // applied only when its axis letter matches this axis.
                m_MoveMode = MTBCtrlStagePalm.MoveMode.Normal;
                m_SendReadSync.Set();
            }
            else if (msg.StartsWith("0MC"))
            {
                if (MTBCtrlStagePalm.SplitAnswer(msg, "0MC", out values))
                {
                    if (values != null && values.Length > 0 && values[0] == m_AxisChar)
                    {
                        m_MoveMode = MTBCtrlStagePalm.MoveMode.Continuous;
                        m_SendReadSync.Set();
                    }
                }
            }
            else if(msg.StartsWith("0MZ"))
            {
                m_MoveMode = MTBCtrlStagePalm.MoveMode.Target;
                m_SendReadSync.Set();
            }
            else if (msg.StartsWith("0VB"))
            {
                if (MTBCtrlStagePalm.SplitAnswer(msg, "0VB", out values))
                {
                    if (values.Length >= 1)
                    {
                        // The 0VB speed is applied without any check of the axis letter.
                        int speed = Int32.Parse(values[0]);

                        OnContinualSpeedChanged(speed);
                        m_ContinualSpeed = speed;
                    }
                }
            }
            else if (msg.StartsWith("0VC"))
            {
                // The prefix passed to SplitAnswer includes this axis letter. Success allows
                // FinishMovement to complete and wakes the waiter.
                if (MTBCtrlStagePalm.SplitAnswer(msg, "0VC" + m_AxisChar, out values))
                {
                    m_FinishAllowed = true;
                    m_SendReadSync.Set();
                }
            }

        }

        /// <summary>
        /// Consumes the limit flag set by AnalyseMessage: it reports the limit, records the current
        /// position for the hysteresis in UpdatePosition, and clears the flag so the same limit is
        /// not reported twice.
        /// </summary>
        private void CheckLimitReached(bool hwLimit)
        {

            if (hwLimit)
            {
                if (m_HWLimitReached != MTBLimits.None)
                {
                    OnHWLimitReached(true, m_HWLimitReached);
                    m_IsOnLimit = m_HWLimitReached;
                    m_HWLimitPosition = m_Position;
                    m_HWLimitReached = MTBLimits.None;
                }
            }
            else
            {
                if (m_SWLimitReached != MTBLimits.None)
                {
                    OnSWLimitReached(true, m_SWLimitReached);
                    m_IsOnSWLimit = m_SWLimitReached;
                    m_SWLimitPosition = m_Position;
                    m_SWLimitReached = MTBLimits.None;
                }
            }
        }

        /// <summary>
        /// Returns true when something was stopped. A mode change or a different own range stops
        /// the whole stage. A different range on the partner axis stops only that axis and stores
        /// the new range on it.
        /// </summary>
        public bool CheckMoveMode(MTBCtrlStagePalm.MoveMode mode, int velRange)
        {
            if (m_MoveMode != mode)
            {
                ((MTBCtrlStagePalm)m_Stage).StopInternally();
                return true;
            }
            if (mode == MTBCtrlStagePalm.MoveMode.Continuous)
            {
                if (m_MoveModeVelRange != velRange)
                {
                    ((MTBCtrlStagePalm)m_Stage).StopInternally();
                    return true;
                }
                if (m_OtherAxis.m_MoveModeVelRange != velRange)
                {
                    ((MTBCtrlMove)m_OtherAxis).StopCmd();
                    m_OtherAxis.m_MoveModeVelRange = velRange;
                    return true;
                }
            }
            return false;
        }

        public bool PrepareMove(int speed)
        {
            bool stopped = false;
           
            String message;
            MTBCtrlStagePalm.MoveMode mode = MTBCtrlStagePalm.MoveMode.Continuous;
            // Below application version 125, continuous moves need a velocity range picked from
            // the absolute speed and the stage type. For example, type 2 with speed -200 gives
            // range 3 (above 156, not above 23438). Type 1 with speed 50 gives range 1. Any other
            // stage type leaves range 0.
            if (m_Device.ApplicationVersion < 125f)
            {
                int velRange = 0;

                switch (((MTBCtrlStagePalm)m_Stage).StageType)
                {
                    case 1:
                        if (Math.Abs(speed) <= 78)
                            velRange = 1;
                        else if (Math.Abs(speed) > 11719)
                            velRange = 2;
                        else
                            velRange = 3;
                        break;
                    case 2:
                    case 3:
                    case 4:
                        if (Math.Abs(speed) <= 156)
                            velRange = 1;
                        else if (Math.Abs(speed) > 23438)
                            velRange = 2;
                        else
                            velRange = 3;
                        break;
                }

                stopped = CheckMoveMode(mode, velRange);

                // Nothing is sent when mode and range already match; the result still tells
                // whether CheckMoveMode stopped the other axis, so the caller restarts it.
                if (mode == m_MoveMode && velRange == m_MoveModeVelRange)
                    return stopped;

                // The range is stored before the send, even if the send then fails.
                message = string.Format("0MC#{0},{1}", m_AxisChar, velRange);

                m_MoveModeVelRange = velRange;
            }
            else
            {
                // Newer firmware needs only the mode change, so nothing is sent when the mode is
                // already continuous.
                if (mode == m_MoveMode)
                    return false;

                stopped = CheckMoveMode(mode, 0);

                message = string.Format("0MC#{0}", m_AxisChar);
            }
            // Resetting before the send means the wait below ends only on a reply to this command,
            // or after the 1000 ms timeout. The timeout is not reported.
            m_SendReadSync.Reset();

            if (!m_Device.Send(message))
                return stopped;
            
            m_SendReadSync.WaitOne(1000, false);

            return stopped;
            
        }

        // prepare set position
        public void PrepareSetPosition(int targetPosition)
        {
            ((MTBCtrlStagePalm)m_Stage).PrepareSetPosition();

            // The settle event is reset before the target changes, so a waiter cannot see the
            // previous move as settled.
            m_SettledEvent.Reset();
            m_TargetPosition = targetPosition;

            OnTargetPositionChanged(targetPosition);
        }
        public void CalibrationPrepare()
        {
            m_FinishAllowed = false;
            m_SettledEvent.Reset();
            m_CalibSyncEvent.Reset();

            m_CalibrationDistance = 0;
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
            // The target is set to a real position, so FinishMovement settles instead of taking
            // its not-moving path.
            m_TargetPosition = m_Position;
        }

        public void CalibrationFinish(MTBCalibrationModes calMode)
        {
            if (calMode == MTBCalibrationModes.MTBStageFakeCalibration)
            {
                // For a fake calibration, the device position is read and the movement is finished
                // here directly. In every mode, the event is raised before the stored mode
                // changes.
                int Position = ReadPosition();

                UpdatePosition(Position);
                FinishMovement();
            }
            OnCalibrationChanged(calMode);
            m_CalibrationMode = calMode;
        }

        /// <summary>
        /// Returns false when no 0VC reply has been seen yet, or when no target is set
        /// (int.MinValue). Each path sets the calibration event. Exceptions are logged, and the
        /// method still returns true.
        /// </summary>
        public bool FinishMovement()
        {
            try
            {
                if(!m_FinishAllowed)
                {
                    m_CalibSyncEvent.Set();
                    return false;
                }

                //When finish movement reveived but the component isn't in movement 
                //-> update the busy state
                if (m_TargetPosition == int.MinValue)
                {
                    m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                    m_CalibSyncEvent.Set();
                    return false;
                }

                m_LoadWorkMovePending = false;

                UpdateSettled(m_Position);

                m_SettledEvent.Set();
                m_CalibSyncEvent.Set();
            }
            catch (Exception e)
            {
                log.Error("Error in FinishMovement: " + e.Message, e);
            }
            return true;
        }

        // solve ambiguity of UpdatePosition
        public override void UpdatePosition(int position)
        {
            //Update busy state
            if (!IsBusy && position != m_Position)
            {
                // A position change while idle marks the axis busy before the base class processes
                // the position.
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
            }

            base.UpdatePosition(position);

            DoStatusMonitoring();

            // Keeps the value with the larger magnitude. For example, with 300 stored, -500
            // replaces it, and a following 200 leaves -500.
            m_CalibrationDistance = Math.Abs(position) > Math.Abs(m_CalibrationDistance) ? position : m_CalibrationDistance;

            switch (m_IsOnLimit)
            {
                case MTBLimits.Lower:
                    // The lower hardware limit counts as left only after moving HWLIMITDISTANCE
                    // away from where it was hit, e.g. hit at 0 clears at 10000 or above; this
                    // hysteresis stops the state toggling near the switch.
                    if (m_Position >= m_HWLimitPosition + HWLIMITDISTANCE)
                    {
                        OnHWLimitReached(false, m_IsOnLimit);
                        m_IsOnLimit = MTBLimits.None;
                    }
                    break;
                case MTBLimits.Upper:
                    if (m_Position <= m_HWLimitPosition - HWLIMITDISTANCE)
                    {
                        OnHWLimitReached(false, m_IsOnLimit);
                        m_IsOnLimit = MTBLimits.None;
                    }
                    break;
            }
            // Software limits use a fixed 2000 hysteresis. For example, an upper limit hit at
            // 50000 clears at 48000 or below.
            switch (m_IsOnSWLimit)
            {
                case MTBLimits.Lower:
                    if (m_Position >= m_SWLimitPosition + 2000)
                    {
                        OnSWLimitReached(false, m_IsOnSWLimit);
                        m_IsOnSWLimit = MTBLimits.None;
                    }
                    break;
                case MTBLimits.Upper:
                    if (m_Position <= m_SWLimitPosition - 2000)
                    {
                        OnSWLimitReached(false, m_IsOnSWLimit);
                        m_IsOnSWLimit = MTBLimits.None;
                    }
                    break;
            }

        }

        /// <summary>
        /// loads the config
        /// </summary>
        public override void Init()
        {
            base.Init();

            // the other axis
            m_OtherAxis = (MTBCtrlStageAxisPalm)m_Device.GetComponentFullConfig("MTBStageAxis" + (m_AxisChar == "X" ? "Y" : "X"));
            // The partner axis is found by the opposite letter, so X looks up "MTBStageAxisY".
            // Continual speed starts at its maximum.
            m_ContinualSpeed = m_MaxContinualSpeedADValue;
        }

        public override int ReadPosition()
        {
            // The position is read through the stage, using this axis' CAN id.
            return ((MTBCtrlStagePalm)m_Stage).ReadPosition(m_CanID);
        }

        // set position
        // drive to defined position on stage
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            if (!base.SetPositionCmd(position, mode, timeout))
                return false;

            // Targets outside the configured range, or equal to the current position, return false
            // without sending anything.
            if ((position < m_MinPositionADValue) || (position > m_MaxPositionADValue))
                return false;

            if ((position == m_Position))
                return false;

            lock (m_SynchronizeThis)
            {
                //wait for stop stage movement
                ((MTBCtrlStagePalm)m_Stage).SynchronizationEvent.WaitOne(1000, false);

                // IsBusy is read before PrepareSetPosition and passed to the stage with the
                // target.
                bool isBusy = IsBusy;
                PrepareSetPosition(position);

                if (!((MTBCtrlStagePalm)m_Stage).SetPositionCmd(m_CanID, position, isBusy, true))
                    return false;

                if (!DoSynchronous(mode, timeout))
                    return false;
            }

            return true;
        }

        // start stage move
        // with defined speed
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override bool MoveCmd(int speed)
        {
            if (!base.MoveCmd(speed))
                return false;

            //for speed = 0 -> stop stage
            if (speed == 0)
            {
                StopCmd();
                return true;
            }

            lock (m_SynchronizeThis)
            {
                
                // The other axis' speed is saved so it can be restarted if PrepareMove stopped it,
                // alone or with the whole stage.
                int otherSpeed = 0;

                // The partner's speed is saved before PrepareMove, because CheckMoveMode may stop
                // it.
                if (m_OtherAxis.Speed != 0)
                    otherSpeed = m_OtherAxis.Speed;
               
                bool stopped = PrepareMove(speed);

                // If this axis fails to start, the method returns false and the partner is not
                // restarted.
                if (!MoveCmd2(speed))
                    return false;
                if (stopped)
                {
                    m_OtherAxis.MoveCmd2(otherSpeed);
                }
            }

            return true;
        }

        public bool MoveCmd2(int speed)
        {
            // An unchanged speed sends nothing and returns false.
            if (speed == m_Speed)
                return false;

            m_FinishAllowed = false;

            int sign = Math.Sign(speed);

            // A change of direction stops the axis first. StopIfRunning waits 500 ms after a
            // successful stop.
            if(sign != Math.Sign(m_Speed))
                StopIfRunning();

            // The target is the range end in the direction of travel; speed 0 counts as positive.
            m_TargetPosition = sign >= 0 ? (int)m_MaxPositionADValue : (int)m_MinPositionADValue;

            m_SettledEvent.Reset();

            // Direction and magnitude are sent separately. For example, X at -300 sends
            // "0G#X-,300".
            string speedMessage = sign >= 0 ? "+" : "-"; 
            speedMessage += "," + (sign*speed);

            m_SendReadSync.Reset();
            if(!m_Device.Send("0G#" + m_AxisChar + speedMessage))
                return false;

            // The busy state and m_Speed are updated only after the send succeeds.
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

            m_Speed = speed;
            return true;
        }
        public int Speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        public bool StopIfRunning()
        {
            // Returns true when the axis is idle or was stopped, and false when the stop command
            // failed.
            if (IsBusy)
            {
                if (StopCmd())
                {
                    Thread.Sleep(500);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        public override bool StopCmd()
        {
            lock (m_SynchronizeThis)
            {
                // The speed is zeroed before the send, even when the send fails. Outside
                // continuous mode, the whole stage is stopped instead.
                m_Speed = 0;

                if (m_MoveMode != MTBCtrlStagePalm.MoveMode.Continuous)
                {
                    return ((MTBCtrlStagePalm)m_Stage).StopInternally();
                }

                if (!m_Device.Send("0K#" + m_AxisChar))
                    return false;
            }

            return true;
        }

        public override int ReadContinualSpeed()
        {
            // The cached value is kept current by 0VB replies and is set in Init.
            return m_ContinualSpeed;
        }

        public override bool SetContinualSpeedCmd(int speed)
        {
            return true;
        }

        #region calibrate methods

        // calibrate stage
        protected override bool CalibrateCmd(MTBCalibrationModes calMode, MTBCmdSetModes mode, int timeout)
        {
            return ((MTBCtrlStagePalm)m_Stage).CalibrateCmd(calMode, mode, timeout);
        }

        #endregion

        #region limit methods

        // set sw limits
        protected override bool SetSWLimitCmd(bool upper, int limit)
        {
            // Both limits are always sent, with only the chosen side replaced. For example, upper
            // 900 with lower 100 sends "0PC#X,100,900". The fields themselves are not changed
            // here.
            string lowerSWLimit = string.Format(",{0},{1}", (!upper ? limit : m_LowerSWLimit), (upper ? limit : m_UpperSWLimit));
            if (!m_Device.Send("0PC#" + m_AxisChar + lowerSWLimit))
                return false;

            return true;
        }
        protected override int ReadSWLimit(bool upper)
        {
            //ask component
            m_SendReadSync.Reset();
            // If the send fails, the cached limit is returned.
            if (!m_Device.Send("0RPC#" + m_AxisChar))
            {
                return !upper ? m_LowerSWLimit : m_UpperSWLimit;
            }
            else
            {
                // Waits up to 2 s for the 0PC reply, which updates both fields. On timeout the
                // cached value is returned.
                m_SendReadSync.WaitOne(2000, false);
            }
            return !upper ? m_LowerSWLimit : m_UpperSWLimit;
        }

      // enable sw limits
       protected override bool EnableSWLimitCmd(bool upper, bool enable)
       {
           // Either side switches both limits together. Disabling sends 0,0, which AnalyseMessage
           // reads as both limits off.
           string lowerSWLimit = string.Format(",{0},{1}", enable ? m_LowerSWLimit : 0, enable ? m_UpperSWLimit : 0);
           if (!m_Device.Send("0PC#" + m_AxisChar + lowerSWLimit))
               return false;

           return true;
       }

       #endregion

        protected override bool SetMeasurementOriginCmd(int origin)
       {
           if (!base.SetMeasurementOriginCmd(origin))
               return false;

           // Status monitoring runs only after the base call succeeds.
           DoStatusMonitoring();

           return true;
       }

        protected override bool SetMeasurementPositionCmd(int position)
       {
           if (!base.SetMeasurementPositionCmd(position))
               return false;

           DoStatusMonitoring();

           return true;
       }

       public override bool StartMonitoring(string clientID)
       {
           if (log.IsDebugEnabled)
           {
               log.Debug("StartMonitoring ID " + clientID);
           }

           if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
           {
               return false;
           }

           if (!RegisterClientMonitoring(clientID))
           {
               return false;
           }

           OnMTBMonitoringChanged(true, clientID);

           //-> initial updates
           UpdatePosition(ReadPosition());

           // Each read sends a request and may wait up to 2 s, so the two reads can take up to 4 s
           // before the axis is reported not busy.
           m_UpperSWLimit = this.ReadSWLimit(true);
           m_LowerSWLimit = this.ReadSWLimit(false);

           //if sw limit

           if (m_UpperSWLimit == 0 && m_LowerSWLimit == 0)
           {
               m_IsLowerSWLimitEnabled = false;
               m_IsUpperSWLimitEnabled = false;
           } 

           //-> ready for request
           m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);

           return true;
       }

       public override bool StopMonitoring(string clientID)
       {
           if (log.IsDebugEnabled)
           {
               log.Debug("StopMonitoring ID " + clientID);
           }

           if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
           {
               return false;
           }

           if (!UnregisterClientMonitoring(clientID))
           {
               return false;
           }

           OnMTBMonitoringChanged(false, clientID);

           // Returns false while other clients stay registered; it returns true only after the
           // last client is removed.
           if (m_MonitoringClientIDs.Count > 0)
           {
               return false;
           }
                     
           return true;
       }

        #region dispose pattern

        // dispose component
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Dispose");
                }

                base.Dispose(disposing);

                // The events are closed after base disposal, and any exception during disposal is
                // swallowed.
                m_CalibSyncEvent.Close();
                m_SendReadSync.Close();
            }
            catch { }
        }
        #endregion

        #endregion
    }
}
