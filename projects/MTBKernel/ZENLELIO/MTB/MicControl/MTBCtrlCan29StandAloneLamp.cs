namespace ZENLELIO.MTB.MicControl
{
    using System;
    using System.Xml;
    using System.Reflection;
    using System.Threading;
    using System.Collections;

    using BelbeNia;

    using log4net;

    using ZENLELIO.MTB.Api;

    // Note: This driver uses the simulation component from the BaseCan29Lamp
    // driver. The drivers been merged and should inherit from MTBCtrlCan29Lamp.
    // The merge is not done at the moment in order to minimize the number of
    // changes needed for particular merge point.

    /// <summary>
    /// MTB control driver for MicroShutter with the naming of the variables
    /// is somewhat unfortunate, because this was the
    /// first standalone microcontroller with Can 2.0B interface and many
    /// variables where named Servo.
    /// </summary>
    public class MTBCtrlCan29StandAloneLamp : MTBCtrlCan29Lamp
    {
        #region private constants
        // Logger
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion
        #region protected variables
        /// <summary>
        /// Component that decodes status, waits for the motor-moving flag to clear, and owns
        /// monitoring and locking; Lock, Unlock and monitoring all go through it.
        /// </summary>
        protected MTBCtrlCan29StandAloneServoComponent m_BaseCan29StandAloneComponent;
        #endregion
        #region constructors
        public MTBCtrlCan29StandAloneLamp(MTBCtrlDevice device)
            : base(device)
        {
            // Bound to the StatusRqInfo command number, the same number AnalyseMessage filters on
            // and every send and read below uses.
            this.m_BaseCan29StandAloneComponent = new MTBCtrlCan29StandAloneServoComponent(this, (short)MTBCan29ServoCommands.StatusRqInfo);
        }
        #endregion
        #region private methods
        /// <summary>
        /// Wraps the OnCompleted method so it can be called via ThreadPool.
        /// </summary>
        /// <param name="dummy">Ignored dummy argument.</param>
        private void OnCompleted(object dummy)
        {
            OnCompleted();
        }

        /// Move completed.
        private void OnCompleted()
        {
            // Fast exit if we already have been forwarded again
            if (((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestedForClient(m_ID))
            {
                return; // Yes, and don't touch the busy flag,since this has been changed by the new client!!!
            }
            // Waits up to 500 ms for the status that clears the motor-moving flag. A timeout is
            // only logged, and settled is still reported.
            if (!m_BaseCan29StandAloneComponent.StatusMotorMovingClearedEvent.WaitOne(500))
            {
                log.WarnFormat("Timeout on waiting for cleared motor move status for {0}", this.ID);
            }
            // Settled position, idle busy state and the settled event are set in this order, so a
            // waiter released by m_SettledEvent already sees both.
            UpdateSettled(this.Position);
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
            m_SettledEvent.Set();
        }

        /// <summary>
        /// Processes a status word.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="alsoSettled">if set to <c>true</c> settled is also updated.</param>
        /// <remarks>excludes additional method to be used by inherited class</remarks>
        protected virtual void ProcessStatus(ushort status, bool alsoSettled)
        {
            this.m_BaseCan29StandAloneComponent.ProcessStatus(status, alsoSettled);
        }
        #endregion
        #region protected methods
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr,
            short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            byte[] data = null;
            if (message != System.DBNull.Value)
            {
                data = (byte[])message;
            }
            // A DBNull or empty payload has no CAN ID byte, so it is dropped before data[0] is
            // read.
            if (data == null || data.Length == 0)
            {
                return;
            }

            // Check that we have received the expected message
            if (data[0] != m_CanID || msgType != CZCom_MessageType.CZCom_MessageType_CAN29 ||
                sourceAddr != (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress ||
                cmdNr != (short)MTBCan29ServoCommands.StatusRqInfo)
            {
                return;
            }
            // Class messages are pushed by the node: a status word or a position, each a ushort
            // starting at byte 1. ClassRQ answers a position request from SetPositionCmd, in its
            // plain or locked form.
            switch (cmdClass)
            {
                case (short)MTBCan29ServoCommands.Class:
                    switch (cmdSubNr)
                    {
                        case (short)MTBCan29ServoCommands.SubSTATUS:
                            ushort status = data.ConvertCan29UShort(1);
                            ProcessStatus(status, true);
                            break;
                        case (short)MTBCan29ServoCommands.SubPOS:
                            UpdatePosition((int)data.ConvertCan29UShort(1));
                            break;
                    }
                    break;
                // The process ID is released even when an error is reported, and before
                // OnCompleted is queued, so RequestedForClient there finds only a newer request
                // from this client. OnCompleted runs on the thread pool because it can block for
                // up to 500 ms.
                case (short)MTBCan29ServoCommands.ClassRQ:
                    if (cmdSubNr == (short)MTBCan29ServoCommands.SubPOS ||
                        cmdSubNr == (short)MTBCan29ServoCommands.SubLRQ + (short)MTBCan29ServoCommands.SubPOS)
                    {
                        // Byte 4, when present, is an error code from the node. It is reported
                        // together with the tag stored when the process ID was requested.
                        if (data.Length >= 5)
                        {
                            if (data[4] != 0)
                            {
                                m_BaseCan29StandAloneComponent.OnCan29Error(data[4], ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.GetTag(PID));
                            }
                        }
                        ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID(PID);
                        // Notify status MotorMoving change to false! Just for settled!
                        ThreadPool.QueueUserWorkItem(new WaitCallback(OnCompleted));
                    }
                    break;
            }
            // The trigger sees every message that passed the filter, including those already
            // handled above.
            if (m_Trigger != null)
            {
                ((MTBCan29ServoLampTrigger)m_Trigger).AnalyseMessage(msgType,
                    destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
            }
        }
        #endregion
        #region public methods
        #region public XmlConfigElementControl implementation

        /// <summary>
        /// We intercept this here because we have to initialize some simulation values from
        /// the controlware.
        /// </summary>
        /// <param name="node"></param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML");
            }
            // Must run first, because the values handed to the simulation component come from the
            // configuration the base reads.
            base.InitFromXML(node, toCompare);
            // Values are narrowed to short. Min position and typical deviation are clamped to
            // 0..32767, and the two max values only from above. For example, a max position of
            // 40000 becomes 32767 and a min of -5 becomes 0.
            try
            {
                // 23.09.13 MTBSIM
                // Because we initialize the component before this gets inited, the parameters
                // here have to be final.
                this.InitSimulationComponent(node, new Object[] {
                    m_Device.SimulationDevice, 
                    this.CanID.ToString(),
                    ((int)m_Motorization).ToString(),
                    (short) ((m_MinPositionADValue < 0) ? 0 : (( m_MinPositionADValue > short.MaxValue ) ? short.MaxValue : m_MinPositionADValue)), // minpos
                    (short) (( m_MaxPositionADValue > short.MaxValue ) ? short.MaxValue : m_MaxPositionADValue), // maxpos
                    (short) (( m_TypADDeviation < 0 ) ? 0 : ((m_TypADDeviation > short.MaxValue) ? short.MaxValue : m_TypADDeviation)), // TypeAD
                    (short) ((m_MaxADDeviation > short.MaxValue) ? short.MaxValue : m_MaxADDeviation), // MaxAD
                });
            }
            catch (Exception ex)
            {
                // Any failure is reported as a configuration-file error that names this component.
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, "Can29StandAloneLamp \"" + Name + '\"');
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// Performs initialization from the hardware.
        /// </summary>
        /// <returns>true, on successful; false, otherwise</returns>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
            {
                return false;
            }
            UInt16 status = 0;
            int monitorStat = 0;
            try
            {
                Object responseObject;
                // The node's maximum position is read first; when it differs from the configured
                // one, the hardware value is adopted.
                bool ok = ((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)(CZCan29Addr.CANADDR_MSC), (short)CZCan29Addr.CANADDR_MC_PD, (short)MTBCan29ServoCommands.StatusRqInfo,
                        (short)MTBCan29ServoCommands.SubMAX_POS, new byte[1] { (byte)m_CanID }, out responseObject, ((MTBCtrlCanPortDevice)m_Device).CanProcID);
                if (ok)
                {
                    int maxPos = ((byte[])responseObject).ConvertCan29UShort(1);
                    // Every position scale is rescaled to the new AD maximum so converted
                    // positions match the hardware range.
                    if (maxPos != m_MaxPositionADValue)
                    {
                        TraceConfigChanged("MaxPosition", maxPos.ToString(), m_MaxPositionADValue.ToString());
                        m_MaxPositionADValue = maxPos;
                        foreach (DictionaryEntry entry in (SortedList)m_PositionScales)
                        {
                            ((MTBScale)entry.Value).ChangeMaxADValue(maxPos);
                        }
                    }
                    ok = m_BaseCan29StandAloneComponent.ReadMonitoringStatus(out monitorStat);
                }
                if (ok)
                {
                    // With monitoring status 1, monitoring is started here. StartMonitoring reads
                    // and processes the status itself, so the component's Status is reused instead
                    // of a second read.
                    if (monitorStat == 1)
                    {
                        this.StartMonitoring("MainCtrl");
                        status = m_BaseCan29StandAloneComponent.Status;
                    }
                    else
                    {
                        ok = m_BaseCan29StandAloneComponent.ReadStatus(out status);
                    }
                }
                if (ok)
                {
                    // Motorization is bits 1-2 of the status word: status 0x0006 gives 3, 0x0002
                    // gives 1. Hardware with less motorization than configured fails init and
                    // flags a configuration change.
                    int motorization = (status >> 1) & 0x3;
                    if (motorization < (int)m_Motorization)
                    {
                        ConfigurationHasChanged = true;
                        TraceConfigChanged("Motorization", motorization.ToString(), m_Motorization.ToString());
                        return false;
                    }
                    // alsoSettled is false, so init updates status only, not the settled position.
                    ProcessStatus(status, false);
                }
                else
                {
                    // Reached when any of the three reads (max position, monitoring status,
                    // status) fails.
                    ConfigurationHasChanged = true;
                    TraceConfigChanged("Communication error", "", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions also flag a configuration change before being rethrown as a
                // control-ware mismatch.
                ConfigurationHasChanged = true;
                throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.ControlWareMissMatch, ex);
            }
            return true;
        }
        #endregion

        #region IMTBMotor Members
        /// <summary>
        /// Positioning command. Is called from SetPosition or can be used to move to the
        /// final position on ongoing scan.
        /// </summary>
        /// <param name="position">Position to be set.</param>
        /// <param name="mode">Mode of set position.</param>
        /// <param name="timeout">Timeout</param>
        /// <returns>true, when move is completed or at least have been started; false, otherwise</returns>
        public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            if (!base.SetPositionCmd(position, mode, timeout))
            {
                return false;
            }

            // Check limits
            if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
            {
                return false;
            }

            // Remember target position
            m_TargetPosition = position;
            // The process ID lives for the timeout, or m_SyncTimeout when timeout is 0 or less,
            // plus 100 ms; for example, 2000 gives 2100 ms. OnCompleted is its timeout callback,
            // so settled is reported even without a reply.
            OnTargetPositionChanged(position);
            // Enable process Id release Timer
            short processId = ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestID(((timeout > 0) ? timeout : m_SyncTimeout) + 100,
                new ProcessIDTimeoutFunc(OnCompleted), m_ID, position);

            // Reset before sending, so only a status that arrives after this move can end
            // OnCompleted's wait.
            m_BaseCan29StandAloneComponent.StatusMotorMovingClearedEvent.Reset();
            // Send SET_POSITION to servo with CID and position value
            bool ok = ((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29,
                (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)CZCan29Addr.CANADDR_MSC, (short)MTBCan29ServoCommands.MoveRqCmd,
                (short)MTBCan29ServoCommands.StatusRqInfo, (short)(m_IsLocked ? (int)MTBCan29ServoCommands.SubLRQ + (int)MTBCan29ServoCommands.SubPOS : (int)MTBCan29ServoCommands.SubPOS),
                processId, MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID, (ushort)position }));

            // The locked sub-command is used while locked. The position goes out as CAN ID byte
            // plus ushort, already within the AD limits checked above. On a failed send the
            // process ID is released at once instead of staying reserved.
            if (!ok)
            {
                ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID(processId);
                return false;
            }

            // A false here still means the move command was sent.
            if (!DoSynchronous(mode, timeout))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the position. Normally used if the component is not motorized, since in
        /// this case the position can not be asynchronously changed.
        /// </summary>
        /// <returns>position read, or position at which component is currently set to; -1, when error occured</returns>
        public override int ReadPosition()
        {
            // Without a motor the position cannot change on its own, so the cached value is
            // returned with no bus traffic.
            if (m_Motorization == MTBMotorization.None)
            {
                return m_Position;
            }

            Object response;
            if (((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress,
                (short)CZCan29Addr.CANADDR_MSC, (short)CZCan29Addr.CANADDR_MC_PD, (short)MTBCan29ServoCommands.StatusRqInfo,
                (short)MTBCan29ServoCommands.SubPOS, new byte[1] { (byte)m_CanID }, out response, ((MTBCtrlCanPortDevice)m_Device).CanProcID))
            {
                int position = ((byte[])response).ConvertCan29UShort(1);
                return position;
            }
            return -1;      // Don't overwrite position in MTBCtrlCan29SvoLamp in case of comm error
        }
        #endregion

        #region IMTBContinual Members

        /// <summary>
        /// Starts monitoring. Used to initialize status and position values and start events.
        /// </summary>
        /// <param name="clientID">Unique clientID.</param>
        /// <returns>true, if monitoring could be started; false, otherwise</returns>
        /// <remarks>clientID will not be stored!</remarks>
        public override bool StartMonitoring(String clientID)
        {
            if (!base.StartMonitoring(clientID))
            {
                return false;
            }

            // Position and status are read only after the component is monitoring, and the trigger
            // is started last.
            if (!m_BaseCan29StandAloneComponent.StartMonitoring(clientID))
            {
                return false;
            }

            // Get status
            UpdatePosition(base.ReadPosition());
            UInt16 status;
            if (!m_BaseCan29StandAloneComponent.ReadStatus(out status))
            {
                return false;
            }
            // Unlike at init, settled is updated here too.
            ProcessStatus(status, true);

            if (m_Trigger != null)
            {
                ((MTBCan29ServoLampTrigger)m_Trigger).StartMonitoring();
            }

            return true;
        }

        /// <summary>
        /// Stops monitoring.
        /// </summary>
        /// <param name="clientID">The client ID.</param>
        /// <returns>
        /// 	<c>true</c> if [is stop monitoring] [the specified client ID]; otherwise, <c>false</c>.
        /// </returns>
        public override bool StopMonitoring(String clientID)
        {
            if (!base.StopMonitoring(clientID))
            {
                return false;
            }

            if (!m_BaseCan29StandAloneComponent.StopMonitoring(clientID))
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Lock/Unlock
        /// <summary>
        /// Locks the specified client ID.
        /// </summary>
        /// <param name="clientID">The client ID.</param>
        public override Boolean Lock(String clientID)
        {
            // Only the component handles locking; the base Lock is not called.
            return m_BaseCan29StandAloneComponent.Lock(clientID);
        }

        /// <summary>
        /// Unlock specified client ID.
        /// </summary>
        /// <param name="clientID">The client ID.</param>
        public override Boolean Unlock(String clientID)
        {
            return m_BaseCan29StandAloneComponent.Unlock(clientID);
        }
        #endregion
        #endregion

        #region protected overrides
        /// <summary>
        /// Creates the trigger sub-component if the hardware supports it.
        /// </summary>
        /// <returns></returns>
        protected override bool CreateTrigger()
        {
            UInt16 status;
            bool ret = false;
            if (m_BaseCan29StandAloneComponent.ReadStatus(out status))
            {
                // A set bit 12 (0x1000) in the status word creates the trigger. If the status
                // cannot be read, no trigger is created and false is returned.
                ret = ((status & 0x1000) == 0x1000);
                if (ret)
                {
                    m_Trigger = new MTBCan29ServoLampTrigger(this, (short)MTBCan29ServoCommands.StatusRqInfo);
                }
            }
            return ret;
        }
        #endregion
    }
}
