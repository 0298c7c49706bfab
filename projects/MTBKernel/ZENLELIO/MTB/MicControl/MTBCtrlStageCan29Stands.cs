namespace ZENLELIO.MTB.MicControl {
    /// <summary>
    /// Class that represents a stage in a CAN29 stand.
    /// </summary>
    public class MTBCtrlStageCan29Stands : MTBCtrlStage {
        /// <summary>
        /// Constructor for an instance of <see cref="MTBCtrlStageCan29Stands"/>
        /// </summary>
        /// <param name="device">Parent device object</param>
        public MTBCtrlStageCan29Stands(MTBCtrlDevice device) : base(device) {
            // Marks this stage as a CAN29 one, so the base class can take the CAN29 paths for it.
            m_IsCan29 = true;
        }
    }

  
}
