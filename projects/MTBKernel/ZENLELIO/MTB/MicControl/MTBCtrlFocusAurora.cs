using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Handles Focus Axe
	/// </summary>
	public class MTBCtrlFocusAurora : MTBCtrlFocusCan29Stands
	{
		/// <summary>
		/// Constructor
		/// </summary>
        /// <param name="device">specifying the device this axis belongs to.</param>
        public MTBCtrlFocusAurora(MTBCtrlDevice device)
            : base(device)
        {
            // This focus drive is set up without load-work support; the base focus logic reads
            // this flag.
            m_HasLoadWork = false;
        }

        /// <summary>
        /// Starts a calibrating sequence on the axis.
        /// Overloaded because of setting the switch in codenser also to off
        /// </summary>
        /// <param name="calMode">Calibration Mode.</param>
        /// <param name="cmdMode">Set Mode.</param>
        /// <param name="timeout">The timeout for this calibration command.</param>
        /// <returns>True if calibration successful started.</returns>
        protected override bool CalibrateCmd(MTBCalibrationModes calMode,
            MTBCmdSetModes cmdMode, int timeout)
        {
            // Condenser focusing is switched off for the duration of the calibration and restored
            // afterwards, but only if it was on when calibration began.
            MTBCtrlMicroscopeManagerAurora micMan;
            bool bChangedMTBCondenserFocusingOnOff = false;

            // The cast assumes the manager registered under this name is always the Aurora
            // manager; any other type throws here.
            micMan = ((MTBCtrlMicroscopeManagerAurora)(m_Device.Root.
                GetComponentFullConfig("MTBMicroscopeManager")));

            if (micMan.CondenserFocusingOnOff == MTBOnOff.On)
            {
                // Silence is set before switching off so the hardware's off event does not reach
                // clients as a user-visible change.
                micMan.SilentCondenserFocusing = true;
                bChangedMTBCondenserFocusingOnOff = true;
                micMan.CondenserFocusingOnOff = MTBOnOff.Off;
            }

            // The restore below runs whether or not calibration started, so a failed start still
            // leaves condenser focusing as it was.
            bool ret = base.CalibrateCmd(calMode, cmdMode, timeout);

            if (bChangedMTBCondenserFocusingOnOff)
            {
                // Switched back on before silence is lifted, so the on event is also suppressed
                // and clients never see the temporary off/on pair.
                micMan.CondenserFocusingOnOff = MTBOnOff.On;
                bChangedMTBCondenserFocusingOnOff = false;
                micMan.SilentCondenserFocusing = false;
            }

            return ret;
        }
    }
}
