using ZENLELIO.MTB.Api;
namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlLampTLAxioscopeLab : MTBCtrlCan29StandAloneLamp 
	{
		/// <summary> 
		/// Default Constructor 
		/// </summary>
		/// <param name="device"></param>
		public MTBCtrlLampTLAxioscopeLab (MTBCtrlDevice device) : base (device) 
		{
            // Several clients may share this lamp on the bus.
            m_BaseCan29StandAloneComponent.UseMultipleClientMonitoring = true;	

			// The TL lamp is located in the light base
			m_LightPathLocation = MTBLightPathLocations.InLightBase;
			// Both lamps of this stand report Transmitted; only the light path location tells them
			// apart.
			m_LampType = MTBLampType.Transmitted;

			// No 3200K Extended light 
			m_Has3200K = false;

			// There is no on/off switch in the microscope
			m_HasOnOff = false;

			// There is no Remote function on the stand
			m_HasRemote  = false;

			// The lamp is no simulated, so is active
			m_IsActive = true;

		}
	}
}
