using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
    /// Controls all sideport changers on the Can29Stands micrscop stand.
	/// </summary>
	public class MTBCtrlSideportPortChangerAurora : MTBCtrlChangerCan29Stands, IMTBSideportChanger
	{
		/// <summary>
		/// Constructor. Inits the Device member of MTBCtrlComponent.
		/// </summary>
		/// <param name="device">specifying the device this component belongs to.</param>
        public MTBCtrlSideportPortChangerAurora(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
