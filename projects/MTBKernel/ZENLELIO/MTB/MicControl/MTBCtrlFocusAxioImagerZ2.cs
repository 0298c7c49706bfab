/*
 * A focus control that adds nothing to MTBCtrlFocusCan29Stands and forwards its device.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlFocusAxioImagerZ2 : MTBCtrlFocusCan29Stands
	{
        public MTBCtrlFocusAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
