using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// MTBRTCtrlMainBeamSplitterLSM800
    /// </summary>
    ///
    public class MTBRTCtrlMainBeamSplitterLSM800 : MTBRTCtrlMainBeamSplitter
    {
        /// <summary>
        /// MTBRTCtrlMainBeamSplitterLSM800 Constructor
        /// </summary>
        /// <param name="device"></param>
        public MTBRTCtrlMainBeamSplitterLSM800(MTBCtrlDevice device) : base(device) { }

        /// <summary>
        /// Poll the currently active position of the device mirror.
        /// </summary>
        /// <returns>The device mirror position.</returns>
        public override int ReadPosition()
        {
            // This device has no sensor inside, which reports the current position to the software.
            // Return the min position value.
            return MinPosition;
        } /* ReadPosition */

        /// <summary>
        /// Init device mirror from hardware.
        /// </summary>
        /// <returns>true when initialization was successful, otherwise false.</returns>
        public override bool InitFromHardware()
        {
            // Emulate return here.
            return true;
        } /* InitFromHardware */

        /// <summary>
        /// Sets the device mirror to a specified position.
        /// </summary>
        /// <param name="position">The device mirror position.</param>
        /// <param name="mode">Kind of operation for calling the setter.</param>
        /// <param name="timeout">The command timeout.</param>
        /// <returns>true when command was successful, otherwise false.</returns>
        protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            // Only range checking happens here; any position between MinPosition and MaxPosition
            // inclusive is accepted without a hardware command.
            if (position < MinPosition)
                return false;
            if (position > MaxPosition)
                return false;

            // Emulate return here.
            return true;
        } /* SetPositionCmd */

        /// <inheritdoc />
        public override bool StartMonitoring(string clientID)
        {
            // Monitoring pushes a single reading, which is always MinPosition because there is no
            // position sensor.
            UpdatePosition(ReadPosition());
            return true;
        }

        /// <inheritdoc />
        public override bool StopMonitoring(string clientID)
        {
            // Nothing was started, so stopping has nothing to undo.
            return true;
        }
    }
} /* namespace ZENLELIO.MTB.MicControl */
