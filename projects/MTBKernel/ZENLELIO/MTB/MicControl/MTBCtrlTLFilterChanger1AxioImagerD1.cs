/*
 * Offers the base changer as IMTBFilterChanger with no overrides; the constructor only forwards
 * the device.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlTLFilterChanger1AxioImagerD1 : MTBCtrlChangerAxioImagerD1, IMTBFilterChanger
  {
    #region Construction / Destruction

    public MTBCtrlTLFilterChanger1AxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction
  }
}
