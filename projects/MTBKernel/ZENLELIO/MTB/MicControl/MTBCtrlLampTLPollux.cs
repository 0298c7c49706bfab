using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Summary for MTBCtrlLampTLPollux.
	/// </summary>
	public class MTBCtrlLampTLPollux : MTBCtrlCan29StandAloneLamp
	{
		#region constructor and destructor

		/// <summary>Initializes a new instance of the MTBCtrlLampTLPollux class.</summary>
		/// <param name="device">The MTBCtrlDevice device.</param>
		public MTBCtrlLampTLPollux(MTBCtrlDevice device)
            : base(device)
		{
            // Lamps use the generic multiple-client monitoring flag rather than the
            // FluorescenceColumn algorithm that the changers select.
            this.m_BaseCan29StandAloneComponent.UseMultipleClientMonitoring = true;
            
            m_LightPathLocation = MTBLightPathLocations.TransmittedLight;
            m_LampType = MTBLampType.Halogen;
            // This transmitted-light lamp is configured exactly like the prescan TL lamp, with no
            // 3200K, on/off or remote capability.
            m_Has3200K = false;
            m_HasOnOff = false;
            m_HasRemote = false;

            m_IsActive = true;

        }
		#endregion constructor and destructor

    }
}
