namespace ZENLELIO.MTB.MicControl
{
    using System;
    using log4net;
    using ZENLELIO.MTB.Api;

    /// <summary>
    /// implements no can-specific functionalities of the focus stabilizer type 2 and defines basecommands, notifications, events, ...
    /// </summary>
    public class MTBCtrlFocusStabilizer2Base : MTBCtrlFocusStabilizerBase
    {
        #region interface IMTBFocusStabilizer2

        /// <summary>
        /// Release status of periodically stabilize the focus
        /// </summary>
        protected MTBFocusStabilizer2ResultType m_Reason;

        /// <summary>
        /// Quality of reflection [0..100]
        /// </summary>
        protected byte m_SignalQuality = 255;

        /// <summary>
        /// operation mode for stabilizing focus
        /// </summary>
        protected MTBFocusStabilizer2OperationMode m_OperationMode;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlFocusStabilizer2Base(MTBCtrlDevice device)
            : base(device)
        {
            // Each of these commands runs only once per call; the keys must match the command
            // names the base class looks up.
            m_AvailableCmdSetModes["FINDFOCUS"] = MTBCmdSetModes.ModeOnce;
            m_AvailableCmdSetModes["SETFOCUSPOSITIONOFFSET"] = MTBCmdSetModes.ModeOnce;
            m_AvailableCmdSetModes["SETFOCUSPOSITIONOFFSETFORCURRENTPOSITION"] = MTBCmdSetModes.ModeOnce;
            m_AvailableCmdSetModes["STOP"] = MTBCmdSetModes.ModeOnce;
        }

        #region protected methods

        /// <summary>
        /// read from device wether focus stabilization is enabled
        /// </summary>
        /// <param name="reason">OUT: no reason if normal state; else reason</param>
        /// <returns>ON: enabled; OFF: disabled</returns>
        /// <exception cref="MTBException">wrong mode or no serial answered on time or no ok answered or not all value are transferred</exception>
        protected virtual MTBOnOff ReadStabilizePeriodically(out MTBFocusStabilizer2ResultType reason)
        {
            // Default for a device that cannot report stabilization; derived classes override this
            // to read the real state.
            reason = MTBFocusStabilizer2ResultType.NotStabilizedNone;
            return MTBOnOff.Off;
        }

        /// <summary>
        /// read from device the quality of reflection [0..100]
        /// </summary>
        /// <returns>quality [0..100]</returns>
        /// <exception cref="MTBException">not all value are transferred</exception>
        protected virtual byte ReadSignalQuality()
        {
            // Default reports zero quality; derived classes read the real value in the range 0 to
            // 100.
            return 0;
        }

        /// <summary>
        /// read from device the operation mode for stabilizing focus
        /// </summary>
        /// <returns>mode</returns>
        /// <exception cref="MTBException">illegal operation mode value or not all value are transferred</exception>
        protected virtual MTBFocusStabilizer2OperationMode ReadOperationMode()
        {
            // Default mode when the device cannot report one; derived classes override this.
            return MTBFocusStabilizer2OperationMode.LiveFalse;
        }

        /// <summary>
        /// set to device the operation mode for stabilizing focus
        /// </summary>
        /// <param name="mode">mode</param>
        /// <returns>true if new value accepted by server, false if not</returns>
        protected virtual bool SetOperationModeCmd(MTBFocusStabilizer2OperationMode mode)
        {
            // Default refuses every mode change, so the public SetOperationMode returns false
            // unless a derived class sends the command.
            return false;
        }
        
        /// <summary>
        /// read from device the focus position offset between focus position for actual Z (from scopescan) and focus position saved from service
        /// </summary>
        /// <returns>focus position offset or Int32.MinValue if not valid</returns>
        protected virtual int ReadFocusPositionOffset()
        {
            // Int32.MinValue marks "no valid offset", so callers must test for it before using the
            // value.
            return Int32.MinValue;
        }

        #endregion protected methods

        #region overridden public methods 

        /// <summary>
        /// stop only findfocus
        /// </summary>
        /// <param name="mode">mode = command set</param>
        /// <param name="timeout">elapsed timeout time in mSec; if -1 (default) no timeout</param>
        /// <returns>true if successfull</returns>
        /// <exception cref="MTBException">set command failed</exception>
        public virtual bool StopCmd(MTBCmdSetModes mode, int timeout)
        {
            // Default stops nothing and reports failure; every public Stop overload ends here.
            return false;
        }

