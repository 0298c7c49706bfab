using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class for the TANGO xy stages of Pollux microscopes.
    /// </summary>
    public class MTBCtrlStageDevicePollux : MTBCtrlCan29StageDevice {
        /// <summary>
        /// Constructs the device component.
        /// </summary>
        /// <param name="root">Root of the microscope model this device belongs to.</param>
        public MTBCtrlStageDevicePollux(MTBCtrlRoot root)
            : base(root) {
            // XY stage device of this stage type, identified as AMP.
            m_ApplicationNameDefine = "AMP";
        }
    }
}
