using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl {
    /// <summary>
    /// Class for the Condenser device of Pollux microscopes.
    /// It is set as the Parent, is a CAN device and is the child of Main device.
    /// </summary>
    public class MTBCtrlCondenserDevicePollux : MTBCtrlCan29Device {
        /// <summary>
        /// Constructs the device component.
        /// </summary>
        /// <param name="root">Root of the microscope model this device belongs to.</param>
        public MTBCtrlCondenserDevicePollux(MTBCtrlRoot root) : base(root) {
            // Condenser device, identified by the application name AMP.
            m_ApplicationNameDefine = "AMP";
        }
    }
}
