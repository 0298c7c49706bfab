/*
 * Same setup as the OSD status changer: a CAN29 stand-alone on/off changer whose constructor
 * switches its component's monitoring to version 2.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlSleepStatusChangerAxioscopeLab : MTBCtrlCan29StandAloneChanger, IMTBOnOffChanger
	{
		public MTBCtrlSleepStatusChangerAxioscopeLab( MTBCtrlDevice device )
			: base( device )
		{
			this.m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
		}
	}
}
