using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    //------------------------------------------------------------------------
    public class MTBRTCtrlCan29StandAloneFilterChangerLSM : MTBRTCtrlStandAloneChangerLSM, IMTBFilterChanger
    {

        //------------------------------------------------------------------------
        public MTBRTCtrlCan29StandAloneFilterChangerLSM(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
