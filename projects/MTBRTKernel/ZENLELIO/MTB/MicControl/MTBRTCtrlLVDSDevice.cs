using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Rt wrapper device reached over an LVDS link; it is the slave of an LVDS container device and
    /// gives the CAN29 bus behind it its bus select.
    /// </summary>
    public abstract class MTBRTCtrlLVDSDevice : MTBRTCtrlRTWrapperDevice, IMTBRTSlaveDevice
    {
        protected MTBRTCtrlLVDSDevice(MTBCtrlRoot root)
            : base(root)
        {
        }

        public MTBRTCtrlContainerDevice ContainerDevice { get; set; }

        /// <summary>
        /// -1 while the LVDS device has not been detected.
        /// </summary>
        public int Can29BusSelect
        {
            get { return LvdsConfig.Can29BusSelect; }
        }
    }
}
