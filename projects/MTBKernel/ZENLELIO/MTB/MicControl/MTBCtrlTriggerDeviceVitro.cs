
/*
 * A CAN29 device that adds nothing to its base beyond construction from the root.
 */
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlTriggerDeviceVitro :
    MTBCtrlCan29Device
    {
        public MTBCtrlTriggerDeviceVitro(MTBCtrlRoot root)
            :base(root)
        {
        }
    }
}
