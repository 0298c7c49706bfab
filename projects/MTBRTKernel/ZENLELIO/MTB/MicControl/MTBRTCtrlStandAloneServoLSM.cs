using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Stand-alone CAN29 servo of the LSM (laser attenuator, pinhole axes).
    /// </summary>
    public class MTBRTCtrlStandAloneServoLSM : MTBCtrlCan29StandAloneServo
    {
        public MTBRTCtrlStandAloneServoLSM(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
