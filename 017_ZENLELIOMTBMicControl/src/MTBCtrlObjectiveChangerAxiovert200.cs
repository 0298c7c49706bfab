using log4net;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Api.Communication;
using ZENLELIO.MTB.Api.Helper;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Axiovert 200 Objektivrevolver
    /// </summary>
    public class MTBCtrlObjectiveChangerAxiovert200 : MTBCtrlObjectiveChangerAxioPlanVert 
    {

        /// <summary>
        /// Axiovert 200 Objektivrevolver
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlObjectiveChangerAxiovert200(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
