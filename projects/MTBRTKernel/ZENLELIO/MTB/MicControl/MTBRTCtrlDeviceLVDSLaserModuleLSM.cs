namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// LVDS device of an LSM laser module, slave of the laser module's container device.
    /// </summary>
    internal abstract class MTBRTCtrlDeviceLVDSLaserModuleLSM : MTBRTCtrlLVDSDevice
    {
        protected MTBRTCtrlDeviceLVDSLaserModuleLSM(MTBCtrlRoot root)
            : base(root)
        {
        }
    }
}
