/*
 * A changer control that inherits everything from MTBCtrlChangerCan29Stands and forwards the
 * device it is given.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlDICChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrlDICChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
