/*
 * A lamp control that inherits all behavior and gives its device to MTBCtrlLampCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlRLHalogenLampAxioImagerZ2 : MTBCtrlLampCan29Stands
	{
        public MTBCtrlRLHalogenLampAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
