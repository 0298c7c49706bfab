namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Base driver for CAN-2.9 stage controllers.
    /// </summary>
    public class MTBCtrlCan29StageDevice : MTBCtrlCan29Device
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MTBCtrlCan29StageDevice"/> class.
        /// </summary>
        /// <param name="root">The root.</param>
        public MTBCtrlCan29StageDevice(MTBCtrlRoot root) : base(root)
        {
            // The stage device sets its application name define to the empty string, not to a name
            // of its own.
            m_ApplicationNameDefine = string.Empty;
        }
    }
}
