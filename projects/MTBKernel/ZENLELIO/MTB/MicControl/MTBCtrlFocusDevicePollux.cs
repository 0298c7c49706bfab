using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl {
    /// <summary>
    /// Class for the TANGO stage focus of Pollux microscopes.
    /// </summary>
    public class MTBCtrlFocusDevicePollux : MTBCtrlCan29StageDevice {
      /// <summary>
      /// Constructs the device component.
      /// </summary>
      /// <param name="root">Root of the microscope model this device belongs to.</param>
      public MTBCtrlFocusDevicePollux(MTBCtrlRoot root)
        : base(root) {
        // Focus device of this stage type, identified as AMP.
        m_ApplicationNameDefine = "AMP";
      }
    }
}
