/*
 * An optovar changer control with no behavior of its own that passes its device to
 * MTBCtrlOptovarChangerCan29Stands.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlOptovarChangerAxioImagerZ2 : MTBCtrlOptovarChangerCan29Stands
	{
        public MTBCtrlOptovarChangerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        {}
	}
}
