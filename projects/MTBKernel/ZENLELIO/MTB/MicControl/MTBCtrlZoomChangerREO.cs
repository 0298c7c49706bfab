using System;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MTBCtrlZoomChangerREO implements the zoom changer of the REO structure.
	/// </summary>
	public class MTBCtrlZoomChangerREO : MTBCtrlChangerREO, IMTBOptovarChanger
	{
		#region Members
		private double[] m_ZoomCoefficients;
		#endregion

		//----------------------------------------------------------------------------
		/// <summary>
		/// 
		/// Constructor method
		/// 
		/// </summary>
		/// <param name="device"/> Device object reference
		//----------------------------------------------------------------------------
		public MTBCtrlZoomChangerREO(MTBCtrlDevice device) : base(device)
		{
			// Fixed coefficients passed unchanged with every magnification update.
			m_ZoomCoefficients = new double[4] {0.3031, 1.5889, 0.1032, 0.0056};
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// 
		/// This method calls the parent implementstion and then recalculates
		/// the total magnification.
		/// 
		/// </summary>
		/// <param name="nPosition"> New position </param>
		//---------------------------------------------------------------------
		public override void OnPositionChanged(Int32 nPosition)
		{
			// Value has not changed (was already read from HW)
			if (nPosition == m_Position)
			{
				return;
			}

			base.OnPositionChanged(nPosition);

			// Position != 0, otherwise the values are not valid
			if (nPosition >= 0)
			{
				double mag1 = 1.0, mag2 = 1.0;

				// Get old optovar properties
				if (m_Position > 0 && m_Elements[m_Position-1] is MTBCtrlOptovar)
				{
					mag1 = ((MTBCtrlOptovar)m_Elements[m_Position-1]).Magnification;
				}
				// Get new optovar properties
				if (nPosition > 0 && m_Elements[nPosition-1] is MTBCtrlOptovar)
				{
					mag2 = ((MTBCtrlOptovar)m_Elements[nPosition-1]).Magnification;
				}

				// Update total magnification
				double totalMag = m_MagnificationParameters.TotalMagnification / mag1 * mag2;
				MagnificationParameters magnParams = m_MagnificationParameters;
				magnParams.TotalMagnification = totalMag;
				magnParams.ZoomMagnification = mag2;
				magnParams.ZoomCoefficients = m_ZoomCoefficients;
				base.UpdateTotalMagnification(magnParams); 
			}
		}

		//---------------------------------------------------------------------
		/// <summary>
		/// 
		/// Updates the total magnification in the microscope configuration.
		/// Uses the current zoom magnification.
		/// 
		/// </summary>
		/// <param name="magnParams"> Magnification parameters </param>
		//---------------------------------------------------------------------
		public override void UpdateTotalMagnification(MagnificationParameters magnParams)
		{
			double zoomMag = 1.0;

			// Get zoom magnification, if not present, set to default 1.0
			if (m_Position > 0 && m_Elements[m_Position-1] is MTBCtrlOptovar)
			{
				zoomMag = ((MTBCtrlOptovar)m_Elements[m_Position-1]).Magnification;
			}

			// Update total magnification
			magnParams.TotalMagnification = magnParams.TotalMagnification * zoomMag;
			magnParams.ZoomMagnification = zoomMag;
			magnParams.ZoomCoefficients = m_ZoomCoefficients;

			base.UpdateTotalMagnification(magnParams);
		}
	}
}
