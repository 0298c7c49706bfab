/*
 * Device control type that only hands its root to the CAN29 stage base.
 */
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlDeviceITK : MTBCtrlCan29StageDevice
    {
        public MTBCtrlDeviceITK(MTBCtrlRoot root)
            : base( root)
        { 
        }

    }
}
