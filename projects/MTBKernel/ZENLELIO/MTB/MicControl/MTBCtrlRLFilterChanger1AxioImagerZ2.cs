/*
 * A changer control that forwards its device to MTBCtrlChangerCan29Stands and adds nothing else.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlRLFilterChanger1AxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrlRLFilterChanger1AxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
