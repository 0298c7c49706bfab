/*
 * Gets exposure and positioning entirely from the abstract shutter class; its constructor only
 * forwards the device.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlTubeShutterAxioImagerD1 : MTBCtrlShutterAxioImagerD1
  {
    #region Construction / Destruction

    public MTBCtrlTubeShutterAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction
  }
}
