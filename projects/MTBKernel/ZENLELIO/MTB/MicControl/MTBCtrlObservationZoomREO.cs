/*
 * Specializes the REO zoom into observation, coupled-observation and illumination zooms, told
 * apart by the status bit number set on the REO component. The observation zoom also scales the
 * total magnification by its zoom factor, position divided by 1000, on each position change or
 * magnification update.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Summary description for MTBCtrlObservationZoomREO.
	/// </summary>
	public class MTBCtrlObservationZoomREO 
		: MTBCtrlZoomREO
	{
		/// <summary>
		/// Node-state bit 2 marks this zoom as present, and SelectThis sends 1 to the coupled zoom.
		/// </summary>
		public static byte StatusBitNr = 2;

		protected double[] m_ZoomCoefficients;

		public MTBCtrlObservationZoomREO( MTBCtrlDevice device )
			: base(device)
		{
			m_BaseREOComponent.StatusBitNr = StatusBitNr;
		}

		public override bool InitFromHardware()
		{
			if (! base.InitFromHardware())
				return false;

			// Picks one of two coefficient sets by whether the AD range read at init exceeds
			// 10000.
			if (m_MaxPositionADValue > 10000)
			{
				m_ZoomCoefficients = new double[] { 0.6458, 1.3015, 0.0897, 0.0034 };
			} else
			{
				m_ZoomCoefficients = new double[] { 0.3031, 1.5889, 0.1032, 0.0056 };
			}
			return true;
		}

		public override void OnPositionChanged(int nPosition)
		{
			if (nPosition == m_Position)
				return;

			base.OnPositionChanged (nPosition);
			
			// Calculate total magnification event parameters
			if ( nPosition >= 0)
			{
				// A stored position of 0 or less counts as zoom 1.0. Example: total 50, position
				// 2000, new 4000 gives 50 / 2.0 * 4.0 = 100.
				double fZoom = (m_Position > 0 ? m_Position
					: 1000) / 1000.0;
				double fNewZoom = nPosition / 1000.0;
				double fNewMagn = m_MagnificationParameters.TotalMagnification / fZoom * fNewZoom;

				MagnificationParameters magnParams = m_MagnificationParameters;
				magnParams.TotalMagnification = fNewMagn;
				magnParams.ZoomMagnification = fNewZoom;
				magnParams.ZoomCoefficients = this.m_ZoomCoefficients;

				base.UpdateTotalMagnification(magnParams);
			}
		}

		public override void UpdateTotalMagnification(MagnificationParameters magnParams)
		{
			// Only a negative position falls back to 1.0 here.
			double fZoom = (m_Position >= 0 ? (m_Position / 1000.0) : 1.0);

			magnParams.TotalMagnification = magnParams.TotalMagnification * fZoom;
			magnParams.ZoomMagnification = fZoom;
			magnParams.ZoomCoefficients = this.m_ZoomCoefficients;

			base.UpdateTotalMagnification(magnParams);
		}
	}

	/// <summary>
	/// Summary description for MTBCtrlObservationZoomCoupledREO.
	/// </summary>
	public class MTBCtrlObservationZoomCoupledREO 
		: MTBCtrlObservationZoomREO,
			IMTBCoupledZoomZoom
	{
		public MTBCtrlObservationZoomCoupledREO( MTBCtrlDevice device )
			: base(device)
		{}
	}


	/// <summary>
	/// The MTBCtrlIlluminationZoomREO class implements the illumination zoom
	/// of a coupled zoom.
	/// </summary>
	public class MTBCtrlIlluminationZoomREO 
		: MTBCtrlZoomREO, IMTBCoupledZoomZoom
	{
		/// <summary>
		/// Makes position reads take the second 16-bit value, and makes SelectThis send 2.
		/// </summary>
		public static byte StatusBitNr = 3;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="device">Usually the CAN controller.</param>
		public MTBCtrlIlluminationZoomREO( MTBCtrlDevice device )
			: base(device)
		{
			m_BaseREOComponent.StatusBitNr = StatusBitNr;
		}
	}
}
