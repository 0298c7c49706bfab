namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Controls the Transmitted Light Shutter on Can29-Microscope Stands.
    /// </summary>
    public class MTBCtrlTLShutterAurora : MTBCtrlShutterCan29Stands
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MTBCtrlTLShutterAurora"/>
        /// class.
        /// </summary>
        /// <param name="device">Device the MTBCtrlShutter belongs to.</param>
        public MTBCtrlTLShutterAurora(MTBCtrlDevice device) : base(device)
        {
        }
    }
}
