namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Handles RL aperture stop
    /// </summary>
    public class MTBCtrlRLApertureStopAurora : MTBCtrlServoCan29Stands
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">specifying the device this axis belongs to.</param>
        public MTBCtrlRLApertureStopAurora(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
