namespace ZENLELIO.MTB.MicControl {
	using ZENLELIO.MTB.Api;
	using ZENLELIO.MTB.ClientLayer;
	using BelbeNia;

	/** 
	* Provides access to a REO focus device.
	 */
	public class MTBCtrlFocusREO	:MTBCtrlAxisREO, IMTBFocus {

		/** 
		 * Initializes a new instance of MTBCtrlFocusREO
		 * @param device	ICAN (or REO board) this focus is connected to	
		 */
		public MTBCtrlFocusREO(MTBCtrlDevice device):base(device) {
			// Set msg numbers
			m_BaseREOComponent.SetCmdNumbers(176, 176);
			// Bit 2 of the node states marks whether this focus component is present.
			m_BaseREOComponent.StatusBitNr = 2;

			// Valid Modes & Params 
			m_HasOnOff					= false;
			// The focus has no on/off switch and is always treated as on.
			m_OnOff						= MTBOnOff.On;

			m_CalibrationModes			= MTBCalibrationModes.Park | MTBCalibrationModes.Raw;
			m_CalibrationMode			= MTBCalibrationModes.NotDone;
	
			m_HasLoadWork				= false;
			m_LoadWorkType				= MTBLoadWorkPosition.BeforeNTB;

			// Only a lower software limit exists, and it starts enabled; the upper limit is never
			// enabled.
			m_HasSWLimit				= MTBLimits.Lower;
			m_UpperSWLimit				= 0;
			m_LowerSWLimit				= 0;
			m_IsOnSWLimit				= MTBLimits.None;
			m_IsUpperSWLimitEnabled		= false;
			m_IsLowerSWLimitEnabled		= true;

			m_MeasurementOrigin			= 0;

			// V 1.2.5.*
			m_CoordinateDirection		= MTBDirection.ApproachSample;

			m_InvertDirectionSimulated	= 1;
		}

		/// <summary>
		/// This focus offers no mapping.
		/// </summary>
		public IMTBFocusMapping Mapping {
			get { return null; }
		}
	}
}
