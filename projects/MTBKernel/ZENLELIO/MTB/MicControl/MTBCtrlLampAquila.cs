/*
 * Reflected-light and transmitted-light halogen lamps for this stand; both share
 * MTBCtrlLampCan29Stands, add no members and pass the device straight to that base.
 */
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlRLHalogenLampAquila : MTBCtrlLampCan29Stands
    {

        #region construction, destruction
        public MTBCtrlRLHalogenLampAquila(MTBCtrlDevice device) :
            base(device)
        {
        }
        #endregion construction, destruction

    }
    public class MTBCtrlTLHalogenLampAquila : MTBCtrlLampCan29Stands
    {

        #region construction, destruction
        public MTBCtrlTLHalogenLampAquila(MTBCtrlDevice device) :
            base(device)
        {
        }
        #endregion construction, destruction

    }
}
