using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlTLLEDLampPhoenix : MTBCtrlLampCan29Stands
    {
        /// <summary>
        /// Constructor for MTBCtrlTLLEDLampPhoenix.
        /// </summary>
        /// <param name="device">Device that owns this lamp.</param>
        public MTBCtrlTLLEDLampPhoenix(MTBCtrlDevice device)
            : base(device)
        {
            // Assigned after the base constructor, so the LED type wins over any base default for
            // this transmitted-light lamp.
            m_LampType = MTBLampType.LED;
        }
    }
}
