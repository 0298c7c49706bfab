
namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// MTBRTCtrlMuSPIMImagingDevice
    /// </summary>
    ///
    public class MTBRTCtrlMuSPIMImagingDevice : MTBCtrlComponent, ZENLELIO.MTB.Api.IMTBRTMuSPIM
    {
        /// <summary>
        /// MTBRTCtrlMuSPIMImagingDevice Constructor
        /// </summary>
        /// <param name="device"></param>
        public MTBRTCtrlMuSPIMImagingDevice(MTBCtrlDevice device)
            : base(device)
        {
            // The base flags are cleared so this component neither takes the Can29 path nor starts
            // monitoring threads.
            m_IsCan29 = false;
            m_UseMonitoringThreads = false;
        }
    } /* class MTBRTCtrlMuSPIMImagingDevice */
} /* namespace ZENLELIO.MTB.MicControl */
