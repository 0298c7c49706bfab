using log4net;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// aperture stop RL
    /// </summary>
    public class MTBCtrlRLApertureStopAxioImagerD1 : MTBCtrlServoAxioImagerD1
    {
        /// <summary>
        /// Construktor
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlRLApertureStopAxioImagerD1(MTBCtrlDevice device)
            : base(device) { }
    }

    /// <summary>
    /// attenuatorRL
    /// </summary>
    public class MTBCtrlRLAttenuatorAxioImagerD1 : MTBCtrlServoAxioImagerD1
    {
        /// <summary>
        /// Construktor
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlRLAttenuatorAxioImagerD1(MTBCtrlDevice device)
            : base(device) { }
    }

    /// <summary>
    /// TL-attenuator
    /// </summary>
    public class MTBCtrlTLAttenuatorAxioImagerD1 : MTBCtrlServoAxioImagerD1
    {
        /// <summary>
        /// Construktor
        /// </summary>
        /// <param name="device"></param>
        public MTBCtrlTLAttenuatorAxioImagerD1(MTBCtrlDevice device)
            : base(device) { }
    }
}
