#region Using

using System;
using System.Collections;
using ZENLELIO.MTB.Api;

#endregion

namespace ZENLELIO.MTB.MicControl
{
    #region MTBCtrlAutoFocus

    /// <summary>
    /// Class for controlling the MTB autofocus component.
    /// </summary>
    public class MTBCtrlAutoFocus : MTBCtrlComponent, IMTBAutoFocus
    {
        #region Constructor

        /// <summary>
        /// All four action commands are registered as SyncInSim. The mode map comes from the base
        /// class, and the keys are the command names in upper case.
        /// </summary>
        public MTBCtrlAutoFocus(MTBCtrlDevice device)
            : base(device)
        {
            //Initialize AvailableCmdSetModes
            m_AvailableCmdSetModes["FOCUSNOW"] = MTBCmdSetModes.SyncInSim;
            m_AvailableCmdSetModes["SETFOCUSPOSITIONOFFSETFORCURRENTPOSITION"] = MTBCmdSetModes.SyncInSim;
            m_AvailableCmdSetModes["SETFOCUSPOSITIONOFFSET"] = MTBCmdSetModes.SyncInSim;
            m_AvailableCmdSetModes["STOP"] = MTBCmdSetModes.SyncInSim;

            // 255 marks "not read yet": while monitoring, the SignalQuality getter asks the hardware
            // only while the field still holds 255, then returns the cached value. A real reading
            // must therefore stay below 255, or every access will read the hardware again.
            m_SignalQuality = 255;  //Initialize with a value above the allowed range.
        }

        #endregion

        #region Change notification handling of the MTB

        public void OnMTBPeriodicallyOnOffChanged(MTBOnOff onOff, MTBAutoFocusResultType reason)
        {
            if (MTBPeriodicallyOnOffChangedEvent != null)
            {
                // Each subscriber is fired on its own through GetInvocationList. One client that
                // throws is dropped without keeping the remaining clients from being notified.
                foreach (MTBAutoFocusPeriodicallyOnOffChangedHandler client in MTBPeriodicallyOnOffChangedEvent.GetInvocationList())
                {
                    try
                    {
                        // Unlike the other notifiers, this one has no equality check, so every
                        // call notifies all subscribers.
                        AsyncHelper.FireAndForget(m_UniqueName, client, onOff, reason);
                    }
                    catch (Exception exc)
                    {
                        // Removing the client here does not disturb the loop, because the loop
                        // walks the array returned by GetInvocationList, not the live event. The
                        // failing client gets no further notifications.
                        MTBPeriodicallyOnOffChangedEvent -= client;
                        AsyncHelper.TraceEventException(exc, MTBPeriodicallyOnOffChangedEvent);
                    }
                }
            }
        }

        public void OnMTBPeriodChanged(uint period)
        {
            // This compares against the cached m_Period before the caller updates it. Callers must
            // call this method first and assign the field afterwards, otherwise the value always
            // looks unchanged and no client is notified.
            if (period == m_Period) return;

            if (MTBPeriodChangedEvent != null)
            {
                foreach (MTBAutoFocusPeriodChangedHandler client in MTBPeriodChangedEvent.GetInvocationList())
                {
                    try
                    {
                        // The period arrives in units of 0.1 s and clients receive seconds, for
                        // example 25 becomes 2.5.
                        AsyncHelper.FireAndForget(m_UniqueName, client, ((double)period) / 10.0);
                    }
                    catch (Exception exc)
                    {
                        MTBPeriodChangedEvent -= client;
                        AsyncHelper.TraceEventException(exc, MTBPeriodChangedEvent);
                    }
                }
            }
        }

        public void OnMTBAutoFocusCycleFinished(MTBAutoFocusResultType result, byte signalQuality, int focusPosition, int additonalFocusPosition, MTBExceptionCode errorCode)
        {
            // The focus position can only be scaled through the focus axis, which
            // FinishInitialization resolves. Until then a finished cycle is not reported at all.
            if (m_Focus == null) return;

            // The raw focus position is converted once into all scales of the focus axis and
            // shared by every client.
            Hashtable positions = m_Focus.GetScaledPositions(focusPosition);
            if (MTBAutoFocusCycleFinishedEvent != null)
            {
                foreach (MTBAutoFocusCycleFinishedHandler client in MTBAutoFocusCycleFinishedEvent.GetInvocationList())
                {
                    try
                    {
                        // The additional focus position is given in 0.001 mm and passed on in mm,
                        // for example 1234 becomes 1.234.
                        AsyncHelper.FireAndForget(m_UniqueName, client, result, signalQuality, positions, ((double)additonalFocusPosition) / 1000.0, errorCode);
                    }
                    catch (Exception exc)
                    {
                        MTBAutoFocusCycleFinishedEvent -= client;
                        AsyncHelper.TraceEventException(exc, MTBAutoFocusCycleFinishedEvent);
                    }
                }
            }
        }

