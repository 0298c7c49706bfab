using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Handles TL Halogen lamp
    /// </summary>
    public class MTBCtrlTLHalogenLampAurora : MTBCtrlLampCan29Stands, IMTBTLHalogenLamp
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">Owner of the lamp</param>
        public MTBCtrlTLHalogenLampAurora(MTBCtrlDevice device) : base(device)
        {
        }
    }
}
