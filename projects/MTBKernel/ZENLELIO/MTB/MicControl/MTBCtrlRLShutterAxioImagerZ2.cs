/*
 * A shutter control that defines no behavior and passes its device to MTBCtrlShutterCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlRLShutterAxioImagerZ2 : MTBCtrlShutterCan29Stands
	{
        public MTBCtrlRLShutterAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
