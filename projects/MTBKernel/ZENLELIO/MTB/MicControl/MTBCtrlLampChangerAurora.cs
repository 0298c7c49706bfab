using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
    /// Controls all lamp changers on the Can29Stands micrscop stand.
	/// </summary>
	public class MTBCtrlLampChangerAurora : MTBCtrlChangerCan29Stands, IMTBLampChanger
	{
		/// <summary>
		/// Constructor. Inits the Device member of MTBCtrlComponent.
		/// </summary>
		/// <param name="device">specifying the device this component belongs to.</param>
        public MTBCtrlLampChangerAurora(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
