using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Filterschieber im Auflicht (RLExtFilter)
    /// </summary>
    public class MTBCtrlRLExtFilterWheelChangerAxiovert200 : MTBCtrlRLExtFilterWheelChangerAxioPlanVert 
    {

        /// <summary>
        /// Filterschieber im Auflicht (RLExtFilter)
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlRLExtFilterWheelChangerAxiovert200(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
