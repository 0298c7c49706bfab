/*
 * A reflector changer control with no behavior of its own that forwards its device to
 * MTBCtrlReflectorChangerCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlReflectorChangerAxioImagerZ2 : MTBCtrlReflectorChangerCan29Stands
	{
        public MTBCtrlReflectorChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
