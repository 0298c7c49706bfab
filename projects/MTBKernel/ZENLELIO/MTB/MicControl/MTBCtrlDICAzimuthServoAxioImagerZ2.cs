/*
 * A servo control with no code of its own beyond passing its device to MTBCtrlServoCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlDICAzimuthServoAxioImagerZ2 : MTBCtrlServoCan29Stands
	{
        public MTBCtrlDICAzimuthServoAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
