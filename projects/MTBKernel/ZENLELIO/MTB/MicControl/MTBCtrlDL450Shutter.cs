/*
 * A shutter subclass whose constructor only selects Version2 multiple-client monitoring on the
 * component inherited from MTBCtrlCan29StandAloneShutter.
 */
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB;

namespace ZENLELIO.MTB.MicControl {
    public class MTBCtrlDL450Shutter : MTBCtrlCan29StandAloneShutter {
        public MTBCtrlDL450Shutter(MTBCtrlDevice device)
            : base(device) {
            // Assigned after base(device), so it overrides any value the base constructor set.
            base.m_BaseCan29StandAloneComponent.MultipleClientMonitoring = ZENLELIO.MTB.MicControl.MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
        }
    }
}
