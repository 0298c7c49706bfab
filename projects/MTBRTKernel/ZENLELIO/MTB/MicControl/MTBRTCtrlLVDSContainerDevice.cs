using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Container of an LVDS device and the CAN29 device on the bus behind it; the hardware
    /// identity of the container is the one of its CAN29 device.
    /// </summary>
    public class MTBRTCtrlLVDSContainerDevice : MTBRTCtrlContainerDevice
    {
        public MTBRTCtrlLVDSContainerDevice(MTBCtrlRoot root)
            : base(root)
        {
        }

        public MTBRTCtrlLVDSDevice LVDSDevice { get; private set; }

        public MTBCtrlCanPortDevice Can29Device { get; private set; }

        protected override bool InitSlaveDevice(IMTBDevice device)
        {
            if ((device is MTBRTCtrlLVDSDevice) && (LVDSDevice == null))
            {
                LVDSDevice = (MTBRTCtrlLVDSDevice)device;
                return true;
            }
            if ((device is MTBCtrlCanPortDevice) && (Can29Device == null))
            {
                Can29Device = (MTBCtrlCanPortDevice)device;
                return true;
            }
            return false;
        }
    }
}
