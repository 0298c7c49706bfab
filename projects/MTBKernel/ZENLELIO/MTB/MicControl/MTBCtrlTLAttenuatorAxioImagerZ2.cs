/*
 * A servo control that defines no members beyond passing its device to MTBCtrlServoCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlTLAttenuatorAxioImagerZ2 : MTBCtrlServoCan29Stands
	{
        public MTBCtrlTLAttenuatorAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
