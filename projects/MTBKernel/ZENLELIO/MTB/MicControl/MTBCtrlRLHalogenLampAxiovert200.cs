using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// AV200  Halogenlampe im Auflicht 
    /// </summary>
    public class MTBCtrlRLHalogenLampAxiovert200 : MTBCtrlHalogenLampAxioPlanVert, IMTBRLHalogenLamp
    {
        #region Konstruktoren 

        /// <summary>
        /// AV200 Halogenlampe im Auflicht 
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlRLHalogenLampAxiovert200(MTBCtrlDevice device) 
            : base(device)
        {
        }

        #endregion

    }
}
