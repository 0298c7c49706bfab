/*
 * Provides the Axiovert 200 reflector changer, reusing the AxioPlanVert reflector changer without
 * additions.
 */
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Declares only a constructor that forwards the device to the base.
    /// </summary>
    public class MTBCtrlReflectorChangerAxiovert200 : MTBCtrlReflectorChangerAxioPlanVert 
    {

        /// <summary>
        /// Axiovert 200 Reflektorrevolver
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlReflectorChangerAxiovert200(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
