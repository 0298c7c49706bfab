using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// class supports Lamp control for Axiovert 200
	/// </summary>
	public class MTBCtrlTLLEDLampAxiovert200 : MTBCtrlHalogenLampAxioPlanVert, IMTBTLHalogenLamp
	{
        #region constructor and destructor
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlTLLEDLampAxiovert200(MTBCtrlDevice device)
            : base(device)
        {
            // Replaces the base lamp type after the base constructor runs, so this lamp is
            // reported as a transmitted-light LED lamp through the halogen lamp interface.
            this.m_LampType = MTBLampType.LED;
        }
        #endregion

    }
}
