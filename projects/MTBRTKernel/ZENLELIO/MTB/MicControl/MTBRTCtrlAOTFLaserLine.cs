/*
 * Holds a laser line's identity and tuning data, and a snapshot of its settings
 * (MTBRTAOTFLaserLineSetting) that can be copied. The channel code above checks this line's
 * Frequency and Power against its own ranges, and compares BeamID to decide between a full retune
 * and a plain on/off or intensity change. BeamID is stored inside m_CurrentSetting, so assigning a
 * different id resets that snapshot. InitFromXML reads BeamID after the base initialisation and
 * can flag a configuration change against toCompare. Uninitialize drops the links to the channel
 * and the AOTF.
 */
using System;
using System.Reflection;
using System.Xml;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Snapshot of one laser line's state; the BeamID is fixed, the rest can be edited and copied
    /// with Clone.
    /// </summary>
    public class MTBRTAOTFLaserLineSetting : ICloneable
    {
        // immutable properties:
        public readonly string BeamID;

        // mutable properties:
        public int      AOTFChannelId;
        public MTBOnOff OnOff;
        public double   Intensity;
        public Boolean  ObstructedByMinIntensity;
        public int      AllocationIndex;

        public MTBRTAOTFLaserLineSetting (string beamID)
        { 
            BeamID                  = beamID;
            OnOff                   = MTBOnOff.Off;
            ObstructedByMinIntensity = false;
            Intensity               = 0.0;
            AOTFChannelId           = 0;
            AllocationIndex         = 0;
        }

        /// <summary>
        /// The optional obstructedByMinIntensity defaults to false. The parameter order (intensity,
        /// channel id, allocation index) differs from the field layout, so check argument order at
        /// call sites.
        /// </summary>
        public MTBRTAOTFLaserLineSetting (string beamID, MTBOnOff onOff, double intensity, int aotfChannelId, int allocationIndex, bool obstructedByMinIntensity=false)
        {
            BeamID                  = beamID;
            OnOff                   = onOff;
            Intensity               = intensity;
            AOTFChannelId           = aotfChannelId;
            AllocationIndex         = allocationIndex;
            ObstructedByMinIntensity = obstructedByMinIntensity;
        }

        /// <summary>
        /// Copies every field, including the readonly BeamID; Clone builds its copy through this
        /// constructor.
        /// </summary>
        public MTBRTAOTFLaserLineSetting (MTBRTAOTFLaserLineSetting aotfLaserLineSetting)
        {
            BeamID          = aotfLaserLineSetting.BeamID;
            OnOff           = aotfLaserLineSetting.OnOff;
            ObstructedByMinIntensity = aotfLaserLineSetting.ObstructedByMinIntensity;
            Intensity       = aotfLaserLineSetting.Intensity;
            AOTFChannelId   = aotfLaserLineSetting.AOTFChannelId;
            AllocationIndex = aotfLaserLineSetting.AllocationIndex;
        }

        public virtual object Clone ()
        {
            return new MTBRTAOTFLaserLineSetting (this);
        }
    }

    /// <summary>
    /// One laser line, identified by BeamID, with the frequency and power a channel is tuned to in
    /// order to pass it.
    /// </summary>
    public class MTBRTCtrlAOTFLaserLine : MTBRTCtrlLaserModuleInternalComponent
    {
        private static readonly ILog log = LogManager.GetLogger (MethodBase.GetCurrentMethod().DeclaringType);

        protected MTBRTCtrlAOTFChannel m_AOTFChannel;
        /// <summary>
        /// Null until BeamID is first assigned; until then BeamID reads as String.Empty.
        /// </summary>
        protected MTBRTAOTFLaserLineSetting m_CurrentSetting;

        public MTBRTCtrlAOTFLaserLine (MTBRTCtrlLaserModule laserModule) : base (laserModule)
        {
            Wavelength      = 0;
            Frequency       = 0.0;
            Power           = 0.0;
            Channel         = 0;
            Line            = 0;
            AOTF            = null;
            m_AOTFChannel   = null;
        }

        public String BeamID 
        { 
            get 
            {
                if (m_CurrentSetting != null)
                    return m_CurrentSetting.BeamID;
                return String.Empty; 
            }
            set
            {
                
                // Setting a new BeamID replaces the whole current setting with defaults; setting
                // the same id keeps it.
                if (m_CurrentSetting != null && value == m_CurrentSetting.BeamID)
                    return;

                // The new snapshot starts Off, at intensity 0, with AOTFChannelId 0 and
                // AllocationIndex 0. Any earlier values are discarded.
                m_CurrentSetting = new MTBRTAOTFLaserLineSetting (value);
            } 
        }

        /// <summary>
        /// AOTF and AOTFChannel start null here and are cleared again by Uninitialize.
        /// </summary>
        public MTBRTCtrlAOTF AOTF { get; set; }
        public short   Wavelength     { get; set; }
        public double  Frequency      { get; set; }
        public double  Power          { get; set; }
        public int     Channel        { get; set; }
        public int     Line           { get; set; }

        public MTBRTCtrlAOTFChannel AOTFChannel { get { return m_AOTFChannel; } set { m_AOTFChannel = value; } }

        public MTBRTAOTFLaserLineSetting CurrentSetting { get { return m_CurrentSetting; } }

        /// <summary>
        /// For example, with Frequency 100.0, an input of 100.05 gives (int) 0.5 = 0 and matches,
        /// while 100.15 gives (int) 1.5 = 1 and does not match.
        /// </summary>
        public virtual Boolean IsMyAOTFFrequency (double frequency)
        {
            // Casting to int truncates toward zero, so any difference under 0.1 in either
            // direction matches, e.g. 0.09 or -0.09.
            return ((int) ((frequency - Frequency) * 10.0)) == 0; // 0,1 resolution induced by AOTF firmware projection operation
        }

        public virtual MTBRTAOTFLaserLineSetting CreateDefaultSetting()
        {
            // Returns a new object separate from m_CurrentSetting. If no BeamID has been set yet,
            // its BeamID is String.Empty.
            MTBRTAOTFLaserLineSetting aotfLaserLineSetting = new MTBRTAOTFLaserLineSetting (BeamID);
            return aotfLaserLineSetting; 
        }

        public override void InitFromXML (XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
                return;
            if (log.IsDebugEnabled)
                log.Debug ("InitFromXML - MTBRTCtrlAOTFLaserLine");
            base.InitFromXML (node, toCompare);
            // ----- BeamID
            try
            {
                // The BeamID element is optional; when it is absent, the current id and setting
                // stay as they were. A different id resets the setting through the property
                // setter.
                if (node["BeamID"] != null)
                    BeamID = node["BeamID"].InnerXml;
            }
            catch (Exception exc)
            {
                throw new MTBException (
                    MTBResource.Instance.GetResString ("errConfigFile"),
                    MTBExceptionCode.ErrConfigFile, exc, 
                    new Object[] { "LaserLines \"" + Name + "\"" });
            }
            // Only a BeamID change is checked here, and only if nothing has already marked the
            // configuration as changed.
            if (toCompare != null && !ConfigurationHasChanged)
            {
                // This cast sits outside the try block, so a toCompare of any other type throws
                // InvalidCastException instead of a configuration file error.
                MTBRTCtrlLaserLine laserLine = (MTBRTCtrlLaserLine) toCompare;
                // BeamID 
                if (this.BeamID != laserLine.BeamID)
                {
                    ConfigurationHasChanged = true;
                }
            }
        }

        public override void Uninitialize()
        {
            try
            {
                if (log.IsDebugEnabled)
                    log.Debug ("Uninitialize - MTBRTCtrlAOTFLaserLine");
                // Errors raised in this block are swallowed, so the finally block still clears
                // AOTF and always calls base.Uninitialize.
                m_AOTFChannel = null;
                this.AOTF = null;
            }
            catch { } // dont throw exceptions from finish
            finally
            {
                this.AOTF = null;
                base.Uninitialize();
            }
        }
    }
}
