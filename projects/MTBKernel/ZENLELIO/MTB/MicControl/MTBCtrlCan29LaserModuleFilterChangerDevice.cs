namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class implements can29 laser module filter changer device  
    /// </summary>
    public class MTBCtrlCan29LaserModuleFilterChangerDevice : MTBCtrlCan29Device
    {
        /// <summary>
        /// Initializes a new instance of the MTBCtrlCan29LaserModuleFilterChangerDevice class
        /// </summary> 
        public MTBCtrlCan29LaserModuleFilterChangerDevice(MTBCtrlRoot root)
            : base(root)
        {
            // Application name for the laser module filter changer; it must match the name the
            // hardware reports.
            m_ApplicationNameDefine = "MC-1-2-SM";
        }
    }
}
