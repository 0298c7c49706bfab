/*
 * A servo control whose behavior comes wholly from MTBCtrlServoCan29Stands, given its device.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlTLFieldStopAxioImagerZ2 : MTBCtrlServoCan29Stands
	{
        public MTBCtrlTLFieldStopAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
