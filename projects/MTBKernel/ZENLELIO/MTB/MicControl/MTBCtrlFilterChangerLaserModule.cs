using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Filter changer of the laser module; adds nothing to the stand-alone changer base class
    /// beyond the interface.
    /// </summary>
    public class MTBCtrlFilterChangerLaserModule : MTBCtrlCan29StandAloneChanger, IMTBFilterChanger
    {
        /// <summary>
        /// Initializes a new instance of the MTBCtrlFilterChangerLaserModule class
        /// </summary> 
        public MTBCtrlFilterChangerLaserModule(MTBCtrlDevice device)
            : base(device)
        { }        
    }
}
