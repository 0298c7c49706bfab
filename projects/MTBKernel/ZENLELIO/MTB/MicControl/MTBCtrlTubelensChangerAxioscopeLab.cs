using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{	
	/// <summary> 
	/// Kontrolklasse zur Ansteuerung der Tubuslinsen
	/// </summary>	
	public class MTBCtrlTubelensChangerAxioscopeLab : MTBCtrlCan29StandAloneChanger, IMTBOptovarChanger
	{
		public MTBCtrlTubelensChangerAxioscopeLab(MTBCtrlDevice device) : base( device )
		{
			m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
		}

		/// <summary>
		/// Behandelt die Positionsänderung des Wechslers
		/// </summary>
		/// <param name="nPosition">The new position of the changer.</param>
		public override void OnPositionChanged (int nPosition)
		{
			// A repeated report of the current position is ignored so the total magnification is
			// not divided and multiplied again.
			if (nPosition == m_Position)
			{
				return;
			}

			//in den Elementen die Position übertragen
			base.OnPositionChanged (nPosition);


			// Negative positions are passed to the elements but change no magnification.
			if (nPosition < 0)
			{
				return;
			}

			// Position 0 or an element that is not an optovar counts as factor 1.0, so the tube
			// lens drops out of the total.
			double dOldTubelensMag = 1.0;
			double dMagnification = 1.0;			
			lock (MagnificationParametersSynchronizer)
			{
				// get Tubus magnification
				dOldTubelensMag = m_MagnificationParameters.TubelensMagnification;

				// get magnification of new position (higher positions are not possbile here)
				if ((nPosition > 0) && (m_Elements[nPosition - 1] is MTBCtrlOptovar))
				{
					dMagnification = ((MTBCtrlOptovar)m_Elements[nPosition - 1]).Magnification;					
				}

				// update magnification data
				double dTotalMag = m_MagnificationParameters.TotalMagnification / dOldTubelensMag * dMagnification;
				m_MagnificationParameters.TotalMagnification = dTotalMag;
				m_MagnificationParameters.TubelensMagnification = dMagnification;				
				base.UpdateTotalMagnification (m_MagnificationParameters);
			}
            
		}

		/// <summary>
		/// calculates the total magnification
		/// </summary>
		/// <param name="magnParams"></param>
		public override void UpdateTotalMagnification(MagnificationParameters magnParams)
		{
			// Unlike OnPositionChanged, this multiplies the incoming total without dividing out an
			// earlier factor, so magnParams must not yet hold a tube-lens factor.
			double dTubelensMag = 1.0;
			lock (MagnificationParametersSynchronizer)
			{
				// get magnification of new position (higher positions are not possbile here)
				if (m_Position > 0 && (m_Elements[m_Position - 1] is MTBCtrlOptovar))
				{
					dTubelensMag = ((MTBCtrlOptovar)m_Elements[m_Position - 1]).Magnification;	
				}
				// update magnification data												
				magnParams.TotalMagnification *= dTubelensMag;
				magnParams.TubelensMagnification = dTubelensMag;
				base.UpdateTotalMagnification (magnParams);
			}
		}
	}
}
