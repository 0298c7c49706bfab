using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Driver for the stage axes controlled by an MCU2008.
    /// </summary>
    public class MTBCtrlStageAxisMCU2008 : MTBCtrlCan29StageAxis
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MTBCtrlStageAxisMCU2008"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        public MTBCtrlStageAxisMCU2008(MTBCtrlDevice device) : base(device)
        {
            m_HasOnOff = false;
            m_OnOff = MTBOnOff.Off;

            // Calibration is supported in these modes but starts disabled until a mode is
            // selected.
            m_CalibrationModes = MTBCalibrationModes.Enabled |
                                 MTBCalibrationModes.InductiveByFirstLimit |
                                 MTBCalibrationModes.InductiveByDistance;
            m_CalibrationMode = MTBCalibrationModes.None;

            m_HasLoadWork = false;
            m_LoadWorkType = MTBLoadWorkPosition.None;

            // Both software limits exist and are enabled, but start at zero until real limit
            // values are set.
            m_HasSWLimit = MTBLimits.Lower | MTBLimits.Upper;
            m_UpperSWLimit = 0;
            m_LowerSWLimit = 0;

            m_IsOnSWLimit = MTBLimits.None;
            m_IsUpperSWLimitEnabled = true;
            m_IsLowerSWLimitEnabled = true;

            m_MeasurementOrigin = 0;

            m_CoordinateDirection = MTBDirection.Positive;
            m_InvertDirectionSimulated = 1;
            m_HasContinualAcceleration = true;
        }

        /// <summary>
        /// Get the bitpattern for the move position commands to flag for AA and MA
        /// </summary>
        /// <param name="mode">Value of tyoe MTBCmdSetModes for the mode values Enable, Use_AA, Z_Centred and Mod_Abs</param>
        /// <returns>bitpattern accepted by the hardware</returns>
        protected override byte GetPositionMoveMode(ZENLELIO.MTB.Api.MTBCmdSetModes mode)
        {
            // Bits 0-1 hold one exclusive selection, 0 to 3; if several are requested, Enable wins
            // over AA, and AA wins over Z_Centred.
            byte modeValue = 0;

            if ((mode & MTBCmdSetModes.Use_Enable) == MTBCmdSetModes.Use_Enable)
            {
                modeValue = 1;
            }
            else if ((mode & MTBCmdSetModes.Use_AA) == MTBCmdSetModes.Use_AA)
            {
                modeValue = 2;
            }
            else if ((mode & MTBCmdSetModes.Use_Z_Centred) == MTBCmdSetModes.Use_Z_Centred)
            {
                modeValue = 3;
            }

            // Bits 2 and 3 are independent flags added on top of the selection; for example,
            // Use_AA with Mod_Abs gives 2 | 4 = 6.
            if ((mode & MTBCmdSetModes.Default) == MTBCmdSetModes.Default)
            {
                modeValue |= 4;
            }
            if ((mode & MTBCmdSetModes.Use_HwEvent) == MTBCmdSetModes.Use_HwEvent)
            {
                modeValue |= 8;
            }

            return modeValue;
        }

    }
}
