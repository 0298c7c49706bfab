/*
 * Keeps the magnification parameters in step with the selected objective. A position change swaps
 * the old objective factor for the new one in the running total. UpdateTotalMagnification
 * multiplies the current objective into a total that is passed down the chain. Both hold
 * MagnificationParametersSynchronizer and read m_Elements 1-based. The oil stop is fixed as
 * absent, and only the active flag can be set.
 */
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlObjectiveChangerAxioImagerD1 : MTBCtrlChangerAxioImagerD1, IMTBObjectiveChanger
  {
    #region Construction / Destruction

    public MTBCtrlObjectiveChangerAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
      // STAND has no oil stop (yet...)
      m_HasOilStop = false;
      // Both flags start false. HasOilStop has no setter, so it stays false.
      m_OilStopActive = false;
      
      if(MTBOilStopChangedEvent != null)
      {
        MTBOilStopChangedEvent.GetHashCode();
      }
    }

    #endregion Construction / Destruction

    #region Overrides

    /// <summary>
    /// Repeats of the current position are ignored. A position of 0 or less updates the base but
    /// leaves the magnification values alone.
    /// </summary>
    public override void OnPositionChanged(int nPosition)
    {
      if(nPosition == m_Position)
			{
        return;
			}

      base.OnPositionChanged(nPosition);

      if(nPosition > 0)
      {
        double prevObj = 1;
        double newObj = 1;
        double newNumApert = -1;

        lock(MagnificationParametersSynchronizer)
        {
          prevObj = m_MagnificationParameters.ObjectiveMagnification;
          // An element that is not an MTBCtrlObjective counts as factor 1 with aperture -1.
          if (nPosition > 0 && m_Elements[nPosition- 1] is MTBCtrlObjective)
          {
            newObj = ((MTBCtrlObjective)m_Elements[nPosition- 1]).Magnification;
            newNumApert = ((MTBCtrlObjective)m_Elements[nPosition- 1]).Aperture;
          }

          double prevTotalMagn = m_MagnificationParameters.TotalMagnification;
          // Divides out the old factor and multiplies in the new one: a total of 100 at 10x, moved
          // to 40x, gives 100 / 10 * 40 = 400.
          double nextTotalMagn = prevTotalMagn / prevObj * newObj;

          m_MagnificationParameters.TotalMagnification = nextTotalMagn;
          m_MagnificationParameters.ObjectiveNumericalAperture = newNumApert;
          m_MagnificationParameters.ObjectiveMagnification = newObj;
          m_MagnificationParameters.TotalAperture = newNumApert;
          
          base.UpdateTotalMagnification(m_MagnificationParameters);
        }
      }
    }

		/// <param name="magnParams"></param>
		public override void UpdateTotalMagnification(MagnificationParameters magnParams)
		{
			double objectiveMagnification = 1;
			double objNumericalAperture = -1;

			lock(MagnificationParametersSynchronizer)
			{
				if (m_Position > 0 && m_Elements[m_Position - 1] is MTBCtrlObjective)
				{
					objectiveMagnification = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Magnification;
					objNumericalAperture = ((MTBCtrlObjective)m_Elements[m_Position - 1]).Aperture;
				}
				magnParams.TotalMagnification *= objectiveMagnification;
				magnParams.ObjectiveNumericalAperture = objNumericalAperture;
				magnParams.ObjectiveMagnification = objectiveMagnification;
				magnParams.TotalAperture = objNumericalAperture;
				
				base.UpdateTotalMagnification(magnParams);
			}
		}

		#endregion Overrides

    #region IMTBObjectiveChanger Membres
    /// <remarks>Interface-Member</remarks>
    public bool HasOilStop
    {
      get
      {
        return m_HasOilStop;
      }
    }


    /// <remarks>Interface-Member</remarks>
    public bool OilStopActive
    {
      get
      {
        return m_OilStopActive;
      }

      set
      {
        m_OilStopActive = value;
      }
    }

    /// <remarks>Interface-Member</remarks>
    public event MTBObjectiveChangerOilStopChangedHandler MTBOilStopChangedEvent;
    #endregion

    #region Fields
    bool m_HasOilStop;

    protected bool m_OilStopActive;
    #endregion Fields
  }
}
