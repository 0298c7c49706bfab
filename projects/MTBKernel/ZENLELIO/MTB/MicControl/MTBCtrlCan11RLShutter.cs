namespace ZENLELIO.MTB.MicControl
{
  using ZENLELIO.MTB.Api;

  /// <summary>
  /// class for shutter in RL devices connected to an CAN
  /// </summary>
  public class MTBCtrlCan11RLShutter : MTBCtrlCan11Shutter
  {
    #region constructors...

    /// <summary>
    ///  Make this a recognized MTB entity. No initial settings done!
    /// </summary>
    /// <param name="device">Parent device</param>
    public MTBCtrlCan11RLShutter(MTBCtrlDevice device) : base(device) 
    {
      m_PositionStatusByte = 6;
      // The position comes from bit 12 of status byte 6. The open and close commands come from the
      // base shutter class.
      m_PositionStatusBit = 12;
      m_MotorMoveStatusByte = 5;
    }

    #endregion
  }
}
