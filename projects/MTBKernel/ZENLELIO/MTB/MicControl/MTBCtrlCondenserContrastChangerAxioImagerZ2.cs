/*
 * A changer control with no members beyond a constructor that passes its device to
 * MTBCtrlChangerCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlCondenserContrastChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrlCondenserContrastChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
