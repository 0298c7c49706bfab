/*
 * Provides the Axiovert 200 RL rearport changer as a thin subclass of the shared AxioPlanVert
 * changer.
 */
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Declares no overrides or fields of its own.
    /// </summary>
    public class MTBCtrlRLRearportChangerAxiovert200 : MTBCtrlRLRearportChangerAxioPlanVert 
    {


        /// <summary>
        /// Axiovert 200 Auflicht Rearportumschalter 
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlRLRearportChangerAxiovert200(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
