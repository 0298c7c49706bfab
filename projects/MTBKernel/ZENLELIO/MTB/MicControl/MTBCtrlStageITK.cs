namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Control class of a MTBCan29StageITK.
    /// </summary>
    public class MTBCtrlStageITK : MTBCtrlCan29Stage
    {
        /// <summary>
        /// Stage for this axis type; it only passes the device to its base class.
        /// </summary>
        public MTBCtrlStageITK(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
