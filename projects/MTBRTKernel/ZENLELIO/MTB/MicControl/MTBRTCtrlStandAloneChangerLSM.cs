/*
 * Drives a motorized changer, a component of a CAN29 device, whose 1-based index positions map to
 * motor steps as (index - 1) * m_StepsPerPosition, plus m_PositionOffset when m_HasOffset is set.
 * SetPositionCmd claims a process ID from Device.CanProcIDs and writes the step target.
 * AnalyseMessage then filters incoming CAN29 traffic for this component: a status event with bit
 * 0x0400 cleared signals m_StatusMotorMovingClearedEvent, and a position reply queues
 * OnSetPositionCompleted. That handler waits on the event for up to m_SyncTimeout before marking
 * the component settled and not busy. InitFromHardware polls the moving flag until it clears or a
 * timeout passes, and FinishInitialization then moves the changer to index 1.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Xml;
using BelbeNia;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Instances of this class represents the StandAloneChanger Component of the LSM Hardware implemented on a CAN29 BUS.
    /// </summary>
    public class MTBRTCtrlStandAloneChangerLSM : MTBCtrlCan29Changer
    {
        /// <summary>
        /// Basic constructor.
        /// </summary>
        /// <param name="device">The device to which the component belongs.</param>
        public MTBRTCtrlStandAloneChangerLSM(MTBCtrlDevice device) : base(device)
        {
            // Default command number for CAN29 messages; a CanCommandNumber node read by
            // InitFromXML replaces it, and AnalyseMessage drops replies whose command number
            // differs.
            m_CanCommandNumber = 0x50;
            m_HasOffset = false;
            m_PositionOffset = 0;
            // By default one step per index and no offset, so index 1 maps to step 0 and index 4
            // to step 3.
            m_StepsPerPosition = 1;
            // 5000 ms, used both as the lifetime passed with each requested process ID and as the
            // longest wait for the motor-stopped event.
            m_SyncTimeout = 5000;
            m_UseMonitoringThreads = false;
            // Starts unsignaled; being auto-reset, each Set releases exactly one WaitOne and
            // clears itself again.
            m_StatusMotorMovingClearedEvent = new AutoResetEvent(false);
        }

        #region Interface ICAN29ProcessIDReceiver

        /// <summary>
        /// Call back function for timeout of an ProcessID, with data for the ID.
        /// </summary>
        /// <param name="dummy"></param>
        private void OnSetPositionCompleted(object dummy)
        {
            // ProcessServoPosition queues this with the position decoded from a reply, which is
            // used as is; any other state falls back to reading the position from the hardware.
            if (dummy is int)
            {
                OnSetPositionCompleted((int)dummy);
            }
            else
            {
                OnSetPositionCompleted();
            }
        }

        protected virtual void OnSetPositionCompleted()
        {
            // The WaitOne result is ignored, so after m_SyncTimeout the completion goes ahead even
            // if no stop was seen.
            m_StatusMotorMovingClearedEvent.WaitOne(m_SyncTimeout, false);
            // With no position supplied, the settled position is read back; ReadPosition returns
            // -1 if the read fails.
            UpdateSettled(ReadPosition());
            Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
            IsBusyState = BusyState.NotBusy;
            // The busy state is cleared before the settled event is set, so a waiter released by
            // the event already sees NotBusy.
            m_SettledEvent.Set();
        }

        protected virtual void OnSetPositionCompleted(int NewPosition)
        {
            m_StatusMotorMovingClearedEvent.WaitOne(m_SyncTimeout, false);
            // Uses the decoded reply position directly, avoiding a second CAN round trip.
            UpdateSettled(NewPosition);
            Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
            IsBusyState = BusyState.NotBusy;
            m_SettledEvent.Set();
        }
        #endregion

        #region member
        private void OnCan29Error(ushort errorCode, object data)
        {
            // Any exception from resource lookup, formatting or error reporting is swallowed, so
            // an error path reached from message analysis never throws back into the caller.
            try
            {
                string strErr;
                MTBExceptionCode err;

                // Codes 0x0D, 0x0E and 0x13 are reported as illegal commands and 0x12 as an
                // aborted program; any other code becomes a generic CAN29 error with the code as
                // two hex digits, e.g. 0x2A gives "2A".
                switch (errorCode)
                {
                    case 0x0D:
                        strErr = string.Format(MTBResource.Instance.GetResString("errCommandNotAllowed"), data);
                        err = MTBExceptionCode.ProgrammIllegalCmd;
                        break;
                    case 0x0E:
                        strErr = string.Format(MTBResource.Instance.GetResString("errDeviceNotInitialized"), data);
                        err = MTBExceptionCode.ProgrammIllegalCmd;
                        break;
                    case 0x12:
                        strErr = string.Format(MTBResource.Instance.GetResString("errPositioningCommandAborted"), data);
                        err = MTBExceptionCode.ProgrammAborted;
                        break;
                    case 0x13:
                        strErr = string.Format(MTBResource.Instance.GetResString("errNoIndexFound"), data);
                        err = MTBExceptionCode.ProgrammIllegalCmd;
                        break;
                    default:
                        strErr = string.Format(MTBResource.Instance.GetResString("errCan29"), errorCode.ToString("X2"));
                        err = MTBExceptionCode.Can29Error;
                        break;
                }
                OnMTBError(err, strErr.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Analyse the motor state
        /// </summary>
        /// <param name="status"></param>
        protected void ProcessServoStatus(ushort status)
        {
            // look if changer finished
            if ((status & 0x0400) == 0)
            {
                // motor stops now
                m_StatusMotorMovingClearedEvent.Set();
            }
        }

        /// <summary>
        /// Analyse the motor position when setting position
        /// </summary>
        /// <param name="position"></param>
        protected void ProcessServoPosition(int position)
        {
            // if monitoring is not running set motor stops now, 
            // otherwise wait for status motor moving cleared
            if (!IsMonitoring)
            {
                // Without monitoring, no status events arrive to clear the moving bit, so the
                // position reply itself is taken as the stop signal.
                m_StatusMotorMovingClearedEvent.Set();
            }
            // complete the positioning with the received position
            System.Threading.ThreadPool.QueueUserWorkItem(OnSetPositionCompleted, position);
        }

        private bool ReadMonitoringStatus(out byte status)
        {
            // The single payload byte is this component's CAN ID, selecting which motor on the
            // node answers.
            var canData = new byte[1] { (byte)m_CanID };
            object reply;
            ushort can29Error = 0;
            
            status = 0;
            if (!Device.CanPort.SendReadCan29Msg((short)Device.CanNodeAddress, (short)CAN29_Commands.CMD_CLASS_Motor,
                                        (short)CAN29_Commands.CMD_TYPE_Settings_Get, (short)m_CanCommandNumber, (short)CAN29_Commands.CMD_SUB_MOTOR_Set_Monitoring, canData,
                                        out reply, Device.CanProcID))
            {
                return (false);
            }
            if (reply == null) return (false);
            status = ((byte[])reply)[1];
            // Replies of 8 or more bytes carry an error word at bytes 6-7; a nonzero word is
            // reported and false returned, and the status byte is then not cached.
            if (((byte[])reply).Length >= 8)
            {
                //get err code
                can29Error = MTBTool.ConvertCan29UShort((byte[])reply, 6);
                if (can29Error != 0)
                {
                    OnCan29Error(can29Error, "");
                    return false;
                }
            }
            // Only a reply without error updates the cached value exposed by MonitorStatus.
            m_MonitorStatus = status;

            return (true);
        }

        /// <summary>
        /// Monitor Status
        /// </summary>
        /// <value>Status</value>
        public byte MonitorStatus
        {
            get { return m_MonitorStatus; }
        }

        #endregion

        #region public member

        /// <summary>
        /// Analyze received messages
        /// </summary>
        /// <param name="msgType">Message Type</param>
        /// <param name="destAddr">Destination Address</param>
        /// <param name="sourceAddr">Source Address</param>
        /// <param name="cmdClass">Class</param>
        /// <param name="cmdNr">Command Number</param>
        /// <param name="cmdSubNr">Sub Command number</param>
        /// <param name="PID">ProcessID</param>
        /// <param name="message">Object</param>
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr,
        short cmdClass, short cmdNr, short cmdSubNr, short PID, Object message)
        {
            byte[] canData = null;
            ushort errorCode = 0;

            // AnalyseMessage
            if (message != System.DBNull.Value)
            {
                // DBNull means the message had no payload; it then stays null and is ignored
                // below.
                canData = (byte[])message;
            }
            if ((canData == null) || (canData.Length == 0))
            {
                return;
            }

            // The same device delivers messages for all of its components, so only CAN29 messages
            // from this device's node address with this component's ID in byte 0 and the matching
            // command number are handled.
            if ((canData[0] != m_CanID) || (msgType != CZCom_MessageType.CZCom_MessageType_CAN29) ||
                (sourceAddr != Device.CanNodeAddress) || (cmdNr != m_CanCommandNumber))
            {
                return;
            }

            switch (cmdClass)
            {
                case (short)CAN29_Commands.CMD_CLASS_StatusGroup:
                    // Status Data
                    if ((cmdSubNr == (short)CAN29_Commands.CMD_SUB_STATUS_Event) && (canData.Length >= 3))
                    {
                        // The status word sits in bytes 1-2, after the component ID byte, so at
                        // least 3 bytes are required.
                        ushort status = MTBTool.ConvertCan29UShort(canData, 1);
                        ProcessServoStatus(status);
                    }
                    break;
                case (short)CAN29_Commands.CMD_CLASS_MotorData:
                    // Motor Data
                    if (cmdSubNr == (short)CAN29_Commands.CMD_SUB_MOTOR_Set_Position)
                    {
                        // A reply of 5 or more bytes carries an error word at bytes 3-4, and its
                        // position is not processed; a shorter reply carries only the position at
                        // bytes 1-2.
                        if (canData.Length >= 5)
                        {
                            errorCode = 0;
                            errorCode = MTBTool.ConvertCan29UShort(canData, 3);
                            if (errorCode != 0)
                            {
                                // The tag stored with the process ID is passed as the data
                                // formatted into the error text.
                                OnCan29Error(errorCode, Device.CanProcIDs.GetTag(PID));
                            }
                        }
                        else
                        {
                            int pos = MTBTool.ConvertCan29UShort(canData, 1);
                            if (m_HasOffset)
                            {
                                pos -= m_PositionOffset;
                            }
                            // Steps are converted back to an index with integer division: step 250
                            // with offset 50 and 100 steps per position gives (250 - 50) / 100 + 1
                            // = 3.
                            pos = pos / m_StepsPerPosition +1;

                            ProcessServoPosition(pos);
                        }
                        // The process ID of a set-position reply is released whether the reply
                        // held an error or a position.
                        Device.CanProcIDs.ReleaseID(PID);
                    }
                    else if (cmdSubNr == (short)CAN29_Commands.CMD_SUB_MOTOR_Initialize)
                    {
                        if (canData.Length >= 5)
                        {
                            errorCode = 0;
                            errorCode = MTBTool.ConvertCan29UShort(canData, 3);
                            if (errorCode != 0)
                            {
                                OnCan29Error(errorCode, Device.CanProcIDs.GetTag(PID));
                            }
                        }
                        else
                        {
                            // pos are in counts        
                            m_Position = MTBTool.ConvertCan29UShort(canData, 1);
                            if (m_HasOffset)
                            {
                                m_Position -= m_PositionOffset;
                            }
                            // An Initialize reply only updates the cached position; unlike a
                            // set-position reply, it does not complete a move or release its
                            // process ID.
                            m_Position = m_Position / m_StepsPerPosition + 1;
                        }                                               
                    }
                    break;
            }
        }

        /// <summary>
        /// Initialize the StateMachine from the hardware.
        /// </summary>
        /// <returns> True on success, otherwise false.</returns>
        public override bool InitFromHardware()
        {
            int timeout;
            bool isMoving = false;
            bool isInit = false;

            // The base initialization must succeed first; otherwise nothing is sent to the
            // changer.
            if (!base.InitFromHardware())
            {
                return false;
            }
            try
            {
                // search for index with changer busy flag
                object obj;

                // Default wait for index monitoring in ms; a descriptor value replaces it below
                // when a descriptor ID is configured.
                timeout = (int)CAN29DefaultTimeouts.TimeoutIndexMonitoring;
                if (m_HasDescID == true)
                {
                    // A configured descriptor that cannot be read aborts initialization; a value
                    // that is not a UInt16 leaves the default timeout in place.
                    obj = this.Device.TryReadDescriptorCmd(true, m_DescId, CAN29DescriptorNumbers.DESC_LSM_WaitAfterInitializeTimeout, ref timeout);
                    if (obj != null)
                    {
                        if (obj is UInt16)
                        {
                            timeout = (UInt16)obj;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // If the status query fails, no command is sent; if it reports the changer as not
                // initialized, a Set_Monitoring write with the component ID is sent, and a failed
                // send aborts initialization.
                if (IsInitialzed(out isInit))
                {
                    if (!isInit)
                    {
                        var canData = new byte[1] { (byte)m_CanID };
                        if (!Device.CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)Device.CanNodeAddress,
                        (short)CAN29_Commands.CMD_CLASS_Motor, (short)CAN29_Commands.CMD_TYPE_Settings_Write, m_CanCommandNumber,
                        (short)CAN29_Commands.CMD_SUB_MOTOR_Set_Monitoring, Device.CanProcID, canData))
                        {
                            return false;
                        }
                    }
                }

                //wait for index monitoring timeout, if moving
                isMoving = true;
                // Polls every 100 ms until the moving flag clears or the timeout passes; a failed
                // status query aborts, while reaching the timeout does not, and the position is
                // still read afterwards.
                var endDate = DateTime.UtcNow + new TimeSpan(0, 0, 0, 0, timeout);
                while (isMoving && DateTime.UtcNow < endDate)
                {
                    Thread.Sleep(100);
                    if (!(IsMoving(out isMoving)))
                    {
                        return false;
                    }
                }
                // The position read after the wait seeds the current position; ReadPosition gives
                // -1 if the read fails.
                UpdatePosition(ReadPosition());
            }
            catch (Exception ex)
            {
                // Marking the configuration as changed makes the device's later InitFromHardware
                // calls return false before the wrapped exception is rethrown.
                ConfigurationHasChanged = true;
                throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.FinishInitError, ex);
            }
            return (true);
        }

        /// <summary>
        /// Motor is moving.
        /// </summary>
        /// <param name="isMoving">True if changer is moving, otherwise false.</param>
        internal bool IsMoving(out bool isMoving)
        {
            isMoving = false;

            object reply;
            var canData = new byte[1] { (byte)m_CanID };
            if (!Device.CanPort.SendReadCan29Msg((short)Device.CanNodeAddress, (short)CAN29_Commands.CMD_CLASS_Motor,
                                            (short)CAN29_Commands.CMD_TYPE_Settings_Get, (short)m_CanCommandNumber, (short)CAN29_Commands.CMD_SUB_MOTOR_Status, canData,
                                            out reply, Device.CanProcID))
            {
                return (false);
            }
            if (reply == null)
            {
                return (false);
            }
            // Only a reply of exactly 3 bytes (component ID plus a status word) is accepted; bit
            // 0x0400 of the status word means moving.
            if (((byte[])reply).Length == 3)
            {
                // read from status
                ushort status = MTBTool.ConvertCan29UShort((byte[])reply, 1);
                isMoving = ((status & 0x0400) == 0x0400);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Motor is initialized.
        /// </summary>
        /// <param name="isInit">True if changer is initialized, otherwise false.</param>
        internal bool IsInitialzed(out bool isInit)
        {
            isInit = false;

            object reply;
            var canData = new byte[1] { (byte)m_CanID };
            if (!Device.CanPort.SendReadCan29Msg((short)Device.CanNodeAddress, (short)CAN29_Commands.CMD_CLASS_Motor,
                                            (short)CAN29_Commands.CMD_TYPE_Settings_Get, (short)m_CanCommandNumber, (short)CAN29_Commands.CMD_SUB_MOTOR_Status, canData,
                                            out reply, Device.CanProcID))
            {
                return (false);
            }
            if (reply == null)
            {
                return (false);
            }
            if (((byte[])reply).Length == 3)
            {
                // read from status
                ushort status = MTBTool.ConvertCan29UShort((byte[])reply, 1);
                // Same status query as IsMoving, but here bit 0x0200 means initialized.
                isInit = ((status & 0x0200) == 0x0200);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Send a command to move the changer to a new position.
        /// </summary>
        /// <param name="position">Position to move fter.</param>
        /// <param name="mode">Mode to control behavior.</param>
        /// <param name="timeout">Time in ms to wait for synchronous command, if synchronous command is enabled, without monitoring.</param>
        /// <returns>True on success, otherwise false,</returns>
        protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            // check if component is available
            if (Motorization == MTBMotorization.None)
            {
                // A component without motorization is handled entirely by the base implementation.
                return base.SetPositionCmd(position, mode, timeout);
            }
            // A move still pending (busy) rejects new commands instead of queueing them.
            if (IsBusyState != BusyState.NotBusy)
            {
                return false;
            }

            // The base check receives a step count, e.g. position 3 with 100 steps per position
            // and offset 50 gives 250; the steps sent later are recomputed from the final target.
            int steps = (position - 1) * m_StepsPerPosition;
            if (m_HasOffset)
            {
                steps += m_PositionOffset;
            }

            if (!base.SetPositionCmd(steps, mode, timeout))
            {
                return false;
            }

            int destPosition;

            // The current index comes from the cache when monitoring, otherwise from a hardware
            // read, which may return -1.
            if (IsMonitoring) destPosition = m_Position;
            else destPosition = ReadPosition();

            int targetPosition = position;

            // In Direction mode the position is a relative delta added to a pending target, or
            // else to the current index, then wrapped into 1..m_MaxPosition: with 6 positions, 5 +
            // 3 = 8 % 6 = 2, and 2 - 5 = -3 % 6 = -3, plus 6 gives 3.
            if ((mode & MTBCmdSetModes.Direction) != 0)
            {
                if (m_TargetPosition != Int32.MinValue)
                {
                    targetPosition = m_TargetPosition + position;
                }
                else
                {
                    targetPosition = destPosition + position;
                }
                targetPosition = targetPosition % m_MaxPosition;
                if (targetPosition <= 0)
                {
                    targetPosition += m_MaxPosition;
                }
            }

            // Validate given parameter
            if ((targetPosition <= 0) || (targetPosition > MaxPosition))
            {
                // Absolute targets outside 1..MaxPosition are rejected here, before any state
                // changes.
                return false;
            }

            // Changer is already at destination or position is already written
            if (m_TargetPosition == Int32.MinValue && targetPosition == destPosition)
            {
                // Int32.MinValue marks no pending target; only then is a move to the current index
                // rejected as redundant.
                return false;
            }

            // Update the internal target position.
            m_TargetPosition = targetPosition;
            // The new target is recorded and announced before anything is sent.
            OnTargetPositionChanged((short) targetPosition);

            // The process ID carries m_SyncTimeout, the completion callback, the component ID and
            // the target position.
            short PID = Device.CanProcIDs.RequestID(m_SyncTimeout, OnSetPositionCompleted, ID, targetPosition);

            // Set sync event to no signaled
            m_StatusMotorMovingClearedEvent.Reset();

            // Send SetPos command as a request to the changer
            steps = (targetPosition - 1) * m_StepsPerPosition + (m_HasOffset ? m_PositionOffset : 0);
            // The step value is truncated to a short, e.g. target 3 with 100 steps per position
            // and offset 50 sends 250.
            var canData = MTBTool.ConvertCan29Data((byte)m_CanID, (short)steps);
            if (!Device.CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)Device.CanNodeAddress,
                                        (short)CAN29_Commands.CMD_CLASS_Motor,
                                        (short)CAN29_Commands.CMD_TYPE_Settings_Write, m_CanCommandNumber,
                                        (short)CAN29_Commands.CMD_SUB_MOTOR_Set_Position, PID, canData))
            {
                // A failed send returns its process ID so the ID is not held until it times out.
                Device.CanProcIDs.ReleaseID(PID);
                return false;
            }
            // Depending on mode and timeout, the base class may wait here for the move to settle.
            if (!DoSynchronous(mode, timeout))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Read the actual index.
        /// </summary>
        /// <returns>Actual index from 1 to n or -1, if read fails.</returns>
        public override int ReadPosition()
        {
            if (m_Motorization == MTBMotorization.None)
            {
                // Without motorization there is no motor to query, so the cached position is
                // returned.
                return m_Position;
            }
            object reply;
            var canData = new byte[1] { (byte)m_CanID };
            if (!Device.CanPort.SendReadCan29Msg((short)Device.CanNodeAddress, (short)CAN29_Commands.CMD_CLASS_Motor,
                                            (short)CAN29_Commands.CMD_TYPE_Settings_Get, m_CanCommandNumber, (short)CAN29_Commands.CMD_SUB_MOTOR_Set_Position, canData,
                                            out reply, Device.CanProcID))
            {
                return -1;
            }
            if (reply == null)
            {
                return -1;
            }
            // Replies of 5 or more bytes carry an error word at bytes 3-4; a nonzero word is
            // reported and -1 returned.
            if (((byte[])reply).Length >= 5)
            {
                ushort errCode = MTBTool.ConvertCan29UShort((byte[])reply, 3);

                if (errCode != 0)
                {
                    OnCan29Error(errCode, "");
                    return -1;
                } 
            }
            int result = MTBTool.ConvertCan29UShort((byte[])reply, 1);

            if (m_HasOffset)
            {
                result -= m_PositionOffset;
            }

            // Converts steps to a 1-based index: step 430 with offset 30 and 200 steps per
            // position gives (430 - 30) / 200 + 1 = 3.
            result = result / m_StepsPerPosition;
            return result + 1;
        }

        /// <summary>
        /// Finish the initialization.
        /// </summary>
        /// <returns>True on success, otherwise false.</returns>
        public override bool FinishInitialization()
        {
            if (!base.FinishInitialization())
            {
                return false;
            }

            // A changed device configuration skips the homing move but still reports success.
            if (Device.ConfigurationHasChanged)
            {
                return true;
            }


            // Go to Index 1
            return SetPosition(1, MTBCmdSetModes.Default);
        }

        /// <summary>
        /// Is the changerded changer busy.
        /// </summary>
        /// <value>True if busy, otherwise false.</value>
        public override bool IsBusy
        {
            get
            {
                // Busy covers every state except NotBusy; IsBusyState is set to NotBusy in
                // OnSetPositionCompleted.
                return m_IsBusy != BusyState.NotBusy;
            }
        }

        /// <summary>
        /// Start the event handling.
        /// </summary>
        /// <param name="clientID">The unique client id.</param>
        /// <returns>True on success, otherwise false,</returns>
        public override bool StartMonitoring(string clientID)
        {
            // Client monitoring is not supported by this component, so starting and stopping
            // always return false.
            return false;
        }

        /// <summary>
        /// Stop the event handling.
        /// </summary>
        /// <param name="clientID">The unique client id.</param>
        /// <returns>True on success, otherwise false,</returns>
        public override bool StopMonitoring(string clientID)
        {
            return false;
        }

        /// <summary>
        /// Locks component for exclusive use of the caller.
        /// </summary>
        /// <param name="clientID">The unique client id.</param>
        /// <returns>True on success, otherwise false.</returns>
        public override bool Lock(string clientID)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Lock ID " + clientID + " - MTBRTCtrlCan29StandAloneChangerComponent");
            }

            // "MainCtrl" is the internal caller; it may lock without being a registered client and
            // may relock without error.
            bool internalCall = clientID == "MainCtrl";

            if (IsLocked)
            {
                // already locked
                if (internalCall)
                {
                    // thats ok
                    return true;
                }
                else
                {
                    // A repeated lock from the current holder returns false, while a lock from any
                    // other external client throws AlreadyLocked.
                    if (LockerClientID == clientID)
                    {
                        // send lock from the same client
                        return false;
                    }

                    throw new MTBException(MTBResource.Instance.GetResString("errAlreadyLocked"),
                                           MTBExceptionCode.AlreadyLocked);
                }
            }

            // External clients must be registered with MTBClientMgr before they can hold the lock.
            if (!internalCall && !MTBClientMgr.Contains(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errClientNotAvailable"),
                                        MTBExceptionCode.ClientNotAvailable, clientID);
            }

            LockerClientID = clientID;
            IsLocked = true;
            OnMTBLockingChanged(true);
            return true;
        }

        /// <summary>
        /// Unlock component for use of other callers.
        /// </summary>
        /// <param name="clientID">The unique client id.</param>
        /// <returns>True on success, otherwise false.</returns>
        public override bool Unlock(string clientID)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Unlock ID " + clientID + " - MTBRTCtrlCan29StandAloneChangerComponent");
            }

            // "MainCtrl" may release any lock; other clients may release only a lock they hold
            // themselves, and are otherwise refused without an exception.
            if (clientID != "MainCtrl" && !IsLockedForClient(clientID))
            {
                // unlock attempt from a client that does not have the component locked
                return false;
            }

            LockerClientID = "";
            IsLocked = false;

            OnMTBLockingChanged(false);
            return true;
        }

        /// <summary>
        /// Initializes from the xml configuration tree structure.
        /// </summary>
        /// <param name="node">Node pointing to the component.</param>
        /// <param name="toCompare">Instance to compare.</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            int theIndex;

            base.InitFromXML(node, toCompare);
            
            m_HasDescID = false;
            // DescriptorId is read as hex; a missing or unparsable attribute leaves m_HasDescID
            // false, and InitFromHardware then keeps its default timeout.
            XmlNode ItemNode = node.Attributes["DescriptorId"];
            if (ItemNode != null)
            {
                if (UInt16.TryParse(ItemNode.InnerText, NumberStyles.HexNumber, null, out m_DescId) == true)
                {
                    m_HasDescID = true;
                }
            }

            // Read node CanCommandNumber
            ItemNode = node["CanCommandNumber"];
            if (ItemNode != null)
            {
                // Parsed as a decimal byte; an invalid value throws out of this method.
                m_CanCommandNumber = Byte.Parse(ItemNode.InnerText);
            }

            // Read note Positioning and all sub notes
            ItemNode = node["Positioning"];
            if (ItemNode != null)
            {
                try
                {
                    // All three attributes are required; if any is missing or invalid, the catch
                    // resets only m_StepsPerPosition to 1, and values parsed before the failure
                    // stay in effect.
                    string theString = ItemNode.Attributes["StepsPerPosition"].InnerXml;
                    theIndex = int.Parse(theString);
                    m_StepsPerPosition = theIndex;

                    theString = ItemNode.Attributes["HasOffset"].InnerXml;
                    theIndex = bool.Parse(theString) ? 1:0;
                    m_HasOffset = (theIndex == 1);

                    theString = ItemNode.Attributes["Offset"].InnerXml;
                    theIndex = int.Parse(theString);
                    m_PositionOffset = theIndex;

                }
                catch
                {
                    m_StepsPerPosition = 1;
                }
            }
            else
            {
                m_StepsPerPosition = 1;
            }            
        }

        /// <summary>
        /// if changer ha a position offset
        /// </summary>
        /// <value>True if h√§s offset, otherwise false.</value>
        public bool HasPositionOffset
        {
            get
            {
                return m_HasOffset;
            }
            set
            {
                m_HasOffset = value;
            }
        }

        /// <summary>
        /// Position offset
        /// </summary>
        /// <value>Value in CAN29 Counts (0,0001mm)</value>
        public int PositionOffset
        {
            get
            {
                return m_PositionOffset;
            }
            set
            {
                m_PositionOffset = value;
            }
        }

        #endregion

        #region private properties
        /// <summary>
        /// The can command number
        /// </summary>
        protected short m_CanCommandNumber;

        /// <summary>
        /// When set, the offset is added to step counts sent to the motor and subtracted from step
        /// counts it reports.
        /// </summary>
        protected bool m_HasOffset;

        protected int m_PositionOffset;
        #endregion

        #region private data
        /// <summary>
        /// Cached status byte from the last error-free monitoring-status read.
        /// </summary>
        private byte m_MonitorStatus;
        private ushort m_DescId;
        /// <summary>
        /// True only when a hex DescriptorId attribute was parsed, enabling the descriptor read of
        /// the init timeout.
        /// </summary>
        private bool m_HasDescID;

        private static readonly ILog log = LogManager.GetLogger(
                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set when a status event shows the moving bit cleared, or by a position reply while not
        /// monitoring; reset before each move and awaited by OnSetPositionCompleted.
        /// </summary>
        private AutoResetEvent m_StatusMotorMovingClearedEvent;
        /// <summary>
        /// Multiplier from index to steps and divisor from steps back to index.
        /// </summary>
        private int m_StepsPerPosition;


        #endregion
    }
}
