namespace ZENLELIO.MTB.MicControl
{
  using ZENLELIO.MTB.Api;

  /// <summary>
  /// Implements a lamp changer for RL connected to an CAN (DRV = 57h)
  /// </summary>
  public class MTBCtrlCan11LampChanger : MTBCtrlCan11Changer, IMTBLampChanger
  {
    #region constructors...

    /// <summary>
    /// Make this a recognized MTB entity.
    /// </summary>
    /// <param name="device">Parent device</param>
    public MTBCtrlCan11LampChanger(MTBCtrlDevice device) : base(device) 
    {
      m_PositionStatusByte = 6;
      // The position comes from bit 14 of status byte 6 and the motor state from byte 5.
      m_PositionStatusBit = 14;
      m_MotorMoveStatusByte = 5;
    }

    #endregion
  }
}
