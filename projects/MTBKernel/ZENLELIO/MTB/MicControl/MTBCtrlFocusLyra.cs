/*
 * Configures a CAN29 stand-alone axis with fixed settings: it reports On with no on/off switch,
 * has no calibration or load/work position, and has both software limits present and enabled. Its
 * coordinate direction is positive and it has no continual acceleration.
 */
namespace ZENLELIO.MTB.MicControl
{
	using ZENLELIO.MTB.Api;

	public class MTBCtrlFocusLyra : MTBCtrlCan29StandAloneAxis
	{
		public MTBCtrlFocusLyra (MTBCtrlDevice device)
			: base (device)
		{
			this.m_HasOnOff = false;
			this.m_OnOff = MTBOnOff.On;
			this.m_CalibrationModes = MTBCalibrationModes.None;
			this.m_CalibrationMode = MTBCalibrationModes.None;
			this.m_UseCalibrationValue = false;
			this.m_HasLoadWork = false;
			this.m_LoadWorkType = MTBLoadWorkPosition.None;
			// Both software limits are flagged and enabled, but their values start at zero.
			this.m_HasSWLimit = MTBLimits.Both;
			this.m_UpperSWLimit = 0;
			this.m_LowerSWLimit = 0;
			this.m_IsOnSWLimit = MTBLimits.None;
			this.m_IsUpperSWLimitEnabled = true;
			this.m_IsLowerSWLimitEnabled = true;
			this.m_MeasurementOrigin = 0;
			this.m_CoordinateDirection = MTBDirection.Positive;
			this.m_InvertDirectionSimulated = 1;
			this.m_HasContinualAcceleration = false;
		}

		public IMTBFocusMapping Mapping
		{
			// Always returns null, so this axis supplies no focus mapping.
			get { return null; }
		}
	}
}
