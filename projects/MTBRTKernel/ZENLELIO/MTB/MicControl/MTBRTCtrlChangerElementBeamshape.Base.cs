/*
 * Declares an abstract changer element that also implements the beamshape interface, forwarding
 * its changer and position unchanged to the base constructor.
 */
using log4net;

using ZENLELIO.MTB.Api;

using ZENLELIO.MTB.MicControl;




namespace ZENLELIO.MTB.MicControl
{
    public abstract class MTBRTCtrlChangerElementBeamshape : MTBCtrlChangerElement, ZENLELIO.MTB.Api.IMTBRTBeamshape
    {
        public MTBRTCtrlChangerElementBeamshape(MTBCtrlChanger changer, int position) : base(changer, position)
        {

        }
    }
}
