/*
 * A changer control whose behavior comes entirely from MTBCtrlChangerCan29Stands, built from the
 * given device.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlTLVirtualFilterChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrlTLVirtualFilterChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
