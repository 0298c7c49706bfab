using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl {
    /// <summary>
    /// Kernel Pollux Axis for Nikon type stages. 
    /// These stages are calibrated with the maximum travel distance.
    /// </summary>
    public class MTBCtrlStageAxisPollux : MTBCtrlStageAxisTango {
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="device">Device that references this component.</param>
        public MTBCtrlStageAxisPollux(MTBCtrlDevice device) : base(device) {
            // Calibration is not offered to callers and no software limits are kept; the axis
            // calibrates itself to the full travel range.
            m_CalibrationModes = MTBCalibrationModes.None;
            m_HasLoadWork = false;
            m_HasSWLimit = MTBLimits.None;
        }

        /// <summary>
        /// The kernel component starts monitoring the status of the device it represents
        /// by registering events at the device.
        /// </summary>
        /// <param name="clientID">ID of the caller.</param>
        /// <returns>true if the start was successful, false otherwise.</returns>
        public override bool StartMonitoring(string clientID) {
            // Read before the base call, because after it the axis always counts as monitoring.
            bool wasMonitoringBefore = IsMonitoring;

            if(!base.StartMonitoring(clientID)) {
                return false;
            }

            // If this is not our registration, ignore because this configuration can be set only once.
            if(!wasMonitoringBefore) {
                // do calibration with the max available travel distance
                CalibrateCmd(MTBCalibrationModes.MTBCalModeTravelRange, MTBCmdSetModes.Default, 0);
            }
            return true;
        }

      /// <summary>
      /// Calibrate the axis.
      /// </summary>
      /// <returns>True if calibration was accepted, false otherwise.</returns>
      internal bool CalibrateCmd() {
        // Same travel-range calibration as the one done on the first StartMonitoring; it returns
        // whether the command was accepted.
        return CalibrateCmd(MTBCalibrationModes.MTBCalModeTravelRange, MTBCmdSetModes.Default, 0);
      }
   }
}
