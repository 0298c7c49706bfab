using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Summary for MTBCtrlRLShutterPollux.
	/// </summary>
	public class MTBCtrlRLShutterPollux : MTBCtrlCan29StandAloneShutter
	{
		#region constructor and destructor

		/// <summary>Initializes a new instance of the MTBCtrlRLShutterPollux class.</summary>
		/// <param name="device">The MTBCtrlDevice device.</param>
		public MTBCtrlRLShutterPollux(MTBCtrlDevice device)
			: base(device)
		{
            // for the filter changers in fluorescence columns we have to use a special 
            // algorithm for the component monitoring because of the special hardware
            this.m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
        }

		#endregion constructor and destructor
	}
}
