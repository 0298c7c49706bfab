using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
   /// <summary>
   /// AV200 Halogenlampe im Durchlicht 
   /// </summary>
    public class MTBCtrlTLHalogenLampAxiovert200 : MTBCtrlHalogenLampAxioPlanVert, IMTBTLHalogenLamp
    {
        #region Konstruktoren
        
        /// <summary>
        /// AV200 Halogenlampe im Durchlicht 
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlTLHalogenLampAxiovert200(MTBCtrlDevice device) :
            base(device)
        {
        }

        #endregion

    }
}
