/*
 * Configures a CAN29 focus axis in its constructor: no on/off switch (fixed On), no calibration
 * modes, no load/work position, no software limits and normal coordinate direction.
 */
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlFocusAxioImagerD1 : MTBCtrlCan29Axis, IMTBFocus
  {
    public MTBCtrlFocusAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
      m_HasOnOff = false;
      m_OnOff = MTBOnOff.On;
      m_CalibrationModes = MTBCalibrationModes.None;
      m_CalibrationMode = MTBCalibrationModes.None;

      m_HasLoadWork = false;
      m_LoadWorkType = MTBLoadWorkPosition.LOAD;
      m_HasSWLimit = MTBLimits.None;
      m_UpperSWLimit = 0;
      m_LowerSWLimit = 0;
      m_IsOnSWLimit = MTBLimits.None;
      m_IsUpperSWLimitEnabled = false;
      m_IsLowerSWLimitEnabled = false;
      m_MeasurementOrigin = 0;
      m_CoordinateDirection = MTBDirection.Normal;
      m_InvertDirectionSimulated = 1;
    }

    /// <summary>
    /// This axis has no focus mapping, so callers get null.
    /// </summary>
    public IMTBFocusMapping Mapping
    {
      get { return null; }
    }
  }
}
