/*
 * ApoTome focus servo that adds nothing beyond its base servo and the focus interface.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlCan29ApoTomeFocus : MTBCtrlCan29ApoTomeServo, IMTBApoTomeFocus
  {
    public MTBCtrlCan29ApoTomeFocus(MTBCtrlDevice device) : base(device)
    {
    }
  }
}
