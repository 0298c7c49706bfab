/*
 * A stand-alone CAN29 axis for Z positioning. Like the focus axis it has no on/off or load/work
 * support, but it offers all calibration modes, and both software limits are enabled starting at
 * zero.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlZPositioningVitro :
    MTBCtrlCan29StandAloneAxis
    {
        public MTBCtrlZPositioningVitro(MTBCtrlDevice device)
            : base(device)
        {
            m_HasOnOff = false;
            m_OnOff = MTBOnOff.On;
            m_CalibrationModes = MTBCalibrationModes.CalibrateAll;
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

        /// <summary>
        /// The mode byte is built as for the focus axis. The first matching flag among
        /// normalorigin, slowestposition and slowestorigin gives 1, 2 or 3, then remove adds 4 and
        /// Wait adds 8. Example: remove alone gives 4, and normalorigin with remove and Wait gives
        /// 1 | 4 | 8 = 13.
        /// </summary>
        protected override byte GetPositionMoveMode(MTBCmdSetModes mode)
        {
            byte move_mode = 0;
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
    }
}
