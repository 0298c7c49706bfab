/*
 * A changer control that adds no behavior and passes its device to the MTBCtrlChangerCan29Stands
 * constructor.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlRLExtFilterWheelChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrlRLExtFilterWheelChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
