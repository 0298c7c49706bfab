/*
 * A changer control that adds nothing to MTBCtrlChangerCan29Stands and simply hands its device to
 * the base constructor.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrl2TVVisualCameraChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrl2TVVisualCameraChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
