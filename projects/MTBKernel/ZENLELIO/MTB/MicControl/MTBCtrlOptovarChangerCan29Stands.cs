using System;
using System.Diagnostics;
using BelbeNia;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;	// MTBConnectionCenter: TraceSwitch, BaseDevice
using Marshal = System.Runtime.InteropServices.Marshal;


namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Derived class for a optovar changer (turret of optovars). This class manages the CAN29 communication for this turret.
	/// </summary>
	public class MTBCtrlOptovarChangerCan29Stands : MTBCtrlChangerCan29Stands, IMTBOptovarChanger
	{
		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="device">Device object that these changer belongs to.</param>
		public MTBCtrlOptovarChangerCan29Stands(MTBCtrlDevice device) : base(device)
		{
		}

		#endregion


		#region Methods

		public override void OnPositionChanged(int nPosition)
		{
			if (nPosition == m_Position)
				return;

			base.OnPositionChanged(nPosition);
			
			if (nPosition >= 0)
			{
				double oldOptovarMagnification = 1;
				double newOptovarMagnification = 1;

				// optovars are subtracted and added since the optovar magnification is already included in the objective magnification.
				if (m_Position > 0)
				{
					if (m_Elements[m_Position - 1] is MTBCtrlOptovar)
					{
						oldOptovarMagnification = ((MTBCtrlOptovar)m_Elements[m_Position - 1]).Magnification;
					}
				}
				if (nPosition > 0)
				{
					if (m_Elements[nPosition - 1] is MTBCtrlOptovar)
					{
						newOptovarMagnification = ((MTBCtrlOptovar)m_Elements[nPosition - 1]).Magnification;
					}
				}

				// For example, a total of 50 moving from a 2.0 optovar to an empty position
				// (factor 1) gives 50 / 2.0 * 1 = 25.
				double totalMagn = m_MagnificationParameters.TotalMagnification / oldOptovarMagnification * newOptovarMagnification;
				
				MagnificationParameters magnParams = m_MagnificationParameters;
				magnParams.TotalMagnification = totalMagn;
				// total magnification has altered
				base.UpdateTotalMagnification(magnParams);
			}
		}

		
		/// <summary>Object is requested to update it's total magnification base don the given magnification parameters.</summary>
		/// <param name="magnParams">Current magnification parameters</param>
		public override void UpdateTotalMagnification(MagnificationParameters magnParams)
		{
			// optovars subtracted or added, since the optovar magnification is already included in the objective magnification.
			double optovarMagnification = 1;

			if (m_Position > 0)
			{
				if (m_Elements[m_Position - 1] is MTBCtrlOptovar)
				{
					optovarMagnification = ((MTBCtrlOptovar)m_Elements[m_Position - 1]).Magnification;
				}
			}

			// The current optovar factor is applied to a total that comes from outside, so each
			// turret adds its own share once.
			magnParams.TotalMagnification = magnParams.TotalMagnification * optovarMagnification;

			base.UpdateTotalMagnification(magnParams);				
		}

		#endregion
	}
}
