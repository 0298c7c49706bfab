using BelbeNia;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Summary for MTBCtrlCameraChangerPollux.
    /// </summary>
    public class MTBCtrlCameraChangerPollux : MTBCtrlCan29StandAloneChanger, IMTBMirrorChanger
    {
        #region constructor and destructor

        /// <summary>Initializes a new instance of the MTBCtrlCameraChangerPollux class.</summary>
        /// <param name="device">The MTBCtrlDevice device.</param>
        public MTBCtrlCameraChangerPollux(MTBCtrlDevice device)
            : base(device)
        {
            // for the filter changers in fluorescence columns we have to use a special 
            // algorithm for the component monitoring because of the special hardware
            m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
        }

        #endregion constructor and destructor

    }
}
