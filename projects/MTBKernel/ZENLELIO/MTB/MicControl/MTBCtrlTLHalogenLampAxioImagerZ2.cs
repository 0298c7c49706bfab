/*
 * A lamp control that inherits all behavior and passes its device to MTBCtrlLampCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlTLHalogenLampAxioImagerZ2 : MTBCtrlLampCan29Stands
	{
        public MTBCtrlTLHalogenLampAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
