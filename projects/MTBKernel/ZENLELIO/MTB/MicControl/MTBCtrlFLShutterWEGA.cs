/*
 * A shutter subclass with no members of its own; the constructor only switches the inherited
 * component to Version2 multiple-client monitoring.
 */
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB;

namespace ZENLELIO.MTB.MicControl {
    public class MTBCtrlFLShutterWEGA : MTBCtrlCan29StandAloneShutter {
        public MTBCtrlFLShutterWEGA(MTBCtrlDevice device)
            : base(device) {
            base.m_BaseCan29StandAloneComponent.MultipleClientMonitoring = ZENLELIO.MTB.MicControl.MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
        }
    }
}
