/*
 * Sets up a CAN29 stand-alone lamp as an always-active transmitted-light source with
 * multiple-client monitoring and without 3200K, on/off or remote features.
 */
using ZENLELIO.MTB.Api;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlDL450ColdLightSource : MTBCtrlCan29StandAloneLamp
    {
        public MTBCtrlDL450ColdLightSource(MTBCtrlDevice device)
            : base(device)
        {
            m_BaseCan29StandAloneComponent.UseMultipleClientMonitoring = true;
            m_LightPathLocation = MTBLightPathLocations.TransmittedLight;
            m_Has3200K = false;
            m_HasOnOff = false;
            m_HasRemote = false;
            m_IsActive = true; 
        }
    }
}
