/*
 * A changer control with no code of its own that forwards its device to MTBCtrlChangerCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlTLFilterChanger2AxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrlTLFilterChanger2AxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
