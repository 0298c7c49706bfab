using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl {
  /// <summary>
  /// Kernel component for the Pollux Colibri controller.
  /// </summary>
  public class MTBCtrlColibriDevicePollux : MTBCtrlDeviceFluorescenceLED {
    /// <summary>
    /// Constructs the device component.
    /// </summary>
    /// <param name="root">Root of the microscope model this device belongs to.</param>
    public MTBCtrlColibriDevicePollux(MTBCtrlRoot root)
      : base(root) {
      // Colibri LED controller, identified by the application name AMP.
      m_ApplicationNameDefine = "AMP";
    }
  }
}
