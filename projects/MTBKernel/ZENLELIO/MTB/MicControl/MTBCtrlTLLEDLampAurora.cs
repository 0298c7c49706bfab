using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Handles TL LED lamp
    /// </summary>
    public class MTBCtrlTLLEDLampAurora : MTBCtrlLampCan29Stands, IMTBTLHalogenLamp
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">Owner of the lamp</param>
        public MTBCtrlTLLEDLampAurora(MTBCtrlDevice device)
            : base(device)
        {
            // The base lamp type is replaced so this transmitted light LED lamp reports as an LED
            // lamp while using the halogen lamp interface.
            m_LampType = MTBLampType.LED;
        }
    }
}
