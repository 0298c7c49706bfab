/*
 * Reuses the base changer as it is, with no extra interface; the constructor only forwards the
 * device.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlRLPortLSMChangerAxioImagerD1 : MTBCtrlChangerAxioImagerD1
  {
    #region Construction / Destruction

    public MTBCtrlRLPortLSMChangerAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction
  }
}
