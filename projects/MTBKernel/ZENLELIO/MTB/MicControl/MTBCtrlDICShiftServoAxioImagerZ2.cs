/*
 * A servo control that adds no behavior and forwards its device to the MTBCtrlServoCan29Stands
 * constructor.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlDICShiftServoAxioImagerZ2 : MTBCtrlServoCan29Stands
	{
        public MTBCtrlDICShiftServoAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
