using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Axiovert 200 Seitenportumschalter 
    /// </summary>
    public class MTBCtrlSideportChangerAxiovert200 : MTBCtrlSideportChangerAxioPlanVert 
    {

        /// <summary>
        /// Axiovert 200 Seitenportumschalter 
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlSideportChangerAxiovert200(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
