/*
 * A shutter control that adds nothing and gives its device to MTBCtrlShutterCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlTLShutterAxioImagerZ2 : MTBCtrlShutterCan29Stands
	{
        public MTBCtrlTLShutterAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
