/*
 * A switch control that inherits everything and forwards its device to
 * MTBCtrlRLTLSwitchCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlRLTLSwitchAxioImagerZ2 : MTBCtrlRLTLSwitchCan29Stands
	{
        public MTBCtrlRLTLSwitchAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
