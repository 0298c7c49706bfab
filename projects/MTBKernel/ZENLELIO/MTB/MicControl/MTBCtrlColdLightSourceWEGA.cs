/*
 * Adds no members; the constructor only overrides settings inherited from
 * MTBCtrlCan29StandAloneLamp, after the base constructor has run.
 */
using ZENLELIO.MTB;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlColdLightSourceWEGA : MTBCtrlCan29StandAloneLamp {
		public MTBCtrlColdLightSourceWEGA(MTBCtrlDevice device): base(device) {
			base.m_BaseCan29StandAloneComponent.UseMultipleClientMonitoring = true;
			base.m_LightPathLocation = MTBLightPathLocations.ipLightPathTla;
			// All three capability flags below are set to false.
			base.m_Has3200K = false;
			base.m_HasOnOff = false;
			base.m_HasRemote = false;
			base.m_IsActive = true;
		}
		
	}
}
