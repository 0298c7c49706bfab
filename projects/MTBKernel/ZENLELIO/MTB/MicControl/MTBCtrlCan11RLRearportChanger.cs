namespace ZENLELIO.MTB.MicControl
{
  using ZENLELIO.MTB.Api;

  /// <summary>
  /// Implements a rearport changer connected to an CAN (DRV = 57h)
  /// </summary>
  public class MTBCtrlCan11RLRearportChanger : MTBCtrlCan11Changer, IMTBRearportChanger
  {
    #region constructors...

    /// <summary>
    /// Make this a recognized MTB entity.
    /// </summary>
    /// <param name="device">Parent device</param>
    public MTBCtrlCan11RLRearportChanger(MTBCtrlDevice device) : base(device) 
    {
    }

    #endregion
  }
}
