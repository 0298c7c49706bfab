/*
 * A changer control with no behavior of its own that passes its device to
 * MTBCtrlChangerCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlFLAttenuatorAxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrlFLAttenuatorAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
