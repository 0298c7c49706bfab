/*
 * A further IMTBFilterChanger over the base changer; its constructor just passes the device to the
 * base.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlRLFilterChanger2AxioImagerD1 : MTBCtrlChangerAxioImagerD1, IMTBFilterChanger
  {
    #region Construction / Destruction

    public MTBCtrlRLFilterChanger2AxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction
  }
}
