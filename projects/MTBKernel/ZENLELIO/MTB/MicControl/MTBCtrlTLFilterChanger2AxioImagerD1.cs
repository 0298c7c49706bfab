/*
 * Another IMTBFilterChanger over the base changer; its constructor just passes the device on.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlTLFilterChanger2AxioImagerD1 : MTBCtrlChangerAxioImagerD1, IMTBFilterChanger
  {
    #region Construction / Destruction

    public MTBCtrlTLFilterChanger2AxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction
  }
}
