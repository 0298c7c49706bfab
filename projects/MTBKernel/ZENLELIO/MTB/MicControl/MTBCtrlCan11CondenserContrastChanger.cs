namespace ZENLELIO.MTB.MicControl
{
  using ZENLELIO.MTB.Api;

  /// <summary>
  /// Implements a condenser contrast changer connected to an CAN (DRV = 57h)
  /// </summary>
  public class MTBCtrlCan11CondenserContrastChanger : MTBCtrlCan11Changer, IMTBContrastChanger
  {
    #region constructors...

    /// <summary>
    /// Make this a recognized MTB entity.
    /// </summary>
    /// <param name="device">Parent device</param>
    public MTBCtrlCan11CondenserContrastChanger(MTBCtrlDevice device) : base(device) 
    {
      m_PositionStatusByte = 6;
      // The position comes from bit 4 of status byte 6 and the motor state from byte 5.
      m_PositionStatusBit = 4;
      m_MotorMoveStatusByte = 5;
    }

    #endregion
  }
}
