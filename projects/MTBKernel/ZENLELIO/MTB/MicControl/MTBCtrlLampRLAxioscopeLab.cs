using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary> 
	/// Kontrolklasse zur Ansteuerung einer RL im AxioScopeLab
	/// (any requests from Rl lamp are forwarded to TL lamp)
	/// </summary>
	public class MTBCtrlLampRLAxioscopeLab : MTBCtrlCan29StandAloneLamp 
	{
		/// <summary> 
		/// Default Constructor 
		/// </summary>
		/// <param name="device"></param>
		public MTBCtrlLampRLAxioscopeLab (MTBCtrlDevice device) : base (device) 
		{
            // Several clients may share this lamp on the bus.
            m_BaseCan29StandAloneComponent.UseMultipleClientMonitoring = true;	

			// The RL lamp position is defined to 1
			m_LightPathLocation = MTBLightPathLocations.InLightHead;
			// The lamp type is Transmitted, the same as the TL lamp, although this lamp sits in
			// the light head.
			m_LampType = MTBLampType.Transmitted;

			// No 3200K Extended light 
			m_Has3200K = false;

			// There is no on/off switch in the microscope
			m_HasOnOff = false;

			// There is not Remote function on the stand
			m_HasRemote  = false;

			// The lamp is no simulated, so is active
			m_IsActive = true;
		}
	}
}
