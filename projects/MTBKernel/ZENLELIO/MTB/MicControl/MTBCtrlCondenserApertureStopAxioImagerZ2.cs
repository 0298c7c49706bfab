/*
 * A servo control that inherits all behavior from MTBCtrlServoCan29Stands and simply hands its
 * device to the base constructor.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlCondenserApertureStopAxioImagerZ2 : MTBCtrlServoCan29Stands
	{
        public MTBCtrlCondenserApertureStopAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
