/*
 * Builds a CAN29 stand-alone changer whose constructor, after base setup, sets the inherited
 * component to Version1 multiple-client monitoring.
 */
namespace ZENLELIO.MTB.MicControl
{
	using ZENLELIO.MTB.Api;

	public class MTBCtrlCalibrationTargetChangerLyra : MTBCtrlCan29StandAloneChanger
	{
		public MTBCtrlCalibrationTargetChangerLyra (MTBCtrlDevice device)
			: base (device)
		{
			this.m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version1;
		}
	}
}
