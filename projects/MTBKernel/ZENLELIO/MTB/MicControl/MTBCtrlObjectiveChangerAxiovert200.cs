using log4net;
using ZENLELIO.MTB.Api;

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
