/*
 * Adds no behaviour: the constructor forwards the device to the base changer, and the class offers
 * it as IMTBContrastChanger.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlCondenserContrastChangerAxioImagerD1 : MTBCtrlChangerAxioImagerD1, IMTBContrastChanger
  {
    #region Construction / Destruction

    public MTBCtrlCondenserContrastChangerAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction
  }
}
