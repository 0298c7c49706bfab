namespace ZENLELIO.MTB.MicControl
{
  using ZENLELIO.MTB.Api;

  /// <summary>
  /// Implements an optovar changer connected to an CAN (DRV = 57h)
  /// </summary>
  public class MTBCtrlCan11OptovarChanger : MTBCtrlCan11Changer, IMTBOptovarChanger
  {
    #region constructors...

    /// <summary>
    /// Make this a recognized MTB entity.
    /// </summary>
    /// <param name="device">Parent device</param>
    public MTBCtrlCan11OptovarChanger(MTBCtrlDevice device) : base(device) 
    {
      // Bit 5 of status byte 6 holds this changer's position. It must not clash with the bits used
      // by the other changers.
      m_PositionStatusByte = 6;
      m_PositionStatusBit = 5;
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
      if (nPosition == m_Position)
      {
        return;
      }
      base.OnPositionChanged(nPosition);

      if (nPosition >= 0)
      {
        // Optovar changed...
        double fNewMagn = 1.0;
        // Get new magnification data...
        double fTubelensMagn = 1.0;
        lock (MagnificationParametersSynchronizer)
        {
          // This changer keeps its factor in TubelensMagnification, not OptovarMagnification, so
          // its old factor is divided out from there.
          fTubelensMagn = m_MagnificationParameters.TubelensMagnification;
          if (nPosition > 0 && m_Elements[nPosition - 1] is MTBCtrlOptovar)
          {
            fNewMagn = ((MTBCtrlOptovar)m_Elements[nPosition - 1]).Magnification;
          }

          // Example: total 40 with old factor 1.0 and new factor 1.25 gives 40 / 1.0 * 1.25 = 50.
          // An old factor of zero would divide by zero.
          double fTotalMagn = m_MagnificationParameters.TotalMagnification / fTubelensMagn * fNewMagn;

          m_MagnificationParameters.TotalMagnification = fTotalMagn;
          m_MagnificationParameters.TubelensMagnification = fNewMagn;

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
        // Position is 1-based and 0 means no element. The factor falls back to 1.0 unless the
        // element is an optovar.
        if (m_Position > 0 && m_Elements[m_Position - 1] is MTBCtrlOptovar)
        {
          fNewMagn = ((MTBCtrlOptovar)m_Elements[m_Position - 1]).Magnification;
        }

        // it is assumed that the total magnification is 1.0
        magnParams.TotalMagnification *= fNewMagn;
        magnParams.TubelensMagnification = fNewMagn;

        base.UpdateTotalMagnification(magnParams);
      }
    }
    #endregion
  }
}
