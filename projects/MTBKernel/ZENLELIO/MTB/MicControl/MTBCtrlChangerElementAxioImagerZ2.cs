/*
 * A changer element that adds no behavior of its own. Its two constructors forward the owning
 * changer and the position, and the second also forwards a Hashtable of descriptors, to
 * MTBCtrlChangerElementCan29Stands.
 */
using System.Xml.Serialization;
using System.Collections;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlChangerElementAxioImagerZ2 : MTBCtrlChangerElementCan29Stands
	{
        public MTBCtrlChangerElementAxioImagerZ2(MTBCtrlChanger changer, int position) : base(changer, position)
        {}
        public MTBCtrlChangerElementAxioImagerZ2(MTBCtrlChanger changer, int position, Hashtable descriptors) : base(changer, position, descriptors)
        {}
	}
}
