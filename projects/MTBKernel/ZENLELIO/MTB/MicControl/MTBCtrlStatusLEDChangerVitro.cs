
/*
 * A stand-alone CAN29 changer whose only change from its base is setting the shared component's
 * client monitoring type to Version2 when it is constructed.
 */
namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlStatusLEDChangerVitro :
    MTBCtrlCan29StandAloneChanger
    {
        public MTBCtrlStatusLEDChangerVitro(MTBCtrlDevice device)
            :base(device)
        {
            // Monitoring of multiple clients is not supported
            m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
        }
    }
}
