using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Axiovert 200 Zwischenvergrößerungsrevolver
    /// </summary>
    public class MTBCtrlOptovarChangerAxiovert200 : MTBCtrlOptovarChangerAxioPlanVert 
    {

        /// <summary>
        /// Axiovert 200 Zwischenvergrößerungsrevolver
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlOptovarChangerAxiovert200(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
