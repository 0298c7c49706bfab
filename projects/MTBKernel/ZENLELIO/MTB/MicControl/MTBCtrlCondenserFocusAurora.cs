namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Handles Condenser Focus Axe
    /// </summary>
    public class MTBCtrlCondenserFocusAurora : MTBCtrlFocusCan29Stands
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">specifying the device this axis belongs to.</param>
        public MTBCtrlCondenserFocusAurora(MTBCtrlDevice device)
            : base(device)
        {
            // The condenser focus axis has no handwheel on/off control, so the base class must not
            // offer or send it.
            m_HasHandwheelOnOff =  false;
        }
    }
}
