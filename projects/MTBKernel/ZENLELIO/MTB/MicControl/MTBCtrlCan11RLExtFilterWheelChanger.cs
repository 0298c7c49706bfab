namespace ZENLELIO.MTB.MicControl
{
  using ZENLELIO.MTB.Api;

  /// <summary>
  /// Implements a external filter wheel for RL connected to an CAN (DRV = 57h)
  /// </summary>
  public class MTBCtrlCan11RLExtFilterWheelChanger : MTBCtrlCan11Changer, IMTBFilterChanger
  {
    #region constructors...

    /// <summary>
    /// Make this a recognized MTB entity.
    /// </summary>
    /// <param name="device">Parent device</param>
    public MTBCtrlCan11RLExtFilterWheelChanger(MTBCtrlDevice device) : base(device) 
    {
      m_PositionStatusByte = 6;
      // The position comes from bit 15 of status byte 6, the highest bit used by these changers.
      m_PositionStatusBit = 15;
      m_MotorMoveStatusByte = 5;
    }

    #endregion
  }
}
