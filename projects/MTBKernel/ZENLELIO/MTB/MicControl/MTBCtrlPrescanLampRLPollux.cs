using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Summary for MTBCtrlPrescanLampRLPollux.
	/// </summary>
	public class MTBCtrlPrescanLampRLPollux : MTBCtrlCan29StandAloneLamp
	{
        #region constructor and destructor

        /// <summary>Initializes a new instance of the MTBCtrlPrescanLampRLPollux class.</summary>
        /// <param name="device">The MTBCtrlDevice device.</param>
        public MTBCtrlPrescanLampRLPollux(MTBCtrlDevice device)
            : base(device)
		{
            // Lamps use the generic multiple-client monitoring flag rather than the
            // FluorescenceColumn algorithm that the changers select.
            this.m_BaseCan29StandAloneComponent.UseMultipleClientMonitoring = true;
            
            m_LightPathLocation = MTBLightPathLocations.Reflected;
            m_LampType = MTBLampType.Halogen;
            // This reflected-light halogen lamp has no 3200K, on/off or remote capability, so
            // clients are offered only what remains.
            m_Has3200K = false;
            m_HasOnOff = false;
            m_HasRemote = false;

            m_IsActive = true;

        }
		#endregion constructor and destructor

    }
}
