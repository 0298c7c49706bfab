/*
 * Abstract base for the intensity attenuator that an AOTF channel hands intensity to. Subclasses
 * must report, set and read back intensity and undo their own setup; the default 0..100 range
 * matches the channel's clamp.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public abstract class MTBRTCtrlAttenuator : MTBCtrlBase
    {
        /// <summary>
        /// Defaults to no capability and a null Intensities array until a subclass fills them.
        /// </summary>
        protected MTBRTAttenuationCapability  m_AttenuationCapability = MTBRTAttenuationCapability.None;
        protected double[]                    m_Intensities = null;

        public MTBRTCtrlAttenuator() : base()
        { }

        public MTBRTAttenuationCapability AttenuationCapability { get { return m_AttenuationCapability; } }
        public abstract double            Intensity             { get; }
        public double[]                   Intensities           { get { return m_Intensities; } }
        public virtual double             MinIntensity          { get { return 0.0; } }
        public virtual double             MaxIntensity          { get { return 100.0; } }

        public abstract bool   SetIntensity      (double intensity);
        public abstract double ReadIntensity     ();
        public abstract void   Uninitialize      ();

    }

}
