using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl {
    /// <summary>
    /// Class for the objective changer device of Pollux microscopes.
    /// </summary>
    public class MTBCtrlObjectiveChangerDevicePollux : MTBCtrlCan29Device {
        /// <summary>
        /// Constructs the device component.
        /// </summary>
        /// <param name="root">Root of the microscope model this device belongs to.</param>
        public MTBCtrlObjectiveChangerDevicePollux(MTBCtrlRoot root) : base(root) {
            // Unlike the other devices here, the objective changer is identified as UNI.
            m_ApplicationNameDefine = "UNI";
        }
    }
}
