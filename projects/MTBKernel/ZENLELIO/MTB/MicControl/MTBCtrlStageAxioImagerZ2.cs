/*
 * A stage control that inherits everything and forwards its device to MTBCtrlStageCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlStageAxioImagerZ2 : MTBCtrlStageCan29Stands
	{
        public MTBCtrlStageAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
