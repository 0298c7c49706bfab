/*
 * A servo control that defines no members beyond forwarding its device to MTBCtrlServoCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlRLAttenuatorAxioImagerZ2 : MTBCtrlServoCan29Stands
	{
        public MTBCtrlRLAttenuatorAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
