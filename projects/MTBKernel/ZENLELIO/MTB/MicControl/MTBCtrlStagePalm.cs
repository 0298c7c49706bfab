using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;
using System.Threading;
using log4net;
using ZENLELIO.MTB.Api;
using System.Reflection;
using System.Xml;


namespace ZENLELIO.MTB.MicControl
{

    /// <summary>
    /// Implements the communication with hardware.
    /// </summary>
    public class MTBCtrlStagePalm : MTBCtrlStage
    {
        /// <summary>
        /// Log4Net Logger.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Member variables
        /// <summary>
        /// Current position of x axis.
        /// </summary>
        private int m_PositionX = 0;

        /// <summary>
        /// Current position of y axis.
        /// </summary>
        private int m_PositionY = 0;

        /// <summary>
        /// Indicates if Initialize is currently running.
        /// </summary>
        private int m_CalibrationRunning = 0;

        /// <summary>
        /// CAN Messages are received in different Threads - resynchronize them
        /// to the main Thread by this event.
        /// </summary>
        protected ManualResetEvent m_InitSynchronizeEvent = null;

        public enum MoveMode
        {
            Normal = 0,
            Continuous = 1,
            Target = 2,
            Unknown = 3,
        };

        /// <summary>
        /// The current move mode is set by the MTB server or the AxioImager 2 CSP .
        /// In case of the MTB server the move mode is set to "normal" cause it can not
        /// work with the different move modes carried by continual movement and 
        /// absolute positioning commands.
        /// </summary>
        protected MoveMode m_MoveMode = MoveMode.Unknown;

        /// <summary>
        /// To read back changing move modes dynamically via event,
        /// the completion of changing the move mode is synchronized.
        /// </summary>
        private ManualResetEvent m_SendReadSync;

        /// <summary>
        /// Type of the stage.
        /// </summary>
        int m_StageType;

        /// <summary>
        /// Flag is used to stop reading position during initialization.
        /// </summary>
        private bool m_IsInitializing = false;

        /// <summary>
        /// Flag is used to set the position read flag initially.
        /// </summary>
        private bool m_PositionWasRead = false;

        /// <summary>
        /// The current continual speed.
        /// </summary>
        private int m_CurrentContinualSpeed = 0;

        /// <summary>
        /// Signaled while no end of movement message is being processed.
        /// </summary>
        public ManualResetEvent SynchronizationEvent;
        #endregion

