/*
 * Configures an always-active LED lamp in the transport light path with no 3200K, on/off or remote
 * support.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlRGBLEDVitro : MTBCtrlCan29StandAloneLamp
	{

		#region Constructor
		public MTBCtrlRGBLEDVitro(MTBCtrlDevice device)
			: base(device)
		{
			// Turns on monitoring for multiple clients on the shared stand-alone component.
			m_BaseCan29StandAloneComponent.UseMultipleClientMonitoring = true;
			m_LightPathLocation = MTBLightPathLocations.LPL_TRANSPORT;
			m_LampType = MTBLampType.LED;
			m_Has3200K = false;
			m_HasOnOff = false;
			m_HasRemote = false;
			m_IsActive = true;
		}
		#endregion
	}
}
