/*
 * Drives one axis over CAN29: commands go out through the device's CAN port, and replies arrive
 * asynchronously in AnalyseMessage, which updates the cached position, limits, calibration and
 * busy state and raises change events. Clients see user values; UseOffset turns them into device
 * values by adding m_PositionOffset and clamping to the AD range, and SetNewPositionOffset
 * re-bases every cached value when the offset changes. Senders reset m_SettledEvent,
 * m_CalibSyncEvent or m_LoadWorkEvent before sending, and the receive path sets them, which lets
 * synchronous calls wait. m_ThisLock orders process ID requests against OnCompleted, and
 * m_Calibrating keeps two calibrations from running at once.
 */
using System;
using System.Xml;
using System.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using BelbeNia;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
    /// Implementation of an axis (channel).
	/// </summary>
    public class MTBCtrlAxisCan29Stands : MTBCtrlCan29Axis
	{
        /// <summary>
        /// Component bound to the CAN_AXIS address; status processing, monitoring status, unit
        /// initialisation and client locking are all delegated to it.
        /// </summary>
        private MTBCtrlComponentCan29Stands m_BaseCan29StandsComponent;
        /// <summary>
        /// Set by OnLoadWorkChanged when an Upper or Lower load/work position is reported;
        /// SetLoadWorkCmd resets it before sending and waits on it in synchronous mode.
        /// </summary>
        private ManualResetEvent m_LoadWorkEvent;

        /// <summary>
        /// Measurement position in user units, kept as position minus measurement origin; it is
        /// cached so ReadMeasurementPosition can answer without bus traffic while monitoring.
        /// </summary>
        private int m_DeviceMeasurementPosition;
        /// <summary>
        /// Device position that corresponds to user position 0; see UseOffset for how it is applied
        /// in each direction.
        /// </summary>
        private int m_PositionOffset;
        /// <summary>
        /// Device positions stored from calibration messages or read at StartMonitoring;
        /// Int32.MinValue and Int32.MaxValue mean no value is known, which makes CalibrateCmd drive
        /// the axis instead of reusing a stored position.
        /// </summary>
        private int m_CalibrateLowerLimitPosition;
        private int m_CalibrateUpperLimitPosition;
        /// <summary>
        /// Guards the request-and-send sequence in SetPositionCmd and the completion check in
        /// OnCompleted so the two do not interleave.
        /// </summary>
        private object m_ThisLock = new object();
        protected MTBCtrlObjectiveChangerCan29Stands m_ObjectiveChanger;
        /// <summary>
        /// Set when a DONE_CHANNEL_POS message arrives; CalibrationReturn waits on it before it
        /// sends the return movement.
        /// </summary>
        private ManualResetEvent m_CalibSyncEvent;
        /// <summary>
        /// 0 or 1, changed only through Interlocked.Exchange so that a second CalibrateCmd call
        /// sees 1 and returns false.
        /// </summary>
        private int m_Calibrating;
        /// <summary>
        /// Names the software limit that EnableSWLimitCmd is disabling, so the next LimH or LimL
        /// echo for that side is consumed without overwriting the cached limit.
        /// </summary>
        private MTBLimits m_SWLimitDisabling;

        public MTBCtrlAxisCan29Stands(MTBCtrlDevice device)
            : base(device)
        {
            // The calibration positions start out as "unknown" sentinels, and SETPOSITION is
            // allowed every command set mode.
            m_BaseCan29StandsComponent = new MTBCtrlComponentCan29Stands(this, MTBCANAddress.CAN_AXIS);
            m_LoadWorkEvent = new ManualResetEvent(false);
            m_PositionOffset = 0;
            m_CalibSyncEvent = new ManualResetEvent(false);
            m_SWLimitDisabling = MTBLimits.None;
            m_CalibrateLowerLimitPosition = Int32.MinValue;
            m_CalibrateUpperLimitPosition = Int32.MaxValue;
            m_Calibrating = 0;
            m_ObjectiveChanger = null;
            m_AvailableCmdSetModes["SETPOSITION"] = MTBCmdSetModes.All;
        }

        protected MTBCtrlComponentCan29Stands BaseCan29StandsComponent { get { return m_BaseCan29StandsComponent; } }

        #region receive messages

        // incoming CAN messages
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr,
            short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            // cast message
            byte[] msgBytes = null;
            // A DBNull message is left as null and rejected by the length check below, the same as
            // an empty array.
            if (message != System.DBNull.Value)
                msgBytes = (byte[])message;

            // check length
            if (msgBytes == null || msgBytes.Length == 0)
                return;

            // check ID
            if ((msgBytes[0] != this.m_CanID && msgBytes[0] != (byte)LIMSubID.LIM01 && msgBytes[0] != (byte)LIMSubID.LIM02) ||
                msgType != CZCom_MessageType.CZCom_MessageType_CAN29 ||
                sourceAddr != (short)m_Device.CanNodeAddress ||
                (cmdNr != (short)MTBCANAddress.CAN_AXIS && cmdNr != (short)MTBCANAddress.CAN_LIM_AXIS))
                return;

            // Byte 0 of every accepted message is the channel ID; 32-bit values are read from byte
            // 1 onward.
            int cx = 0;

            // process specific command
            switch (cmdClass)
            {
                #region CMD_CLASS_INF

                // Information messages report state changes from the controller; most of them
                // convert the raw device value to a user value, raise the base event, and only
                // then store the field, so handlers still see the previous value in the field.
                case (short)COMMAND_CLASS.CMD_CLASS_INF:
                    // An INF Start on CAN_AXIS marks the axis as forced busy, which later makes
                    // the Settled handler finish through FinishMovementAsync. On CAN_LIM_AXIS it
                    // instead renews the client lock with the two 32-bit values at bytes 1 and 5.
                    switch (cmdSubNr)
                    {
                        // Start
                        case (short)INFAXIS_ChA.INFAXIS_ChA_Start:
                            // MTBCANAddress.CAN_AXIS or MTBCANAddress.CAN_LIM_AXIS
                            if (cmdNr == (short)MTBCANAddress.CAN_AXIS)
                                m_Device.UpdateComponentIsBusy(m_ID, m_IsBusy | BusyState.BusyForced);
                            else
                                m_BaseCan29StandsComponent.RenewLock(msgBytes[0], MTBTool.ConvertCan29Long(msgBytes, 1), MTBTool.ConvertCan29Long(msgBytes, 5));
                            break;

                        // Position
                        case (short)INFAXIS_ChA.INFAXIS_ChA_Positon:
                            // Position reports are clamped to the AD range, then shifted by the
                            // offset before they update the cache and raise events.
                            cx = MTBTool.ConvertCan29Long(msgBytes, 1);
                            cx = UseOffset(cx, MTBCtrlCan29Axis.UseOffsetReturn.UserValue);
                            this.UpdatePosition(cx);
                            break;

                        // Settled bei Joy-Bewegung
                        case (short)INFDRIVE_ChA.INFDRIVE_ChA_Settled:
                            // Without BusyForced the axis goes straight to NotBusy. With it,
                            // completion is deferred to a pool thread that waits 300 ms and then
                            // runs FinishMovement.
                            cx = MTBTool.ConvertCan29Long(msgBytes, 1);
                            cx = UseOffset(cx, MTBCtrlCan29Axis.UseOffsetReturn.UserValue);
                            this.UpdateSettled(cx);
                            if ((m_IsBusy & BusyState.BusyForced) != BusyState.BusyForced)
                                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                            else
                                System.Threading.ThreadPool.QueueUserWorkItem(FinishMovementAsync);
                            break;

                        // SyncStatus
                        case (short)INFAXIS_ChA.INFAXIS_ChA_SyncStatus:
                            // The raw 32-bit status word is handed to the component without the
                            // initial flag that StartMonitoring passes.
                            int status = MTBTool.ConvertCan29Long(msgBytes, 1);
                            this.m_BaseCan29StandsComponent.ProcessStatus(status, false);
                            break;

                        // MeasurementOrigin
                        case (short)INFAXIS_ChA.INFAXIS_ChA_MeassOrigin:
                            // The new origin is stored first, because ReadMeasurementPosition
                            // (when not monitoring) recomputes the measurement position from a
                            // fresh position read.
                            cx = MTBTool.ConvertCan29Long(msgBytes, 1);
                            cx = UseOffset(cx, MTBCtrlCan29Axis.UseOffsetReturn.UserValue);
                            base.OnMeasurementOriginChanged(cx);
                            m_MeasurementOrigin = cx;
                            cx = ReadMeasurementPosition();
                            base.OnMeasurementPositionChanged(cx);
                            m_MeasurementPosition = cx;
                            break;

                        // Kalibrierung unten oder oben
                        case (short)INFAXIS_ChA.INFAXIS_ChA_CalibU:
                        case (short)INFAXIS_ChA.INFAXIS_ChA_CalibO:
                            // The raw device value becomes the new position offset and is stored
                            // unconverted as the calibrated device position. CalibO maps to
                            // LowerLimit only when m_InvertDirectionSimulated is positive; CalibU
                            // maps to LowerLimit only when it is negative. Any other case gives
                            // UpperLimit.
                            cx = MTBTool.ConvertCan29Long(msgBytes, 1);
                            SetNewPositionOffset(cx);
                            MTBCalibrationModes mode;
                            if (cmdSubNr == (short)INFAXIS_ChA.INFAXIS_ChA_CalibO)
                                mode = m_InvertDirectionSimulated > 0 ? MTBCalibrationModes.LowerLimit : MTBCalibrationModes.UpperLimit;
                            else
                                mode = m_InvertDirectionSimulated < 0 ? MTBCalibrationModes.LowerLimit : MTBCalibrationModes.UpperLimit;
                            if (mode == MTBCalibrationModes.LowerLimit)
                                m_CalibrateLowerLimitPosition = cx;
                            else
                                m_CalibrateUpperLimitPosition = cx;
                            base.OnCalibrationChanged(mode);
                            m_CalibrationMode = mode;
                            break;

                        // Absolutposition
                        case (short)INFAXIS_ChA.INFAXIS_ChA_LimH:
                        case (short)INFAXIS_ChA.INFAXIS_ChA_LimL:
                            // A limit echo for the side named in m_SWLimitDisabling only clears
                            // that marker. The cached limit keeps its value so that
                            // EnableSWLimitCmd can send it again when the limit is re-enabled.
                            cx = MTBTool.ConvertCan29Long(msgBytes, 1);
                            cx = UseOffset(cx, MTBCtrlCan29Axis.UseOffsetReturn.UserValue);
                            if (cmdSubNr == (short)INFAXIS_ChA.INFAXIS_ChA_LimH)
                            {
                                if (m_SWLimitDisabling == MTBLimits.Upper)
                                    m_SWLimitDisabling = MTBLimits.None;
                                else
                                {
                                    base.OnSWLimitChanged(true, cx);
                                    m_UpperSWLimit = cx;
                                    m_SWLimitDisabling = MTBLimits.None;
                                }
                            }
                            else
                            {
                                if (m_SWLimitDisabling == MTBLimits.Lower)
                                    m_SWLimitDisabling = MTBLimits.None;
                                else
                                {
                                    base.OnSWLimitChanged(false, cx);
                                    m_LowerSWLimit = cx;
                                    m_SWLimitDisabling = MTBLimits.None;
                                }
                            }
                            break;

                        // Joy-Geschwindigkeit
                        case (short)INFAXIS_ChA.INFAXIS_ChA_JoyGeschw:
                            // Continual speed and acceleration are stored as raw device values,
                            // with no offset applied, because they are rates rather than
                            // positions.
                            cx = MTBTool.ConvertCan29Long(msgBytes, 1);
                            base.OnContinualSpeedChanged(cx);
                            m_ContinualSpeed = cx;
                            break;

                        // Joy-Beschleunigung
                        case (short)INFAXIS_ChA.INFAXIS_ChA_JoyBeschl:
                            cx = MTBTool.ConvertCan29Long(msgBytes, 1);
                            base.OnContinualAccelerationChanged(cx);
                            m_ContinualAcceleration = cx;
                            break;
                    }
                    break;

                #endregion

                #region CMD_CLASS_DONE

                // DONE messages confirm commands that were sent with CMD_CLASS_SET.
                case (short)COMMAND_CLASS.CMD_CLASS_DONE:
                    switch (cmdSubNr)
                    {
                        // Failure-Message
                        case (short)MTBAXIS_SET.SetPosition:
                        // Byte 6, when present and non-zero, is an error code that is reported
                        // together with the tag given when the process ID was requested. The ID is
                        // always released and the movement finished, whether the command succeeded
                        // or failed.
                        case (short)MTBAXIS_SET.SetPositionLoad:
                        case (short)MTBAXIS_SET.SetCalibrate:
                        case (short)MTBAXIS_SET.SetCalibrateLoad:
                            if (msgBytes.Length >= 7 && msgBytes[6] != 0)
                                m_BaseCan29StandsComponent.OnCan29Error(msgBytes[6], m_Device.CanProcIDs.GetTag(PID));
                            m_Device.CanProcIDs.ReleaseID(PID);
                            FinishMovement();
                            break;

                        // Done bei SetSpeed
                        case (short)MTBAXIS_SET.SetSpeed:
                        // Only the event is raised here; busy state is not touched.
                        case (short)MTBAXIS_SET.SetSpeedLoad:
                            base.OnMoveSpeedSettled();
                            break;

                        // Done bei Positioniervorgängen
                        case (short)DONE_CHANNEL.DONE_CHANNEL_POS_UNTEN:
                        case (short)DONE_CHANNEL.DONE_CHANNEL_POS_OBEN:
                            // Both waiters are released: DoSynchronous in CalibrateCmd through
                            // m_SettledEvent, and the queued CalibrationReturn through
                            // m_CalibSyncEvent.
                            m_SettledEvent.Set();
                            m_CalibSyncEvent.Set();
                            break;
                    }
                    break;
                    #endregion
            }

            // process Events
            if (m_Trigger != null)
                ((MTBCan29AxisTrigger)(object)m_Trigger).AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
        }

        /// <summary>
        /// Callback used both as the timeout function of a requested process ID and by
        /// FinishMovement. It does nothing while a process ID is still requested for this axis;
        /// otherwise it clears busy and signals settled.
        /// </summary>
        private void OnCompleted()
        {
            // Taken so the check and the busy update cannot run between SetPositionCmd requesting
            // an ID and sending its command.
            lock (m_ThisLock)
            {
                if (m_Device.CanProcIDs.RequestedForClient(m_ID))
                    return;

                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                m_SettledEvent.Set();
            }
        }

        /// <summary>
        /// Runs on a ThreadPool thread queued by the Settled handler; the 300 ms delay lets a busy
        /// notification that follows a very short joystick move arrive before completion is
        /// decided.
        /// </summary>
        private void FinishMovementAsync(object state)
        {
            // normally if a client starts a joystick movement a busy notification did not appear
            // this can occur if the joystick was pushed and the movement is finished within 100ms!
            System.Threading.Thread.Sleep(300);
            FinishMovement();
        }

        /// <summary>
        /// Synchronized on the instance because it is reached both from the receive path and from
        /// pool threads.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        private void FinishMovement()
        {
            if (!this.IsBusy)
                return;

            // Completion only proceeds when m_TargetPosition is Int32.MinValue; any other target
            // leaves the busy state unchanged here.
            if (m_TargetPosition != Int32.MinValue)
                return;
            
            OnCompleted();
        }

        #endregion

        /// <summary>
        /// Assigning this directly does not re-base the cached positions or limits;
        /// SetNewPositionOffset does both.
        /// </summary>
        public int PositionOffset { get { return m_PositionOffset; } set { m_PositionOffset = value; } }

        /// <summary>
        /// Returns 0 for an unmotorized axis, -1 when the read fails, and otherwise the raw device
        /// calibration value read from byte 1, with no offset applied.
        /// </summary>
        public int ReadCalibrationValue(bool lowerLimit)
        {
            int cx = 0;
            // check for LIM
            if (m_Motorization == MTBMotorization.None)
                return 0;
            object value;
            bool result = m_Device.CanPort.SendReadCan29Msg((short)m_Device.CanNodeAddress, (byte)MTBCAN_TYPES.MTBCAN_MSG_CONTROL, (short)COMMAND_CLASS.CMD_CLASS_REQ,
                (short)MTBCANAddress.CAN_AXIS, lowerLimit ? (short)MTBAXIS_REQ.MTBAXIS_REQ_CALIBVALUE_L : (short)MTBAXIS_REQ.MTBAXIS_REQ_CALIBVALUE_U,
                new byte[] { (byte)m_CanID }, out value, m_Device.CanProcID, 0);
            if (!result)
                return -1;
            cx = MTBTool.ConvertCan29Long((byte[])value, 1);
            return cx;
        }

        /// <summary>
        /// Subtracts offset from the cached origin, position and any finite software limits,
        /// raising events only when asked. Because position and origin move by the same amount, the
        /// measurement position keeps its value. Example: origin 100 and position 600 with offset
        /// 300 become -200 and 300, and the measurement position stays 500.
        /// </summary>
        public void UpdateAllPositions(int offset, bool raiseEvents)
        {
            int value = m_MeasurementOrigin - offset;
            if (raiseEvents)
                base.OnMeasurementOriginChanged(value);
            m_MeasurementOrigin = value;

            value = m_Position - offset;
            if (raiseEvents)
                base.OnPositionChanged(value);
            m_Position = value;

            m_DeviceMeasurementPosition = value - m_MeasurementOrigin;
            if (raiseEvents)
                base.OnMeasurementPositionChanged(m_DeviceMeasurementPosition);
            m_MeasurementPosition = m_DeviceMeasurementPosition;

            // Limits still at Int32.MaxValue or Int32.MinValue mean "no limit" and are left
            // unshifted.
            if (m_UpperSWLimit < Int32.MaxValue)
            {
                value = m_UpperSWLimit - offset;
                if (raiseEvents)
                    base.OnSWLimitChanged(true, value);
                m_UpperSWLimit = value;
            }
            if (m_LowerSWLimit > Int32.MinValue)
            {
                value = m_LowerSWLimit - offset;
                if (raiseEvents)
                    base.OnSWLimitChanged(false, value);
                m_LowerSWLimit = value;
            }
        }

        /// <summary>
        /// Runs on a pool thread after an asynchronous limit calibration. It waits up to 60 s for
        /// the DONE channel message, continuing even on timeout, releases the server lock and
        /// drives back to returnPosition. returnPosition is a device value and is converted to a
        /// user value using the offset in force after calibration.
        /// </summary>
        public void CalibrationReturn(object returnPosition)
        {
            // wait for clientlock and Unlock
            this.m_CalibSyncEvent.WaitOne(60000, false);
            Unlock("MTBServer");
            // initiate return movement
            // set m_Calibrating to zero for SetPosRel and set position
            SetPositionCmd(UseOffset((int)returnPosition, MTBCtrlCan29Axis.UseOffsetReturn.UserValue), MTBCmdSetModes.Start, -1);
            // Cleared only after the return movement has been sent, so a new calibration cannot
            // start before then.
            Interlocked.Exchange(ref m_Calibrating, 0);
        }

        public void SetOilStopActive(bool active)
        {
            // Does nothing when no objective changer is attached; the event is raised before the
            // flag is stored.
            if (m_ObjectiveChanger != null)
            {
                m_ObjectiveChanger.OnOilStopChanged(active);
                m_ObjectiveChanger.OilStopActive = active;
            }
        }

        #region overwrite virtual functions

        /// <summary>
        /// Wraps any failure from the simulation setup in a config-file MTBException naming this
        /// axis.
        /// </summary>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
            {
                Trace.WriteLine("InitFromXML", "MTBCtrlAxisCan29Stands");
                Trace.Indent();
            }
            base.InitFromXML(node, toCompare);
            try
            {
                // Passes the CAN ID and the numeric motorization, plus the AD range and deviation
                // settings, to the simulation component of the device.
                base.InitSimulationComponent(node, m_Device.SimulationDevice, base.CanID.ToString(), ((int)m_Motorization).ToString(),
                    m_MinPositionADValue, m_MaxPositionADValue, m_TypADDeviation, m_MaxADDeviation);
            }
            catch (Exception ex)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), 
                    MTBExceptionCode.ErrConfigFile, ex, "AxisCan29Stands \"" + Name + "\"");
            }
            if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
                Trace.Unindent();
        }

        /// <summary>
        /// Returns false, with ConfigurationHasChanged set, when the hardware's motorization
        /// differs from the configuration or communication fails; exceptions are rethrown as
        /// FinishInitError after setting the same flag.
        /// </summary>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
                return false;

            try
            {
                int status = 0;
                bool result = this.m_BaseCan29StandsComponent.ReadMonitoringStatus(out status);
                if (result)
                {
                    // When the controller is already monitoring, monitoring is started for
                    // "MainCtrl" and the status is taken from the component instead of being read
                    // again.
                    if (status == (int)MTBMonitorType.Monitoring)
                    {
                        this.StartMonitoring("MainCtrl");
                        status = m_BaseCan29StandsComponent.Status;
                    }
                    else
                    {
                        result = this.m_BaseCan29StandsComponent.ReadStatus(out status);
                    }
                }
                if (result)
                {
                    int cx;
                    // Bits 2 and 3 of the status word hold the motorization. Example: status 0x0C
                    // gives (0x0C >> 2) & 3 = 3, which must equal the configured value.
                    if ((cx = (status >> 2) & 0x3) != (int)m_Motorization)
                    {
                        this.ConfigurationHasChanged = true;
                        TraceConfigChanged("Motorization", cx.ToString(), m_Motorization.ToString());
                        return false;
                    }
                    this.m_BaseCan29StandsComponent.ProcessStatus(status, false);
                    result = this.m_BaseCan29StandsComponent.InitUnits();
                }
                if (!result)
                {
                    this.ConfigurationHasChanged = true;
                    TraceConfigChanged("Communication error", "", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.ConfigurationHasChanged = true;
                throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.FinishInitError, ex);
            }
            return true;
        }

        /// <summary>
        /// Repeated reports of the current type are ignored. Upper or Lower releases a waiting
        /// SetLoadWorkCmd.
        /// </summary>
        public override void OnLoadWorkChanged(MTBLoadWorkPosition type)
        {
            if (type == m_LoadWorkType)
                return;

            if (type == MTBLoadWorkPosition.Upper ||
                type == MTBLoadWorkPosition.Lower)
                this.m_LoadWorkEvent.Set();

            base.OnLoadWorkChanged(type);
        }

        /// <summary>
        /// Skips events when the value is unchanged. Otherwise it recomputes the measurement
        /// position before the position event. Example: origin 100 and new position 350 raise
        /// measurement position 250 and then position 350.
        /// </summary>
        public override void OnPositionChanged(int position)
        {
            if (position == m_Position)
                return;

            m_DeviceMeasurementPosition = position - m_MeasurementOrigin;
            base.OnMeasurementPositionChanged(m_DeviceMeasurementPosition);
            m_MeasurementPosition = m_DeviceMeasurementPosition;

            base.OnPositionChanged(position);
        }

        /// <summary>
        /// Returns false if the base rejects the request or the send fails. Otherwise it completes
        /// according to mode through DoSynchronous after the lock is released, so waiting does not
        /// block OnCompleted.
        /// </summary>
        public override bool SetPositionCmd(int userPosition, MTBCmdSetModes mode, int timeout)
        {
            if (!base.SetPositionCmd(userPosition, mode, timeout))
                return false;
            // The device target is computed from the unclamped user value; the user value is then
            // clamped to the AD range and used as the target position and process ID tag.
            int deviceUserPos = UseOffset(userPosition, MTBCtrlCan29Axis.UseOffsetReturn.DeviceValue);
            if (userPosition > m_MaxPositionADValue)
                userPosition = m_MaxPositionADValue;
            else if (userPosition < m_MinPositionADValue)
                userPosition = m_MinPositionADValue;

            // the complete call to the CAN port driver must be synchronized
            // because the ProcID may be assigned to another client!
            Monitor.Enter(m_ThisLock);
            try
            {
                this.m_TargetPosition = userPosition;
                this.OnTargetPositionChanged(userPosition);
                // The process ID carries OnCompleted as its timeout callback and the target as its
                // tag, which a DONE failure message reports back. SetPositionLoad is sent instead
                // of SetPosition while the axis is locked.
                short procID = m_Device.CanProcIDs.RequestID(m_SyncTimeout,
                    new ProcessIDTimeoutFunc(this.OnCompleted), m_ID, userPosition);
                byte[] sendBytes = MTBTool.ConvertCan29Data((byte)m_CanID, GetPositionMoveMode(mode), deviceUserPos);
                bool result = m_Device.CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_Device.CanNodeAddress,
                    (byte)MTBCAN_TYPES.MTBCAN_MSG_CONTROL,
                    (short)COMMAND_CLASS.CMD_CLASS_SET,
                    (short)MTBCANAddress.CAN_AXIS,
                    m_IsLocked ? (short)MTBAXIS_SET.SetPositionLoad : (short)MTBAXIS_SET.SetPosition,
                    procID,
                    sendBytes);
                if (!result)
                {
                    // The ID is released here because no DONE message will follow a failed send.
                    m_Device.CanProcIDs.ReleaseID(procID);
                    return false;
                }
            }
            finally
            {
                Monitor.Exit(m_ThisLock);
            }
            return DoSynchronous(mode, timeout);
        }

        /// <summary>
        /// Returns the cached position for an unmotorized axis and -1 when the read fails;
        /// otherwise the device value is clamped and converted to a user value.
        /// </summary>
        public override int ReadPosition()
        {
            int cx = 0;
            // check for LIM
            if (m_Motorization == MTBMotorization.None)
                return m_Position;
            object value;
            bool result = m_Device.CanPort.SendReadCan29Msg((short)m_Device.CanNodeAddress, (byte)MTBCAN_TYPES.MTBCAN_MSG_CONTROL, (short)COMMAND_CLASS.CMD_CLASS_REQ,
                (short)MTBCANAddress.CAN_AXIS, (short)MTBAXIS_REQ.MTBAXIS_REQ_POSITION,
                new byte[] { (byte)m_CanID }, out value, m_Device.CanProcID, 0);
            if (!result)
                return -1;
            cx = MTBTool.ConvertCan29Long((byte[])value, 1);
            cx = UseOffset(cx, MTBCtrlCan29Axis.UseOffsetReturn.UserValue);
            return cx;
        }

        /// <summary>
        /// Starts an unsynchronised drive at speed, with the target set to the AD range end in the
        /// direction of travel; speed 0 counts as the upper end. withCompletion chooses
        /// CMD_CLASS_SET, which the controller answers with DONE, over CMD_CLASS_SOA.
        /// </summary>
        public bool MoveCmd(int speed, bool withCompletion)
        {
            // Calls the base overload directly, not the virtual MoveCmd(int), which would loop
            // back here.
            if (!base.MoveCmd(speed))
                return false;
            m_TargetPosition = (speed >= 0) ? m_MaxPositionADValue : m_MinPositionADValue;
            m_Speed = speed;
            byte mode = (byte)MTBMoveModes.MOVE_DRIVE_UNSYNC;
            byte[] sendBytes = MTBTool.ConvertCan29Data((byte)m_CanID, mode, speed);
            bool result = m_Device.CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_Device.CanNodeAddress,
                (byte)MTBCAN_TYPES.MTBCAN_MSG_CONTROL,
                withCompletion ? (short)COMMAND_CLASS.CMD_CLASS_SET : (short)COMMAND_CLASS.CMD_CLASS_SOA,
                (short)MTBCANAddress.CAN_AXIS,
                m_IsLocked ? (short)MTBAXIS_SET.SetSpeedLoad : (short)MTBAXIS_SET.SetSpeed,
                m_Device.CanProcID,
                sendBytes);
            return result;
        }

        public override bool MoveCmd(int speed)
        {
            return MoveCmd(speed, true);
        }

        /// <summary>
        /// A stop is a drive at speed 0 without completion.
        /// </summary>
        public override bool StopCmd()
        {
            return MoveCmd(0, false);
        }

        public override bool StopCmd(bool synchronous)
        {
            if (!StopCmd())
                return false;
            // When synchronous, waits for ready up to m_SyncTimeout after the stop has been sent.
            if (synchronous)
                return WaitReady(m_SyncTimeout);
            return true;
        }

        /// <summary>
        /// Falls back to the configured minimum when the read fails; the raw value is returned
        /// without offset.
        /// </summary>
        public override int ReadContinualSpeed()
        {
            object value;
            bool result = SendReadMessage((short)COMMAND_CLASS.CMD_CLASS_REQ, (short)MTBCANAddress.CAN_AXIS, (short)MTBAXIS_REQ.MTBAXIS_REQ_JOY_SPEED,
                new byte[] { (byte)m_CanID }, out value);
            if (!result)
                return m_MinContinualSpeedADValue;
            int cx = MTBTool.ConvertCan29Long((byte[])value, 1);
            return cx;
        }

        public override bool SetContinualSpeedCmd(int speed)
        {
            byte[] sendBytes = MTBTool.ConvertCan29Data((byte)m_CanID, speed);
            bool result = SendMessage((short)COMMAND_CLASS.CMD_CLASS_SET, (short)MTBCANAddress.CAN_AXIS,
                (short)MTBAXIS_SET.SetJoySpeed, sendBytes);
            return result;
        }

        public override int ReadContinualAcceleration()
        {
            // Axes without continual acceleration report 0 here and reject the matching set
            // command.
            if (!m_HasContinualAcceleration)
                return 0;
            object value;
            bool result = SendReadMessage((short)COMMAND_CLASS.CMD_CLASS_REQ, (short)MTBCANAddress.CAN_AXIS, (short)MTBAXIS_REQ.MTBAXIS_REQ_JOY_ACCEL,
                new byte[] { (byte)m_CanID }, out value);
            if (!result)
                return m_MinContinualAccelerationADValue;
            int cx = MTBTool.ConvertCan29Long((byte[])value, 1);
            return cx;
        }

        public override bool SetContinualAccelerationCmd(int accel)
        {
            if (!m_HasContinualAcceleration)
                return false;
            byte[] sendBytes = MTBTool.ConvertCan29Data((byte)m_CanID, accel);
            bool result = SendMessage((short)COMMAND_CLASS.CMD_CLASS_SET, (short)MTBCANAddress.CAN_AXIS,
                (short)MTBAXIS_SET.SetJoyAccel, sendBytes);
            return result;
        }

        #endregion

        /// <summary>
        /// First adds the old offset back silently, so cached values become device values, then
        /// applies the new offset with events. Example: old offset 100 and position 400 give device
        /// 500; with new offset 300 the position becomes 200.
        /// </summary>
        protected void SetNewPositionOffset(int newOffset)
        {
            UpdateAllPositions(-m_PositionOffset, false);
            m_PositionOffset = newOffset;
            UpdateAllPositions(m_PositionOffset, true);
        }

        #region overwrite abstract functions

        /// <summary>
		/// calibrates this axis
		/// </summary>
        protected override bool CalibrateCmd(MTBCalibrationModes calMode, MTBCmdSetModes cmdMode, int timeout)
		{
            // Lower or Upper limit calibration either reuses a stored calibrated device position
            // or drives the axis to the limit and back; Simple mode makes the current position
            // zero. Any other mode, a calibration already running, or an exception returns false.
            bool result = true;
            try
            {
                if (Interlocked.Exchange(ref m_Calibrating, 1) == 1)
                    return false;
                if (calMode == MTBCalibrationModes.LowerLimit || calMode == MTBCalibrationModes.UpperLimit)
                {
                    short mode;
                    // The DONE channel sent depends on the direction inversion: LowerLimit uses
                    // POS_OBEN only when m_InvertDirectionSimulated is positive, and UpperLimit
                    // uses it only when it is negative.
                    if (calMode == MTBCalibrationModes.LowerLimit)
                        mode = (short)(m_InvertDirectionSimulated > 0 ? DONE_CHANNEL.DONE_CHANNEL_POS_OBEN : DONE_CHANNEL.DONE_CHANNEL_POS_UNTEN);
                    else
                        mode = (short)(m_InvertDirectionSimulated < 0 ? DONE_CHANNEL.DONE_CHANNEL_POS_OBEN : DONE_CHANNEL.DONE_CHANNEL_POS_UNTEN);
                    byte[] sendBytes = new byte[] { (byte)m_CanID };

                    // use synchronous drive to force Trigger until axis has been reached limit
                    // use asynchronous drive if not triggered, because it runs faster into
                    // the limit position
                    if (calMode == MTBCalibrationModes.LowerLimit && m_CalibrateLowerLimitPosition != Int32.MinValue)
                    {
                        // A known calibrated position is applied as the offset without moving the
                        // axis.
                        SetNewPositionOffset(m_CalibrateLowerLimitPosition);
                        base.OnCalibrationChanged(calMode);
                        m_CalibrationMode = calMode;
                        Interlocked.Exchange(ref m_Calibrating, 0);
                        return true;
                    }
                    else if (calMode == MTBCalibrationModes.UpperLimit && m_CalibrateUpperLimitPosition != Int32.MaxValue)
                    {
                        SetNewPositionOffset(m_CalibrateUpperLimitPosition);
                        base.OnCalibrationChanged(calMode);
                        m_CalibrationMode = calMode;
                        Interlocked.Exchange(ref m_Calibrating, 0);
                        return true;
                    }

                    // Events are reset before sending so only this command's DONE channel message
                    // releases the waits. The start position is saved as a device value so the
                    // axis can return to the same physical spot after the offset changes.
                    m_SettledEvent.Reset();
                    m_CalibSyncEvent.Reset();
                    int targetPos = UseOffset(m_Position, MTBCtrlCan29Axis.UseOffsetReturn.DeviceValue);
                    this.m_Device.UpdateComponentIsBusy(this.m_ID, BusyState.Busy);
                    // The axis is locked for "MTBServer" while it drives into the limit; every
                    // later path, including the catch, unlocks it.
                    Lock("MTBServer");
                    result = m_Device.CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_Device.CanNodeAddress,
                        (byte)MTBCAN_TYPES.MTBCAN_MSG_CONTROL,
                        (short)COMMAND_CLASS.CMD_CLASS_SET,
                        (short)MTBCANAddress.CAN_AXIS,
                        mode,
                        m_Device.CanProcID,
                        sendBytes);
                    if (!result)
                    {
                        Unlock("MTBServer");
                        Interlocked.Exchange(ref m_Calibrating, 0);
                        return false;
                    }
                    // m_TargetPosition must be the new position to accept by client
                    m_TargetPosition = m_Position; 

                    // Bit 0 of cmdMode selects synchronous handling: wait, unlock, then move back
                    // in this thread. Otherwise CalibrationReturn does the wait and return on a
                    // pool thread and clears m_Calibrating itself.
                    if (((int)cmdMode & 1) == 1)
                    {
                        result = DoSynchronous(cmdMode, timeout);
                        Unlock("MTBServer");
                        if (!result)
                        {
                            Interlocked.Exchange(ref m_Calibrating, 0);
                            return false;
                        }
                        // move into calibration position
                        result = SetPositionCmd(UseOffset(targetPos, MTBCtrlCan29Axis.UseOffsetReturn.UserValue), cmdMode, timeout);
                        if (!result)
                            this.m_Device.UpdateComponentIsBusy(this.m_ID, BusyState.NotBusy);
                        Interlocked.Exchange(ref m_Calibrating, 0);
                    }
                    else
                        ThreadPool.QueueUserWorkItem(new WaitCallback(CalibrationReturn), targetPos);
                }
                else if (calMode == MTBCalibrationModes.Simple)
                {
                    // After the silent re-base m_Position holds the device position, which becomes
                    // the offset. Example: offset 100 and user position 400 give offset 500 and
                    // user position 0.
                    this.UpdateAllPositions(-m_PositionOffset, false);
                    this.m_PositionOffset = m_Position;
                    this.UpdateAllPositions(m_PositionOffset, true);
                    Interlocked.Exchange(ref m_Calibrating, 0);
                    base.OnCalibrationChanged(MTBCalibrationModes.Simple);
                    m_CalibrationMode = MTBCalibrationModes.Simple;
                }
                else
                {
                    Interlocked.Exchange(ref m_Calibrating, 0);
                    return false;
                }
            }
            catch
            {
                if (IsLockedForClient("MTBServer"))
                    Unlock("MTBServer");
                this.m_Device.UpdateComponentIsBusy(this.m_ID, BusyState.NotBusy);
                result = false;
                Interlocked.Exchange(ref m_Calibrating, 0);
            }
            return result;
		}

        /// <summary>
        /// Returns true at once when the type is already current. In asynchronous mode (bit 0 of
        /// mode clear) it returns after the send; otherwise it waits for OnLoadWorkChanged, using
        /// m_SyncTimeout when timeout is negative.
        /// </summary>
        protected override bool SetLoadWorkCmd(MTBLoadWorkPosition type, MTBCmdSetModes mode, int timeout)
        {
            if (type == m_LoadWorkType)
                return true;
            this.m_LoadWorkEvent.Reset();
            // Byte 1 selects the target, Calib_OBEN for Upper and Calib_UNTEN for any other type;
            // SetCalibrateLoad is used while the axis is locked.
            byte[] sendBytes = new byte[] { (byte)m_CanID, (byte)(type == MTBLoadWorkPosition.Upper ? MTBAXIS_Values.Calib_OBEN : MTBAXIS_Values.Calib_UNTEN) };
            bool result = m_Device.CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_Device.CanNodeAddress,
                (byte)MTBCAN_TYPES.MTBCAN_MSG_CONTROL,
                (short)COMMAND_CLASS.CMD_CLASS_SET,
                (short)MTBCANAddress.CAN_AXIS,
                m_IsLocked ? (short)MTBAXIS_SET.SetCalibrateLoad :(short)MTBAXIS_SET.SetCalibrate,
                m_Device.CanProcID,
                sendBytes);
            if (!result)
                return false;
            if (((int)mode & 1) == 0)
                return true;
            result = this.m_LoadWorkEvent.WaitOne(timeout >= 0 ? timeout : m_SyncTimeout, false);
            return result;
        }

        protected override MTBLoadWorkPosition ReadLoadWork()
        {
            MTBLoadWorkPosition pos;
            object value;
            bool result = m_Device.CanPort.SendReadCan29Msg((short)m_Device.CanNodeAddress, (byte)MTBCAN_TYPES.MTBCAN_MSG_CONTROL, (short)COMMAND_CLASS.CMD_CLASS_REQ,
                (short)MTBCANAddress.CAN_AXIS, (short)MTBAXIS_REQ.MTBAXIS_REQ_CALIB_POS,
                new byte[] { (byte)m_CanID }, out value, m_Device.CanProcID, 0);
            if (!result)
                return MTBLoadWorkPosition.None;
            // Byte 1 of the reply holds the position code; a failed read or an unknown code gives
            // None.
            byte cx = ((byte[])value)[1];
            switch (cx)
            {
                case (int)MTBAXIS_Values.Calib_UNTEN:
                    pos = MTBLoadWorkPosition.Lower;
                    break;
                case (int)MTBAXIS_Values.Calib_OBEN:
                    pos = MTBLoadWorkPosition.Upper;
                    break;
                default:
                    pos = MTBLoadWorkPosition.None;
                    break;
            }
            return pos;
        }

		protected override bool SetSWLimitCmd(bool upper, int limit)
		{
			// The limit is converted to a clamped device value. The enabled flag and event follow
			// even when the send fails, and EnableSWLimitCmd overrides them afterwards.
			limit = UseOffset(limit, MTBCtrlCan29Axis.UseOffsetReturn.DeviceValue);
            byte[] sendBytes = MTBTool.ConvertCan29Data((byte)m_CanID, limit);
            bool result = m_Device.CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_Device.CanNodeAddress,
                (byte)MTBCAN_TYPES.MTBCAN_MSG_CONTROL,
                (short)COMMAND_CLASS.CMD_CLASS_SET,
                (short)MTBCANAddress.CAN_AXIS,
                upper ? (short)MTBAXIS_SET.SetLimitH : (short)MTBAXIS_SET.SetLimitL,
                m_Device.CanProcID,
                sendBytes);
			base.OnSWLimitEnabled(upper, true);
			if (upper)
				m_IsUpperSWLimitEnabled = true;
			else
				m_IsLowerSWLimitEnabled = true;
			return result;
		}

		/// <summary>
		/// Returns the AD minimum when the read fails; otherwise the converted user value.
		/// </summary>
		protected override int ReadSWLimit(bool upper)
        {
            int cx;
            object value;
            bool result = m_Device.CanPort.SendReadCan29Msg((short)m_Device.CanNodeAddress, (byte)MTBCAN_TYPES.MTBCAN_MSG_CONTROL, (short)COMMAND_CLASS.CMD_CLASS_REQ,
                (short)MTBCANAddress.CAN_AXIS, upper ? (short)MTBAXIS_REQ.MTBAXIS_REQ_LIMITH : (short)MTBAXIS_REQ.MTBAXIS_REQ_LIMITL,
                new byte[] { (byte)m_CanID }, out value, m_Device.CanProcID, 0);
            if (!result)
                return m_MinPositionADValue;
            cx = MTBTool.ConvertCan29Long((byte[])value, 1);
            cx = UseOffset(cx, MTBCtrlCan29Axis.UseOffsetReturn.UserValue);
            return cx;
        }

        /// <summary>
        /// Disabling sends the AD range end as the limit and sets m_SWLimitDisabling, so the cached
        /// limit survives the echo. Enabling resends the cached limit. The enabled state is set
        /// after SetSWLimitCmd so that its "enabled" update does not win.
        /// </summary>
        protected override bool EnableSWLimitCmd(bool upper, bool enable)
        {
            int newValue;
            if (enable)
            {
                newValue = upper ? m_UpperSWLimit : m_LowerSWLimit;
            }
            else
            {
                newValue = upper ? m_MaxPositionADValue : m_MinPositionADValue;
                m_SWLimitDisabling = upper ? MTBLimits.Upper : MTBLimits.Lower;
            }
            bool result = SetSWLimitCmd(upper, newValue);
            if (!result)
                return false;
            base.OnSWLimitEnabled(upper, enable);
            if (upper)
                m_IsUpperSWLimitEnabled = enable;
            else
                m_IsLowerSWLimitEnabled = enable;
            return true;
        }

        /// <summary>
        /// The origin is the current position minus the wanted measurement position. Example:
        /// current 500 and wanted 200 send origin 300 as a device value. The cached measurement
        /// position takes the wanted value whether or not the send succeeds.
        /// </summary>
        protected override bool SetMeasurementPositionCmd(int position)
        {
            // read position
            int curPos;
            if (!IsMonitoring)
            {
                curPos = ReadPosition();
            }
            else
                curPos = this.m_Position;

            int origin = (curPos - position);
            byte[] sendBytes = MTBTool.ConvertCan29Data((byte)m_CanID, UseOffset(origin, MTBCtrlCan29Axis.UseOffsetReturn.DeviceValue));
            bool result = m_Device.CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_Device.CanNodeAddress,
                (byte)MTBCAN_TYPES.MTBCAN_MSG_CONTROL,
                (short)COMMAND_CLASS.CMD_CLASS_SET,
                (short)MTBCANAddress.CAN_AXIS,
                (short)MTBAXIS_SET.SetMeasureOrigin,
                m_Device.CanProcID,
                sendBytes);
            m_DeviceMeasurementPosition = position;
            return result;
        }

        /// <summary>
        /// While monitoring, returns the cached value kept up to date by position and origin
        /// events; otherwise it reads both from hardware and stores the origin as a side effect.
        /// </summary>
        protected override int ReadMeasurementPosition()
        {
            if (!IsMonitoring)
            {
                // read MeasurementOrigin and Position and calculate MeasurementPosition
                int position = ReadPosition();
                int origin = ReadMeasurementOrigin();
                m_MeasurementOrigin = origin;
                this.m_DeviceMeasurementPosition = position - m_MeasurementOrigin;
            }
            return m_DeviceMeasurementPosition;
        }

        /// <summary>
        /// Mirrors SetMeasurementPositionCmd: the new measurement position is the current position
        /// minus origin. Example: current 500 and origin 300 give 200.
        /// </summary>
        protected override bool SetMeasurementOriginCmd(int origin)
        {
            // read position
            int curPos;
            if (!IsMonitoring)
            {
                curPos = ReadPosition();
            }
            else
                curPos = this.m_Position;

            int position = (curPos - origin);
            byte[] sendBytes = MTBTool.ConvertCan29Data((byte)m_CanID, UseOffset(origin, MTBCtrlCan29Axis.UseOffsetReturn.DeviceValue));
            bool result = m_Device.CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_Device.CanNodeAddress,
                (byte)MTBCAN_TYPES.MTBCAN_MSG_CONTROL,
                (short)COMMAND_CLASS.CMD_CLASS_SET,
                (short)MTBCANAddress.CAN_AXIS,
                (short)MTBAXIS_SET.SetMeasureOrigin,
                m_Device.CanProcID,
                sendBytes);
            m_DeviceMeasurementPosition = position;
            return result;
        }

        /// <summary>
        /// Returns the AD minimum when the read fails; otherwise the converted user value.
        /// </summary>
        protected override int ReadMeasurementOrigin()
        {
            int cx;
            object value;
            bool result = m_Device.CanPort.SendReadCan29Msg((short)m_Device.CanNodeAddress, (byte)MTBCAN_TYPES.MTBCAN_MSG_CONTROL, (short)COMMAND_CLASS.CMD_CLASS_REQ,
                (short)MTBCANAddress.CAN_AXIS, (short)MTBAXIS_REQ.MTBAXIS_REQ_MEASORIGIN,
                new byte[] { (byte)m_CanID }, out value, m_Device.CanProcID, 0);
            if (!result)
                return m_MinPositionADValue;
            cx = MTBTool.ConvertCan29Long((byte[])value, 1);
            cx = UseOffset(cx, MTBCtrlCan29Axis.UseOffsetReturn.UserValue);
            return cx;
        }

        /// <summary>
        /// No trigger is created for the three listed ApplicationVersion ranges. Otherwise status
        /// bit 8 decides: example status 0x100 gives 1, and a trigger on CAN_AXIS with EXEC_INDEX
        /// is created. A failed status read returns false.
        /// </summary>
        protected override bool CreateTrigger()
        {
            if (m_Device.ApplicationVersion <= 1.316f || (m_Device.ApplicationVersion >= 2.0f && m_Device.ApplicationVersion <= 2.11f) ||
                (m_Device.ApplicationVersion >= 3.0f && m_Device.ApplicationVersion <= 3.018f))
                return false;
            bool execSupport = false;
            int status;
            if (m_BaseCan29StandsComponent.ReadStatus(out status))
            {
                execSupport = ((status >> 8) & 1) == 1;
                if (execSupport)
                    m_Trigger = (MTBContinualTrigger)(object)new MTBCan29AxisTrigger(this, (short)MTBCANAddress.CAN_AXIS, (short)MTBCAN_Values.EXEC_INDEX);
            }
            return execSupport;
        }

        /// <summary>
        /// Refreshes every cached value from hardware after the base starts monitoring, then
        /// re-bases them all onto the lower calibration value as the offset. A failed status read
        /// aborts with false before the position and calibration are read.
        /// </summary>
        public override bool StartMonitoring(string clientID)
        {
            if (!base.StartMonitoring(clientID))
                return false;
            // show clients last position, loadwork and limits after connecting
            m_UpperSWLimit = ReadSWLimit(true);
            m_LowerSWLimit = ReadSWLimit(false);
            m_MeasurementOrigin = ReadMeasurementOrigin();
            m_MeasurementPosition = ReadMeasurementPosition();
            m_ContinualSpeed = ReadContinualSpeed();
            m_ContinualAcceleration = ReadContinualAcceleration();
            // read mode bit
            int status;
            if (!this.m_BaseCan29StandsComponent.ReadStatus(out status))
                return false;
            m_BaseCan29StandsComponent.ProcessStatus(status, true);

            // read position
            m_Position = ReadPosition();

            int cx = ReadCalibrationValue(true);

            // Any of the three excluded values leaves the lower calibration unknown and sets the
            // offset to 0; otherwise the value is kept and the calibration mode set from the
            // inversion sign.
            if (cx != -1000000000 && cx != -100000000 && cx != Int32.MinValue)
            {
                m_CalibrateLowerLimitPosition = cx;
                m_CalibrationMode = m_InvertDirectionSimulated > 0 ? MTBCalibrationModes.LowerLimit : MTBCalibrationModes.UpperLimit;
            }
            else
                cx = 0; // don't calibrate to high or low value
            SetNewPositionOffset(cx);
            cx = ReadCalibrationValue(false);
            // The upper value is only stored; it does not change the offset.
            if (cx != 1000000000 && cx != 100000000 && cx != Int32.MaxValue)
                m_CalibrateUpperLimitPosition = cx;

            if (m_Trigger != null)
                m_Trigger.StartMonitoring();
            return true;
        }

        /// <summary>
        /// Locking and unlocking are handled entirely by the CAN29 component, which also receives
        /// the lock renewals from LIM messages.
        /// </summary>
        public override bool Lock(string clientID)
        {
            return m_BaseCan29StandsComponent.Lock(clientID);
        }

        public override bool Unlock(string clientID)
        {
            return m_BaseCan29StandsComponent.Unlock(clientID);
        }

        /// <summary>
        /// DeviceValue adds the offset, then clamps; UserValue clamps, then subtracts the offset.
        /// Example with range -1000..1000 and offset 100: user 950 gives device 1000, and device
        /// 1200 gives user 900.
        /// </summary>
        public override int UseOffset(int originalValue, MTBCtrlCan29Axis.UseOffsetReturn returnType)
        {
            int org = originalValue;
            switch (returnType)
            {
                case MTBCtrlCan29Axis.UseOffsetReturn.DeviceValue:
                    // add given value
                    org = originalValue + m_PositionOffset;
                    if (org > m_MaxPositionADValue)
                        org = m_MaxPositionADValue;
                    else if (org < m_MinPositionADValue)
                        org = m_MinPositionADValue;
                    break;
                case MTBCtrlCan29Axis.UseOffsetReturn.UserValue:
                    // substract given value
                    if (originalValue > m_MaxPositionADValue)
                        originalValue = m_MaxPositionADValue;
                    else if (originalValue < m_MinPositionADValue)
                        originalValue = m_MinPositionADValue;
                    org = originalValue - m_PositionOffset;
                    break;
            }
            return org;
        }
        #endregion
        /// <summary>
        /// The events are closed before the base is disposed; the base dispose and trace unindent
        /// run even if closing throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
                {
                    Trace.WriteLine("Dispose", "MTBCtrlAxisCan29Stands");
                    Trace.Indent();
                }
                this.m_LoadWorkEvent.Close();
                this.m_CalibSyncEvent.Close();
            }
            finally
            {
                base.Dispose(disposing);
                if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
                    Trace.Unindent();
            }
        }    
    }
}
