using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Lamp changer on its own CAN bus device; all behaviour comes from the stand-alone changer
    /// base class.
    /// </summary>
    public class MTBCtrlLampChangerStandAlone : MTBCtrlCan29StandAloneChanger, IMTBLampChanger
    {
        /// <summary>
        /// Initializes a new instance of the MTBCtrlLampChangerStandAlone class
        /// </summary> 
        public MTBCtrlLampChangerStandAlone(MTBCtrlDevice device)
            : base(device)
        { }
    }
}
