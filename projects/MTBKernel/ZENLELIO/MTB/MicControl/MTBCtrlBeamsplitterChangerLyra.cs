/*
 * Creates a CAN29 stand-alone changer that, right after base construction, switches its component
 * to Version1 multiple-client monitoring.
 */
namespace ZENLELIO.MTB.MicControl
{
	using ZENLELIO.MTB.Api;

	public class MTBCtrlBeamsplitterChangerLyra : MTBCtrlCan29StandAloneChanger
	{
		public MTBCtrlBeamsplitterChangerLyra (MTBCtrlDevice device)
			: base (device)
		{
			this.m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version1;
		}
	}
}
