/*
 * A second IMTBContrastChanger over the base changer; the constructor only passes the device to
 * the base.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlDICChangerAxioImagerD1 : MTBCtrlChangerAxioImagerD1, IMTBContrastChanger
  {
    #region Construction / Destruction

    public MTBCtrlDICChangerAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction
  }
}
