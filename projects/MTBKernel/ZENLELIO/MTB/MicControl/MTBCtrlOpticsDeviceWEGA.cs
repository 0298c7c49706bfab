/*
 * Sets up an REO device with monitoring byte 160, the same value the aperture stop passes to its
 * REO component.
 */
using ZENLELIO.MTB.Api;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlOpticsDeviceWEGA : MTBCtrlDeviceREO
    {
        public MTBCtrlOpticsDeviceWEGA(MTBCtrlRoot root) : base(root)
        {
            m_MonitoringByte = 160;
        }
    }
}
