using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// CAN29 implementation of the MTB component FluoArcLamp. It implements the interface
	/// <see cref="IMTBCtrlFluorescenceLamp"/>.
	/// </summary>
    public class MTBCtrlCan29FluoArcLamp : MTBCtrlCan29FluorescenceLamp
    {
        /// <summary>
        /// Behaves exactly like MTBCtrlCan29FluorescenceLamp; only the component type differs.
        /// </summary>
        public MTBCtrlCan29FluoArcLamp(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
