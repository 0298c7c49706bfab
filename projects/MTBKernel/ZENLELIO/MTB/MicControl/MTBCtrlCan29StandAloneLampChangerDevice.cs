namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class implements can29 stand lamp changer device  
    /// </summary>
    public class MTBCtrlCan29StandAloneLampChangerDevice : MTBCtrlCan29Device
    {
        /// <summary>
        /// Initializes a new instance of the MTBCtrlCan29StandAloneLampChangerDevice class
        /// </summary> 
        public MTBCtrlCan29StandAloneLampChangerDevice(MTBCtrlRoot root)
            : base(root)
        {
            // Application name this device class is bound to; it must match the name the hardware
            // reports.
            m_ApplicationNameDefine = "UNI_Ext_LampMirror";
        }
    }
}
