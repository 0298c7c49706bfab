
namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// MTBRTCtrlImagingDevice LSM 800
    /// </summary>
    ///
    public class MTBRTCtrlLSM800ImagingDevice : MTBCtrlComponent, ZENLELIO.MTB.Api.IMTBRTLSM800
    {
        /// <summary>
        /// MTBRTCtrlImagingDevice Constructor
        /// </summary>
        /// <param name="device"></param>
        public MTBRTCtrlLSM800ImagingDevice(MTBCtrlDevice device)
            : base(device)
        {
            // The base flags are cleared so this component neither takes the Can29 path nor starts
            // monitoring threads.
            m_IsCan29 = false;
            m_UseMonitoringThreads = false;
        }
    } /* class MTBRTCtrlImagingDevice */
} /* namespace ZENLELIO.MTB.MicControl */
