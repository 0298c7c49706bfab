using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Controls all Neutral Density-Filter on the Aurora microscop stand
    /// (FL-Attenuator)
    /// </summary>
    public class MTBCtrlFLAttenuatorAurora : MTBCtrlChangerCan29Stands, IMTBFilterChanger
    {
		/// <summary>
		/// Constructor. Inits the Device member of MTBCtrlComponent.
		/// </summary>
		/// <param name="device">specifying the device this component belongs to.</param>
        public MTBCtrlFLAttenuatorAurora(MTBCtrlDevice device) : base(device)
        {
        }
    }
}
