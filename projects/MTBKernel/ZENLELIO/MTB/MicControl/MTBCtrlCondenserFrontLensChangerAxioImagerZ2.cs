/*
 * A changer control that defines no behavior and gives its device straight to the
 * MTBCtrlChangerCan29Stands constructor.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlCondenserFrontLensChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrlCondenserFrontLensChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
