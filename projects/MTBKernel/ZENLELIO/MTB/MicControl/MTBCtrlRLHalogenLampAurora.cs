using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Handles RL Halogen lamp
    /// </summary>
    public class MTBCtrlRLHalogenLampAurora : MTBCtrlLampCan29Stands, IMTBRLHalogenLamp
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">Owner of the lamp</param>
        public MTBCtrlRLHalogenLampAurora(MTBCtrlDevice device) : base(device)
        {
        }
    }
}
