/*
 * Offers the base changer as IMTBLampChanger; the constructor only forwards the device to it.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlLampChangerAxioImagerD1 : MTBCtrlChangerAxioImagerD1, IMTBLampChanger
  {
    #region Construction / Destruction

    public MTBCtrlLampChangerAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction
  }
}
