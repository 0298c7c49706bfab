/*
 * Microscope manager for this stand, wholly inherited from the Can29Stands manager base.
 */
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlMicroscopeManagerAquila : MTBCtrlMicroscopeManagerCan29Stands
    {
        public MTBCtrlMicroscopeManagerAquila(MTBCtrlDevice device) : base(device)
        {
        }
    }
}
