namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class implements HXP120 device  
    /// </summary>
    public class MTBCtrlCan29HXP120Device : MTBCtrlCan29Device
    {
        /// <summary>
        /// Initializes a new instance of the MTBCtrlCan29HXP120Device class
        /// </summary> 
        public MTBCtrlCan29HXP120Device(MTBCtrlRoot root)
            : base(root)
        {
            // Application name for the HXP120 device; it must match the name the hardware reports.
            m_ApplicationNameDefine = "LEJ_Motorst";
        }
    }
}
