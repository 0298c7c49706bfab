using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl {
    /// <summary>
    /// Class for the CameraChanger device of Pollux microscopes.
    /// It is set as the Parent, is a CAN device and is the child of Main device.
    /// </summary>
    public class MTBCtrlCameraChangerDevicePollux : MTBCtrlCan29Device {
        /// <summary>
        /// Constructs the device component.
        /// </summary>
        /// <param name="root">Root of the microscope model this device belongs to.</param>
        public MTBCtrlCameraChangerDevicePollux(MTBCtrlRoot root) : base(root) {
            // Camera changer device, identified by the application name AMP.
            m_ApplicationNameDefine = "AMP";
        }
    }
}
