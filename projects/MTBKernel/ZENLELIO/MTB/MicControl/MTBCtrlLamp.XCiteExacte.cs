namespace ZENLELIO.MTB.MicControl
{
    using System;
    using System.Threading;

    using ZENLELIO.MTB.Api;

    /// <summary>
    /// Lamp for the XCite Exacte device
    /// </summary>
    public class MTBCtrlLampXCiteExacte : MTBCtrlLamp
    {
        private int m_SettledThreadID;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">the XCite Exacte device</param>
        public MTBCtrlLampXCiteExacte(MTBCtrlDevice device)
            :
            base(device)
        {
            m_IsCan29 = false;
            m_PositionStatusByte = 0;
            // Bit 15 is the status bit that the device reads as iris moving (0) or stopped (1),
            // and the only high bit it dispatches.
            m_PositionStatusBit = 15;
            m_HasRemote = false;
            m_Has3200K = false;
            m_HasOnOff = false;
            m_SettledThreadID = MTBThreadPool.RequestThread(OnSettledAsync);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Settle check run on the thread pool. A null state comes from status monitoring and has
        /// no target. An int state is the target iris position. With a target, the iris is polled
        /// up to 20 times, 20 ms apart (400 ms at most). The check gives up as soon as one poll
        /// sees the iris moving and does not signal.
        /// </summary>
        private void OnSettledAsync(object state)
        {
            bool settled = true;

            if (state != null)
                for (int i = 0; i < 20; i++)
                {
                    Thread.Sleep(20);

                    if (((MTBCtrlDeviceXCiteExacte)m_Device).IsIrisMoving)
                        return;
                }

            int posRead = ReadPosition();
            UpdatePosition(posRead);

            if (state != null)
            {
                // The settled event is signalled only when the read-back position equals the
                // requested one. Without a target, any reading counts as settled.
                int posTarget = (int)state;

                if (posRead != posTarget)
                    settled = false;
            }

            if (settled)
            {
                UpdateSettled(m_Position);
                m_SettledEvent.Set();
            }
        }
        
        #endregion

        #region public methods

        /// <summary>
        /// Implementes IMTBBase.StopMonitoring()
        /// </summary>
        /// <param name="clientID">The client unique ID</param>
        /// <returns>true if successful</returns>
        public override bool StopMonitoring(string clientID)
        {
            if (!base.StopMonitoring(clientID))
                return false;

            if (!String.IsNullOrEmpty(m_PositionChangedMonitoringID))
            {
                m_Device.StopMonitoringInternal(m_PositionChangedMonitoringID);
                m_PositionChangedMonitoringID = String.Empty;
            }

            return true;
        }

        /// <summary>
        /// implements IMTBProperty.SetPositionCmd
        /// </summary>
        /// <param name="position">the new position</param>
        /// <param name="mode">execution modes</param>
        /// <param name="timeout">timeout to wait</param>
        /// <returns>true if successful</returns>
        public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            // IsLampReady and ReadOnOff may each cost a serial round trip when not monitoring.
            if (!((MTBCtrlDeviceXCiteExacte)m_Device).IsLampReady)
                return false;

            if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
                return false;

            // While monitoring, the cached value avoids another round trip. Asking for the current
            // position returns false and sends nothing.
            int pos = IsMonitoring ? m_Position : ReadPosition();

            if (position == pos)
                return false;

            // The target is stored before the command so the settle check can compare against it.
            m_TargetPosition = position;
            OnTargetPositionChanged(position);

            MTBOnOff onOff = IsMonitoring ? m_OnOff : ReadOnOff();

            // The iris command is sent only after the lamp is switched on. This waits at most 10 ×
            // 20 ms = 200 ms for the on status, then sends anyway.
            if (onOff == MTBOnOff.Off)
            {
                SetOnOffCmd(MTBOnOff.On, MTBCmdSetModes.Async, 0);
                for (int i = 0; i < 10; i++)
                {
                    System.Threading.Thread.Sleep(20);
                    if ((IsMonitoring ? m_OnOff : ReadOnOff()) == MTBOnOff.On)
                        break;
                }
            }
            
            // The position is zero-padded to three digits: 7 becomes "d007", 250 becomes "d250".
            if (!((MTBCtrlDeviceXCiteExacte)m_Device).Send("d" + String.Format("{0:D3}", position)))
                return false;

            MTBThreadPool.StartThread(m_SettledThreadID, m_TargetPosition);

            if (!DoSynchronous(mode, timeout))
                return false;
			
			return true;
        }

        /// <summary>
        /// implements IMTBPropertyAndProgress.ReadPosition
        /// </summary>
        /// <returns>the position</returns>
        public override int ReadPosition()
        {
            string strPos;
            // -1 means the read failed. A non-numeric answer makes Int32.Parse throw.
            if (!((MTBCtrlDeviceXCiteExacte)m_Device).SendReadCmd("dd", out strPos))
                return -1;

            return Int32.Parse(strPos);
        }

        /// <summary>
        /// Implements IMTBSwitch.SetOnOffCmd
        /// </summary>
        /// <param name="onOff">on/off switch</param>
        /// <param name="mode">execution mode</param>
        /// <param name="timeout">timeout to wait</param>
        /// <returns>true if successful</returns>
        protected override bool SetOnOffCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            if (!((MTBCtrlDeviceXCiteExacte)m_Device).IsLampReady)
                return false;

            MTBOnOff tmpOnOff = IsMonitoring ? m_OnOff : ReadOnOff();

            // Switching to the current state returns false and sends nothing.
            if (onOff == tmpOnOff)
                return false;

            string strCmd = onOff == MTBOnOff.On ? "bb" : "ss";
            
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
            if (!((MTBCtrlDeviceXCiteExacte)m_Device).Send(strCmd))
                return false;

            if (!DoSynchronous(mode, timeout))
                return false;

            return true;
        }

        /// <summary>
        /// returns the on/off status
        /// </summary>
        /// <remarks>the parameterized value does not actually out the hardware status
        /// but instead will be the member variable read-out during monitoring.
        /// Therefore a disconnected physical hardware would still be reported because
        /// the device instance wasn't informed about the missing connection so far</remarks>
        /// <returns>the on/off status</returns>
        protected override MTBOnOff ReadOnOff()
        {
            // int.MinValue is the device's failed-read marker and is reported as Off.
            int statusByte = ((MTBCtrlDeviceXCiteExacte)m_Device).StatusByte;
            if (statusByte == int.MinValue)
                return MTBOnOff.Off;

            // Bit 1 is the lamp state. For example, status 18 (binary 10010) gives On.
            int lightOn = (statusByte >> 1) & 1;

            return lightOn == 1 ? MTBOnOff.On : MTBOnOff.Off;
        }

        /// <summary>
        /// over-ridden to ensure that only allowed positions are reachable.
        /// In addition, HW-status is tried to be covered
        /// </summary>
        /// <param name="position">position AD-value</param>
        public override void UpdatePosition(int position)
        {
            // The position within m_MaxADDeviation of the maximum counts as NearLimit, and of the
            // minimum as FarLimit; the maximum is tested first. Leaving a limit raises its cleared
            // event first. Entering one raises its event only once, so repeated readings at the
            // same limit stay quiet.
            base.UpdatePosition(position);

            if (MTBTool.IsInRange(position, m_MaxPositionADValue, m_MaxADDeviation))
            {
                if (m_IsOnLimit == MTBLimits.Upper)
                {
                    OnHWLimitReached(false, m_IsOnLimit);
                    m_IsOnLimit = MTBLimits.None;
                }

                if (m_IsOnLimit != MTBLimits.Lower)
                    OnHWLimitReached(true, MTBLimits.Lower);

                m_IsOnLimit = MTBLimits.Lower;
            }
            else
            {
                if (MTBTool.IsInRange(position, m_MinPositionADValue, m_MaxADDeviation))
                {
                    if (m_IsOnLimit == MTBLimits.Lower)
                    {
                        OnHWLimitReached(false, m_IsOnLimit);
                        m_IsOnLimit = MTBLimits.None;
                    }

                    if (m_IsOnLimit != MTBLimits.Upper)
                        OnHWLimitReached(true, MTBLimits.Upper);

                    m_IsOnLimit = MTBLimits.Upper;
                }
                else
                {
                    if (m_IsOnLimit != MTBLimits.None)
                        OnHWLimitReached(false, m_IsOnLimit);
                    m_IsOnLimit = MTBLimits.None;
                }
            }
        }

        /// <summary>
        /// reads the position from the device and updates the internal position value
        /// </summary>
        public override void DoPositionChangedMonitoring()
        {
            int pos = ReadPosition();
            UpdatePosition(pos);
        }

        /// <summary>
        /// Monitoring function for LAMP_
        /// </summary>
        /// <param name="bitNr">the StatusByte bit number</param>
        /// <param name="data">the current data</param>
        /// <param name="isSet">true if set</param>
        /// <param name="wasSet">true if set before</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public override void DoStatusByteMonitoring(int bitNr, int data, bool isSet, bool wasSet)
        {
            // Synchronized on this instance, so status callbacks do not interleave. Exceptions are
            // swallowed to keep the monitoring loop running.
            try
            {
                if (bitNr == m_PositionStatusBit)
                {
                    // Only the rising edge of bit 15 (iris stopped) starts a settle check.
                    if (isSet && !wasSet)
                        MTBThreadPool.StartThread(m_SettledThreadID, null);
                }
                else if (bitNr == 1)
                {
                    // data is the single bit value 0 or 1. OnOnOffChanged runs before m_OnOff is
                    // updated.
                    MTBOnOff onOff = (data == 1) ? MTBOnOff.On : MTBOnOff.Off;

                    OnOnOffChanged(onOff);
                    m_OnOff = onOff;

                    // Either edge of the lamp bit starts a settle check.
                    if ((!isSet && wasSet) || (isSet && !wasSet))
                        MTBThreadPool.StartThread(m_SettledThreadID, null);
                }
            }
            catch (Exception)
            {
            }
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
            }
            catch
            { }
            finally
            {
                // base.Dispose runs even if logging throws.
                base.Dispose(disposing);
            }
        }
        
        #endregion
    }
}
