namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class for control private Aurora communication
    /// </summary>
    public class MTBCtrlDeviceAurora : MTBCtrlDeviceCan29Stands
    {
        /// <summary>
        /// Constructor, inits the application name defines for Aurora
        /// </summary>
        /// <param name="root">MTBCtrlRoot to add Device</param>
        public MTBCtrlDeviceAurora(MTBCtrlRoot root)
            : base(root)
        {
            // Overrides the name define set by the base device so the stand is identified by the
            // Aurora value rather than the generic one.
            m_ApplicationNameDefine = "AUR";
        }
    }
}
