namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class to control a MTB device of type fluorescence led
    /// </summary>
    public class MTBCtrlDeviceAlbireo : MTBCtrlDeviceFluorescenceLED
    {
    #region Construction
        ////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="root">MTB ctrl root. </param>
        public MTBCtrlDeviceAlbireo(MTBCtrlRoot root)
            : base(root)
        {
            // Same device behavior as the fluorescence LED device, with only the application name
            // define changed.
            m_ApplicationNameDefine = "ALB";
        }
    #endregion Construction
    }
}
