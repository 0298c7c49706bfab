/*
 * A changer control with no code of its own; it passes the device to MTBCtrlChangerCan29Stands,
 * which supplies all behavior.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrl2TVCamerasChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrl2TVCamerasChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
