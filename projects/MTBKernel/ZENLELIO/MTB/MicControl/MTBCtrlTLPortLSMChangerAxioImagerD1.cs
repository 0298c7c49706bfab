/*
 * Reuses the base changer unchanged, with no interface added; the constructor only forwards the
 * device.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlTLPortLSMChangerAxioImagerD1 : MTBCtrlChangerAxioImagerD1
  {
    #region Construction / Destruction

    public MTBCtrlTLPortLSMChangerAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction
  }
}
