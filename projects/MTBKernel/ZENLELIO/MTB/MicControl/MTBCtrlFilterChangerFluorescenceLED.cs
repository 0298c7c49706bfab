using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class to control a MTB filter changer of type fluorescence led
    /// </summary>
    public class MTBCtrlFilterChangerFluorescenceLED : MTBCtrlCan29StandAloneChanger, IMTBFilterChanger
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="device">Reference to the device</param>
        public MTBCtrlFilterChangerFluorescenceLED(MTBCtrlDevice device)
            : base(device)
        {
            // The filter changer sends the terminate-monitoring command under multi-client
            // monitoring, as configured on its stand-alone component.
            m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
        }
        #endregion Construction
    }
}
