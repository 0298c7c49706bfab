/*
 * Derives a CAN29 stand-alone axis whose constructor, after the base runs, fixes its settings.
 * Calibration, load/work positions and continual acceleration are switched off.
 */
namespace ZENLELIO.MTB.MicControl
{
	using ZENLELIO.MTB.Api;

	public class MTBCtrlYOffsetAxisLyra : MTBCtrlCan29StandAloneAxis
	{
		public MTBCtrlYOffsetAxisLyra (MTBCtrlDevice device)
			: base (device)
		{
			this.m_HasOnOff = false;
			this.m_OnOff = MTBOnOff.On;
			this.m_CalibrationModes = MTBCalibrationModes.None;
			this.m_CalibrationMode = MTBCalibrationModes.None;
			this.m_UseCalibrationValue = false;
			this.m_HasLoadWork = false;
			this.m_LoadWorkType = MTBLoadWorkPosition.None;
			// Both software limits exist and are enabled, with upper and lower values both
			// starting at zero.
			this.m_HasSWLimit = MTBLimits.Both;
			this.m_UpperSWLimit = 0;
			this.m_LowerSWLimit = 0;
			this.m_IsOnSWLimit = MTBLimits.None;
			this.m_IsUpperSWLimitEnabled = true;
			this.m_IsLowerSWLimitEnabled = true;
			this.m_MeasurementOrigin = 0;
			// Coordinates count in the positive direction from a measurement origin of zero.
			this.m_CoordinateDirection = MTBDirection.Positive;
			this.m_InvertDirectionSimulated = 1;
			this.m_HasContinualAcceleration = false;
		}
	}
}
