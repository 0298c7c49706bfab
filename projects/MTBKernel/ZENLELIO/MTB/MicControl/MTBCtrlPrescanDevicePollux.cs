using log4net;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl {
    /// <summary>
    /// Class for the prescan device of Pollux microscopes.
    /// It is set as the Parent, is a CAN device and is the child of Main device.
    /// </summary>
    public class MTBCtrlPrescanDevicePollux : MTBCtrlCan29Device {
        /// <summary>
        /// Constructs the device component.
        /// </summary>
        /// <param name="root">Root of the microscope model this device belongs to.</param>
        public MTBCtrlPrescanDevicePollux(MTBCtrlRoot root) : base(root) {
            // Prescan device, identified by the application name AMP.
            m_ApplicationNameDefine = "AMP";
        }
    }
}
