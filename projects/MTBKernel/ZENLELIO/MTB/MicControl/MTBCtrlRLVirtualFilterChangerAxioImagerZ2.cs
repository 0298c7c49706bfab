/*
 * A changer control whose only member is a constructor passing its device to
 * MTBCtrlChangerCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlRLVirtualFilterChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrlRLVirtualFilterChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
