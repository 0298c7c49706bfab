/*
 * Adds no behaviour: it offers the base changer as IMTBCondenserFrontLensChanger, with a
 * constructor that only forwards the device.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlCondenserFrontLensChangerAxioImagerD1 : MTBCtrlChangerAxioImagerD1, IMTBCondenserFrontLensChanger
  {
    #region Construction / Destruction

    public MTBCtrlCondenserFrontLensChangerAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction
  }
}
