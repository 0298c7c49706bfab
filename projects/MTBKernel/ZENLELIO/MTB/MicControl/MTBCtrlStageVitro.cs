using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Vitro class for the stage
    /// </summary>
    public class MTBCtrlStageVitro : MTBCtrlStageTango
    {
        #region Constructor
        /// <summary>
        /// Adds no behaviour of its own; all stage handling comes from the Tango stage base class.
        /// </summary>
        public MTBCtrlStageVitro(MTBCtrlDevice device)
            : base(device)
        {
        }
        #endregion
    }
}
