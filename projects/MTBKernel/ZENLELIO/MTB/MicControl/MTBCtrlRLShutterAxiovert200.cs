using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Einzelner Verschluß (RL)
    /// </summary>
    public class MTBCtrlRLShutterAxiovert200 : MTBCtrlRLShutterAxioPlanVert 
    {

        /// <summary>
        /// Einzelner Verschluß (RL)
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlRLShutterAxiovert200(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
