using ZENLELIO.MTB.Api;
using System.Resources;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class implements HXP shutter  
    /// </summary>
    public class MTBCtrlHXPShutter : MTBCtrlCan29StandAloneShutter
    {
        /// <summary>
        /// Initializes a new instance of the MTBCtrlHXPShutter class
        /// </summary> 
        public MTBCtrlHXPShutter(MTBCtrlDevice device)
            : base(device)
        {
        }

        /// <summary>
        /// Method initializes the changer from hardware settings 
        /// </summary>
        public override bool InitFromHardware()
        {
            // enable multiple client monitoring only for firmware version >= 1.7
            if (m_Device.ApplicationVersion > 1.007f)
            {
                // set monitoring type
                m_BaseCan29StandAloneComponent.MultipleClientMonitoring =
                    MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version1;
            }

            // The monitoring type must be set before base initialization, which presumably starts
            // monitoring with it.
            return base.InitFromHardware();
        }   
    }
}
