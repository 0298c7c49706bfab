namespace ZENLELIO.MTB.MicControl
{
  using ZENLELIO.MTB.Api;

  /// <summary>
  /// Implements a sideport changer connected to an CAN 
  /// </summary>
  public class MTBCtrlCan11SideportChanger : MTBCtrlCan11Changer, IMTBSideportChanger
  {
    #region constructors...

    /// <summary>
    /// Make this a recognized MTB entity.
    /// </summary>
    /// <param name="device">Parent device</param>
    public MTBCtrlCan11SideportChanger(MTBCtrlDevice device) : base(device) 
    {
      m_PositionStatusByte = 6;
      // The position comes from bit 9 of status byte 6 and the motor state from byte 5.
      m_PositionStatusBit = 9;
      m_MotorMoveStatusByte = 5;
    }

    #endregion
  }
}
