namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Controls the Reflected Light Shutter on Can29-Microscope Stands.
    /// </summary>
    public class MTBCtrlRLShutterAurora : MTBCtrlShutterCan29Stands
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MTBCtrlRLShutterAurora"/> 
        /// class.
        /// </summary>
        /// <param name="device">
        /// Device that owns the Shutter.
        /// </param>
        public MTBCtrlRLShutterAurora(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
