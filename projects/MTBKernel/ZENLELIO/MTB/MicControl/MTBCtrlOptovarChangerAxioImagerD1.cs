/*
 * Tracks the tubelens factor of the selected optovar element in the shared magnification
 * parameters. It does this on position changes and when UpdateTotalMagnification builds a total,
 * both under MagnificationParametersSynchronizer.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlOptovarChangerAxioImagerD1 : MTBCtrlChangerAxioImagerD1, IMTBOptovarChanger
  {
    #region Construction / Destruction

    public MTBCtrlOptovarChangerAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }

    #endregion Construction / Destruction

    #region Overrides

    public override void OnPositionChanged(int nPosition)
    {
      if(nPosition == m_Position)
        return;

      base.OnPositionChanged(nPosition);
      
      if(nPosition > 0)
      {
				double prevTubelensMagn = 1;
				double newTubelensMagn = 1;

        lock(MagnificationParametersSynchronizer)
        {
          prevTubelensMagn = m_MagnificationParameters.TubelensMagnification;
          // Elements that are not MTBCtrlOptovar count as factor 1.
          if (nPosition > 0 && m_Elements[nPosition- 1] is MTBCtrlOptovar)
          {
            newTubelensMagn = ((MTBCtrlOptovar)m_Elements[nPosition- 1]).Magnification;
          }
          
          double prevTotalMagn = m_MagnificationParameters.TotalMagnification;
          // A total of 50 at tubelens 1.0, moved to 1.6, gives 50 / 1 * 1.6 = 80.
          double nextTotalMagn = prevTotalMagn / prevTubelensMagn * newTubelensMagn;

          m_MagnificationParameters.TotalMagnification = nextTotalMagn;
          m_MagnificationParameters.TubelensMagnification = newTubelensMagn;
          base.UpdateTotalMagnification(m_MagnificationParameters);
        }
      }
    }

		/// <param name="magnParams"></param>
		public override void UpdateTotalMagnification(MagnificationParameters magnParams)
		{
			double tubelensMagnification = 1;

			lock(MagnificationParametersSynchronizer)
			{
				// if position is in range of the collection size (first position is '1')
				if (m_Position > 0 && m_Elements[m_Position - 1] is MTBCtrlOptovar)
				{
					// change the total magnification
					tubelensMagnification = ((MTBCtrlOptovar)m_Elements[m_Position - 1]).Magnification;
				}
				// Multiplies this changer's factor into the incoming total. Position 0 or an
				// unmatched element contributes 1.
				magnParams.TotalMagnification *= tubelensMagnification;
				magnParams.TubelensMagnification = tubelensMagnification;
				
				base.UpdateTotalMagnification(magnParams);
			}
		}

		#endregion Overrides
  }
}
