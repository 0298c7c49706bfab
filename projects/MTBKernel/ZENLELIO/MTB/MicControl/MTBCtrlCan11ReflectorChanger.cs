namespace ZENLELIO.MTB.MicControl
{
  using ZENLELIO.MTB.Api;

  /// <summary>
  /// Implements a reflector changer connected to an CAN (DRV = 57h)
  /// </summary>
  public class MTBCtrlCan11ReflectorChanger : MTBCtrlCan11Changer, IMTBReflectorChanger
  {
    #region constructors...

    /// <summary>
    /// Make this a recognized MTB entity.
    /// </summary>
    /// <param name="device">Parent device</param>
    public MTBCtrlCan11ReflectorChanger(MTBCtrlDevice device) : base(device) 
    {
      // Each changer reads its position from one bit of status byte 6 and its motor state from
      // byte 5. This changer uses bit 0, so the bit must differ from the other changers on the
      // same device.
      m_PositionStatusByte = 6;
      m_PositionStatusBit = 0;
      m_MotorMoveStatusByte = 5;
    }

    #endregion

    #region overrides...

    /// <summary>
    /// The changer's position has problably changed.
    /// </summary>
    /// <param name="nPosition">New position</param>
    public override void OnPositionChanged(int nPosition)
    {
      // A repeated report of the same position returns early, so the total magnification is not
      // divided and multiplied again.
      if (nPosition == m_Position)
      {
        return;
      }

      base.OnPositionChanged(nPosition);

      if (nPosition >= 0)
      {
        // Reflector changed...
        double fNewMagn = 1.0;
        // Get new magnification data...
        double fOptovarMagn = 1.0;
        lock (MagnificationParametersSynchronizer)
        {
          fOptovarMagn = m_MagnificationParameters.OptovarMagnification;
          // Position is 1-based, so element nPosition - 1 is used. Position 0, or an element that
          // is not an optovar, leaves the factor at 1.0.
          if (nPosition > 0 && m_Elements[nPosition - 1] is MTBCtrlOptovar)
          {
            fNewMagn = ((MTBCtrlOptovar)m_Elements[nPosition - 1]).Magnification;
          }

          // This swaps the old factor for the new one. Example: total 20 with old factor 1.25 and
          // new factor 1.6 gives 20 / 1.25 * 1.6 = 25.6. An old factor of zero would divide by
          // zero.
          double fTotalMagn = m_MagnificationParameters.TotalMagnification / fOptovarMagn * fNewMagn;

          m_MagnificationParameters.TotalMagnification = fTotalMagn;
          m_MagnificationParameters.OptovarMagnification = fNewMagn;

          base.UpdateTotalMagnification(m_MagnificationParameters);
        }
      }
    }

    /// <summary>
    /// update the total magnification
    /// </summary>
    /// <param name="magnParams">magnification parameters</param>
    public override void UpdateTotalMagnification(MagnificationParameters magnParams)
    {
      double fNewMagn = 1.0;
      lock (MagnificationParametersSynchronizer)
      {
        // Uses the current m_Position, not a new one. The factor is multiplied into the passed
        // total before the base passes it on.
        if (m_Position > 0 && m_Elements[m_Position - 1] is MTBCtrlOptovar)
        {
          fNewMagn = ((MTBCtrlOptovar)m_Elements[m_Position - 1]).Magnification;
        }

        // it is assumed that the total magnification is 1.0
        magnParams.TotalMagnification *= fNewMagn;
        magnParams.OptovarMagnification = fNewMagn;

        base.UpdateTotalMagnification(magnParams);
      }
    }
    #endregion
  }
}
