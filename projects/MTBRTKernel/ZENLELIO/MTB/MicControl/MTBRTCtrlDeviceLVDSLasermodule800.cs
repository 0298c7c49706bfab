/*
 * Laser interface device that, on Disconnect, sets the line blanking switches of channels 7 down
 * to 4 to false before handing over to the base disconnect.
 */
using log4net;
using System.Reflection;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    internal class MTBRTCtrlDeviceLVDSLasermodule800 : MTBRTCtrlDeviceLVDSLaserModuleLSM
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public MTBRTCtrlDeviceLVDSLasermodule800(MTBCtrlRoot root) : base(root)
        {
            // Names that replace the base class values for this device.
            m_ApplicationName = "LaserInterface800";
            m_ApplicationNameDefine = "LaserInterface800";
        }

        /// <summary>
        /// Each channel is fetched by its object id. A missing object, or one that is not an
        /// RtIoSwitch, yields null through the as-cast and is skipped, so the remaining channels
        /// are still set. Base Disconnect runs only after all four writes, and its result is
        /// returned.
        /// </summary>
        public override bool Disconnect()
        {
            // Set open-switches for all deactivated lines to their default state
            MTBRTCtrlRTWrapperManager.RtIoSwitch ch7RtIoToBlank = RTWrapperManager.GetRtIoObject("YngLsrLineBlankingChannel7") as MTBRTCtrlRTWrapperManager.RtIoSwitch;
            if (ch7RtIoToBlank != null)
            {
                ch7RtIoToBlank.Value = false;
            }
            MTBRTCtrlRTWrapperManager.RtIoSwitch ch6RtIoToBlank = RTWrapperManager.GetRtIoObject("YngLsrLineBlankingChannel6") as MTBRTCtrlRTWrapperManager.RtIoSwitch;
            if (ch6RtIoToBlank != null)
            {
                ch6RtIoToBlank.Value = false;
            }
            MTBRTCtrlRTWrapperManager.RtIoSwitch ch5RtIoToBlank = RTWrapperManager.GetRtIoObject("YngLsrLineBlankingChannel5") as MTBRTCtrlRTWrapperManager.RtIoSwitch;
            if (ch5RtIoToBlank != null)
            {
                ch5RtIoToBlank.Value = false;
            }
            MTBRTCtrlRTWrapperManager.RtIoSwitch ch4RtIoToBlank = RTWrapperManager.GetRtIoObject("YngLsrLineBlankingChannel4") as MTBRTCtrlRTWrapperManager.RtIoSwitch;
            if (ch4RtIoToBlank != null)
            {
                ch4RtIoToBlank.Value = false;
            }

            return base.Disconnect();
        }
    }
}