        #endregion overridden public methods

        #endregion interface IMTBFocusStabilizer2

        #region events interface IMTBFocusStabilizer1/2

        /// <summary>
        /// events for periodically stabilizing
        /// </summary>
        public event MTBFocusStabilizer2PeriodicallyOnOffChangedHandler MTBPeriodicallyOnOffChangedEvent;

        /// <summary>
        /// MTB event for changed focus operation mode
        /// </summary>
        public event MTBFocusStabilizer2OperationModeChangedHandler MTBOperationModeChangedEvent;

        #region event firing

        /// <summary>
        /// fires events for periodically stabilizing focus
        /// </summary>
        /// <param name="onOff">current periodically state</param>
        /// <param name="reason">only for FocusStabilizer2: Release status of periodically stabilize the focus</param>
        public void OnMTBPeriodicallyOnOffChanged(MTBOnOff onOff, MTBFocusStabilizer2ResultType reason)
        {
            // Each handler is invoked on its own so that one failing subscriber cannot keep the
            // others from being notified.
            if (MTBPeriodicallyOnOffChangedEvent != null) foreach (MTBFocusStabilizer2PeriodicallyOnOffChangedHandler handler in MTBPeriodicallyOnOffChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, onOff, reason);
                    }
                    catch (Exception ex)
                    {
                        // A handler whose dispatch throws is unsubscribed, so it gets no later
                        // notifications.
                        MTBPeriodicallyOnOffChangedEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBPeriodicallyOnOffChangedEvent);
                    }
                }
        }

        /// <summary>
        ///  fires event MTBOperationModeChangedEvent to inform all that the focus operation mode has changed.
        /// </summary>
        /// <param name="mode">changed mode</param>
        public void OnMTBOperationModeChanged(MTBFocusStabilizer2OperationMode mode)
        {
            // Fires only on a real change, so the caller must compare against the old
            // m_OperationMode before storing the new one.
            if (mode == m_OperationMode)
            {
                return;
            }
            // Each handler is dispatched separately and is removed if dispatching it throws.
            if (MTBOperationModeChangedEvent != null) foreach (MTBFocusStabilizer2OperationModeChangedHandler handler in MTBOperationModeChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, mode);
                    }
                    catch (Exception ex)
                    {
                        MTBOperationModeChangedEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBOperationModeChangedEvent);
                    }
                }
        }

        #endregion event firing

        #endregion events interface IMTBFocusStabilizer1/2

        #region interface IMTBFocusStabilizer2

        /// <summary>
        /// read from device wether focus stabilization is enabled
        /// </summary>
        /// <param name="reason">OUT: no reason if normal state; else reason</param>
        /// <returns>ON: enabled; OFF: disabled</returns>
        /// <exception cref="MTBException">wrong mode or no serial answered on time or no ok answered or not all value are transferred</exception>
        public MTBOnOff GetStabilizePeriodicallyOnOff(out MTBFocusStabilizer2ResultType reason)
        {
            // check for serial corruption
            if ((m_Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // While monitoring runs, the monitor keeps m_Reason and m_OnOff current, so the cached
            // values are returned without a device read.
            if (!IsMonitoring)
            {
                MTBFocusStabilizer2ResultType fsreason;
                MTBOnOff onOff = ReadStabilizePeriodically(out fsreason);
                // Fired before m_OnOff is overwritten, so handlers still see the old cached state
                // in the fields.
                OnMTBPeriodicallyOnOffChanged(onOff, fsreason);
                m_Reason = fsreason;
                m_OnOff = onOff;
            }
            reason = m_Reason;
            return m_OnOff;
        }

        /// <summary>
        /// quality of reflection [0..100]
        /// </summary>
        /// <exception cref="MTBException">not all value are transferred</exception>
        public byte SignalQuality
        {
            get
            {
                // check for serial corruption
                if ((m_Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

                // 255 lies outside the valid range 0 to 100 and is treated as "not read yet";
                // while monitoring, the first read value stays cached until something resets it
                // to 255.
                if (!IsMonitoring || m_SignalQuality == 255)
                    m_SignalQuality = ReadSignalQuality();

                return m_SignalQuality;
            }
        }

        /// <summary>
        /// read from device the operation mode for stabilizing focus
        /// </summary>
        /// <returns>mode</returns>
        /// <exception cref="MTBException">illegal operation mode value or not all value are transferred</exception>
        public MTBFocusStabilizer2OperationMode GetOperationMode()
        {
            // check for serial corruption
            if ((m_Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Same rule as for periodic stabilization: the device is read only when monitoring is
            // off.
            if (!IsMonitoring)
            {
                MTBFocusStabilizer2OperationMode newOperationMode = ReadOperationMode();
                // This has to run before m_OperationMode is assigned, because
                // OnMTBOperationModeChanged skips the event when the mode equals the stored one.
                OnMTBOperationModeChanged(newOperationMode);
                m_OperationMode = newOperationMode;
            }
            return m_OperationMode;
        }

        /// <summary>
        /// set to device the operation mode for stabilizing focus
        /// </summary>
        /// <param name="mode">mode</param>
        /// <returns>true if new value accepted by device, false if not</returns>
        /// <exception cref="MTBException">no ok answered</exception>
        public bool SetOperationMode(MTBFocusStabilizer2OperationMode mode)
        {
            // check for serial corruption
            if ((m_Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Without a client ID, any lock blocks the change; the overload with a client ID lets
            // the owner of the lock through.
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            return SetOperationModeCmd(mode);
        }

        /// <summary>
        /// set to device the operation mode for stabilizing focus
        /// </summary>
        /// <param name="clientID">client id for locking</param>
        /// <param name="mode">mode</param>
        /// <returns>true if new value accepted by device, false if not</returns>
        /// <exception cref="MTBException">no ok answered or no serial answered on time or not all value are transferred or wrong mode or wrong locking id</exception>
        public bool SetOperationMode(string clientID, MTBFocusStabilizer2OperationMode mode)
        {
            // check for serial corruption
            if ((m_Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Only a lock held by another client blocks this; the client that holds the lock may
            // still set the mode.
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            return SetOperationModeCmd(mode);
        }

        /// <summary>
        /// stop current command
        /// </summary>
        /// <param name="mode">mode = command set</param>
        /// <returns>true if successfull</returns>
        /// <exception cref="MTBException">set command failed</exception>
        public bool Stop(MTBCmdSetModes mode)
        {
            // check for serial corruption
            if ((m_Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // A timeout of -1 means the stop waits with no time limit.
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return StopCmd(mode, -1);
        }

        /// <summary>
        /// stop current command
        /// </summary>
        /// <param name="mode">mode = command set</param>
        /// <param name="timeout">elapsed timeout time in mSec; if -1 no timeout</param>
        /// <returns>true if successfull</returns>
        /// <exception cref="MTBException">set command failed</exception>
        public bool Stop(MTBCmdSetModes mode, int timeout)
        {
            // check for serial corruption
            if ((m_Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Same as the overload without a timeout, except the caller's timeout in ms is passed
            // on.
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return StopCmd(mode, timeout);
        }

        /// <summary>
        /// stop current command
        /// </summary>
        /// <param name="clientID">client id for locking</param>
        /// <param name="mode">mode = command set</param>
        /// <returns>true if successfull</returns>
        /// <exception cref="MTBException">set command failed</exception>
        public bool Stop(string clientID, MTBCmdSetModes mode)
        {
            // check for serial corruption
            if ((m_Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // The owner of the lock may stop; a lock held by another client throws.
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return StopCmd(mode, -1);
        }

        /// <summary>
        /// stop current command
        /// </summary>
        /// <param name="clientID">client id for locking</param>
        /// <param name="mode">mode = command set</param>
        /// <param name="timeout">elapsed timeout time in mSec; if -1 (default) no timeout</param>
        /// <returns>true if successfull</returns>
        /// <exception cref="MTBException">set command failed</exception>
        public bool Stop(string clientID, MTBCmdSetModes mode, int timeout)
        {
            // check for serial corruption
            if ((m_Accessibility & (MTBComponentAccessibility.Monitorable | MTBComponentAccessibility.SimulationIndependentControllable)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Lock check by client, then the stop is passed on with the given timeout.
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return StopCmd(mode, timeout);
        }

        #endregion interface IMTBFocusStabilizer2
    }
}
