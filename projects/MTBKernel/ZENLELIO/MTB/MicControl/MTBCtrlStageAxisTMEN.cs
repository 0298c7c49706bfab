/*
 * Represents one axis of a two-axis stage; the axis number picks which value the stage returns and
 * which calibration command goes to the device. Monitoring is started on the shared stage object
 * before the client is registered on this axis. Stopping unregisters the client and reports
 * whether no clients remain. Positions come from the stage's cached or freshly read values, and
 * calibration sends one device command while the component is marked busy.
 */
using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlStageAxisTMEN : MTBCtrlStageAxis
    {
        /// <summary>
        /// Static, so it is shared by every axis instance; a nested call that arrives while the
        /// stage is starting skips the stage call and only registers its client.
        /// </summary>
        private static bool m_MonitoringStarting = false;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="device">MTBCtrlDevice</param>
		/// <param name="axisNum">number of this axis 1 or 2</param>
        public MTBCtrlStageAxisTMEN(MTBCtrlDevice device, int axisNum
            ) : base(device)
        {
            m_IsCan29 = false;

			// Axis 1 selects the X value and the "101" calibration command; any other number
			// selects Y and "102".
			m_CanID = axisNum;
            m_CalibrationModes = MTBCalibrationModes.CalibN;
			m_CalibrationMode = MTBCalibrationModes.NoCalibration;
        }

        public override bool StartMonitoring(string clientID)
        {
            if (log.IsDebugEnabled)
                log.Debug("StartMonitoring ID " + clientID);
            if ((m_Accessibility & MTBAccessibility.ReadWrite) == 0)
                return false;

            // The flag is cleared right after the stage call, so later separate calls start stage
            // monitoring again.
            if (!m_MonitoringStarting)
            {
                m_MonitoringStarting = true;
                m_Stage.StartMonitoring(clientID);
                m_MonitoringStarting = false;
            }

            if (!this.RegisterClientMonitoring(clientID))
                return false;

            OnMTBMonitoringChanged(true, clientID);
			return true;
		}

        public override bool StopMonitoring(string clientID)
        {
            if (log.IsDebugEnabled)
                log.Debug("StopMonitoring ID " + clientID);
            if ((m_Accessibility & MTBAccessibility.ReadWrite) == 0)
                return false;

            if (!this.UnregisterClientMonitoring(clientID))
                return false;

            OnMTBMonitoringChanged(false, clientID);

            // Returns false while other clients are still registered, so true means the last
            // client has just been removed.
            if (m_MonitoringClientIDs.Count > 0)
                return false;

            return true;
        }
        /// <summary>
		/// read the stage position per axis
		/// scaling is 1 micron / digit
		/// </summary>
		/// <returns>returns the position</returns>
		public override Int32 ReadPosition()
		{
			// The cast requires the owning stage to be an MTBCtrlStageTMEN; the result is in
			// microns.
			int position = ((MTBCtrlStageTMEN)m_Stage).ReadPosition(m_CanID);
            return position;
		}
		#region Calibration
		//---------------------------------
		//Calibration
		//---------------------------------
		protected override bool CalibrateCmd(MTBCalibrationModes calMode, 
            MTBCmdSetModes mode, int timeout)
		{
            if (calMode == MTBCalibrationModes.CalibN)
			{
			    // Busy is reset on both the failure path and the success path so the component is
			    // never left busy.
			    m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
                string val;
                // Only the success of the exchange is checked; the answer text is ignored.
                if (!m_Device.SendRead(m_CanID == 1 ? "101" : "102", out val))
                {
                    m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                    return false;
                }

				//  Natural calibration has been done. There is 
				// no need of referencing.
				OnCalibrationChanged(MTBCalibrationModes.CalibN);
                this.m_CalibrationMode = MTBCalibrationModes.CalibN;

                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
            }
            else
            {
                // Any mode other than CalibN is rejected without sending anything to the device.
                return false;
            }
            return true;
        }
        #endregion
    }
}
