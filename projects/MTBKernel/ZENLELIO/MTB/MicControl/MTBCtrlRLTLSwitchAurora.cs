namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Controls the RLTLSwitch on the Aurora MicroscopStland.
    /// </summary>
    public class MTBCtrlRLTLSwitchAurora : MTBCtrlRLTLSwitchCan29Stands
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MTBCtrlRLTLSwitchAurora"/>
        /// class.
        /// </summary>
        /// <param name="device">Owner of the switch.</param>
        public MTBCtrlRLTLSwitchAurora(MTBCtrlDevice device) : base(device)
        {
        }
    }
}
