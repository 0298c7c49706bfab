 namespace ZENLELIO.MTB.MicControl
{
    using System;
    using System.Xml;
    using System.Threading;

    using ZENLELIO.MTB.Api;

    /// <summary>
    /// Generic implementation for a XCite Exacte changer component
    /// </summary>
    public class MTBCtrlChangerXCiteExacte : MTBCtrlChanger
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="device">XCite Exacte device</param>
        public MTBCtrlChangerXCiteExacte(MTBCtrlDevice device)
            :
			base(device)
        {
            m_IsCan29 = false;
        }

		#endregion

		#region private methods

        /// <summary>
        /// generic implementation
        /// </summary>
        /// <param name="position">position to move to</param>
        /// <returns>tring for XCite Exacte</returns>
        protected virtual string GetSetPositionCmdString(int position)
        {
            // An empty string makes SetPositionCmd fail, so derived classes must supply a command.
            return String.Empty;
        }

        /// <summary>
        /// handles executed moves in the monitoring thread
        /// </summary>
        /// <param name="oldPosition">pos before move</param>
        /// <param name="newPosition">readout new position</param>
        protected virtual void HandlePositionMonitoring(int oldPosition, int newPosition)
        {
            // Int32.MinValue means no move was requested. A requested move counts as settled only
            // when the reading matches the target and the previous reading, i.e. it is stable
            // across two callbacks.
            if (m_TargetPosition != Int32.MinValue)
            {
                if (newPosition == m_TargetPosition && oldPosition == newPosition)
                {
                    OnSettled(newPosition);
                    m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                    base.m_SettledEvent.Set();
                }
            }
            else if (newPosition != 0 && oldPosition != newPosition)
            {
                OnSettled(newPosition);
            }
        }

        /// <summary>
        /// Changes the position monitoring priority and writes the settled
		/// event
		/// </summary>
		/// <param name="position">the target position to write in </param>
        protected virtual void OnSettled(int position)
        {
            // Restores the priority that SetPositionCmd lowered while the move runs.
            base.ChangePositionMonitoring(MTBMonitoringPriorities.High);
            base.UpdateSettled(position);
        }

		#endregion

		#region public methods

        /// <summary>
        /// Initializes the component state from xml data
        /// </summary>
        /// <remarks>Override this to provide extended state variables</remarks>
        /// <param name="node">node to initialize from</param>
        /// <param name="toCompare">on this base should be initialized</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");

            base.InitFromXML(node, toCompare);
        }

		/// <summary>
		/// Locks this instance
		/// </summary>
		/// <param name="clientID">unique client id for this lock</param>
		/// <returns>true if successful</returns>
        public override bool Lock(string clientID)
        {
            if (!base.Lock(clientID))
                return false;

            // The front panel is locked only for components with command access. A failed panel
            // command fails the lock.
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) != 0)
                if (!((MTBCtrlDeviceXCiteExacte)m_Device).LockUnlockFrontPanelCmd(true))
                    return false;

            return true;
        }
        
		/// <summary>
		/// Unlocks this instance
		/// </summary>
		/// <param name="clientID">unique client id</param>
		/// <returns>true if successful</returns>
        public override bool Unlock(string clientID)
        {
            if (!base.Unlock(clientID))
                return false;

            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) != 0)
                if (!((MTBCtrlDeviceXCiteExacte)m_Device).LockUnlockFrontPanelCmd(false))
                    return false;
            
			return true;
        }

        /// <summary>
        /// moves to the given position
        /// </summary>
		/// <param name="position">to set</param>
		/// <param name="mode">operational mode</param>
		/// <param name="timeout">timeout to wait for after move was</param>
        /// <returns>true if successful</returns>
        protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            if (!((MTBCtrlDeviceXCiteExacte)m_Device).IsLampReady)
                return false;

            // Base checks run first; this method adds the range and duplicate checks.
            if (!base.SetPositionCmd(position, mode, timeout))
                return false;

            int currentPos = m_Position;
            int targetPos = position;

            if ((mode & MTBCmdSetModes.Relative) != 0)
            {
                targetPos = currentPos + position;
                
                //for et10 we could have 6 filters, so the max_position should be set to 6.
                //this results in 6 mod 7         = 6 (for et10)
                //               5 mod 7          = 5 (for et10)
                //               0 mod 7          = 0 (for et10)   this would be a conflict to the RELATIVE mode because
                //               it calls the SetPositionCmd with "0" which will return without any error at the beginning
                //               while the required position is moved indeed. This leads to the result that the position has
                //               reached but not stored somewhere. This must be corrected with the next check
                //               -1 + 7 = +6 (for et10)
                targetPos %= m_MaxPosition;
                // C# % keeps the sign of the dividend. With m_MaxPosition 6: current 1, move -2
                // gives -1, then 5; current 4, move +2 gives 0, then 6.
                if (targetPos <= 0)
                    targetPos += m_MaxPosition;                
            }


            // Valid absolute positions are 1..m_MaxPosition.
            if (targetPos <= 0 ||
                targetPos > m_MaxPosition)
                return false;

            if (targetPos == currentPos)
                return false;
            
            // Re-requesting the pending target returns false while that move is still open.
            if (targetPos == m_TargetPosition)
                return false;

            // Set before sending so monitoring can recognise the arrival.
            m_TargetPosition = targetPos;
            OnTargetPositionChanged((short)targetPos);

            string strCmd = GetSetPositionCmdString(targetPos);
            
            if (strCmd == String.Empty)
            {
                m_TargetPosition = Int32.MinValue;
                return false;
            }

            if (!((MTBCtrlDeviceXCiteExacte)m_Device).Send(strCmd))
            {
                m_TargetPosition = Int32.MinValue;
                return false;
            }

            // Lower priority during the move; OnSettled sets it back to HIGH.
            base.ChangePositionMonitoring(MTBMonitoringPriorities.Normal);

            if (!DoSynchronous(mode, timeout))
                return false;
			
			return true;
        }

		#endregion

		#region IDisposable implementation

        /// <summary>
        /// Implements MTBCtrlChanger.Dispose
        /// </summary>
        /// <remarks>Will be called by the shell after an instance shall be removed</remarks>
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
                base.Dispose(disposing);
            }
        }

		#endregion
    }
}
