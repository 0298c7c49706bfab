using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// class supports Lamp control for Axiovert 200
    /// </summary>
    public class MTBCtrlRLLEDLampAxiovert200 : MTBCtrlHalogenLampAxioPlanVert, IMTBRLHalogenLamp
    {
        #region constructor and destructor
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlRLLEDLampAxiovert200(MTBCtrlDevice device)
            : base(device)
        {
            // Overrides the lamp type the base halogen constructor set, so the toolbox treats this
            // as a reflected-light LED lamp while it keeps the shared halogen control behaviour.
            this.m_LampType = MTBLampType.LED;
        }
        #endregion
    }
}
