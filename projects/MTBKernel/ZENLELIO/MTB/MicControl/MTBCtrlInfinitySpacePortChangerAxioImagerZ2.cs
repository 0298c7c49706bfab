/*
 * A changer control that defines no members beyond a constructor handing its device to
 * MTBCtrlChangerCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlInfinitySpacePortChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrlInfinitySpacePortChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
