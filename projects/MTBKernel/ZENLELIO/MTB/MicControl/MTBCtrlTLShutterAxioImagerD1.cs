/*
 * Takes all exposure and position handling from the abstract shutter class; the constructor just
 * forwards the device.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlTLShutterAxioImagerD1 : MTBCtrlShutterAxioImagerD1
  {
    #region Construction / Destruction

    public MTBCtrlTLShutterAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction
  }
}
