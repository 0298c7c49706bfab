/*
 * A stage axis control that adds no behavior and forwards both the device and the axis number to
 * MTBCtrlStageAxisCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlStageAxisAxioImagerZ2 : MTBCtrlStageAxisCan29Stands
	{
        public MTBCtrlStageAxisAxioImagerZ2(MTBCtrlDevice device, int axisNum) : base(device, axisNum)
        {}
	}
}
