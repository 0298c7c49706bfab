/*
 * Offers the base changer as IMTBFilterChanger without overriding anything; the constructor only
 * passes the device to the base.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlTLVirtualFilterChangerAxioImagerD1 : MTBCtrlChangerAxioImagerD1, IMTBFilterChanger
  {
    #region Construction / Destruction

    public MTBCtrlTLVirtualFilterChangerAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction
  }
}
