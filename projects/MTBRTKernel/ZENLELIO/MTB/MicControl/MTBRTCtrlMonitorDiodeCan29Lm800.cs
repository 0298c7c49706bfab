
namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// MTBRTCtrlMonitorDiodeCan29Lm800 STANDALONE
    /// </summary>
    ///
    public class MTBRTCtrlMonitorDiodeCan29Lm800 : MTBRTCtrlCan29StandAloneMonitorDiode
    {
        /// <summary>
        /// MTBRTCtrlMonitorDiodeCan29Lm800 Constructor
        /// </summary>
        /// <param name="device"></param>
        public MTBRTCtrlMonitorDiodeCan29Lm800(MTBCtrlDevice device) : base(device) {}


    }
} /* namespace ZENLELIO.MTB.MicControl */
