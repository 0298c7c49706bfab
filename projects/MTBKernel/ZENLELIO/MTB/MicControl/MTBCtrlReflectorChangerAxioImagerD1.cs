/*
 * Applies the optovar factor of the selected element to the magnification parameters and stores it
 * as OptovarMagnification. For motorized changers it delays each position notification by one
 * second.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlReflectorChangerAxioImagerD1 : MTBCtrlChangerAxioImagerD1, IMTBReflectorChanger
  {
    #region Construction / Destruction

    public MTBCtrlReflectorChangerAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
      // This private lock serialises the delay in OnPositionChanged.
      m_LockObject = new object();
    }

    #endregion Construction / Destruction

    #region Overrides

    public override void OnPositionChanged(int nPosition)
    {
      if(nPosition == m_Position)
        return;

			// motorized only
      if(m_Motorization == MTBMotorization.Motorized)
      {
        // For motorized changers, a move to any non-zero position sleeps 1000 ms inside the lock
        // before the base is told, so concurrent notifications pass one at a time. Other
        // motorization values skip the wait.
        lock(m_LockObject)
        {
          if(nPosition != 0)
          {
            System.Threading.Thread.Sleep(1000);
          }
        }
      }

      base.OnPositionChanged(nPosition);

      if(nPosition > 0)
      {
        double prevOptVar = 1;
        double newOptVar = 1;
        lock(MagnificationParametersSynchronizer)
        {
          prevOptVar = m_MagnificationParameters.OptovarMagnification;
          if (nPosition > 0 && m_Elements[nPosition- 1] is MTBCtrlOptovar)
          {
            newOptVar = ((MTBCtrlOptovar)m_Elements[nPosition- 1]).Magnification;
          }

          // This is the new total: 20 at factor 1.0, moved to 2.5, gives 20 / 1 * 2.5 = 50.
          double tubelensNewMagnification = m_MagnificationParameters.TotalMagnification / prevOptVar * newOptVar;

          m_MagnificationParameters.TotalMagnification = tubelensNewMagnification;
          m_MagnificationParameters.OptovarMagnification = newOptVar;
          base.UpdateTotalMagnification(m_MagnificationParameters);
        }
      }
    }

		/// <param name="magnParams"></param>
		public override void UpdateTotalMagnification(MagnificationParameters magnParams)
		{
			double optovarMagnification = 1;

			lock(MagnificationParametersSynchronizer)
			{
				if (m_Position > 0 && m_Elements[m_Position - 1] is MTBCtrlOptovar)
				{
					optovarMagnification = ((MTBCtrlOptovar)m_Elements[m_Position - 1]).Magnification;
				}
				// Multiplies the current element's factor into the total passed along, or 1 when
				// no optovar element is selected.
				magnParams.TotalMagnification *= optovarMagnification;
				magnParams.OptovarMagnification = optovarMagnification;
				
				base.UpdateTotalMagnification(magnParams);
			}
		}

    #endregion Overrides

    #region Fields
    object m_LockObject;
    #endregion Fields
  }
}
