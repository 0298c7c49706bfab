namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Driver for the stage controlled by an MCU2008.
    /// </summary>
    public class MTBCtrlStageMCU2008 : MTBCtrlCan29Stage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MTBCtrlStageMCU2008"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        public MTBCtrlStageMCU2008(MTBCtrlDevice device) : base(device)
        {
        }
    }
}