        /// <summary>
        /// Type of the stage.
        /// </summary>
        internal int StageType
        {
            get { return m_StageType; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MTBCtrlStagePalm(MTBCtrlDevice device)
            : base(device)
        {
            // Both events start signaled, so a wait before any message has been handled does not
            // block.
            SynchronizationEvent = new ManualResetEvent(true);
            m_SendReadSync = new ManualResetEvent(true);
        }

        /// <summary>
        /// Splits answers from hardware at commas.
        /// </summary>
        /// <param name="answer">The answer string</param>
        /// <param name="cmd">The answer of the command. Is removed</param>
        /// <param name="answerParams">Array of parameters. Is created</param>
        /// <returns>True if successfull; otherwise false</returns>
        public static bool SplitAnswer(string answer, string cmd, out String[] answerParams)
        {
            // The prefix is removed and the rest is split at commas; for example, "0RP100,-50"
            // with "0RP" gives {"100","-50"}. Split always returns at least one element, so any
            // non-empty answer starting with cmd returns true, even "0RP" alone, which gives {""}.
            answerParams = null;

            if (answer == null || cmd == null)
                return false;

            if (answer.Length > 0 && answer.StartsWith(cmd))
            {
                answer = answer.Remove(0, cmd.Length);
                answerParams = answer.Split(',');
                if (answerParams.Length > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Notification, that a CAN message has been received.
        /// </summary>
        /// <param name="msgType"></param>
        /// <param name="destAddr"></param>
        /// <param name="sourceAddr"></param>
        /// <param name="cmdClass"></param>
        /// <param name="cmdNr"></param>
        /// <param name="cmdSubNr"></param>
        /// <param name="PID"></param>
        /// <param name="message"></param>
        protected virtual void OnCanMessageReceived(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            this.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
        }

        /// <summary>
        /// Notification, that a CAN message has been received.
        /// </summary>
        /// <param name="msgType"></param>
        /// <param name="destAddr"></param>
        /// <param name="sourceAddr"></param>
        /// <param name="cmdClass"></param>
        /// <param name="cmdNr"></param>
        /// <param name="cmdSubNr"></param>
        /// <param name="PID"></param>
        /// <param name="message"></param>
        protected virtual void OnCanMessageReceivedSync(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            this.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
        }

        /// <summary>
        /// Analise method for OnCanMessageReceived notification.
        /// </summary>
        /// <param name="msgType"></param>
        /// <param name="destAddr"></param>
        /// <param name="sourceAddr"></param>
        /// <param name="cmdClass"></param>
        /// <param name="cmdNr"></param>
        /// <param name="cmdSubNr"></param>
        /// <param name="PID"></param>
        /// <param name="message"></param>
        protected virtual void AnalyseMessage(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            if (msgType != BelbeNia.CZCom_MessageType.CZCom_MessageType_Palm)
                return;

            // The payload arrives as an object; DBNull means no payload, and otherwise it must be
            // a byte array.
            if (message == System.DBNull.Value)
                return;

            string strBuffer = null;
            string[] answerParams;

            strBuffer = MTBTool.ByteArrayToString((byte[])message);

            // Unsolicited position notifications also update the axis objects, while ReadPositions
            // only stores the fields.
            if (strBuffer.StartsWith("0RP"))//request position
            {
                if (SplitAnswer(strBuffer, "0RP", out answerParams))
                    if (answerParams.Length >= 2)
                    {
                        m_PositionX = int.Parse(answerParams[0]);
                        m_PositionY = int.Parse(answerParams[1]);

                        m_XAxis.UpdatePosition(m_PositionX);
                        m_YAxis.UpdatePosition(m_PositionY);
                    }
            }
            else if (strBuffer.StartsWith("0RE"))//end of movement
            {
                // The event stays unsignaled while positions are updated and both axes finish, so
                // waiters never see a half-processed end of movement.
                SynchronizationEvent.Reset();

                if (SplitAnswer(strBuffer, "0RE", out answerParams))
                {
                    if (answerParams.Length >= 2)
                    {
                        m_PositionX = int.Parse(answerParams[0]);
                        m_PositionY = int.Parse(answerParams[1]);

                        m_XAxis.UpdatePosition(m_PositionX);
                        m_YAxis.UpdatePosition(m_PositionY);
                    }

                    ((MTBCtrlStageAxisPalm)m_XAxis).FinishMovement();
                    ((MTBCtrlStageAxisPalm)m_YAxis).FinishMovement();
                }

                SynchronizationEvent.Set();
            }
            else if (strBuffer.StartsWith("0STAT"))//module status
            {
                // The event exists only while InitFromHardware has requested 0INIT.
                if (m_InitSynchronizeEvent != null)
                    m_InitSynchronizeEvent.Set();
            }
            else if (strBuffer.StartsWith("0MN")) //normal move mode
            {
                // Each move-mode reply records the mode and releases waiters in SetMoveMode and
                // FinishInitialization.
                m_MoveMode = MoveMode.Normal;
                m_SendReadSync.Set();
            }
            else if (strBuffer.StartsWith("0MC")) //continuous move mode
            {
                m_MoveMode = MoveMode.Continuous;
                m_SendReadSync.Set();
            }
            else if (strBuffer.StartsWith("0MZ")) //absolute move mode
            {
                m_MoveMode = MoveMode.Target;
                m_SendReadSync.Set();
            }
            else if (strBuffer.StartsWith("0VB")) //answer from read command - continual speed command
            {
                if (SplitAnswer(strBuffer, "0VB", out answerParams))
                    if (answerParams.Length >= 1)
                    {
                        m_CurrentContinualSpeed = int.Parse(answerParams[0]);
                    }
                m_SendReadSync.Set();
            }
        }


        /// <summary>
        /// Reads the position of the corresponding axis
        /// </summary>
        /// <returns>The position of the axis</returns>
        public int ReadPosition(int axisNum)
        {
            ReadPositions();
            // Axis 1 is X; any other number returns Y.
            return axisNum == 1 ? m_PositionX : m_PositionY;
        }

        /// <summary>
        /// Reads the position of both axis.
        /// </summary>
        /// <returns></returns>
        private void ReadPositions()
        {
            // During initialization only the first read goes to the hardware; later calls return
            // the cached values. If the reply does not split into two values, the positions keep
            // their old values but still count as read.
            if (m_IsInitializing && m_PositionWasRead)
                return;

            string strBuffer;

            if (!m_Device.SendRead("0RP#", out strBuffer))
                throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);

            string[] answerParams;

            if (SplitAnswer(strBuffer, "0RPE", out answerParams))
                if (answerParams.Length >= 2)
                {
                    m_PositionX = int.Parse(answerParams[0]);
                    m_PositionY = int.Parse(answerParams[1]);
                }

            m_PositionWasRead = true;
        }

        private bool AxesMoving()
        {
            string strBuffer;
            bool isMoving = false;

            if (!m_Device.SendRead("RS#", out strBuffer))
                throw new MTBException(MTBResource.Instance.GetResString("errCanCommunication"), MTBExceptionCode.CanCommunication);

            string[] answerParams;

            if (SplitAnswer(strBuffer, "RS", out answerParams))
                if (answerParams.Length >= 1)
                {
                    // Any status value above zero means moving. A reply without a value reports
                    // not moving, and a non-numeric one throws.
                    isMoving = int.Parse(answerParams[0]) > 0 ? true : false;
                }

            return isMoving;
        }

        /// <summary>
        /// Moves to position
        /// </summary>
        /// <param name="position"></param>
        /// <param name="axisNo"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool SetPositionCmd(int axisNum, int position, bool wasBusy, bool checkBusyOfOtherAxis)
        {
            // MethodImplOptions.Synchronized locks on the instance, so this overload, the public
            // SetPositionCmd and MoveCmd never overlap on one stage. StopCmd is not synchronized
            // and can run while they do.
            MTBCtrlStageAxisPalm xAxis = (MTBCtrlStageAxisPalm)m_XAxis;
            MTBCtrlStageAxisPalm yAxis = (MTBCtrlStageAxisPalm)m_YAxis;

            try
            {
                // set finish allowed flags while command processing to avoid calling FinishMovement
                xAxis.FinishAllowed = false;
                yAxis.FinishAllowed = false;

                // This clears any earlier stop so that only a StopCmd arriving from now until the
                // send can suppress this move.
                Interlocked.Exchange(ref m_StopWasSent, 0);

                bool wasBusyNow = false;
                if (wasBusy)
                {
                    wasBusyNow = true;
                }
                else if (checkBusyOfOtherAxis)
                {
                    wasBusyNow = axisNum == 1 ? yAxis.IsBusy : xAxis.IsBusy;
                }

                int xTarget, yTarget;
                if (axisNum == 1)
                {
                    xTarget = position;
                    if ((yTarget = yAxis.ReadTargetPosition()) == int.MinValue)
                        yTarget = m_PositionY;
                }
                else
                {
                    yTarget = position;
                    if ((xTarget = xAxis.ReadTargetPosition()) == int.MinValue)
                        xTarget = m_PositionX;
                }

                // A running move is stopped before a new one is sent, then given 100 ms. The axis
                // objects are locked X before Y, and other code taking both locks should keep that
                // order.
                if (wasBusyNow)
                {
                    /* Internally stop the running axes, 
                     */
                    lock (xAxis)
                        lock (yAxis)
                        {
                            StopInternally();
                        }

                    Thread.Sleep(100);
                }

                SetMoveMode(MoveMode.Normal);

                // The offset is the limit distance plus a tenth of it, in integer division; for
                // example, a distance of 1000 gives 1100. Only the axis not being commanded is
                // shifted, inward from the limit it sits on.
                int HWPLSROFF = MTBCtrlStageAxisPalm.HWLIMITDISTANCE + MTBCtrlStageAxisPalm.HWLIMITDISTANCE / 10;
                if (xAxis.IsOnHWLimit != MTBLimits.None && axisNum == 2)
                    xTarget += xAxis.IsOnHWLimit == MTBLimits.Lower ? HWPLSROFF : -HWPLSROFF;

                if (yAxis.IsOnHWLimit != MTBLimits.None && axisNum == 1)
                    yTarget += yAxis.IsOnHWLimit == MTBLimits.Lower ? HWPLSROFF : -HWPLSROFF;

                // The speed of the commanded axis is used for the whole move.
                int targetSpeed = (axisNum == 1) ? xAxis.ReadContinualSpeed() : yAxis.ReadContinualSpeed();

                StringBuilder commandString = new StringBuilder("0PXY#");

                commandString.Append(xTarget.ToString());
                commandString.Append(",");
                commandString.Append(yTarget.ToString());
                commandString.Append(",");
                commandString.Append(targetSpeed.ToString());
                commandString.Append(",");
                // If a StopCmd from outside raised m_StopWasSent after it was cleared above, the
                // 0PXY command is not sent, yet FinishAllowed is restored and the method returns
                // true. The result reads like "0PXY#1500,-200,30,2".
                commandString.Append("2"); //select positioning mode

                // testing interlocked wasn't sent
                if (Interlocked.Exchange(ref m_StopWasSent, 0) == 0 && !m_Device.Send(commandString.ToString()))
                    return false;

                // we are sure that movement is really started at this point, allow FinishMovement
                xAxis.FinishAllowed = true;
                yAxis.FinishAllowed = true;
            }
            catch (Exception ex)
            {
                log.Error("Error in SetPositionCmd: " + ex.Message, ex);
            }

            return true;
        }

        /// <summary>
        /// Sets positioning speed
        /// </summary>
        /// <param name="speed">The speed</param>
        public bool SetContinualSpeedCmd(int speed)
        {
            // The event is reset before sending so that an earlier reply cannot satisfy the wait.
            // The requested speed is stored even if no 0VB reply comes within 2 s; the result
            // reflects only the send.
            m_SendReadSync.Reset();

            // Set the new continual speed after all.
            bool ret = m_Device.Send("0VB#" + speed.ToString());

            // signaled by: OnAnswer - MethodCall: AnalyseMessage - when the speed answer arrives.
            m_SendReadSync.WaitOne(2000, false);
            m_CurrentContinualSpeed = speed;
            return ret;
        }

        /// <summary>
        /// Calibrate both axis of stage.
        /// </summary>
        /// <returns></returns>
        public bool CalibrateCmd(MTBCalibrationModes calMode, MTBCmdSetModes cmdMode, int timeout)
        {
            bool ret = false;
            MTBCtrlStageAxisPalm xAxis = (MTBCtrlStageAxisPalm)m_XAxis;
            MTBCtrlStageAxisPalm yAxis = (MTBCtrlStageAxisPalm)m_YAxis;

            // Only the first caller sets the flag and calibrates. Later callers start nothing and
            // return true, waiting for both axes to settle in Sync mode. CalibrationFinish clears
            // the flag.
            if (1 == Interlocked.Exchange(ref m_CalibrationRunning, 1))
            {
                if ((cmdMode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
                {
                    System.Threading.Thread.Sleep(200);

                    // wait till move is finished, in that time CalibrationFinish is handled by reference to be still true 
                    // and make it possible to make CanInitialize return immediately
                    WaitHandle.WaitAll(new WaitHandle[] { xAxis.SettledEvent, yAxis.SettledEvent }, timeout >= 0 ? timeout : m_SyncTimeout, false);
                }
                return true;
            }

            // The counters are zeroed, then after 100 ms the reference run is started. The return
            // value reflects only the 0REF# send. A negative timeout means m_SyncTimeout.
            if (calMode == MTBCalibrationModes.CalibrateAll)
            {
                xAxis.CalibrationPrepare();
                yAxis.CalibrationPrepare();

                if (!m_Device.Send("0SP#0,0"))
                    return false;

                System.Threading.Thread.Sleep(100);
                ret = m_Device.Send("0REF#");

                if ((cmdMode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
                    CalibrationReturn(timeout >= 0 ? timeout : m_SyncTimeout);
                else
                    ThreadPool.QueueUserWorkItem(new WaitCallback(CalibrationReturn), timeout >= 0 ? timeout : m_SyncTimeout);
            }
            else if (calMode == MTBCalibrationModes.CalibrateXY)
            {
                // reset position counters
                if (!m_Device.Send("0SP#0,0"))
                    return false;

                // we are done
                CalibrationFinish(MTBCalibrationModes.CalibrateXY);
            }

            return ret;
        }

        public void CalibrationReturn(object param)
        {
            MTBCtrlStageAxisPalm xAxis = (MTBCtrlStageAxisPalm)m_XAxis;
            MTBCtrlStageAxisPalm yAxis = (MTBCtrlStageAxisPalm)m_YAxis;

            // The timeout arrives boxed as an int. The wait result is ignored, and both events are
            // reset for the next calibration.
            WaitHandle.WaitAll(new WaitHandle[] { xAxis.CalibSyncEvent, yAxis.CalibSyncEvent }, (int)param, false);

            xAxis.CalibSyncEvent.Reset();
            yAxis.CalibSyncEvent.Reset();

            // move away from the calibration position
            this.SetPositionCmd(-xAxis.CalibrationDistance, -yAxis.CalibrationDistance, MTBCmdSetModes.Synchronous, -1);

            CalibrationFinish(MTBCalibrationModes.CalibrateAll);
        }

        /// <summary>
        /// All States from Calibration will reset.
        /// </summary>
        private void CalibrationFinish(MTBCalibrationModes calMode)
        {
            ((MTBCtrlStageAxisPalm)m_XAxis).CalibrationFinish(calMode);
            ((MTBCtrlStageAxisPalm)m_YAxis).CalibrationFinish(calMode);

            Interlocked.Exchange(ref m_CalibrationRunning, 0);
        }

        /// <summary>
        /// Sets the move mode of PALM to normal, continuous mode or positioning at a target.
        /// </summary>
        /// <param name="mode"></param>
        private bool SetMoveMode(MoveMode mode)
        {
            string strCommand;                                 // command to be sent

            bool ret = false;
            switch (mode)
            {
                case MoveMode.Continuous:
                    {
                        // Continuous needs no command, so nothing is sent and m_MoveMode is left
                        // as it is.
                        return true;
                    }
                case MoveMode.Target:
                    {
                        ret = ((MTBCtrlStageAxisPalm)m_XAxis).CheckMoveMode(mode, 0);
                        ret |= ((MTBCtrlStageAxisPalm)m_YAxis).CheckMoveMode(mode, 0);

                        strCommand = "0MZ#XY";
                        break;
                    }
                case MoveMode.Normal:
                default:
                    {
                        ret = ((MTBCtrlStageAxisPalm)m_XAxis).CheckMoveMode(mode, 0);
                        ret |= ((MTBCtrlStageAxisPalm)m_YAxis).CheckMoveMode(mode, 0);

                        strCommand = "0MN#XY";
                        break;
                    }
            }

            // m_MoveMode starts as Unknown, so the first Normal or Target request always sends its
            // command. The return value comes from the axes' CheckMoveMode calls, not from the
            // send or the reply.
            if (mode == m_MoveMode)
                return ret;

            m_SendReadSync.Reset();
            if (!m_Device.Send(strCommand))
                return ret;

            // RACE condition, command was too fast confirmed - CanSetMovemode after move
            // set by: OnAnswer - MethodCall: AnalyseMessage - if actual move mode is equal to move mode by AnalyseMessage param.
            m_SendReadSync.WaitOne(2000, false);
            return ret;
        }

        /// <summary>
        /// This function may be implemented for any preparation act to be 
        /// done before calling SetPositionCmd.
        /// </summary>
        public void PrepareSetPosition()
        {
            ((MTBCtrlStageAxisPalm)m_XAxis).FinishAllowed = false;
            ((MTBCtrlStageAxisPalm)m_YAxis).FinishAllowed = false;
        }

        private int m_StopWasSent = 0;
        private int m_InternallyStopped = 0;

        /// <summary>
        /// Stop the movement of the stage internally.
        /// </summary>
        /// <returns>true if success; otherwise false</returns>
        public bool StopInternally()
        {
            // Marks the stop as internal, so StopCmd does not suppress the move that
            // SetPositionCmd sends next.
            Interlocked.Exchange(ref m_InternallyStopped, 1);
            return StopCmd();
        }

        #region Interface methods of MTBCtrlStage

        /// <summary>
        /// This method initializes the component with the information
        /// containd in a XML file.
        /// </summary>
        /// <param name="node">XmlNode containing component information</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");

            // Set before base initialization, so position reads during initialization reach the
            // hardware only once.
            m_IsInitializing = true;
            base.InitFromXML(node, toCompare);

            try
            {
                XmlNode hardware = node["TypeCode"];
                if (hardware != null)
                    m_StageType = int.Parse(hardware.InnerXml);
            }
            catch (Exception ex)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, "StagePalm \"" + Name + "\"");
            }

            if (toCompare != null)
            {
                // toCompare must be an MTBCtrlStagePalm; a changed type code marks the
                // configuration as changed.
                MTBCtrlStagePalm stage = (MTBCtrlStagePalm)toCompare;
                if (m_StageType != stage.m_StageType)
                    ConfigurationHasChanged = true;
            }
        }

        /// <summary>
        /// This method initializes the component with configuration information
        /// gathered from hardware.
        /// </summary>
        public override bool InitFromHardware()
        {
            // Call super class
            base.InitFromHardware();
            
            // Perform additional initialization
                
            string strAnswer;
            if (!m_Device.SendRead("0STAT#", out strAnswer))
                return false;

            string[] answerParams;
            if (SplitAnswer(strAnswer, "0STAT", out answerParams))
            {
                if (int.Parse(answerParams[0]) == 0)
                {
                    // A first status value of 0 makes the stage get 0INIT with the stage type. The
                    // event is created only then, so FinishInitialization waits for the following
                    // 0STAT message only in that case.
                    m_InitSynchronizeEvent = new ManualResetEvent(false);
                    if (!m_Device.Send("0INIT#1," + m_StageType))
                        return false;
                }

                if (answerParams.Length > 2)
                {
                    // A third status value of "0" means the axes are not calibrated; any other
                    // value counts as fully calibrated.
                    m_XAxis.CalibrationMode = answerParams[2] == "0" ? MTBCalibrationModes.Undefined : MTBCalibrationModes.CalibrateAll;
                    m_YAxis.CalibrationMode = answerParams[2] == "0" ? MTBCalibrationModes.Undefined : MTBCalibrationModes.CalibrateAll;
                }
            }

            return true;
        }

        /// <summary>
        /// This method performs final initialization of the component if
        /// necessary. The methos is called after all components are initialized.
        /// </summary>
        public override bool FinishInitialization()
        {
            if (log.IsDebugEnabled)
                log.Debug("FinishInitialization");

            // Call super method
            if (!base.FinishInitialization())
                return false;

            // Perform additional finalization
            if ((m_Accessibility & (MTBAccess.Control | MTBAccess.Control)) == 0)
                return true;

            // This fails if 0STAT does not arrive within 15 s after 0INIT.
            if ((m_InitSynchronizeEvent != null) && !m_InitSynchronizeEvent.WaitOne(15000, false))
            {
                if (log.IsErrorEnabled) log.Error("### Initialization timed out! ###");
                return false;
            }
            
            if (!StartMonitoring("MTBServer"))
                return false;

            // m_SendReadSync is released by a 0MN, 0MC, 0MZ or 0VB reply. Monitoring is started
            // first so that the reply reaches AnalyseMessage. The 2 s wait result is ignored.
            m_SendReadSync.Reset();

            // set continual move mode for MTB server
            if (!m_Device.Send("0RM#"))
                return false;

            // RACE condition, command was too fast confirmed - CanSetMovemode after move
            // set by: OnAnswer - MethodCall: AnalyseMessage - if actual move mode is equal to move mode by AnalyseMessage param.
            m_SendReadSync.WaitOne(2000, false);

            // reading position can continue
            m_IsInitializing = false;

            return true;
        }

        /// <summary>
        /// Reads the position of the X and Y axis
        /// </summary>
        /// <param name="xPosition">Reference to variable for x axis</param>
        /// <param name="yPosition">Reference to variable for y axis</param>
        public override void ReadPosition(out int xPosition, out int yPosition)
        {
            ReadPositions();
            xPosition = m_PositionX;
            yPosition = m_PositionY;
        }

        /// <summary>
        /// Moves to absolute position
        /// </summary>
        /// <param name="xPosition">The x position</param>
        /// <param name="yPosition">The y position</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override bool SetPositionCmd(int xPosition, int yPosition, MTBCmdSetModes mode, int timeout)
        {
            // Read before the axes are prepared, so it reflects motion already under way.
            bool wasBusy = this.IsBusy;

            ((MTBCtrlStageAxisPalm)m_XAxis).PrepareSetPosition(xPosition);
            ((MTBCtrlStageAxisPalm)m_YAxis).PrepareSetPosition(yPosition);

            // One 0PXY command carries both coordinates. When the Y axis reports no target, the Y
            // coordinate falls back to m_PositionY, so the requested y is stored there before
            // moving with axisNum 1.
            m_PositionY = yPosition;
            this.SetPositionCmd(1, xPosition, wasBusy, false);

            // Asynchronous requests return at once. Sync waits for both axes to settle up to the
            // timeout, or m_SyncTimeout if it is negative, and returns true either way.
            if ((mode & MTBCmdSetModes.Synchronous) == 0)
                return true;

            // Wait for completition before return.
            WaitHandle.WaitAll(new WaitHandle[] { ((MTBCtrlStageAxisPalm)m_XAxis).SettledEvent, ((MTBCtrlStageAxisPalm)m_YAxis).SettledEvent }, timeout >= 0 ? timeout : m_SyncTimeout, false);
            return true;
        }

        /// <summary>
        /// Sets the stage continuously moving at the specified speeds in
        /// x and y axis respectively.
        /// </summary>
        /// <param name="xSpeed">Target x axis speed or zero</param>
        /// <param name="ySpeed">Target y asix speed or zero</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override bool MoveCmd(int xSpeed, int ySpeed)
        {
            // A zero speed stops that axis if it is running. Both axes are prepared before either
            // command is sent, X first, and a failed X command skips Y.
            if (xSpeed == 0)
                ((MTBCtrlStageAxisPalm)m_XAxis).StopIfRunning();
            else
                ((MTBCtrlStageAxisPalm)m_XAxis).PrepareMove(xSpeed);      // prepared, but not sent to the stage

            if (ySpeed == 0)
                ((MTBCtrlStageAxisPalm)m_YAxis).StopIfRunning();
            else
                ((MTBCtrlStageAxisPalm)m_YAxis).PrepareMove(ySpeed);      // prepared, but not sent to the stage

            // send command to hardware
            if (xSpeed != 0)
                if (!((MTBCtrlStageAxisPalm)m_XAxis).MoveCmd2(xSpeed))
                    return false;
            if (ySpeed != 0)
                if (!((MTBCtrlStageAxisPalm)m_YAxis).MoveCmd2(ySpeed))
                    return false;

            return true;
        }

        /// <summary>
        /// Notifies the stage that motion must be stopped. This is an
        /// asynchronous request that might be sent to the hardware while
        /// the stage is already moving.
        /// </summary>
        public override bool StopCmd()
        {
            // Nothing is sent unless the motorization is exactly Controlled combined with
            // ExternalAtlas.
            if (m_Motorization != (ZENLELIO.MTB.Api.MTBMotorization.Controlled | ZENLELIO.MTB.Api.MTBMotorization.ExternalAtlas))
                return false;

            MTBCtrlStageAxisPalm xAxis = (MTBCtrlStageAxisPalm)m_XAxis;
            MTBCtrlStageAxisPalm yAxis = (MTBCtrlStageAxisPalm)m_YAxis;

            try
            {
                // Reset on a closed handle would throw, so the stop is refused if either
                // CalibSyncEvent is closed or invalid.
                if (xAxis.CalibSyncEvent.SafeWaitHandle.IsClosed ||
                    xAxis.CalibSyncEvent.SafeWaitHandle.IsInvalid ||
                    yAxis.CalibSyncEvent.SafeWaitHandle.IsClosed ||
                    yAxis.CalibSyncEvent.SafeWaitHandle.IsInvalid)
                    return false;

                // The events are reset first so that the wait below waits for the reply to this
                // stop, at most 1 s; its result is ignored.
                xAxis.CalibSyncEvent.Reset();
                yAxis.CalibSyncEvent.Reset();

                xAxis.Speed = 0;
                yAxis.Speed = 0;

                // After 0K# is sent, m_StopWasSent is raised only when m_InternallyStopped was 0,
                // and m_InternallyStopped is cleared in the same exchange. So a stop requested
                // from outside cancels a move still being built in SetPositionCmd, while a stop
                // from StopInternally does not.
                if (!m_Device.Send("0K#"))
                    return false;

                // mark for OnEndOfMovement that the stop was not "hand-made",
                // make sure to set it only back to 0 if previously 1
                if (Interlocked.Exchange(ref m_InternallyStopped, 0) == 0)
                    Interlocked.Exchange(ref m_StopWasSent, 1);

                // Wait for answer of stop command.
                WaitHandle.WaitAll(new WaitHandle[] { xAxis.CalibSyncEvent, yAxis.CalibSyncEvent }, 1000, false);
            }
            catch { }

            // Exceptions inside the block are swallowed, and the method still returns true.
            return true;
        }
        #endregion
    }
}
