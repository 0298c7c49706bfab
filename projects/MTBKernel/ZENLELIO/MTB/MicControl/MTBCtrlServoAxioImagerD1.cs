using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Field stops and the condenser aperture stop add nothing to the shared servo behaviour.
  /// </summary>
  public class MTBCtrlRLFieldStopAxioImagerD1 : MTBCtrlServoAxioImagerD1
  {
    /// <summary>
    /// Constructor of class
    /// </summary>
    /// <param name="device"></param>
    public MTBCtrlRLFieldStopAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }
  }

  public class MTBCtrlTLFieldStopAxioImagerD1 : MTBCtrlServoAxioImagerD1
  {
    /// <summary>
    /// Constructor of class
    /// </summary>
    /// <param name="device"></param>
    public MTBCtrlTLFieldStopAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }
  }

  public class MTBCtrlCondenserApertureStopAxioImagerD1 : MTBCtrlServoAxioImagerD1
  {
    /// <summary>
    /// Constructor of class
    /// </summary>
    /// <param name="device"></param>
    public MTBCtrlCondenserApertureStopAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }
  }
}
