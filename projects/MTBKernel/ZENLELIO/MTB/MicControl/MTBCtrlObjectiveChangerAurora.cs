using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Controls all objective changers on the Can29Stands micrscop stand.
    /// </summary>
    public class MTBCtrlObjectiveChangerAurora : MTBCtrlObjectiveChangerCan29Stands
    {
        /// <summary>
        /// Constructor. Inits the Device member of MTBCtrlComponent.
        /// </summary>
        /// <param name="device">specifying the device this component belongs to.</param>
        public MTBCtrlObjectiveChangerAurora(MTBCtrlDevice device) : base(device)
        {
        }
    }
}
