
namespace ZENLELIO.MTB.MicControl {
    /// <summary>
    /// Kernel class to control Tango stages in the Pollux.
    /// This class is needed specifically for the Pollux due to 
    /// multiple different stage types and their unique calibrations.
    /// </summary>
    public class MTBCtrlStagePollux : MTBCtrlStageTango {
        /// <summary>
        /// Constructor
        /// </summary>
        public MTBCtrlStagePollux(MTBCtrlDevice device)
            : base(device) {
        }
        /// <summary>
        /// Drive the axes to the electical end position and then activate the 
        /// calibration
        /// </summary>
        internal bool CalibrateCmd() {
            // Y is calibrated only if the X calibration was accepted; the result is false if
            // either one is refused.
            bool ret = false;

            if (((MTBCtrlStageAxisPollux)m_XAxis).CalibrateCmd()) {
                ret = ((MTBCtrlStageAxisPollux)m_YAxis).CalibrateCmd();
            }
            return ret;
        }
    }
}
