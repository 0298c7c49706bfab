/*
 * A servo control whose behavior comes entirely from MTBCtrlServoCan29Stands, built from a device.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlRLFieldStopAxioImagerZ2 : MTBCtrlServoCan29Stands
	{
        public MTBCtrlRLFieldStopAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
