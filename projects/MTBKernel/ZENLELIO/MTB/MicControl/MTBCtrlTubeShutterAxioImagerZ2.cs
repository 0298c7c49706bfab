/*
 * A shutter control with no behavior of its own that forwards its device to
 * MTBCtrlShutterCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlTubeShutterAxioImagerZ2 : MTBCtrlShutterCan29Stands
	{
        public MTBCtrlTubeShutterAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
