using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Abstract class for Motorized Axe
    /// </summary>
    public class MTBCtrlServoAurora : MTBCtrlServoCan29Stands
    {
        /// <summary>
		/// Constructor
		/// </summary>
        /// <param name="device">specifying the device this axis belongs to.</param>
        public MTBCtrlServoAurora(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
