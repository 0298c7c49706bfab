
/*
 * Standalone CAN29 monitor diode variant with fixed transimpedance: the value, the maximum and the
 * minimum all read 1, and assigning a value changes nothing.
 */
namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// MTBRTCtrlMonitorDiodeCan29Lsm800 STANDALONE
    /// </summary>
    ///
    public class MTBRTCtrlMonitorDiodeCan29Lsm800 : MTBRTCtrlCan29StandAloneMonitorDiode
    {
        /// <summary>
        /// MTBRTCtrlMonitorDiodeCan29Lsm800 Constructor
        /// </summary>
        /// <param name="device"></param>
        public MTBRTCtrlMonitorDiodeCan29Lsm800(MTBCtrlDevice device) : base(device) {}


        #region attributes
        public override int Transimpedanz
        {
            get
            {
                return 1;
            }

            // The setter discards the assigned value, so a later read still returns 1.
            set
            {}

        } /* Transimpedanz */
            
        public override int MaximumTransimpedanz
        {
            get
            {
                return 1;
            }
        }

        public override int MinimumTransimpedanz
        {
            get
            {
                return 1;
            }
        }
        #endregion attributes
    }
} /* namespace ZENLELIO.MTB.MicControl */
