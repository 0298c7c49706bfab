/*
 * A changer control that adds nothing and forwards its device to MTBCtrlChangerCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlRLPortLSMChangerAxioImagerZ2 : MTBCtrlChangerCan29Stands
	{
        public MTBCtrlRLPortLSMChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
