/*
 * A stand-alone CAN29 focus axis with no on/off switch, no load/work position and no selectable
 * calibration modes, and with both software limits enabled. Initialization counts as finished only
 * when the base initialization succeeds and a calibration command then succeeds. Move requests are
 * turned into a small bit-coded mode byte for the controller.
 */
using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlFocusVitro :
    MTBCtrlCan29StandAloneAxis, IMTBFocus
    {
        public MTBCtrlFocusVitro(MTBCtrlDevice device)
            : base(device)
        {
            m_HasOnOff = false;
            m_OnOff = MTBOnOff.On;
            m_CalibrationModes = MTBCalibrationModes.None;
            m_CalibrationMode = MTBCalibrationModes.None;
            m_HasLoadWork = false;
            m_LoadWorkType = MTBLoadWorkPosition.None;
            m_HasSWLimit = MTBLimits.Both;
            m_UpperSWLimit = 0;
            m_LowerSWLimit = 0;
            m_IsOnSWLimit = 0;
            m_IsUpperSWLimitEnabled = true;
            m_IsLowerSWLimitEnabled = true;
            m_MeasurementOrigin = 0;
            m_CoordinateDirection = MTBDirection.Positive;
            m_InvertDirectionSimulated = 1;

            m_HasContinualAcceleration = true;
        }

        public override Boolean FinishInitialization()
        {
            if (false == base.FinishInitialization())
            {
                return (false);
            }

            // calibrate
            return (CalibrateCmd(MTBCalibrationModes.calibration, MTBCmdSetModes.Default, -1));
        }

        /// <summary>
        /// Builds the move mode byte. The first matching flag among normalorigin, slowestposition
        /// and slowestorigin gives 1, 2 or 3, and none gives 0. Then remove adds 4 and Wait adds 8.
        /// Example: slowestorigin with Wait gives 3 | 8 = 11.
        /// </summary>
        protected override Byte GetPositionMoveMode(MTBCmdSetModes mode)
        {
            Byte move_mode = 0;
            if ((mode & MTBCmdSetModes.normalorigin) == MTBCmdSetModes.normalorigin)
            {
                move_mode = 1;
            }
            else if ((mode & MTBCmdSetModes.slowestposition) == MTBCmdSetModes.slowestposition)
            {
                move_mode = 2;
            }
            else if ((mode & MTBCmdSetModes.slowestorigin) == MTBCmdSetModes.slowestorigin)
            {
                move_mode = 3;
            }
            if ((mode & MTBCmdSetModes.remove) == MTBCmdSetModes.remove)
            {
                move_mode |= 4;
            }
            if ((mode & MTBCmdSetModes.Wait) == MTBCmdSetModes.Wait)
            {
                move_mode |= 8;
            }
            return (move_mode);
        }
        #region IMTBFocus Members

        public IMTBFocusMapping Mapping
        {
            // No focus mapping is provided, so callers always get null.
            get { return null; }
        }
        #endregion
    }
}
