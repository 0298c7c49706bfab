/*
 * A servo control that inherits everything and hands its device to MTBCtrlServoCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlRLApertureStopAxioImagerZ2 : MTBCtrlServoCan29Stands
	{
        public MTBCtrlRLApertureStopAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
