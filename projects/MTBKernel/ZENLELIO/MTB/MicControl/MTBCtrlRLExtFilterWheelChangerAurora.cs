using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Controls all external reflected light filter wheels 
    /// on the Aurora microscop stands.
    /// </summary>
    public class MTBCtrlRLExtFilterWheelChangerAurora : MTBCtrlChangerCan29Stands, IMTBFilterChanger
    {
		/// <summary>
		/// Constructor. Inits the Device member of MTBCtrlComponent.
		/// </summary>
		/// <param name="device">specifying the device this component belongs to.</param>
        public MTBCtrlRLExtFilterWheelChangerAurora(MTBCtrlDevice device) : base(device)
        {
        }
    }
}
