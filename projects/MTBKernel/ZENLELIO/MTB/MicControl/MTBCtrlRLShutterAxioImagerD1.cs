/*
 * Takes all exposure and position logic from the abstract shutter class; the constructor only
 * forwards the device.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlRLShutterAxioImagerD1 : MTBCtrlShutterAxioImagerD1
  {
    #region Construction / Destruction

    public MTBCtrlRLShutterAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction
  }
}
