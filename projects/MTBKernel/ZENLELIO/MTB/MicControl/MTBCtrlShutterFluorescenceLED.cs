/*
 * Drives a CAN29 LED fluorescence shutter. It opens and closes the shutter through position
 * commands, times exposures, follows a trigger channel and keeps a companion fluorescence LED
 * component in step. Outgoing commands go through SetPositionCmd and the trigger-channel helpers.
 * Incoming CAN29 answers and events arrive in AnalyseMessage, which updates the position, settled
 * state, LED status and trigger channel. m_OpenPos, m_Position and m_TriggerChannel are shared by
 * the caller's thread, the message handler and the thread-pool worker that closes the shutter
 * after an asynchronous exposure. SetPositionCmd and InitFromHardware rely on the LED controller
 * that Init looks up.
 */
using System;
using System.Threading;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class to control a MTB can shutter of type fluorescence led
    /// </summary>
    public class MTBCtrlShutterFluorescenceLED : MTBCtrlCan29Changer, IMTBFluorescenceLEDShutter
    {
        #region Constants

        /// <summary>
        /// Command classes of the CAN29 messages on this shutter: AnalyseMessage dispatches on the
        /// answer and event classes, and the senders use the read and write classes.
        /// </summary>
        private const short CmdClassAnswer = 7;
        private const short CmdClassEvent = 9;
        private const short CmdClassRead = 24;
        private const short CmdClassWrite = 25;

        /// <summary>
        /// Sub-command numbers; SetPositionCmd sends SubCmdOpenPosLocked in place of SubCmdOpenPos
        /// while the shutter is locked.
        /// </summary>
        private const short SubCmdStatus = 65;
        private const short SubCmdTriggerChannel = 82;
        private const short SubCmdOpenPos = 112;
        private const short SubCmdOpenPosLocked = 240;

        /// <summary>
        /// Codes carried by the MTBExceptions thrown below; unchecked is required because these
        /// values exceed int.MaxValue.
        /// </summary>
        private const MTBExceptionCode ExceptionCodeInitFromHardware = unchecked((MTBExceptionCode)0x80041020);
        private const MTBExceptionCode ExceptionCodeNotControllable = unchecked((MTBExceptionCode)0x80041036);
        private const MTBExceptionCode ExceptionCodeLocked = unchecked((MTBExceptionCode)0x80041008);
        private const MTBExceptionCode ExceptionCodeWrongLockingID = unchecked((MTBExceptionCode)0x80041007);

        #endregion Constants

        #region Members

        /// <summary>
        /// Companion component that parses LED status words and handles LED monitoring and locking
        /// for this shutter.
        /// </summary>
        private MTBCtrlComponentFluorescenceLED m_BaseFluorescenceLEDComponent;

        /// <summary>
        /// Position number that means open; the closing position is the other of 1 and 2. If it is
        /// -1, ExposeCmd derives it from element 0.
        /// </summary>
        private short m_OpenPos; // opened state
        /// <summary>
        /// Last trigger channel seen; OnTriggerChannelChanged compares against it before it is
        /// overwritten, so the event fires only on a change.
        /// </summary>
        private byte m_TriggerChannel;

        /// <summary>
        /// Looked up in Init; if it is null, InitFromHardware fails with a configuration change.
        /// </summary>
        private MTBCtrlFluorescenceLEDControl m_FLLEDControl;
        #endregion Members

        #region Construction
        ////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="device">Reference to the device</param>
        public MTBCtrlShutterFluorescenceLED(MTBCtrlDevice device)
            : base(device)
        {
            m_BaseFluorescenceLEDComponent = new MTBCtrlComponentFluorescenceLED(this);

            // Defaults to 2 as the open position, so closing moves to 1.
            m_OpenPos = 2;

            // Registers synchronous mode as available for the EXPOSE command.
            m_AvailableCmdSetModes["EXPOSE"] = MTBCmdSetModes.Synchronous;
        }
        #endregion Construction

        /// <summary>
        /// Handles CAN29 answers and events for this shutter: status, trigger channel and position
        /// answers update state, and an open-position event also completes a move.
        /// </summary>
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            // Reine Antwortbehandlung
            byte[] data = null;
            // DBNull marks a message without payload; data stays null and the method returns at
            // the next check.
            if (message != System.DBNull.Value)
            {
                data = (byte[])message;
            }

            if (data == null || data.Length == 0)
            {
                return;
            }
            // Accepts only CAN29 LED_Light messages from this device's node whose first byte is
            // this shutter's CAN ID or 0, the address for all nodes.
            if (!(((data[0] == m_CanID || data[0] == 0) && (msgType == CZCom_MessageType.CZCom_MessageType_CAN29) && (sourceAddr == ((MTBCtrlCanPortDevice)m_Device).CanNodeAddress) && (cmdNr == (short)CAN29CmdGroup.LED_Light))))
            {
                return;
            }
            switch (cmdClass)
            {
                case CmdClassAnswer:
                    switch (cmdSubNr)
                    {
                        case SubCmdStatus:
                            // The status is a CAN29 long that starts at byte 1, after the
                            // addressed ID in byte 0.
                            m_BaseFluorescenceLEDComponent.ProcessStatus(MTBTool.ConvertCan29Long(data, 1));
                            break;
                        case SubCmdTriggerChannel:
                            // The event is raised before the field is stored, so the comparison
                            // inside it still sees the old channel.
                            byte triggerChannel = data[1];
                            OnTriggerChannelChanged(triggerChannel);
                            m_TriggerChannel = triggerChannel;
                            break;
                        case SubCmdOpenPos:
                            UpdatePosition((int)data[1]);
                            break;
                    }
                    break;
                case CmdClassEvent:
                    // An open-position event ends a move: the position and settled state are
                    // updated, waiters on m_SettledEvent are released and the component is marked
                    // not busy.
                    if (cmdSubNr == SubCmdOpenPos)
                    {
                        UpdatePosition((int)data[1]);
                        UpdateSettled((int)data[1]);
                        m_SettledEvent.Set();
                        m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                    }
                    break;
            }
        }

        /// <summary>
        /// Opens the shutter, waits exposeTime milliseconds and closes it again. Synchronous mode
        /// blocks the caller for the whole exposure; any other mode returns once the open command
        /// is sent and closes from a thread-pool worker.
        /// </summary>
        public bool ExposeCmd(int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            if (m_OpenPos == -1)
            {
                if (((MTBCtrlShutterState)m_Elements[0]).Open)
                {
                    m_OpenPos = 1;
                }
                else
                {
                    m_OpenPos = 2;
                }
            }
            // Cleared before any move, so a later Set comes from an event that follows this call.
            m_SettledEvent.Reset();
            int curPos;
            // While monitoring, events keep m_Position current, so no bus read is needed.
            if (IsMonitoring)
            {
                curPos = m_Position;
            }
            else
            {
                curPos = ReadPosition();
            }
            // The open command is sent only if the shutter is not already open. A failed open
            // returns false before any close is scheduled.
            if (curPos != m_OpenPos) // falls irgendwo anders der Shutter geöffnet wurde
            {
                if (!SetPositionCmd(m_OpenPos, mode, timeout))
                {
                    return false;
                }
            }
            if ((mode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
            {
                // Converts milliseconds to 100 ns ticks: 50 ms gives 500,000 ticks. The loop polls
                // every 10 ms, so the exposure can run past the set time by about one sleep.
                exposeTime = exposeTime * 10000;
                DateTime start = DateTime.UtcNow;
                while ((DateTime.UtcNow - start).Ticks < exposeTime)
                {
                    Thread.Sleep(10);
                }
                // Closes by moving to the other of positions 1 and 2; its result is ignored and
                // the method still returns true.
                SetPositionCmd(m_OpenPos == 1 ? 2 : 1, mode, timeout);
            }
            else
            {
                // Boxed into an array for the WaitCallback; CloseShutter reads the items back in
                // this order.
                object[] param = new object[3];
                param[0] = exposeTime;
                param[1] = mode;
                param[2] = timeout;
                ThreadPool.QueueUserWorkItem(CloseShutter, param);
            }
            return true;
        }

        /// <summary>
        /// Misst die Expositionszeit asynchron
        /// </summary>
        /// <param name="param"></param>
        public void CloseShutter(object param)
        {
            // Unpacks exposeTime, mode and timeout in the order ExposeCmd stored them.
            int exposeTime = (int)((object[])param)[0];
            MTBCmdSetModes mode = (MTBCmdSetModes)((object[])param)[1];
            int timeout = (int)((object[])param)[2];
            // Waits while the component is busy, so the exposure is timed from the end of the open
            // move; the event branch of AnalyseMessage marks it not busy.
            while (IsBusy)
            {
                Thread.Sleep(10);
            }
            exposeTime = exposeTime * 10000;
            DateTime start = DateTime.UtcNow;
            while ((DateTime.UtcNow - start).Ticks < exposeTime)
            {
                Thread.Sleep(10);
            }
            // Same close step as the synchronous path of ExposeCmd.
            SetPositionCmd(m_OpenPos == 1 ? 2 : 1, mode, timeout);
        }

        private bool SetShutterTriggerChannelCmd(byte triggerChannelNumber)
        {
            // Payload is this shutter's CAN ID followed by the channel number.
            byte[] data = MTBTool.ConvertCan29Data((byte)m_CanID, triggerChannelNumber);
            return SendMessage(CmdClassWrite, (short)CAN29CmdGroup.LED_Light, SubCmdTriggerChannel, data);
        }
        private byte ReadShutterTriggerChannel()
        {
            object readMessage;
            byte[] data = MTBTool.ConvertCan29Data((byte)m_CanID);
            // A failed send yields 0, which looks the same as channel 0.
            if (!SendReadMessage(CmdClassRead, (short)CAN29CmdGroup.LED_Light, SubCmdTriggerChannel, data, out readMessage, 0))
            {
                // sendet er nicht dann eventuell auch nichts Nachricht kommt aber wird behandelt
                return 0;
            }
            // The channel is in byte 1, after the ID in byte 0.
            return ((byte[])readMessage)[1];
        }

        private void OnTriggerChannelChanged(byte trigChan)
        {
            if (trigChan == m_TriggerChannel)
            {
                return;
            }
            // Copied to a local so handlers removed during the loop do not change the list being
            // walked.
            MTBFluorescenceLEDShutterTriggerChannelChangedHandler trigChanged = MTBTriggerChannelChangedEvent;
            if (trigChanged != null)
            {

                // Each handler is dispatched separately through AsyncHelper; a handler whose
                // dispatch throws is unsubscribed and the exception traced.
                Delegate[] invocationList = trigChanged.GetInvocationList();
                foreach (MTBFluorescenceLEDShutterTriggerChannelChangedHandler handler in invocationList)
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, trigChan);
                    }
                    catch (Exception e)
                    {
                        MTBTriggerChannelChangedEvent -= handler;
                        AsyncHelper.TraceEventException(e, MTBTriggerChannelChangedEvent);
                    }
                }
            }
        }

        #region IMTBBase

        public override void Init()
        {
            base.Init();
            // SetPositionCmd checks the operation mode through this controller, and
            // InitFromHardware fails while it is null.
            m_FLLEDControl = (MTBCtrlFluorescenceLEDControl)m_Device.GetComponentFullConfig("MTBFLLEDController");
        }

        /// <summary>
        /// Initializes the component from hardware.
        /// </summary>
        /// <returns>success flag</returns>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
            {
                return false;
            }

            try
            {
                // Without the controller the shutter cannot be driven, so initialization reports a
                // configuration change.
                if (m_FLLEDControl == null)
                {
                    ConfigurationHasChanged = true;
                    TraceConfigChanged("LED controller not available", "no controller", "controller accessible");
                    return false;
                }

                int value = 0;
                // A value of 1 means some node already monitors the load driver. This shutter then
                // joins monitoring, which reads and processes the status and leaves it cached in
                // Status. Otherwise the status is read directly.
                bool ok = m_BaseFluorescenceLEDComponent.ReadMonitoringStatus(out value);
                if (ok)
                {
                    if (value == 1)
                    {
                        StartMonitoring("MainCtrl");

                        value = m_BaseFluorescenceLEDComponent.Status;
                    }
                    else
                    {
                        ok = m_BaseFluorescenceLEDComponent.ReadStatus(out value);
                    }
                }

                if (ok)
                {
                    m_BaseFluorescenceLEDComponent.ProcessStatus(value);
                }
                // A failed read in either branch is reported as a communication error.
                if (!ok)
                {
                    ConfigurationHasChanged = true;
                    TraceConfigChanged("Communication error", "", "");
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception marks the configuration as changed and is rethrown wrapped in an
                // MTBException with the init error code.
                ConfigurationHasChanged = true;
                throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), ExceptionCodeInitFromHardware, e);
            }
            return true;
        }
        #endregion IMTBBase

        /// <summary>
        /// Set position with extended timeout parameters
        /// </summary>
        /// <param name="position">shutter position</param>
        /// <param name="mode">transmission mode</param>
        /// <param name="timeout">timeout waiting for the response (in milliseconds, -1 unlimited, 0 no trans response)</param>
        /// <returns>success flag</returns>
        protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            // Refuses to move unless the LED controller is in fluorescence operation mode.
            MTBFluorescenceLEDOperationMode opMode;
            MTBFluorescenceLEDTriggerMode trigMode;
            m_FLLEDControl.GetOperationMode(out opMode, out trigMode);
            if (opMode != MTBFluorescenceLEDOperationMode.Fluorescence)
            {
                return false;
            }
            if (!base.SetPositionCmd(position, mode, timeout))
            {
                return false;
            }
            int oldPos;
            if (IsMonitoring)
            {
                oldPos = m_Position;
            }
            else
            {
                oldPos = ReadPosition();
            }
            int destPos = position;
            // Relative moves count from a pending target if one is set, else from the current
            // position, and wrap into 1 to m_MaxPosition. With a maximum of 2 at position 2, +1
            // gives 3 % 2 = 1. From 1, -1 gives 0, which becomes 2.
            if ((mode & MTBCmdSetModes.Relative) != 0)
            {
                if (m_TargetPosition != int.MinValue)
                {
                    destPos = m_TargetPosition + position;
                }
                else
                {
                    destPos = oldPos + position;
                }
                destPos = destPos % m_MaxPosition;
                if (destPos <= 0)
                {
                    destPos += m_MaxPosition;
                }
            }
            // Absolute targets outside 1 to MaxPosition are rejected before anything is sent.
            if (destPos <= 0 || destPos > MaxPosition)
            {
                return false;
            }
            // 	do not move if the position is same as the old position. This case has also been covered by MTBApi
            // 	because state of the component will not be Moving in such a case. But this has been implemented as a
            //	secondary check keeping in mind monitored configurations
            if (destPos == oldPos)
            {
                return false;
            }
            // The target is recorded and announced before the write, so a relative move issued
            // meanwhile builds on it.
            m_TargetPosition = destPos;
            OnTargetPositionChanged((short)destPos);
            byte[] data = MTBTool.ConvertCan29Data((byte)m_CanID, (byte)destPos);

            // The locked variant of the sub-command is used while the shutter is locked.
            if (!SendMessage(CmdClassWrite, (short)CAN29CmdGroup.LED_Light, m_IsLocked ? SubCmdOpenPosLocked : SubCmdOpenPos, data))
            {
                return false;
            }
            // Waits according to mode and timeout; a failed wait returns false even though the
            // command was sent.
            if (!DoSynchronous(mode, timeout))
            {
                return false;
            }

            return true;
        }

        public override int ReadPosition()
        {
            if (m_Motorization == MTBMotorization.None)
            {
                // shutter is not motorized, so there is no need to read position. Use the stored position
                // also, 0x18 cmd is not implemented if shutter is not motorized.
                return m_Position;
            }
            object readMessage;
            byte[] data = new byte[1];
            data[0] = (byte)m_CanID;
            // Returns -1 on failure. ExposeCmd compares this with the open position, and since it
            // never matches 1 or 2, a failed read leads to an open command.
            if (!SendReadMessage(CmdClassRead, (short)CAN29CmdGroup.LED_Light, SubCmdOpenPos, data, out readMessage, 0))
            {
                return -1;
            }
            return ((byte[])readMessage)[1];
        }

        public override bool StartMonitoring(string clientID)
        {
            // The base class starts monitoring first, then the LED component. The position and LED
            // status are read at once so listeners get current values before the first event.
            if (!base.StartMonitoring(clientID))
            {
                return false;
            }
            if (!m_BaseFluorescenceLEDComponent.StartMonitoring(clientID))
            {
                return false;
            }

            // inform about new current position as soon as possible
            UpdatePosition(ReadPosition());
            int value;
            if (!m_BaseFluorescenceLEDComponent.ReadStatus(out value))
            {
                return false;
            }
            m_BaseFluorescenceLEDComponent.ProcessStatus(value);
            return true;
        }

        public override bool StopMonitoring(string clientID)
        {
            // Stops in the same order as StartMonitoring: base class first, then the LED
            // component.
            if (!base.StopMonitoring(clientID))
            {
                return false;
            }
            if (!m_BaseFluorescenceLEDComponent.StopMonitoring(clientID))
            {
                return false;
            }
            return true;
        }

        #region IMTBShutter Members

        public override bool Lock(string clientID)
        {
            // Locking is delegated to the LED component.
            return m_BaseFluorescenceLEDComponent.Lock(clientID);
        }

        public override bool Unlock(string clientID)
        {
            return m_BaseFluorescenceLEDComponent.Unlock(clientID);
        }

        public bool Expose(int exposeTime, MTBCmdSetModes mode)
        {
            // Either the ReadWrite or the LocalControl access flag allows control.
            if ((m_Accessibility & (MTBCtrlAccessibility.ReadWrite | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), ExceptionCodeNotControllable);
            }
            // Overloads without a client ID refuse any lock; those with a client ID refuse only a
            // lock held by another client. Overloads without a timeout pass -1.
            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), ExceptionCodeLocked);
            }
            return ExposeCmd(exposeTime, mode, -1);
        }

        public bool Expose(int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            if ((m_Accessibility & (MTBCtrlAccessibility.ReadWrite | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), ExceptionCodeNotControllable);
            }
            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), ExceptionCodeLocked);
            }
            return ExposeCmd(exposeTime, mode, timeout);
        }

        public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode)
        {
            if ((m_Accessibility & (MTBCtrlAccessibility.ReadWrite | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), ExceptionCodeNotControllable);
            }
            // Has command locked the shutter
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), ExceptionCodeWrongLockingID);
            }
            return ExposeCmd(exposeTime, mode, -1);
        }

        public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            if ((m_Accessibility & (MTBCtrlAccessibility.ReadWrite | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), ExceptionCodeNotControllable);
            }
            // Has command locked the shutter
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), ExceptionCodeWrongLockingID);
            }
            return ExposeCmd(exposeTime, mode, timeout);
        }

        #endregion IMTBShutter Members

        #region IMTBFluorescenceLEDShutter
        public bool SetTriggerChannel(byte triggerChannelNumber)
        {
            // Setting the channel only sends the write. m_TriggerChannel changes when the device's
            // answer reaches AnalyseMessage.
            if ((m_Accessibility & (MTBCtrlAccessibility.ReadWrite | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), ExceptionCodeNotControllable);
            }
            return SetShutterTriggerChannelCmd(triggerChannelNumber);
        }

        public byte GetTriggerChannel()
        {
            if ((m_Accessibility & (MTBCtrlAccessibility.ReadWrite | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), ExceptionCodeNotControllable);
            }

            // While monitoring, answers keep m_TriggerChannel current; otherwise it is read from
            // the bus and a change raises the event.
            if (!IsMonitoring)
            {
                byte trigChan = ReadShutterTriggerChannel();
                OnTriggerChannelChanged(trigChan);
                m_TriggerChannel = trigChan;
            }

            return m_TriggerChannel;
        }

        /// <summary>
        /// Raised asynchronously through AsyncHelper, once for each change of the trigger channel.
        /// </summary>
        public event MTBFluorescenceLEDShutterTriggerChannelChangedHandler MTBTriggerChannelChangedEvent;
        #endregion
    }
}
