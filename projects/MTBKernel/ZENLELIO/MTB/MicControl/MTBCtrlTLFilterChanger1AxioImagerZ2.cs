/*
 * A changer control that adds nothing and hands its device to MTBCtrlChangerCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlTLFilterChanger1AxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrlTLFilterChanger1AxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
