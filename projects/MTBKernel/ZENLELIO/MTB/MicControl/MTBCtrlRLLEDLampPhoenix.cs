using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlRLLEDLampPhoenix : MTBCtrlLampCan29Stands
    {
        /// <summary>
        /// Constructor for MTBCtrlRLLEDLampPhoenix.
        /// </summary>
        /// <param name="device">Device that owns this lamp.</param>
        public MTBCtrlRLLEDLampPhoenix(MTBCtrlDevice device)
            : base(device)
        {
            // Set after the base constructor runs, so this LED type replaces whatever lamp type
            // the shared stand-family base assigned.
            m_LampType = MTBLampType.LED;
        }//end of MTBCtrlRLLEDLampPhoenix
    }
}
