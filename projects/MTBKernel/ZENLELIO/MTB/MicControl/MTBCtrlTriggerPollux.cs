/*
 * Configures a CAN29 trigger controller with 32 inputs, 12 channels and 32 outputs, and inherits
 * all other behaviour.
 */
using ZENLELIO.MTB.Api;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlTriggerPollux : MTBCtrlCan29TriggerController
    {
        public MTBCtrlTriggerPollux(MTBCtrlDevice device)
            : base(device)
        {
            m_NumberOfInputs = 32;
            m_NumberOfChannels = 12;
            m_NumberOfOutputs = 32;
        }
    }
}
