/*
 * Offers the base changer as IMTBFilterChanger and overrides nothing; the constructor only passes
 * the device to the base.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlRLVirtualFilterChangerAxioImagerD1 : MTBCtrlChangerAxioImagerD1, IMTBFilterChanger
  {
    #region Construction / Destruction

    public MTBCtrlRLVirtualFilterChangerAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction
  }
}