        public void OnMTBOperationModeChanged(MTBAutoFocusOperationMode mode)
        {
            if (mode == m_OperationMode) return;

            if (MTBOperationModeChangedEvent != null)
            {
                foreach (MTBAutoFocusOperationModeChangedHandler client in MTBOperationModeChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, client, mode);
                    }
                    catch (Exception exc)
                    {
                        MTBOperationModeChangedEvent -= client;
                        AsyncHelper.TraceEventException(exc, MTBOperationModeChangedEvent);
                    }
                }
            }
        }

        public void OnMTBSpecimenTypeChanged(MTBAutoFocusSpecimenType type)
        {
            if (type == m_SpecimenType) return;

            if (MTBSpecimenTypeChangedEvent != null)
            {
                foreach (MTBAutoFocusSpecimenTypeChangedHandler client in MTBSpecimenTypeChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, client, type);
                    }
                    catch (Exception exc)
                    {
                        MTBSpecimenTypeChangedEvent -= client;
                        AsyncHelper.TraceEventException(exc, MTBSpecimenTypeChangedEvent);
                    }
                }
            }
        }

        public void OnMTBAdditionalFocusPositionChanged(int position)
        {
            if (position == m_AdditionalFocusPosition) return;

            if (MTBAdditionalFocusPositionChangedEvent != null)
            {
                foreach (MTBAutoFocusAdditionalFocusPositionChangedHandler client in MTBAdditionalFocusPositionChangedEvent.GetInvocationList())
                {
                    try
                    {
                        // This is the same 0.001 mm to mm conversion, for example -500 becomes
                        // -0.5.
                        AsyncHelper.FireAndForget(m_UniqueName, client, ((double)position) / 1000.0);
                    }
                    catch (Exception exc)
                    {
                        MTBAdditionalFocusPositionChangedEvent -= client;
                        AsyncHelper.TraceEventException(exc, MTBAdditionalFocusPositionChangedEvent);
                    }
                }
            }
        }

        public void OnMTBFocusPositionOffsetChanged(int offset)
        {
            // The equality check comes before the axis check, so an unchanged offset is ignored
            // even after initialization.
            if (offset == m_FocusPositionOffset) return;

            // Without the focus axis the offset cannot be scaled, so a change is dropped silently.
            if (m_Focus == null) return;

            Hashtable positions = m_Focus.GetScaledPositions(offset);
            if (MTBFocusPositionOffsetChangedEvent != null)
            {
                foreach (MTBAutoFocusFocusPositionOffsetChangedHandler client in MTBFocusPositionOffsetChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, client, positions);
                    }
                    catch (Exception exc)
                    {
                        MTBFocusPositionOffsetChangedEvent -= client;
                        AsyncHelper.TraceEventException(exc, MTBFocusPositionOffsetChangedEvent);
                    }
                }
            }
        }

        public void OnMTBMountingAngleChangedEvent(double mountingAngle)
        {
            // The angle is compared exactly as a double, so any difference in the reading counts
            // as a change.
            if (mountingAngle == m_MountingAngle) return;

            if (MTBMountingAngleChangedEvent != null)
            {
                foreach (MTBAutoFocusMountingAngleChangedHandler client in MTBMountingAngleChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, client, mountingAngle);
                    }
                    catch (Exception exc)
                    {
                        MTBMountingAngleChangedEvent -= client;
                        AsyncHelper.TraceEventException(exc, MTBMountingAngleChangedEvent);
                    }
                }
            }
        }

        #endregion

        #region Scope dependent routines

        /// <summary>
        /// Reads if the MTB is focussing periodically.
        /// </summary>
        /// <param name="reason">Returns why the MTB stopped its periodically autofocus.</param>
        /// <returns>Indicator if MTB is focussing periodically.</returns>
        protected virtual MTBOnOff ReadFocusPeriodically(out MTBAutoFocusResultType reason)
        {
            // This default reports Invalid for both values. A derived class for real hardware
            // overrides these Read and Cmd methods.
            reason = MTBAutoFocusResultType.Invalid;
            return MTBOnOff.Invalid;
        }

        /// <summary>
        /// Turns the periodically focus of the MTB on or off.
        /// </summary>
        /// <param name="onOff">Indicates the periodically focusing on or off.</param>
        /// <param name="period">Period in 0.1s.</param>
        /// <returns>Is command successfully handled by MTB component?</returns>
        protected virtual bool FocusPeriodicallyCmd(MTBOnOff onOff, uint period)
        {
            return false;
        }

        /// <summary>
        /// Reads the interval of the periodically autofocusing.
        /// </summary>
        /// <returns>Time in 0.1s.</returns>
        protected virtual uint ReadPeriod()
        {
            return 0;
        }

        /// <summary>
        /// Sets the interval of the periodically autofocusing.
        /// </summary>
        /// <param name="period">Time in 0.1s</param>
        /// <returns>Is command successfully handled by MTB component?</returns>
        protected virtual bool SetPeriodCmd(uint period)
        {
            return false;
        }

        /// <summary>
        /// The MTB focuses now.
        /// </summary>
        /// <param name="mode">Sets the command mode.</param>
        /// <param name="timeout">Timeout value in seconds.</param>
        /// <returns>Is command successfully handled by MTB Component?</returns>
        protected virtual bool FocusNowCmd(MTBCmdSetModes mode, int timeout)
        {
            return false;
        }

        /// <summary>
        /// Sets the current focus position as new offset for all autofocusing processes.
        /// </summary>
        /// <param name="mode">Sets the command mode.</param>
        /// <param name="timeout">Timeout value in seconds.</param>
        /// <returns>Is command successfully handled by MTB Component?</returns>
        protected virtual bool SetFocusPositionOffsetForCurrentPositionCmd(MTBCmdSetModes mode, int timeout)
        {
            return false;
        }

        /// <summary>
        /// Sets a new focus position as new offset for all autofocusing processes.
        /// The new position is relative to the last offset.
        /// </summary>
        /// <param name="offset">New offset for focus positions. Must be between maximum and minimum focus positions.</param>
        /// <param name="mode">Sets the command mode.</param>
        /// <param name="timeout">Timeout value in seconds.</param>
        /// <returns>Is command successfully handled by MTB Component?</returns>
        protected virtual bool SetFocusPositionOffsetCmd(int offset, MTBCmdSetModes mode, int timeout)
        {
            return false;
        }

        /// <summary>
        /// Reads the focus position offset.
        /// </summary>
        /// <returns>Current focus position offset.</returns>
        protected virtual int ReadFocusPositionOffset()
        {
            // Int32.MinValue is returned when no offset can be read.
            return Int32.MinValue;
        }

        /// <summary>
        /// The MTB stops the autofocusing, if it is at focusing now.
        /// </summary>
        /// <param name="mode">Sets the command mode.</param>
        /// <param name="timeout">Timeout value in seconds.</param>
        /// <returns>Is command successfully handled by MTB Component?</returns>
        protected virtual bool StopCmd(MTBCmdSetModes mode, int timeout)
        {
            return false;
        }

        /// <summary>
        /// Reads the quality of the last autofocusing.
        /// </summary>
        /// <returns>The signal quality of the last autofocus cycle</returns>
        protected virtual byte ReadSignalQuality()
        {
            return 0;
        }

        /// <summary>
        /// Reads the actual operation mode.
        /// </summary>
        /// <returns>The current operation mode.</returns>
        protected virtual MTBAutoFocusOperationMode ReadOperationMode()
        {
            return MTBAutoFocusOperationMode.Liveview;
        }

        /// <summary>
        /// Sets the operation mode.
        /// </summary>
        /// <param name="mode">The operation mode to set.</param>
        /// <returns>Is command successfully handled by APT environment?</returns>
        protected virtual bool SetOperationModeCmd(MTBAutoFocusOperationMode mode)
        {
            return false;
        }

        /// <summary>
        /// Reads the specimen type.
        /// </summary>
        /// <returns>The current specimen type.</returns>
        protected virtual MTBAutoFocusSpecimenType ReadSpecimenType()
        {
            return MTBAutoFocusSpecimenType.Standard;
        }

        /// <summary>
        /// Sets the specimen type.
        /// </summary>
        /// <param name="specimenType">The specimen type to set.</param>
        /// <returns>Is command successfully handled by APT environment?</returns>
        protected virtual bool SetSpecimenTypeCmd(MTBAutoFocusSpecimenType specimenType)
        {
            return false;
        }

        /// <summary>
        /// Reads the additional focus position.
        /// </summary>
        /// <returns>The current additional focus position in 0.001mm.</returns>
        protected virtual int ReadAdditionalFocusPosition()
        {
            return 0;
        }

        /// <summary>
        /// Reads the mounting angle of the projected autofocus sensor structure.
        /// </summary>
        /// <returns>The mounting angle.</returns>
        protected virtual double ReadMountingAngle()
        {
            return 0.0;
        }

        /// <summary>
        /// Sets the mounting angle of the projected autofocus sensor structure.
        /// </summary>
        /// <param name="mountingAngle">The mounting angle.</param>
        /// <returns>Is command successfully handled by APT environment?</returns>
        protected virtual bool SetMountingAngleCmd(double mountingAngle)
        {
            // The default reports success without sending anything.
            return true;
        }

        #endregion

        #region Inherited from MTBCtrlComponent

        /// <summary>
        /// The base initialization must succeed first. The autofocus then needs the "MTBFocus"
        /// axis, because every offset conversion goes through that axis's position scales.
        /// </summary>
        public override bool FinishInitialization()
        {
            if (!base.FinishInitialization())
                return false;

            //find focus
            m_Focus = (MTBCtrlAxis)m_Device.GetRootCtrl().GetComponentFullConfig("MTBFocus");
            if (m_Focus == null)
                return false;

            return true;
        }

        #endregion

        #region IMTBAutoFocus implementation

        public bool FocusPeriodically(MTBOnOff onOff)
        {
            // The component is usable if either the Monitorable flag or the
            // SimulationIndependentControllable flag is set. Only when both flags are missing does
            // the call throw.
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // This uses the cached m_Period in 0.1 s. That cache is refreshed only by the Period
            // getter while not monitoring, so it may still be 0 if nothing has read it yet.
            return FocusPeriodicallyCmd(onOff, m_Period);
        }

        public bool FocusPeriodically(MTBOnOff onOff, double period)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // Seconds are converted to 0.1 s units and truncated by the cast, for example 2.57 s
            // becomes 25.
            return FocusPeriodicallyCmd(onOff, (uint)(period * 10));
        }

        public MTBOnOff GetFocusPeriodicallyOnOff(out MTBAutoFocusResultType reason)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // While monitoring, the cached values are returned without reading the hardware.
            if (!IsMonitoring)
            {
                MTBAutoFocusResultType read_reason;

                //Request value by using cmd "get". Send throw a exception of type MTBException if an error occur.
                MTBOnOff onOff = ReadFocusPeriodically(out read_reason);

                //check if value has been changed => event should be risen
                OnMTBPeriodicallyOnOffChanged(onOff, read_reason);

                m_Reason = read_reason;
                m_OnOff = onOff;
            }

            reason = m_Reason;
            return m_OnOff;
        }

        public double Period
        {
            get
            {
                if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                    ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
                {
                    //not accessible, not in supporting mode
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                }

                if (!IsMonitoring)
                {
                    //Request value by using cmd "get". Send throw a exception of type MTBException if an error occur.
                    uint period = ReadPeriod();

                    //check if value has been changed => event should be risen
                    OnMTBPeriodChanged(period);
                    m_Period = period;
                }

                // The cached period is in 0.1 s units, so 30 is returned as 3.0 s.
                return m_Period / 10.0;
            }
            set
            {
                if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                    ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
                {
                    //not accessible, not in supporting mode
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                }

                // Seconds are truncated to 0.1 s units, for example 1.25 s becomes 12. The command
                // result is not passed back to the caller.
                SetPeriodCmd((uint)(value * 10));
            }
        }

        public bool FocusNow(MTBCmdSetModes mode)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // A timeout of -1 is handed on by every overload that takes no timeout.
            return FocusNowCmd(mode, -1);
        }

        public bool FocusNow(MTBCmdSetModes mode, int timeout)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            return FocusNowCmd(mode, timeout);
        }

        public byte SignalQuality
        {
            get
            {
                if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                    ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
                {
                    //not accessible, not in supporting mode
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                }

                // While monitoring, this is read once and cached afterwards, and later values arrive
                // only if other code overwrites m_SignalQuality.
                if (!IsMonitoring || m_SignalQuality == 255)
                {
                    //Request value by using cmd "get". Send throw a exception of type MTBException if an error occur.
                    m_SignalQuality = ReadSignalQuality();
                }

                return m_SignalQuality;
            }
        }

        public MTBAutoFocusOperationMode GetOperationMode()
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (!IsMonitoring)
            {
                //Request value by using cmd "get". Send throw a exception of type MTBException if an error occur.
                MTBAutoFocusOperationMode mode = ReadOperationMode();

                //check if value has been changed => event should be risen
                OnMTBOperationModeChanged(mode);

                m_OperationMode = mode;
            }

            return m_OperationMode;
        }

        public bool SetOperationMode(MTBAutoFocusOperationMode mode)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            // The overloads without a client ID refuse while any lock is held. The overloads with
            // a client ID refuse only when another client holds the lock.
            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }

            return SetOperationModeCmd(mode);
        }

        public bool SetOperationMode(string clientID, MTBAutoFocusOperationMode mode)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            //check locking identity
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }

            return SetOperationModeCmd(mode);
        }

        public MTBAutoFocusSpecimenType GetSpecimenType()
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (!IsMonitoring)
            {
                //Request value by using cmd "get". Send throw a exception of type MTBException if an error occur.
                MTBAutoFocusSpecimenType type = ReadSpecimenType();

                //check if value has been changed => event should be risen
                OnMTBSpecimenTypeChanged(type);

                m_SpecimenType = type;
            }

            return m_SpecimenType;
        }

        public bool SetSpecimenType(MTBAutoFocusSpecimenType specimenType)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }

            return SetSpecimenTypeCmd(specimenType);
        }

        public bool SetSpecimenType(string clientID, MTBAutoFocusSpecimenType specimenType)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            //check locking identity
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }

            return SetSpecimenTypeCmd(specimenType);
        }

        public double AdditionalFocusPosition
        {
            get
            {
                if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                    ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
                {
                    //not accessible, not in supporting mode
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                }

                if (!IsMonitoring)
                {
                    //Request value by using cmd "get". Send throw a exception of type MTBException if an error occur.
                    int additionalFocusPosition = ReadAdditionalFocusPosition();

                    //check if value has been changed => event should be risen
                    OnMTBAdditionalFocusPositionChanged(additionalFocusPosition);

                    m_AdditionalFocusPosition = additionalFocusPosition;
                }

                // The stored value is in 0.001 mm and is returned in mm, for example 250 becomes
                // 0.25.
                return m_AdditionalFocusPosition / 1000.0;
            }
        }

        public bool SetFocusPositionOffsetForCurrentPosition(MTBCmdSetModes mode)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }

            return SetFocusPositionOffsetForCurrentPositionCmd(mode, -1);
        }

        public bool SetFocusPositionOffsetForCurrentPosition(MTBCmdSetModes mode, int timeout)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }

            return SetFocusPositionOffsetForCurrentPositionCmd(mode, timeout);
        }

        public bool SetFocusPositionOffsetForCurrentPosition(string clientID, MTBCmdSetModes mode)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            //check locking identity
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }

            return SetFocusPositionOffsetForCurrentPositionCmd(mode, -1);
        }

        public bool SetFocusPositionOffsetForCurrentPosition(string clientID, MTBCmdSetModes mode, int timeout)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            //check locking identity
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }

            return SetFocusPositionOffsetForCurrentPositionCmd(mode, timeout);
        }

        public bool SetFocusPositionOffset(MTBCmdSetModes mode, double offset, string unit)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }

            // The offset is converted from the given unit into the raw value of the focus axis,
            // using that axis's scale for the unit name. The unit must be one the focus axis
            // defines.
            return SetFocusPositionOffsetCmd(m_Focus.PositionScales[unit].GetADValue(offset), mode, -1);
        }

        public bool SetFocusPositionOffset(MTBCmdSetModes mode, double offset, string unit, int timeout)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }

            return SetFocusPositionOffsetCmd(m_Focus.PositionScales[unit].GetADValue(offset), mode, timeout);
        }

        public bool SetFocusPositionOffset(string clientID, MTBCmdSetModes mode, double offset, string unit)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            //check locking identity
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }

            return SetFocusPositionOffsetCmd(m_Focus.PositionScales[unit].GetADValue(offset), mode, -1);
        }

        public bool SetFocusPositionOffset(string clientID, MTBCmdSetModes mode, double offset, string unit, int timeout)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            //check locking identity
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }

            return SetFocusPositionOffsetCmd(m_Focus.PositionScales[unit].GetADValue(offset), mode, timeout);
        }

        public double GetFocusPositionOffset(string unit)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (!IsMonitoring)
            {
                int offset = ReadFocusPositionOffset();

                //check if value has been changed => event should be risen
                OnMTBFocusPositionOffsetChanged(offset);

                m_FocusPositionOffset = offset;
            }

            // The raw cached offset is converted into the requested unit of the focus axis.
            return m_Focus.PositionScales[unit].GetScaledValue(m_FocusPositionOffset);
        }

        public bool Stop(MTBCmdSetModes mode)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }

            // This locked check matches the other setters. Stop refuses while any lock is held
            // unless a client ID is given.
            return StopCmd(mode, -1);
        }

        public bool Stop(MTBCmdSetModes mode, int timeout)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }

            return StopCmd(mode, timeout);
        }

        public bool Stop(string clientID, MTBCmdSetModes mode)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            //check locking identity
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }

            return StopCmd(mode, -1);
        }

        public bool Stop(string clientID, MTBCmdSetModes mode, int timeout)
        {
            if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
            {
                //not accessible, not in supporting mode
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }

            //check locking identity
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }

            return StopCmd(mode, timeout);
        }

        public double MountingAngle
        {
            get
            {
                if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                    ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
                {
                    //not accessible, not in supporting mode
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                }

                if (!IsMonitoring)
                {
                    //Request value by using cmd "get". Send throw a exception of type MTBException if an error occur.
                    double mountingAngle = ReadMountingAngle();

                    //check if value has been changed => event should be risen
                    OnMTBMountingAngleChangedEvent(mountingAngle);

                    m_MountingAngle = mountingAngle;
                }

                return m_MountingAngle;
            }
            set
            {
                if (((m_Accessibility & MTBComponentAccessibility.Monitorable) == MTBComponentAccessibility.None) &&
                    ((m_Accessibility & MTBComponentAccessibility.SimulationIndependentControllable) == MTBComponentAccessibility.None))
                {
                    //not accessible, not in supporting mode
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                }

                // The setter does not update m_MountingAngle. The getter refreshes it when not
                // monitoring.
                this.SetMountingAngleCmd(value);
            }
        }

        #region Events

        /// <summary>
        /// Each event is fired asynchronously per subscriber, and a subscriber whose firing throws
        /// is removed.
        /// </summary>
        public event MTBAutoFocusPeriodicallyOnOffChangedHandler MTBPeriodicallyOnOffChangedEvent;
        public event MTBAutoFocusPeriodChangedHandler MTBPeriodChangedEvent;
        public event MTBAutoFocusCycleFinishedHandler MTBAutoFocusCycleFinishedEvent;
        public event MTBAutoFocusOperationModeChangedHandler MTBOperationModeChangedEvent;
        public event MTBAutoFocusSpecimenTypeChangedHandler MTBSpecimenTypeChangedEvent;
        public event MTBAutoFocusAdditionalFocusPositionChangedHandler MTBAdditionalFocusPositionChangedEvent;
        public event MTBAutoFocusFocusPositionOffsetChangedHandler MTBFocusPositionOffsetChangedEvent;
        public event MTBAutoFocusMountingAngleChangedHandler MTBMountingAngleChangedEvent;

        #endregion

        #endregion

        #region Member

        /// <summary>
        /// These fields cache the last known hardware state. They are raw units: the period in 0.1
        /// s, the additional position in 0.001 mm, and the offset in focus axis steps. Getters
        /// refresh them only while not monitoring.
        /// </summary>
        protected MTBOnOff m_OnOff;
        protected MTBAutoFocusResultType m_Reason;
        protected uint m_Period;
        protected byte m_SignalQuality;
        protected MTBAutoFocusOperationMode m_OperationMode;
        protected MTBAutoFocusSpecimenType m_SpecimenType;
        protected int m_AdditionalFocusPosition;
        protected int m_FocusPositionOffset;
        protected double m_MountingAngle;
        /// <summary>
        /// m_Focus is set in FinishInitialization and is null before it.
        /// </summary>
        protected MTBCtrlAxis m_Focus;

        #endregion
    }

    #endregion
}
