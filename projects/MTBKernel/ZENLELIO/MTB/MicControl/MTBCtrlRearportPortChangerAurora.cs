using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
    /// Controls all rearport changers on the Can29Stands micrscop stand.
	/// </summary>
	public class MTBCtrlRearportPortChangerAurora : MTBCtrlChangerCan29Stands, IMTBRearportChanger
	{
		/// <summary>
		/// Constructor. Inits the Device member of MTBCtrlComponent.
		/// </summary>
		/// <param name="device">specifying the device this component belongs to.</param>
        public MTBCtrlRearportPortChangerAurora(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
