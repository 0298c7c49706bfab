/*
 * An objective changer control that adds nothing and forwards its device to
 * MTBCtrlObjectiveChangerCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlObjectiveChangerAxioImagerZ2 : MTBCtrlObjectiveChangerCan29Stands
	{
        public MTBCtrlObjectiveChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
