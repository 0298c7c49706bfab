/*
 * A stage axis derived from the Tango axis that offers all calibration modes and no load/work
 * position, with both software limits enabled and starting at zero.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlStageAxisVitro :
    MTBCtrlStageAxisTango
    {
        public MTBCtrlStageAxisVitro(MTBCtrlDevice device)
            : base(device)
        {
            m_CalibrationModes = MTBCalibrationModes.CalibrateAll;
            m_HasLoadWork = false;
            m_HasSWLimit = MTBLimits.Both;
            m_UpperSWLimit = 0;
            m_LowerSWLimit = 0;
            m_IsOnSWLimit = 0;
            m_IsUpperSWLimitEnabled = true;
            m_IsLowerSWLimitEnabled = true;
        }
    }
}
