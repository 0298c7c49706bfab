/*
 * Provides the Axiovert 200 condenser aperture stop by reusing the shared AxioPlanVert
 * implementation unchanged.
 */
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Declares no members of its own, so all behavior is inherited.
    /// </summary>
    public class MTBCtrlCondenserApertureStopAxiovert200 : MTBCtrlCondenserApertureStopAxioPlanVert 
    {

        /// <summary>
        /// Kondensor
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlCondenserApertureStopAxiovert200(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
