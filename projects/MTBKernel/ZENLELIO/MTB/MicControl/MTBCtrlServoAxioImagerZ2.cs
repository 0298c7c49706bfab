/*
 * A servo control that adds nothing and passes its device to MTBCtrlServoCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlServoAxioImagerZ2 : MTBCtrlServoCan29Stands
	{
        public MTBCtrlServoAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
