using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Laser of an LSM laser module.
    /// </summary>
    public class MTBRTCtrlLaserLSM : MTBRTCtrlLaser
    {
        public MTBRTCtrlLaserLSM(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
