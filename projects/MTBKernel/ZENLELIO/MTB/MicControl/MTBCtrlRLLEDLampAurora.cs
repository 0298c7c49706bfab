using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Handles RL LED lamp
    /// </summary>
    public class MTBCtrlRLLEDLampAurora : MTBCtrlLampCan29Stands, IMTBRLHalogenLamp
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">Owner of the lamp</param>
        public MTBCtrlRLLEDLampAurora(MTBCtrlDevice device)
            : base(device)
        {
            // The base lamp type is replaced so this reflected light LED lamp reports as an LED
            // lamp while using the halogen lamp interface.
            m_LampType = MTBLampType.LED;
        }
    }
}
