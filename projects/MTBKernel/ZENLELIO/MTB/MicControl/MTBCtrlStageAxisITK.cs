/*
 * Stage axis control whose constructor fixes its capabilities: no on/off or load-work support,
 * absolute calibration by default, both software limits present and enabled, positive coordinates.
 * Continual speed is not read or set, and stopping reuses the base move command.
 */
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;


namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Control class of a MTBCan29StageAxisITK.
    /// </summary>
    public class MTBCtrlStageAxisITK : MTBCtrlCan29StageAxis
    {
        #region Constructors

        /// <summary>
        /// Constructor of the control class of a MTBCan29StageAxisITK.
        /// </summary>
        /// <param name="device">reference to parent device</param>
        public MTBCtrlStageAxisITK(MTBCtrlDevice device)
            : base(device)
        {

            this.m_HasOnOff = false;
            this.m_OnOff = MTBOnOff.Off;

            // Three calibration modes are offered as flags, with Absolute selected at start.
            this.m_CalibrationModes = MTBCalibrationModes.Absolute | MTBCalibrationModes.REFERENCED | MTBCalibrationModes.Undefined;
            this.m_CalibrationMode = MTBCalibrationModes.Absolute;

            this.m_HasLoadWork = false;
            this.m_LoadWorkType = MTBLoadWorkPosition.Lower;

            // Both limits are reported present and start at zero, with neither currently reached.
            this.m_HasSWLimit = MTBLimits.Upper | MTBLimits.Lower;
            this.m_UpperSWLimit        = 0;
            this.m_LowerSWLimit        = 0;
            this.m_IsOnSWLimit         = MTBLimits.None;
            this.m_IsUpperSWLimitEnabled = true;
            this.m_IsLowerSWLimitEnabled = true;

            this.m_MeasurementOrigin     = 0;
            this.m_CoordinateDirection   = MTBDirection.Positive;

            this.m_InvertDirectionSimulated = 1;
        }

        #endregion Constructors

        #region MTBCtrlCanStageAxis implementation

        /// <summary>
        /// Always returns zero without querying the axis.
        /// </summary>
        public override int ReadContinualSpeed()
        {
            return 0;
        }

        /// <summary>
        /// Accepts any speed and reports success without sending anything.
        /// </summary>
        public override bool SetContinualSpeedCmd(int speed)
        {
            return true;
        }
        /// <summary>
        /// Stops by calling the base move command with zero and false.
        /// </summary>
        public override bool StopCmd()
        {
            return base.MoveCmd(0, false);
        }

        #endregion MTBCtrlCanStageAxis implementation
    }
}
