/*
 * A changer control that inherits all behavior and passes its device to MTBCtrlChangerCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlLampChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrlLampChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
