namespace ZENLELIO.MTB.MicControl
{
    using System;
    using System.Threading;

    using ZENLELIO.MTB.Api;

    /// <summary>
    /// MicroShutter for the XCite Exacte device
    /// </summary>
    public class MTBCtrlShutterXCiteExacte : MTBCtrlChangerXCiteExacte, IMTBShutter
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// -1 means not yet known. Init sets it to 1 or 2, and the closed position is always the
        /// other one.
        /// </summary>
        private short m_OpenPos = -1;
        private System.Threading.Timer m_ExposeTimer;
        private EventWaitHandle m_ExposeTimeWaitHandle;
        private int m_ExposeThreadID;

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">XCite Exacte device</param>
        public MTBCtrlShutterXCiteExacte(MTBCtrlDevice device)
            :
            base(device)
        {
            m_PositionStatusByte = 0;
            // Bit 2 of the status byte is the shutter bit. It maps to position 1 (clear) or 2
            // (set).
            m_PositionStatusBit = 2;

            // EXPOSE advertises only synchronous mode.
            m_AvailableCmdSetModes["EXPOSE"] = MTBCmdSetModes.Synchronous;

            // Created disarmed; CloseShutter arms it once per exposure.
            m_ExposeTimer = new Timer(new TimerCallback(ExposeTimerFunc), null, Timeout.Infinite, Timeout.Infinite);
            // AutoReset, so each timer expiry releases exactly one waiting CloseShutter.
            m_ExposeTimeWaitHandle = new EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);
            m_ExposeThreadID = MTBThreadPool.RequestThread(CloseShutter);
        }

        #endregion

        #region public

		/// <summary>
		/// Exposes the shutter
		/// </summary>
		/// <param name="exposeTime">time to expose</param>
		/// <param name="mode">operational mode</param>
		/// <param name="timeout">timeout to wait</param>
		/// <returns>true if successful</returns>
        public bool ExposeCmd(int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            // Reset before opening so a synchronous wait sees only this exposure's settle.
            m_SettledEvent.Reset();
            // Opening is skipped when already open. A failed open aborts the exposure.
            if (m_Position != m_OpenPos)
                if (!SetPositionCmd((int)m_OpenPos, mode, timeout))
                    return false;

            object[] param = new object[] {exposeTime, mode, timeout};
            
            // In SYNC mode the caller blocks for the exposure time plus the close. Otherwise the
            // close runs on the pooled expose thread.
            if ((mode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
                CloseShutter(param);
            else
                MTBThreadPool.StartThread(m_ExposeThreadID, param);

            return true;
        }

		/// <summary>
		/// Overridden threaded execution function to close the shutter after the expose phase
		/// </summary>
		/// <param name="param">object[] array to pass modes and timing</param>
        public void CloseShutter(object param)
        {
            // param must be object[] { int exposeTime, MTBCmdSetModes mode, int timeout }; other
            // layouts throw on the casts.
            int exposeTime = (int)((object[])param)[0];
            MTBCmdSetModes mode = (MTBCmdSetModes)((object[])param)[1];
            int timeout = (int)((object[])param)[2];

            // Exposure time is counted from here, after the open command has returned. An
            // exposeTime of Timeout.Infinite (-1) never fires, so the wait never ends. Other
            // negative values make Timer.Change throw.
            m_ExposeTimer.Change(exposeTime, Timeout.Infinite);
            m_ExposeTimeWaitHandle.WaitOne();

            // Busy-waits until the open move finishes, so the close is not rejected as
            // overlapping.
            while (IsBusy)
                System.Threading.Thread.Sleep(0);

            // Closes by moving to whichever of 1 and 2 is not the open position. The result is
            // ignored.
            SetPositionCmd(m_OpenPos == (int)1 ? (int)2 : (int)1, mode, timeout);
        }

        private void ExposeTimerFunc(object state)
        {
            m_ExposeTimeWaitHandle.Set();
        }


		/// <summary>
		/// implementes MTBCtrlChanger.Init
		/// </summary>
		/// <remarks>Sets the derived classes members</remarks>
        public override void Init()
        {
            base.Init();

            // Only the first Init decides. Element 0's Open flag tells whether position 1 is the
            // open one.
            if (m_OpenPos == -1)
            {
                if (((MTBCtrlShutterState)m_Elements[0]).Open)
                    m_OpenPos = 1;
                else
                    m_OpenPos = 2;
            }
        }

        /// <summary>
        /// returns the actual position
        /// </summary>
        /// <returns>the position or 0 if device isn't connected anymore</returns>
        public override int ReadPosition()
        {
            int statusByte = ((MTBCtrlDeviceXCiteExacte)m_Device).StatusByte;

            // 0 is outside 1..2 and is ignored by HandlePositionMonitoring.
            if (statusByte == int.MinValue)
                return 0;

            // Status 4 (bit 2 set) gives 2; status 0 gives 1.
            return ((statusByte >> m_PositionStatusBit) & 1) + 1;
        }

        /// <summary>
        /// returns the command string to move to the given position
        /// </summary>
        /// <param name="position">to set</param>
        /// <returns>the command string</returns>
        protected override string GetSetPositionCmdString(int position)
        {
            // "mm" is sent for the open position and "zz" for anything else.
            if (position == m_OpenPos)
                return "mm";

            return "zz";
        }


		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="disposing">see MTBObject.Dispose</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled)
                    log.Debug("Dispose");

                // The expose thread is released before base disposal tears down the component.
                MTBThreadPool.ReleaseThread(m_ExposeThreadID);
            }
            catch
            { }
            finally
            {
                base.Dispose(disposing);
            }
        }

		/// <summary>
		/// Monitoring function for XCITE_EXACTE_SHUTTER_
		/// </summary>
		/// <param name="bitNr">the StatusByte bit number</param>
		/// <param name="data">the current data</param>
		/// <param name="dummy1">true if set</param>
		/// <param name="dummy2">true if set before</param>
        public override void DoStatusByteMonitoring(int bitNr, int data, bool dummy1, bool dummy2)
        {
            try
            {
                if (bitNr == m_PositionStatusBit)
                {
                    // The old position is captured before UpdatePosition so the handler can
                    // compare old and new.
                    int tmpPos = data + 1;
                    int position = m_Position;
                    UpdatePosition(tmpPos);
                    HandlePositionMonitoring(position, tmpPos);
                }
            }
            catch (Exception)
            {
            }
        }

		#endregion

        #region IMTBShutters

        /// <summary>
        /// IMTBShutter.Expose
        /// </summary>
        /// <param name="exposeTime">time to expose</param>
        /// <param name="mode">operations modes</param>
        /// <returns>true if successful</returns>
        public bool Expose(int exposeTime, MTBCmdSetModes mode)
        {
            // Unlike SetPositionCmd, the Expose overloads throw instead of returning false.
            // Without a timeout argument they wait with Timeout.Infinite.
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return (ExposeCmd(exposeTime, mode, Timeout.Infinite));
        }


        /// <summary>
        /// IMTBShutter.Expose
        /// </summary>
        /// <param name="exposeTime">time to expose</param>
        /// <param name="mode">operations modes</param>
        /// <param name="timeout">timeout to wait on changing position if not MTBCmdSetModes.PARALLEL</param>
        /// <returns>true if successful</returns>
        public bool Expose(int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return (ExposeCmd(exposeTime, mode, timeout));
        }


        /// <summary>
        /// IMTBShutter.Expose
        /// </summary>
        /// <param name="clientID">client unique id</param>
        /// <param name="exposeTime">time to expose</param>
        /// <param name="mode">operations modes</param>
        /// <returns>true if successful</returns>
        public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode)
        {
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // With a client ID, only a lock held by another client blocks the exposure.
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return (ExposeCmd(exposeTime, mode, Timeout.Infinite));
        }


        /// <summary>
        /// IMTBShutter.Expose
        /// </summary>
        /// <param name="clientID">client unique id</param>
        /// <param name="exposeTime">time to expose</param>
        /// <param name="mode">operations modes</param>
        /// <param name="timeout">timeout to wait on changing position if not MTBCmdSetModes.PARALLEL</param>
        /// <returns>true if successful</returns>
        public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);

            return (ExposeCmd(exposeTime, mode, timeout));
        }
        #endregion
    }
}
