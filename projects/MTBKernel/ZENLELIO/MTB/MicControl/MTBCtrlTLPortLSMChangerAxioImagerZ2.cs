/*
 * A changer control that defines no members beyond forwarding its device to
 * MTBCtrlChangerCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlTLPortLSMChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrlTLPortLSMChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
