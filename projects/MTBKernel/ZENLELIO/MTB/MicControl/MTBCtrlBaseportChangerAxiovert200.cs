using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Axiovert 200 Basisportumschalter 
    /// </summary>
    public class MTBCtrlBaseportChangerAxiovert200 : MTBCtrlBaseportChangerAxioPlanVert 
    {
        
        /// <summary>
        /// Axiovert 200 Basisportumschalter 
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlBaseportChangerAxiovert200(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
