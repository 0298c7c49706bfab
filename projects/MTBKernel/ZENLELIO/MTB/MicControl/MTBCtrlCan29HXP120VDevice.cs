namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class implements HXP120 V device  
    /// </summary>
    public class MTBCtrlCan29HXP120VDevice : MTBCtrlCan29Device
    {
        /// <summary>
        /// Initializes a new instance of the MTBCtrlCan29HXP120VDevice class
        /// </summary> 
        public MTBCtrlCan29HXP120VDevice(MTBCtrlRoot root)
            : base(root)
        {
            // Application name for the HXP120 V model; it differs from the HXP120 only in this
            // suffix.
            m_ApplicationNameDefine = "LEJ_Motorst HXP120 V";
        }
    }
}
