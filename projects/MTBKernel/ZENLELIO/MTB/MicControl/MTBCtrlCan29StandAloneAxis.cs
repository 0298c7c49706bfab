/*
 * Drives one motorized axis over 29-bit CAN messages. Commands go out through the owning device's
 * CAN port. Replies and events come back through AnalyseMessage, which updates position, limits,
 * status and completion state. Positions are held in user units, which differ from device units by
 * the sum of a position offset and a correction offset. UseOffset converts between the two, and
 * SetNewPositionOffset or SetNewCorrectionOffset shift every stored position when either offset
 * changes. Calibration at a limit switch runs in steps: CalibrateCmd sends the command and locks
 * the axis, the calibration event sets the new offset, and the axis then returns to its start
 * position on the calling thread or in a thread-pool callback.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Xml;
using System.Reflection;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlCan29StandAloneAxis : MTBCtrlCan29Axis
    {
        // member vars
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Receives the status words and owns monitoring and locking for this axis. It is created
        /// with command number 0x5F, the same number every message in this class sends and filters
        /// on.
        /// </summary>
        private MTBCtrlCan29StandAloneAxisComponent m_BaseCan29AxisComponent;
        private ManualResetEvent m_LoadWorkEvent;
        // for an axis with a HW handwheel the two measurement positions must be synchronized
        private int m_DeviceMeasurementPosition;
        /// <summary>
        /// Measurement origin kept locally in user units. ReadMeasurementOrigin returns it without
        /// asking the device.
        /// </summary>
        private int m_DeviceMeasurementOrigin;
        // current position offset
        protected int m_PositionOffset;
        /// <summary>
        /// Added to m_PositionOffset. The sum is the total shift that UseOffset applies between
        /// user and device values.
        /// </summary>
        private int m_CorrectionOffset;
        /// <summary>
        /// Starts signaled, so a wait on it does not block outside a calibration. CalibrateCmd
        /// resets it before sending, and the calibration value event sets it again.
        /// </summary>
        private ManualResetEvent m_CalibSyncEvent;
        /// <summary>
        /// Calibration-running flag, 0 or 1. It is swapped with Interlocked.Exchange so that only
        /// one calibration can be started at a time.
        /// </summary>
        protected int m_Calibrating;
        /// <summary>
        /// Marks which SW limit EnableSWLimitCmd is currently disabling. The next SW limit event
        /// for that side is then swallowed instead of being stored as a new limit.
        /// </summary>
        private MTBLimits m_SWLimitDisabling;
        /// <summary>
        /// While false, the silent pass of UpdateAllPositions rereads both SW limits from the
        /// device before shifting them.
        /// </summary>
        protected bool m_HasSWLimitEvent;
        /// <summary>
        /// Last raw handwheel byte read from the device. Bit 0 is the on/off state and the other
        /// bits are kept when writing. A stored zero, whether never read or read as zero, makes
        /// SetHandwheelOnOffCmd read it again.
        /// </summary>
        private byte m_HandwheelOnOffOriginal;
        /// <summary>
        /// Shared by SetPositionCmd and OnCompleted. A completion for a freshly reserved process ID
        /// therefore waits until the target update and the send have finished.
        /// </summary>
        private object m_ThisLock = new object();

        /// <summary>
        /// Calibration values read from the device in CheckCalibration, in device units without
        /// offset conversion. Each is 0 when the axis has no motorization and -1 when the read
        /// fails.
        /// </summary>
        public int DeviceLowerHWLimitOffset { get; protected set; }
        public int DeviceUpperHWLimitOffset { get; protected set; }

        /// <summary>
        /// current position offset
        /// </summary>
        public int PositionOffset
        {
            get { return m_PositionOffset; }
        }

        public int CorrectionOffset
        {
            get { return m_CorrectionOffset; }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="device">this axis belongs to</param>
        public MTBCtrlCan29StandAloneAxis(MTBCtrlDevice device) : base(device)
        {
            m_BaseCan29AxisComponent = new MTBCtrlCan29StandAloneAxisComponent(this, 0x5F);
            m_LoadWorkEvent = new ManualResetEvent(false);
            m_PositionOffset = 0;
            m_CorrectionOffset = 0;
            // Created signaled so that CalibrationReturn only blocks once CalibrateCmd has reset
            // it.
            m_CalibSyncEvent = new ManualResetEvent(true);
            m_SWLimitDisabling = MTBLimits.None;
            m_HasSWLimitEvent = false;
            m_DeviceMeasurementOrigin = 0;
            m_Calibrating = 0;
            m_AvailableCmdSetModes["SETPOSITION"] = (MTBCmdSetModes)0xFF;
        }

        /// <summary>
        /// evaluate CAN message
        /// </summary>
        /// <param name="msgType">CAN message type - point-to-point or multicast</param>
        /// <param name="destAddr">CAN destination address</param>
        /// <param name="sourceAddr">CAN source address</param>
        /// <param name="cmdClass">CAN command class</param>
        /// <param name="cmdNr">CAN command</param>
        /// <param name="cmdSubNr">CAN sub command</param>
        /// <param name="PID">process ID</param>
        /// <param name="message">CAN message data</param>
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            byte[] data = null;
            // A DBNull message is treated like an empty one and ignored.
            if (message != System.DBNull.Value)
                data = (byte[])message;
            if (data == null || data.Length == 0)
                return;
            // Byte 0 carries the addressed CAN ID. Messages for this axis and messages addressed
            // to ID 0 are accepted.
            if (data[0] != m_CanID && data[0] != 0)
                return;

            // Only CAN29 messages from this device's node with command number 0x5F are handled
            // here or forwarded below.
            if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || sourceAddr != ((MTBCtrlCanPortDevice)m_Device).CanNodeAddress || cmdNr != 0x5F)
                return;
            switch (cmdClass)
            {
                case 0x7: //status, actual position event
                    switch (cmdSubNr)
                    {
                        case 0x01: // warning, error, busy
                            int s = MTBTool.ConvertCan29Long(data, 1);
                            m_BaseCan29AxisComponent.ProcessStatus(s, false);
                            break;
                        case 0x02: // actual position event
                            int pos = MTBTool.ConvertCan29Long(data, 1);
                            // The device value is clamped to the AD range and converted to user
                            // units before it is stored and reported.
                            pos = UseOffset(pos, MTBCtrlContinual.UseOffsetReturn.UserValue);
                            UpdatePosition(pos);
                            break;
                    }
                    break;
                case 0x9: //command events
                    switch (cmdSubNr)
                    {
                        case 0x02: // position reached
                        case 0x03: // position AND HW limit reached
                        case 0x12: // position reached
                        case 0x13: // position AND HW limit reached
                            // The length check guards the read of byte 7. A nonzero byte 7 reports
                            // the error together with the tag stored for this PID, which is the
                            // user target position passed in SetPositionCmd. The value read from
                            // byte 6 is then checked for limit reporting.
                            if (data.Length >= 8 && data[7] != 0) // error occurred
                            {
                                m_BaseCan29AxisComponent.OnCan29Error(data[7], ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.GetTag(PID));
                                HandlePositioningError(MTBTool.ConvertCan29UShort(data, 6));
                            }
                            ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID(PID);
                            int act_pos = MTBTool.ConvertCan29Long(data, 2);
                            act_pos = UseOffset(act_pos, MTBCtrlContinual.UseOffsetReturn.UserValue);
                            UpdatePosition(act_pos);
                            // If another ID is still reserved for this axis after releasing this
                            // one, another command of the axis is pending. Completion is not
                            // signaled, and this message is not forwarded to the trigger or the
                            // analog control.
                            if (((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestedForClient(m_ID))
                                return;
                            OnCompleted();
                            break;
                        case 0x04: // move speed reached
                        case 0x14: // move speed reached
                            OnMoveSpeedSettled();
                            break;
                        case 0x08: // upper SW limit
                        case 0x09: // lower SW limit
                            // In both branches the limit event stores the new limit and raises
                            // OnSWLimitChanged, unless it matches the side being disabled. In that
                            // case it is the echo of EnableSWLimitCmd writing the AD extreme, so
                            // it is dropped and the user limit is kept. Either branch clears any
                            // pending disabling flag.
                            int swlimitpos = MTBTool.ConvertCan29Long(data, 1);
                            swlimitpos = UseOffset(swlimitpos, MTBCtrlContinual.UseOffsetReturn.UserValue);
                            if (cmdSubNr == 0x08)
                            {
                                if (m_SWLimitDisabling == MTBLimits.Upper)
                                    m_SWLimitDisabling = MTBLimits.None;
                                else
                                {
                                    OnSWLimitChanged(true, swlimitpos);
                                    m_UpperSWLimit = swlimitpos;
                                    m_SWLimitDisabling = MTBLimits.None;
                                }
                            }
                            else
                            {
                                if (m_SWLimitDisabling == MTBLimits.Lower)
                                    m_SWLimitDisabling = MTBLimits.None;
                                else
                                {
                                    OnSWLimitChanged(false, swlimitpos);
                                    m_LowerSWLimit = swlimitpos;
                                    m_SWLimitDisabling = MTBLimits.None;
                                }
                            }
                            break;
                        case 0x18: // lower HW calibration Value
                        case 0x19: // upper HW calibration value
                            // The value starting at byte 2 becomes the new position offset, and
                            // all stored positions are shifted to it. Setting both events releases
                            // the synchronous wait in CalibrateCmd and the wait in
                            // CalibrationReturn.
                            int calDataDiff = MTBTool.ConvertCan29Long(data, 2);
                            // calibration data arrives only after entering calibration modus
                            SetNewPositionOffset(calDataDiff);
                            m_SettledEvent.Set();
                            m_CalibSyncEvent.Set();
                            break;
                    }
                    break;
            }
            // Every accepted message reaches the trigger and the analog control, including
            // messages already handled above.
            if (m_Trigger != null)
                ((MTBCan29AxisTrigger)(object)m_Trigger).AnalyseMessage(msgType, destAddr, sourceAddr,
                                                                cmdClass, cmdNr, cmdSubNr, PID, message);

            if (m_AnalogControl != null)
                ((MTBCan29AxisAnalogControl)m_AnalogControl).AnalyseMessage(msgType, destAddr, sourceAddr,
                                                                cmdClass, cmdNr, cmdSubNr, PID, message);
        }

        /// <summary>
        /// called if axis movement is completed
        /// </summary>
        private void OnCompleted()
        {
            // Runs from the completion event and as the timeout callback of the reserved process
            // ID. The pending-request check is repeated under the lock, because SetPositionCmd may
            // have reserved a new ID meanwhile. The settled state uses the current m_Position.
            lock (m_ThisLock)
            {
                if (((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestedForClient(m_ID))
                    return;
                UpdateSettled(m_Position);
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                SettledEvent.Set();
            }
        }
        /// <summary>
        /// Derives the calibration mode and offset from the limit-key status bits. It skips when
        /// neither calibration modes nor calibration values are in use, and it skips while
        /// monitoring unless forced. With no key bit set, the mode becomes None and the offset
        /// becomes 0. For example, with only the lower key set and m_InvertDirectionSimulated = 1,
        /// the mode is UpperLimit and the offset is DeviceUpperHWLimitOffset. A direction value of
        /// 0 gives UpperLimit for either single key.
        /// </summary>
        private void CheckCalibration(bool force)
        {
            if (m_CalibrationModes == MTBCalibrationModes.None && !m_UseCalibrationValue)
                return;
            if (IsMonitoring && !force)
                return;
            // in case of an user defined calibration (SetHomePosition()),
            // we must not check the calibration. The axis reports otherwise MTB_CAL_NONE
            if (m_CalibrationMode == MTBCalibrationModes.MTB_CAL_USER_REF)
                return;

            DeviceLowerHWLimitOffset = ReadCalibrationValue(true);
            DeviceUpperHWLimitOffset = ReadCalibrationValue(false);

            // Bit 10 of the last processed status word is taken as the upper key and bit 11 as the
            // lower key.
            bool upperkey = (m_BaseCan29AxisComponent.Status >> 10 & 1) == 1;
            bool lowerkey = (m_BaseCan29AxisComponent.Status >> 11 & 1) == 1;

            int posdiff = 0;
            MTBCalibrationModes calmode = MTBCalibrationModes.None;

            if (upperkey & lowerkey)
            {
                calmode = MTBCalibrationModes.LowerLimit;
                posdiff = (m_InvertDirectionSimulated < 0) ? DeviceUpperHWLimitOffset : DeviceLowerHWLimitOffset;
            }
            else if (lowerkey)
            {
                if (m_InvertDirectionSimulated < 0)
                    calmode = MTBCalibrationModes.LowerLimit;
                else
                    calmode = MTBCalibrationModes.UpperLimit;
                posdiff = DeviceUpperHWLimitOffset;
            }
            else if (upperkey)
            {
                if (m_InvertDirectionSimulated > 0)
                    calmode = MTBCalibrationModes.LowerLimit;
                else
                    calmode = MTBCalibrationModes.UpperLimit;
                posdiff = DeviceLowerHWLimitOffset;
            }

            OnCalibrationChanged(calmode);
            m_CalibrationMode = calmode;
            SetNewPositionOffset(posdiff);
        }
        /// <summary>
        /// Reads sub-command 25 for the lower value and 24 for the upper value, and returns the
        /// long starting at byte 1 unconverted. It returns 0 when the axis has no motorization and
        /// -1 when the read fails.
        /// </summary>
        public int ReadCalibrationValue(bool lowerLimit)
        {
            if (m_Motorization == MTBMotorization.None)
                return 0;

            object responseData;
            byte[] cmddata ={ (byte)m_CanID };
            if (((MTBCtrlCanPortDevice)m_Device).CanPort.SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress,
                (short)0x10, (short)0x18, 0x5F,
                (lowerLimit ? (short)25 : (short)24), cmddata, out responseData, 
                ((MTBCtrlCanPortDevice)m_Device).CanProcID) == false)
                return -1;

            return MTBTool.ConvertCan29Long((byte[])responseData, 1);
        }

        /// <summary>
        /// Subtracts offset from the origin, the position and both SW limits. The measurement
        /// position is recomputed as position minus origin, so it does not change. Int32.MaxValue
        /// and Int32.MinValue mark an absent limit, which is left untouched. Callers first pass
        /// raiseEvents = false to undo the old offset silently, then pass true to apply the new one
        /// with forced events. Example: user position 300 and origin 100 with old offset 200;
        /// undoing gives 500 and 300, then a new offset of 500 gives 0 and -200; the measurement
        /// position stays 200.
        /// </summary>
        protected void UpdateAllPositions(int offset, bool raiseEvents)
        {
            // get arguments from device for the first time
            if (m_HasSWLimitEvent == false && raiseEvents == false)
            {
                // ReadSWLimit converts with the offset still in effect, so the value read matches
                // the units the shift below expects.
                if (m_UpperSWLimit < Int32.MaxValue)
                    m_UpperSWLimit = ReadSWLimit(true);
                if (m_LowerSWLimit > Int32.MinValue)
                    m_LowerSWLimit = ReadSWLimit(false);

            }

            // measurement origin
            int newOrigin = m_MeasurementOrigin - offset;
            if (raiseEvents)
                OnMeasurementOriginChangedForced(newOrigin);
            m_MeasurementOrigin = newOrigin;

            // position
            int newPos = m_Position - offset;
            if (raiseEvents)
                OnPositionChangedForced(newPos);
            m_Position = newPos;

            // measurement position
            int newMeasPos = (int)(newPos - m_MeasurementOrigin);
            if (raiseEvents)
                OnMeasurementPositionChangedForced(newMeasPos);
            m_MeasurementPosition = newMeasPos;

            // upper softlimit
            if (m_UpperSWLimit < Int32.MaxValue)
            {
                newPos = m_UpperSWLimit - offset;
                if (raiseEvents)
                    OnSWLimitChangedForced(true, newPos);
                m_UpperSWLimit = newPos;
            }

            // lower softlimit
            if (m_LowerSWLimit > Int32.MinValue)
            {
                newPos = m_LowerSWLimit - offset;
                if (raiseEvents)
                    OnSWLimitChangedForced(false, newPos);
                m_LowerSWLimit = newPos;
            }
        }

        /// <summary>
        /// Thread-pool continuation of an asynchronous CalibrateCmd. It waits up to 60 s for the
        /// calibration event and carries on after a timeout. The saved device start position is
        /// converted with the new offset, so the axis returns to the same physical spot. The
        /// calibration flag is cleared only here, after the return move has been sent.
        /// </summary>
        public void CalibrationReturn(object calibrationData)
        {
            CalibrationData calData = (CalibrationData)calibrationData;
            m_CalibSyncEvent.WaitOne(60000, false);
            Unlock("MTBServer");
            if (SetPositionCmd(UseOffset(calData.StartPosition, MTBCtrlContinual.UseOffsetReturn.UserValue), MTBCmdSetModes.Async, -1) == false)
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
            Interlocked.Exchange(ref m_Calibrating, 0);
            OnCalibrationChanged(calData.CalMode);
            m_CalibrationMode = calData.CalMode;
        }

        /// <summary>
        /// For error code 31, the limit the axis is currently on is reported as reached. A HW limit
        /// takes precedence over a SW limit. Other codes are ignored here.
        /// </summary>
        private void HandlePositioningError(ushort error)
        {
            if (error == 31)
            {
                if (m_IsOnLimit != MTBLimits.None)
                    OnHWLimitReached(true, m_IsOnLimit);
                else if (m_IsOnSWLimit != MTBLimits.None)
                    OnSWLimitReached(true, m_IsOnSWLimit);
            }
        }

        /// <summary>
        /// creates optional trigger component of the axis
        /// </summary>
        /// <returns>true if the trigger component is available</returns>
        protected override bool CreateTrigger()
        {
            int status;
            bool hasTrigger = false;
            // If the status cannot be read, no trigger is created. Otherwise status bit 22 decides
            // whether one exists, and it is built with command numbers 0x5F and 0x30.
            if (m_BaseCan29AxisComponent.ReadStatus(out status))
            {
                hasTrigger = ((status >> 22 & 1) == 1);
                if (hasTrigger)
                    m_Trigger = (MTBContinualTrigger)(object)new MTBCan29AxisTrigger(this, (short)0x5F, (short)0x30);
            }
            return hasTrigger;
        }

        /// <summary>
        /// evaluate simulation device parameters from XML file
        /// </summary>
        /// <param name="node">XML node with device specific parameter</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");

            // Base parsing runs first because the simulation component is fed the AD range and
            // deviation values read there.
            base.InitFromXML(node, toCompare);

            // create position simulation after common axis properties are evaluated
            {
                try
                {
                    InitSimulationComponent(node,
                        m_Device.SimulationDevice,
                        CanID.ToString(),
                        ((int)m_Motorization).ToString(),
                        m_MinPositionADValue,
                        m_MaxPositionADValue,
                        m_TypADDeviation,
                        m_MaxADDeviation);
                }
                catch (Exception ex)
                {
                    // Any failure building the simulation is rethrown as a configuration-file
                    // error that names this axis.
                    MTBExceptionCode errcode = MTBExceptionCode.ErrConfigFile;
                    throw new MTBException(
                        MTBResource.Instance.GetResString("errConfigFile"),
                        errcode,
                        ex,
                        new object[] { "Can29StandAloneAxis \"" + Name + "\"" } );
                }
            }
        }

        /// <summary>
        /// evaluate device parameters from hardware
        /// </summary>
        /// <returns>true if all parameters are valid</returns>
        public override bool InitFromHardware()
        {
            // A base failure stops initialization before any axis-specific read.
            if (!base.InitFromHardware())
                return false;

            try
            {
                int status = 0;
                bool isResult = m_BaseCan29AxisComponent.ReadMonitoringStatus(out status);
                if (isResult)
                {
                    // Status 1 means monitoring: it is started here so that no status event is
                    // missed, and the status processed during StartMonitoring is reused. Otherwise
                    // the status is read directly.
                    if (status == 1)
                    {
                        // Start monitoring to guarantee that we get all status events
                        this.StartMonitoring("MainCtrl");
                        status = m_BaseCan29AxisComponent.Status;
                    }
                    else
                        isResult = m_BaseCan29AxisComponent.ReadStatus(out status);
                }
                if (isResult)
                    m_BaseCan29AxisComponent.ProcessStatus(status, false);

                // A communication failure is reported as a configuration change and initialization
                // returns false.
                if (!isResult)
                {
                    // evaluate the comm error as if it were a ConfigurationHasChanged
                    ConfigurationHasChanged = true;
                    TraceConfigChanged("Communication error", "", "");
                    return false;
                }

                m_ClosedLoopOnOff = ReadClosedLoop();
                m_Position = ReadPosition();
                // Calibration is not forced here. If monitoring was just started above, this call
                // returns early because StartMonitoring already ran a forced check.
                CheckCalibration(false);
            }
            catch (Exception ex)
            {
                ConfigurationHasChanged = true;
                throw new MTBException(
                        MTBResource.Instance.GetResString("errInitFromHW"),
                        MTBExceptionCode.ControlWareMissMatch,
                        ex);
            }

            return true;
        }

        /// <summary>
        /// Position Changed Event
        /// </summary>
        /// <param name="position">new position</param>
        public override void OnPositionChanged(int position)
        {
            // Unchanged positions raise nothing. The measurement position is updated and reported
            // before the position itself. For example, origin 100 and position 350 give
            // measurement position 250.
            if (position == m_Position)
                return;
            m_DeviceMeasurementPosition = position - m_MeasurementOrigin;
            base.OnMeasurementPositionChanged(m_DeviceMeasurementPosition);
            m_MeasurementPosition = m_DeviceMeasurementPosition;
            base.OnPositionChanged(position);
        }

        /// <summary>
        /// sets absolute axis position with execution mode
        /// </summary>
        /// <param name="userPosition">user defined position</param>
        /// <param name="mode">execution mode</param>
        /// <param name="timeout">synchronization time in msec or -1 for infinite wait</param>
        /// <returns>true if the command is running</returns>
        public override bool SetPositionCmd(int userPosition, MTBCmdSetModes mode, int timeout)
        {
            // The device value is computed from the unclamped user position. The user value is
            // then clamped to the AD range for the at-position test and the target. A position
            // within m_TypADDeviation of the current one returns false without sending anything.
            if (!base.SetPositionCmd(userPosition, mode, timeout))
                return false;

            int position = UseOffset(userPosition, MTBCtrlContinual.UseOffsetReturn.DeviceValue);

            // check limits
            if (userPosition > m_MaxPositionADValue)
                userPosition = m_MaxPositionADValue;
            else if (userPosition < m_MinPositionADValue)
                userPosition = m_MinPositionADValue;

            if (MTBTool.IsInRange(userPosition, m_Position, m_TypADDeviation))
                return false; // axis at position, nothing to do

            // we must lock from here until the movement has finished, so we enter a critical section
            lock (m_ThisLock)
            {
                m_TargetPosition = userPosition;
                OnTargetPositionChanged(userPosition);
                // The ID's timeout is the given timeout plus 100 ms, or m_SyncTimeout plus 100
                // when timeout is not positive; for example, -1 with m_SyncTimeout 5000 gives
                // 5100. OnCompleted is the timeout callback. The user target is stored as the tag
                // that error reports read back.
                short procID = ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestID(
                    ((timeout > 0) ? timeout : m_SyncTimeout) + 100, new ProcessIDTimeoutFunc(OnCompleted),
                    m_ID, userPosition);
                byte[] data = MTBTool.ConvertCan29Data((byte)m_CanID, GetPositionMoveMode(mode), position);
                // Sub-command 0x12 when locked and 0x02 otherwise. These are the same numbers
                // AnalyseMessage accepts as position-reached events. A failed send releases the ID
                // so that it cannot later time out into OnCompleted.
                if (((MTBCtrlCanPortDevice)m_Device).CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29,
                    (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress,
                    (short)0x10, 0x19, 0x5F,
                    (m_IsLocked ? (short)0x12 : (short)0x02),
                    procID, data) == false)
                {
                    ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID(procID);
                    return false;
                }
            }
            // method waits outside the locked area to increase parallel efficency
            return DoSynchronous(mode, timeout);
        }

        /// <summary>
        /// reads current axis position
        /// </summary>
        /// <returns>current axis position</returns>
        public override int ReadPosition()
        {
            // An axis without motorization returns the cached position. A failed read returns -1.
            // A successful read is converted to user units.
            int position = 0;

            // axis without motorization is not read from the device
            if (m_Motorization == MTBMotorization.None)
                return m_Position;

            object responseData;
            byte[] cmddata2 ={ (byte)m_CanID };
            if (((MTBCtrlCanPortDevice)m_Device).CanPort.SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress,
                (short)0x10, (short)0x18, 0x5F, (short)2, cmddata2, out responseData, ((MTBCtrlCanPortDevice)m_Device).CanProcID) == false)
                return -1;
            position = MTBTool.ConvertCan29Long((byte[])responseData, 1);
            position = UseOffset(position, MTBCtrlContinual.UseOffsetReturn.UserValue);
            return position;
        }

        /// <summary>
        /// starts continual movement with command mode and waits for termination
        /// </summary>
        /// <param name="speed">continual speed</param>
        /// <param name="withCompletion">if true wait for movement settled else return immediately</param>
        /// <returns>true if the command is running</returns>
        public bool MoveCmd(int speed, bool withCompletion)
        {
            // The target becomes the AD maximum for positive speed, the AD minimum for negative
            // speed and Int32.MinValue for zero. The move code is 8 while moving and 0 for speed
            // zero.
            if (!base.MoveCmd(speed))
                return false;

            m_TargetPosition = (speed > 0) ? m_MaxPositionADValue : ((speed < 0) ? m_MinPositionADValue : Int32.MinValue);
            m_Speed = speed;

            byte mcmd = 0;
            if (speed != 0)
                mcmd = 8;

            byte[] data = MTBTool.ConvertCan29Data((byte)m_CanID, mcmd, speed);
            // Class 0x19 is used with completion and 0x1B without. Sub-command 0x14 when locked
            // and 0x04 otherwise, matching the move-speed-reached events. The device's shared
            // process ID is used, so no OnCompleted timeout is armed.
            bool res = ((MTBCtrlCanPortDevice)m_Device).CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29,
                (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)0x10,
                (short)(withCompletion ? 0x19 : 0x1B), 0x5F,
                (m_IsLocked ? (short)0x14 : (short)0x04),
                ((MTBCtrlCanPortDevice)m_Device).CanProcID, data);
            if (res)
            {
                // Busy is added only for a nonzero speed. A zero-speed call does not clear it
                // here.
                if (speed != 0)
                    m_Device.UpdateComponentIsBusy(m_ID, m_IsBusy | BusyState.Busy);
            }
            return res;
        }

        /// <summary>
        /// starts continual movement
        /// </summary>
        /// <param name="speed">continual speed</param>
        /// <returns>true if the command is running</returns>
        public override bool MoveCmd(int speed)
        {
            return MoveCmd(speed, true);
        }

        /// <summary>
        /// starts DVI update movement
        /// </summary>
        /// <param name="speed">continual speed</param>
        /// <returns>true if the command is running</returns>
        public override bool MoveCmdRaw(int speed)
        {
            return MoveCmd(speed, false);
        }

        /// <summary>
        /// stop running movement
        /// </summary>
        /// <returns>true if the command is running</returns>
        public override bool StopCmd()
        {
            // Sent with class 0x1B, the class MoveCmd uses when no completion is wanted.
            byte[] data = MTBTool.ConvertCan29Data((byte)m_CanID, (byte)8);
            return SendMessage(0x1B, 0x5F, 0x05, data);
        }

        /// <summary>
        /// starts movement with continual speed
        /// </summary>
        /// <param name="speed">continual speed</param>
        /// <returns>true if the command is running</returns>
        public override bool SetContinualSpeedCmd(int speed)
        {
            byte[] data = MTBTool.ConvertCan29Data((byte)m_CanID, speed);
            return SendMessage(0x19, 0x5F, 0x21, data);
        }

        /// <summary>
        /// reads continual speed
        /// </summary>
        /// <returns>current continual speed</returns>
        public override int ReadContinualSpeed()
        {
            // A failed read returns the minimum continual speed instead of a device value.
            object data;
            byte[] dummy ={ (byte)m_CanID };
            if (SendReadMessage(0x18, 0x5F, 0x21, dummy, out data) == false)
                return m_MinContinualSpeedADValue;
            return MTBTool.ConvertCan29Long((byte[])data, 1);
        }

        /// <summary>
        /// sets continual acceleration
        /// </summary>
        /// <param name="accel">continual acceleration</param>
        /// <returns>true if the command is running</returns>
        public override bool SetContinualAccelerationCmd(int accel)
        {
            // Axes without continual acceleration refuse the command. The read below returns 0 for
            // them, and the minimum acceleration when a read fails.
            if (!m_HasContinualAcceleration)
                return false;
            byte[] data = MTBTool.ConvertCan29Data((byte)m_CanID, accel);
            return SendMessage(0x19, 0x5F, 0x22, data);
        }

        /// <summary>
        /// reads continual acceleration
        /// </summary>
        /// <returns>continual acceleration</returns>
        public override int ReadContinualAcceleration()
        {
            if (!m_HasContinualAcceleration)
                return 0;
            object data;
            byte[] dummy ={ (byte)m_CanID };
            if (SendReadMessage(0x18, 0x5F, 0x22, dummy, out data) == false)
                return m_MinContinualAccelerationADValue;
            return MTBTool.ConvertCan29Long((byte[])data, 1);
        }

        /// <summary>
        /// The old total offset is undone before m_PositionOffset changes, because the undo step
        /// must use the old value. The new total is then applied with forced events.
        /// </summary>
        protected void SetNewPositionOffset(int newOffset)
        {
            UpdateAllPositions(-(m_PositionOffset + m_CorrectionOffset), false);
            m_PositionOffset = newOffset;
            UpdateAllPositions(m_PositionOffset + m_CorrectionOffset, true);
        }
        /// <summary>
        /// oldOffset lets the caller name the correction offset that is actually applied when
        /// m_CorrectionOffset no longer holds it. With null, the stored value is used.
        /// </summary>
        public void SetNewCorrectionOffset(int newOffset, int? oldOffset)
        {
            UpdateAllPositions(-(m_PositionOffset + (oldOffset ?? m_CorrectionOffset)), false);
            m_CorrectionOffset = newOffset;
            UpdateAllPositions(m_PositionOffset + m_CorrectionOffset, true);
        }
        protected override bool CalibrateCmd(MTBCalibrationModes calMode, MTBCmdSetModes cmdMode, int timeout)
        {
            bool res = true;

            try
            {
                // Returns false immediately when another calibration holds the flag. Every later
                // exit path resets it to 0.
                if (Interlocked.Exchange(ref m_Calibrating, 1) == 1)
                    return false; // calibration already running

                // with HW-limitswitches
                if (calMode == MTBCalibrationModes.LowerLimit || calMode == MTBCalibrationModes.UpperLimit)
                {
                    short callData;
                    // The limit-switch sub-command depends on the direction sign. With
                    // m_InvertDirectionSimulated = 1, LowerLimit sends 0x19 and UpperLimit sends
                    // 0x18. With -1, the choices are swapped.
                    if (calMode == MTBCalibrationModes.LowerLimit)
                        callData = (short)((m_InvertDirectionSimulated > 0) ? 0x19 : 0x18);
                    else
                        callData = (short)((m_InvertDirectionSimulated < 0) ? 0x19 : 0x18);

                    byte[] data ={ (byte)m_CanID };
                    // Set Calibration Values at Limit Switch Positions
                    m_SettledEvent.Reset();
                    m_CalibSyncEvent.Reset();
                    // The start is kept as a device value, which does not move when the offset
                    // changes. Converting it back after calibration yields the user coordinate of
                    // the same physical spot.
                    int startPosition = UseOffset(m_Position, MTBCtrlContinual.UseOffsetReturn.DeviceValue);
                    m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
                    Lock("MTBServer");
                    res = ((MTBCtrlCanPortDevice)m_Device).CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29,
                        (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)0x10, 0x19,
                        (short)0x5F, callData, ((MTBCtrlCanPortDevice)m_Device).CanProcID, data);

                    if (!res)
                    {
                        Unlock("MTBServer");
                        Interlocked.Exchange(ref m_Calibrating, 0);
                        return false;
                    }

                    m_TargetPosition = m_Position;
                    // Bit 0 of the command mode selects a synchronous wait on this thread.
                    // Otherwise CalibrationReturn finishes the job on the thread pool, and
                    // m_Calibrating stays 1 until it does.
                    if ((byte)((byte)cmdMode & 1) == 1)
                    {
                        // synchronous -> wait here
                        res = DoSynchronous(cmdMode, timeout);
                        Unlock("MTBServer");
                        if (!res)
                        {
                            Interlocked.Exchange(ref m_Calibrating, 0);
                            return false;
                        }
                        // move axis to old  position (with calibrated offset)
                        res = SetPositionCmd(UseOffset(startPosition, MTBCtrlContinual.UseOffsetReturn.UserValue), cmdMode, timeout);
                        if (!res)
                            m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                        Interlocked.Exchange(ref m_Calibrating, 0);

                        OnCalibrationChanged(calMode);
                        m_CalibrationMode = calMode;
                    }
                    else
                    {
                        // asynchronous -> wait in another thread
                        ThreadPool.QueueUserWorkItem(new WaitCallback(this.CalibrationReturn), new CalibrationData(startPosition, calMode));
                    }
                }
                // set to null
                else if (calMode == MTBCalibrationModes.MTB_CAL_USER_REF)
                {
                    // Only the position offset is replaced, and the correction offset stays
                    // applied. Example with correction 0: offset 200 and user position 300 give
                    // device position 500, which becomes the offset, so the current position reads
                    // 0.
                    UpdateAllPositions(-m_PositionOffset, false);
                    m_PositionOffset = m_Position;
                    UpdateAllPositions(m_PositionOffset, true);
                    Interlocked.Exchange(ref m_Calibrating, 0);
                    OnCalibrationChanged(MTBCalibrationModes.MTB_CAL_USER_REF);
                    m_CalibrationMode = MTBCalibrationModes.MTB_CAL_USER_REF;
                }
            }
            catch (Exception ex)
            {
                log.Error("CalibrateCmd", ex);
                // On any exception the server lock, the busy state and the calibration flag are
                // released so that the axis is not left blocked.
                if (IsLockedForClient("MTBServer"))
                    Unlock("MTBServer");
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                Interlocked.Exchange(ref m_Calibrating, 0);
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Immutable state handed to CalibrationReturn through the thread pool: the device start
        /// position and the requested mode.
        /// </summary>
        private class CalibrationData
        {
            private int m_startPosition;
            private MTBCalibrationModes m_calMode;

            public CalibrationData(int startPosition, MTBCalibrationModes calMode)
            {
                m_startPosition = startPosition;
                m_calMode = calMode;
            }

            public int StartPosition
            {
                get { return m_startPosition; }
            }

            public MTBCalibrationModes CalMode
            {
                get { return m_calMode; }
            }
        }

        protected override bool SetSWLimitCmd(bool upper, int limit)
        {
            // The limit is converted to a device value and clamped to the AD range before sending.
            // Sub-command 0x08 is used for the upper limit and 0x09 for the lower one.
            limit = UseOffset(limit, MTBCtrlContinual.UseOffsetReturn.DeviceValue);
            byte[] data = MTBTool.ConvertCan29Data((byte)m_CanID, limit);
            bool res = ((MTBCtrlCanPortDevice)m_Device).CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, 
                (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)0x10, 0x19, (short)0x5F,
                (upper ? (short)0x08 : (short)0x09),
                ((MTBCtrlCanPortDevice)m_Device).CanProcID, data);
            // The enabled event and flag are set after the send, without checking its result.
            base.OnSWLimitEnabled(upper, true);
            if (upper)
            {
                m_IsUpperSWLimitEnabled = true;
            }
            else
            {
                m_IsLowerSWLimitEnabled = true;
            }
            return res;
        }

        protected override int ReadSWLimit(bool upper)
        {
            object data;
            byte[] dummy ={ (byte)m_CanID };
            // A failed read returns m_MinPositionADValue unconverted. A successful read is
            // converted to user units.
            if (((MTBCtrlCanPortDevice)m_Device).CanPort.SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress,
                (short)0x10, (short)0x18, 0x5F,
                (upper ? (short)8 : (short)9), dummy, out data, ((MTBCtrlCanPortDevice)m_Device).CanProcID) == false)
                return m_MinPositionADValue;

            int position = MTBTool.ConvertCan29Long((byte[])data, 1);
            position = UseOffset(position, MTBCtrlContinual.UseOffsetReturn.UserValue);
            return position;
        }

        protected override bool EnableSWLimitCmd(bool upper, bool enable)
        {
            int limit;
            // Disabling writes the AD extreme converted to user units, which SetSWLimitCmd turns
            // back into that extreme. For example, max 10000 with total offset 200 gives 9800,
            // which is sent as 10000. The disabling flag is set before sending, so the echo event
            // is swallowed.
            if (enable)
                limit = ((upper) ? m_UpperSWLimit : m_LowerSWLimit);
            else
            {
                limit = UseOffset(((upper) ? m_MaxPositionADValue : m_MinPositionADValue), MTBCtrlContinual.UseOffsetReturn.UserValue);
                if (upper)
                    m_SWLimitDisabling = MTBLimits.Upper;
                else
                    m_SWLimitDisabling = MTBLimits.Lower;
            }
            if (SetSWLimitCmd(upper, limit) == false)
                return false;
            // SetSWLimitCmd has already reported the limit as enabled. This second report and the
            // flag store the requested state.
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

        protected override bool SetMeasurementPositionCmd(int position)
        {
            // Uses the cached position while monitoring and a device read otherwise. No message is
            // sent; only the local origin moves. For example, position 500 and requested
            // measurement position 100 give origin 400.
            int hist_position;

            if (IsMonitoring == false)
                hist_position = ReadPosition();
            else
                hist_position = m_Position;

            m_DeviceMeasurementOrigin = hist_position - position;
            m_DeviceMeasurementPosition = position;
            base.OnMeasurementOriginChanged(m_DeviceMeasurementOrigin);
            m_MeasurementOrigin = m_DeviceMeasurementOrigin;
            base.OnMeasurementPositionChanged(m_DeviceMeasurementPosition);
            m_MeasurementPosition = m_DeviceMeasurementPosition;
            return true;
        }

        protected override int ReadMeasurementPosition()
        {
            // While monitoring, OnPositionChanged keeps the cached value current, so no device
            // read is needed.
            if (IsMonitoring == false)
            {
                int position = ReadPosition();
                m_DeviceMeasurementPosition = position - m_DeviceMeasurementOrigin;
            }
            return m_DeviceMeasurementPosition;
        }

        protected override bool SetMeasurementOriginCmd(int origin)
        {
            int hist_position;

            // The same as SetMeasurementPositionCmd, but with the origin given. For example,
            // position 500 and origin 100 give measurement position 400.
            if (IsMonitoring == false)
                hist_position = ReadPosition();
            else
                hist_position = m_Position;
            int newMeasPos = hist_position - origin;
            m_DeviceMeasurementOrigin = origin;
            m_DeviceMeasurementPosition = newMeasPos;
            base.OnMeasurementOriginChanged(m_DeviceMeasurementOrigin);
            m_MeasurementOrigin = m_DeviceMeasurementOrigin;
            base.OnMeasurementPositionChanged(m_DeviceMeasurementPosition);
            m_MeasurementPosition = m_DeviceMeasurementPosition;
            return true;
        }

        protected override int ReadMeasurementOrigin()
        {
            return m_DeviceMeasurementOrigin;
        }

        protected override MTBOnOff ReadClosedLoop()
        {
            object data;
            byte[] dummy = { (byte)m_CanID };
            // Sub-command 0xA0. A nonzero byte 1 means On, and a failed read reports Off.
            if (SendReadMessage(0x18, 0x5F, 0xA0,
                dummy, out data) == false)
                return MTBOnOff.Off;

            if (((byte[])data)[1] > 0)
                return MTBOnOff.On;
            
            return MTBOnOff.Off;
        }

        /// <summary>
        /// Converting to a device value adds the total offset, then clamps the result to the AD
        /// range. Converting to a user value clamps the input first, then subtracts the offset, so
        /// user values can fall outside the AD range. Example with range 0 to 10000 and total
        /// offset 300: user 9900 becomes device 10000, device 10000 becomes user 9700, and device
        /// -50 becomes user -300.
        /// </summary>
        public override int UseOffset(int originalValue, MTBCtrlContinual.UseOffsetReturn returnType)
        {
            int resultPosition = originalValue;
            switch (returnType)
            {
                case MTBCtrlContinual.UseOffsetReturn.DeviceValue:
                    resultPosition = originalValue + (m_PositionOffset + m_CorrectionOffset);
                    if (resultPosition > m_MaxPositionADValue)
                        resultPosition = m_MaxPositionADValue;
                    else if (resultPosition < m_MinPositionADValue)
                        resultPosition = m_MinPositionADValue;                        
                    break;

                case MTBCtrlContinual.UseOffsetReturn.UserValue:
                    if (originalValue > m_MaxPositionADValue)
                        originalValue = m_MaxPositionADValue;
                    else if (originalValue < m_MinPositionADValue)
                        originalValue = m_MinPositionADValue;
                    resultPosition = originalValue - (m_PositionOffset + m_CorrectionOffset);
                    break;
            }

            return resultPosition;
        }

        protected override MTBOnOff ReadHandwheelOnOff()
        {
            //                                      1-Bit ON/OFF, 2-Bit Mode ON/OFF
            object data;
            byte[] dummy ={ (byte)m_CanID };
            // A failed read reports Off and leaves the stored raw byte unchanged.
            if (SendReadMessage(0x18, 0x5F, 0x52, dummy, out data) == false)
                return MTBOnOff.Off;

            m_HandwheelOnOffOriginal = ((byte[])data)[1];
            if ((m_HandwheelOnOffOriginal & 1) > 0)
                return MTBOnOff.On;

            return MTBOnOff.Off;
        }

        protected override bool SetHandwheelOnOffCmd(MTBOnOff onOff)
        {
            // Only bit 0 is replaced. For example, a stored 0x03 switched Off is sent as 0x02.
            if (m_HandwheelOnOffOriginal == 0x00)
                ReadHandwheelOnOff();
            // Change only the 1-Bit On/Off, keep the 2-Bit Mode ON/OFF
            byte modulOnOff = (byte)((byte)(m_HandwheelOnOffOriginal & 0xFE | (onOff == MTBOnOff.On ? (int)1 : (int)0)));
            byte[] data = MTBTool.ConvertCan29Data((byte)m_CanID, modulOnOff);
            bool result = SendMessage(0x19, 0x5F, 0x52, ((MTBCtrlCanPortDevice)m_Device).CanProcID, data);
            // The event and the cached state are updated whatever the send returned.
            base.OnHandwheelOnOffChanged(onOff);
            m_HandwheelOnOff = onOff;
            return result;
        }

        public override bool StartMonitoring(string clientID)
        {
            // The state is captured before the base call changes it. The device-side start and the
            // initial reads happen only when monitoring was not yet active.
            bool isMonitoring = IsMonitoring;

            if (!base.StartMonitoring(clientID))
                return false;

            if (!isMonitoring)
            {
                if (!m_BaseCan29AxisComponent.StartMonitoring(clientID))
                    return false;

                // initialize positions
                m_UpperSWLimit = ReadSWLimit(true);
                m_LowerSWLimit = ReadSWLimit(false);
                m_MeasurementOrigin = ReadMeasurementOrigin();
                m_MeasurementPosition = ReadMeasurementPosition();
                m_ContinualSpeed = ReadContinualSpeed();
                m_ContinualAcceleration = ReadContinualAcceleration();
                int status;
                if (!m_BaseCan29AxisComponent.ReadStatus(out status))
                    return false;
                // This status pass runs with true, while the other status passes in this class use
                // false. Calibration is forced because IsMonitoring is now true and would
                // otherwise skip the check.
                m_BaseCan29AxisComponent.ProcessStatus(status, true);
                m_Position = ReadPosition();
                CheckCalibration(true);
            }

            // The trigger is told to monitor on every successful call, not only the first.
            if (m_Trigger != null)
                ((MTBBaseTrigger)m_Trigger).StartMonitoring();

            return true;
        }

        public override bool StopMonitoring(string clientID)
        {
            // The base state is stopped first. The component is stopped only if the base call
            // succeeded.
            if (!base.StopMonitoring(clientID))
                return false;
            if (!m_BaseCan29AxisComponent.StopMonitoring(clientID))
                return false;
            return true;
        }

        public override bool Lock(string clientID)
        {
            // Locking is handled entirely by the component. CalibrateCmd uses it with the client
            // name "MTBServer".
            return m_BaseCan29AxisComponent.Lock(clientID);
        }

        public override bool Unlock(string clientID)
        {
            return m_BaseCan29AxisComponent.Unlock(clientID);
        }

        /// <summary>
        /// Dispose resource
        /// </summary>
        /// <param name="disposing">true if released by Dispose() method, otherwise released by finalizer</param>
        protected override void Dispose(bool disposing)
        {
            // Errors while closing the events are ignored, so base disposal always runs.
            try
            {
                if (log.IsDebugEnabled)
                    log.Debug("Dispose");
                m_LoadWorkEvent.Close();
                m_CalibSyncEvent.Close();
            }
            catch { }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
