using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Controls all reflector changers on the Can29Stands micrscop stand.
    /// </summary>
    public class MTBCtrlReflectorChangerAurora : MTBCtrlReflectorChangerCan29Stands
    {
        /// <summary>
        /// Constructor. Inits the Device member of MTBCtrlComponent.
        /// </summary>
        /// <param name="device">specifying the device this component belongs to.</param>
        public MTBCtrlReflectorChangerAurora(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
