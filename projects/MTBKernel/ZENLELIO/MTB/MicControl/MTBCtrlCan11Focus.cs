/*
 * An abstract focus axis that adds IMTBFocus to the axis base; its Mapping property always returns
 * null, so callers must allow for that.
 */
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Description implementation for a focus device.
  /// </summary>
  public abstract class MTBCtrlCan11Focus : MTBCtrlCan11Axis, IMTBFocus
  {
    public MTBCtrlCan11Focus(MTBCtrlDevice device)
      : base(device)
    { }

    #region IMTBFocus implementation

    public IMTBFocusMapping Mapping
    {
      get
      {
        return null;
      }
    }

    #endregion
  }
}
