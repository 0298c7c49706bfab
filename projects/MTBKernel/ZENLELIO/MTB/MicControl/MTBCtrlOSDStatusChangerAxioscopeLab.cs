/*
 * Configures a CAN29 stand-alone on/off changer to use version-2 multiple-client monitoring, set
 * once in its constructor.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlOSDStatusChangerAxioscopeLab : MTBCtrlCan29StandAloneChanger, IMTBOnOffChanger
	{
		public MTBCtrlOSDStatusChangerAxioscopeLab( MTBCtrlDevice device )
			: base( device )
		{
			this.m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
		}
	}
}
