/*
 * Adds no behaviour of its own: the LSM 800 emission filter changer reuses the stand-alone CAN29
 * filter changer base as is.
 */
using log4net;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTCtrlEmissionFilterChangerLsm800 : MTBRTCtrlCan29StandAloneFilterChangerLSM
    {
        public MTBRTCtrlEmissionFilterChangerLsm800(MTBCtrlDevice device) : base(device)
        {
            
        }
    }
}
