/*
 * A changer control with no code of its own beyond passing its device to
 * MTBCtrlChangerCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlRLFilterChanger2AxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrlRLFilterChanger2AxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
