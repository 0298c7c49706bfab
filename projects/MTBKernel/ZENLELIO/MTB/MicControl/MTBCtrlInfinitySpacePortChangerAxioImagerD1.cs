/*
 * Reuses the base changer unchanged and adds no interface; its constructor only passes the device
 * on.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlInfinitySpacePortChangerAxioImagerD1 : MTBCtrlChangerAxioImagerD1
  {
    #region Construction / Destruction

    public MTBCtrlInfinitySpacePortChangerAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction
  }
}
