/*
 * Sets up a CAN29 stand focus drive as an axis that reports itself permanently on and supports
 * lower and upper limit calibration, load/work positioning and both software limits. It offers no
 * focus mapping.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Focus drive of a CAN29 stand.
	/// </summary>
	public class MTBCtrlFocusCan29Stands : MTBCtrlAxisCan29Stands, IMTBFocus
	{
		public MTBCtrlFocusCan29Stands(MTBCtrlDevice device) : base(device)
		{
			// With no on/off switch, the state is fixed to On.
			m_HasOnOff = false;
			m_OnOff = MTBOnOff.On;
			m_HasHandwheelOnOff = true;
			m_CalibrationModes = MTBCalibrationModes.LowerLimit | MTBCalibrationModes.UpperLimit;
			m_CalibrationMode = MTBCalibrationModes.NoCalibration;
			m_HasLoadWork = true;
			m_LoadWorkType = MTBLoadWorkPosition.MTBRight;
			m_HasSWLimit = MTBLimits.Lower | MTBLimits.Upper;
			m_IsOnSWLimit = MTBLimits.None;
			m_IsUpperSWLimitEnabled = true;
			m_IsLowerSWLimitEnabled = true;
			m_CoordinateDirection = MTBDirection.Positive;
			m_InvertDirectionSimulated = 1;
		}

		public IMTBFocusMapping Mapping
		{
			// No focus mapping is provided.
			get { return null; }
		}
	}
}
