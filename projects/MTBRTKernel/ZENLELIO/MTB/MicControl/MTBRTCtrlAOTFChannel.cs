/*
 * Models one AOTF channel of a laser module, plus MTBRTAOTFChannelSetting, a small record of a
 * channel's beam, on/off state and intensity. The channel keeps its own frequency, power,
 * intensity and on/off fields, but hands intensity and on/off to an optional attenuator and on/off
 * switch that InitFromXML creates by reflection from class names in the configuration. Switching
 * to a different laser line retunes the channel through SetChannelStateCmd and starts a settling
 * window. IsBusy and WaitReady treat the channel as busy until the sub devices are idle and that
 * window has passed. Init, InitFromHardware and FinishInitialization each forward to whichever sub
 * devices exist, and CreateCurrentSetting/ResyncSetting copy the live state into a setting object.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Xml;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTAOTFChannelSetting : ICloneable
    {
        // immutable properties:
        public readonly int     AOTFChannelId;

        // mutable properties:
        public string           BeamID;   
        public MTBOnOff         OnOff;
        public double           Intensity;

        /// <summary>
        /// Default state is an empty beam ID, switched off, intensity 0; CreateDefaultSetting
        /// builds settings this way.
        /// </summary>
        public MTBRTAOTFChannelSetting (int aotfChannelID)
        { 
            AOTFChannelId = aotfChannelID;
            BeamID        = String.Empty;
            OnOff         = MTBOnOff.Off;
            Intensity     = 0.0;
        }

        public MTBRTAOTFChannelSetting (int aotfChannelID, string beamID, MTBOnOff onOff, double intensity)
        { 
            AOTFChannelId = aotfChannelID;
            BeamID        = beamID;
            OnOff         = onOff;
            Intensity     = intensity;
        }

        /// <summary>
        /// Copies all four fields; Clone relies on it and always returns the base type, so a
        /// subclass that adds fields must override Clone.
        /// </summary>
        public MTBRTAOTFChannelSetting (MTBRTAOTFChannelSetting aotfChannelSetting)
        {
            AOTFChannelId = aotfChannelSetting.AOTFChannelId;
            BeamID        = aotfChannelSetting.BeamID;
            OnOff         = aotfChannelSetting.OnOff;
            Intensity     = aotfChannelSetting.Intensity;
        }

        public virtual object Clone ()
        {
            return new MTBRTAOTFChannelSetting (this);
        }
    }

    public class MTBRTCtrlAOTFChannel : MTBRTCtrlLaserModuleInternalComponent
    {
        private static readonly ILog log = LogManager.GetLogger (MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Stays 0 until InitFromXML reads the required AOTFChannelId element.
        /// </summary>
        private int                  m_AOTFChannelId;
        protected double             m_MinFrequency;
        protected double             m_MaxFrequency;
        /// <summary>
        /// m_Frequency and m_Power hold the last commanded values; the base class never reads them
        /// back from hardware.
        /// </summary>
        protected double             m_Frequency;
        /// <summary>
        /// m_OnOff and m_Intensity are only fallbacks, reported when no switch or attenuator
        /// exists; this class writes them nowhere but the constructor.
        /// </summary>
        protected MTBOnOff           m_OnOff;
        protected double             m_Intensity;
        protected double             m_Power;
        protected double             m_MaxPower;
        protected MTBRTCtrlAttenuator m_Attenuator;
        protected MTBRTCtrlOnOffSwitch m_OnOffSwitch;
        protected MTBRTCtrlAOTFLaserLine m_AOTFLaserLine;
        protected TimeSpan            m_LineSwitchingSettlingTime;
        /// <summary>
        /// Deadline of the last line switch; DateTime.MinValue means the channel counts as settled
        /// from the start.
        /// </summary>
        protected DateTime            m_LineSwitchingSettledTime;

        public MTBRTCtrlAOTFChannel (MTBRTCtrlLaserModule laserModule) : base (laserModule)
        {
            m_MinFrequency              = 0.0;
            // Limits checked by CanSwitchOnLine, SetFrequency and SetPower; a subclass may change
            // them.
            m_MaxFrequency              = 200.0;
            m_MaxPower                  = 26; // mW
            m_AOTFLaserLine             = null;
            m_Frequency                 = 0.0;
            m_Power                     = 0.0;
            m_Intensity                 = 0.0;
            m_OnOff                     = MTBOnOff.Off;
            // Default 10 ms, replaced by the optional LineSwitchingSettlingTime element in
            // milliseconds.
            m_LineSwitchingSettlingTime = TimeSpan.FromMilliseconds (10.0);
            m_LineSwitchingSettledTime  = DateTime.MinValue;
        }

        public int AOTFChannelId { get { return m_AOTFChannelId; } }
        public double MinFrequency { get { return m_MinFrequency; } }
        public double MaxFrequency { get { return m_MaxFrequency; } }
        public virtual double Frequency { get { return m_Frequency; } }
        public virtual double Power { get { return m_Power; } }
        public virtual double Intensity
        {
            get
            {
                if (m_Attenuator != null)
                    return m_Attenuator.Intensity;
                
                return m_Intensity;
            }
        }
        public virtual MTBOnOff OnOff
        {
            get
            {
                if (m_OnOffSwitch != null)
                    return m_OnOffSwitch.OnOff;

                return m_OnOff;
            }
        }

        public MTBRTCtrlAttenuator Attenuator { get { return m_Attenuator; } }
        public MTBRTCtrlOnOffSwitch OnOffSwitch { get { return m_OnOffSwitch; } }

        /// <summary>
        /// Both bounds are inclusive and the line must not be null: with the defaults, a line at
        /// frequency 200 and power 26 passes, while power 26.1 or a negative frequency is refused.
        /// </summary>
        public virtual Boolean CanSwitchOnLine (MTBRTCtrlAOTFLaserLine line)
        { 
            return line.Frequency >= m_MinFrequency && line.Frequency <= m_MaxFrequency && // comply with tuning range of module
                   line.Power     >= 0                && line.Power     <= m_MaxPower;      // comply with tuning range of AOTF channel
        }

#region AOTF LASER LINE

        public event MTBAOTFChannelParametersChangedHandler MTBAOTFChannelParametersChangedEvent;

        /// <summary>
        /// The setter only stores the reference and sends no command, unlike SetAOTFLaserLine.
        /// </summary>
        public MTBRTCtrlAOTFLaserLine AOTFLaserLine
        {
            get { return m_AOTFLaserLine; }
            set { m_AOTFLaserLine = value; }
        }

        /// <summary>
        /// A line counts as new when none is set or its BeamID differs; only then is it
        /// range-checked, intensity clamped to 0..100, the channel retuned and the settling
        /// deadline restarted. For the same beam only intensity and on/off are sent: when switching
        /// on, intensity goes first so the beam appears at the new level; when switching off, the
        /// beam goes dark before intensity changes. The &amp;&amp; stops the second command if the
        /// first returns false.
        /// </summary>
        public virtual Boolean SetAOTFLaserLine (MTBRTCtrlAOTFLaserLine line, MTBOnOff onOff, double intensity)
        {
            if (m_AOTFLaserLine == null || m_AOTFLaserLine.BeamID != line.BeamID)
            {
                if (CanSwitchOnLine (line) == false)
                    return false;

                if (intensity < 0.0)
                    intensity = 0.0;

                if (intensity > 100.0)
                    intensity = 100.0;

                SetChannelStateCmd (line.Frequency, line.Power, intensity, onOff);

                // Called at time T with the default 10 ms, IsBusy reports true until T+10 ms.
                m_LineSwitchingSettledTime = DateTime.UtcNow.Add (m_LineSwitchingSettlingTime);
                    
                // Stored only after the commands, so a line refused by CanSwitchOnLine leaves the
                // previous line in place.
                m_AOTFLaserLine = line;
                
                return true;
            }

            if (onOff == MTBOnOff.On)
                return (SetIntensityCmd (intensity) && SetOnOffCmd (onOff));

            return (SetOnOffCmd (onOff) && SetIntensityCmd (intensity));
        }

        protected virtual Boolean IsAOTFLaserLineSetttled 
        {
            get
            {
                if (m_AOTFLaserLine == null) // no one talks through this AOTF channel
                    return true;

                return DateTime.UtcNow.CompareTo (m_LineSwitchingSettledTime) >= 0;
            }
        }

        public virtual DateTime LineSwitchingSettledTime 
        { 
            get 
            { return m_LineSwitchingSettledTime; } 
        }

        /// <summary>
        /// Never negative: a deadline 4 ms ahead gives 4 ms, and a past deadline gives zero.
        /// </summary>
        public virtual TimeSpan RemainingSettlingTime
        {
            get 
            { 
                DateTime utcNow = DateTime.UtcNow;
                if (m_LineSwitchingSettledTime.CompareTo (utcNow) > 0)
                    return m_LineSwitchingSettledTime.Subtract (utcNow);

                return TimeSpan.FromMilliseconds (0.0);
            }
        }

        /// <summary>
        /// Switches off before zeroing intensity and clears the line, so the next SetAOTFLaserLine
        /// call takes the full retuning path; the settling deadline is left as it was.
        /// </summary>
        public virtual void ResetAOTFLaserLine ()
        {
            SetOnOffCmd          (MTBOnOff.Off);
            SetIntensityCmd      (0.0);
            m_AOTFLaserLine = null;
        }

        /// <summary>
        /// The channel is switched on again only when the caller asks for it, so it stays off
        /// otherwise.
        /// </summary>
        protected virtual Boolean SetChannelStateCmd (double frequency, double power, double intensity, MTBOnOff onOff)
        {
            SetOnOffCmd     (MTBOnOff.Off); // Ionis does not accept frequency changes while channel is on
            SetFrequencyCmd (frequency, power);
            SetIntensityCmd (intensity);
            if (onOff == MTBOnOff.On)
                SetOnOffCmd (MTBOnOff.On);

            return true;
        }


        /// <summary>
        /// In this class it only caches both values; subclasses override it to command the
        /// hardware.
        /// </summary>
        protected virtual Boolean SetFrequencyCmd (double frequency, double power)
        {
            m_Frequency = frequency;
            m_Power     = power;
            return true;
        }

#endregion



        /// <summary>
        /// The range check is inclusive, and the event fires only when the command succeeds; this
        /// path uses the one-argument overload, so m_Power is left unchanged.
        /// </summary>
        public Boolean SetFrequency (double frequency)
        {
            if (frequency < MinFrequency || frequency > MaxFrequency)
                return false;

            if (SetFrequencyCmd (frequency))
            {
                OnChannelParametersChanged();
                return true;
            }

            return false;

        }

        protected virtual Boolean SetFrequencyCmd (double frequency)
        {
            m_Frequency = frequency;
            return true;
        }

        /// <summary>
        /// Unlike SetFrequency and SetPower, this raises no MTBAOTFChannelParametersChangedEvent
        /// and does no checking.
        /// </summary>
        public virtual Boolean SetOnOff (MTBOnOff OnOff)
        {
            return SetOnOffCmd (OnOff);
        }

        /// <summary>
        /// Returns false when no on/off switch is configured.
        /// </summary>
        protected virtual Boolean SetOnOffCmd (MTBOnOff onOff)
        {
            if (m_OnOffSwitch != null)
                return m_OnOffSwitch.SetOnOff (onOff);

            return false;
        }

        /// <summary>
        /// Clamps rather than rejecting: 120 becomes 100 and -5 becomes 0, the same range as the
        /// attenuator's default MinIntensity/MaxIntensity.
        /// </summary>
        public virtual Boolean SetIntensity (double intensity)
        {
            if (intensity < 0.0)
                intensity = 0.0;

            if (intensity > 100.0)
                intensity = 100.0;

            return SetIntensityCmd (intensity);
        }

        /// <summary>
        /// Returns false when no attenuator is configured.
        /// </summary>
        protected virtual Boolean SetIntensityCmd (double intensity)
        {
            if (m_Attenuator != null)
                return m_Attenuator.SetIntensity (intensity);
            return false;
        }

        /// <summary>
        /// Negative power is refused, but power above the maximum is clipped: with the default 26
        /// mW, a request for 30 becomes 26 and still succeeds.
        /// </summary>
        public virtual Boolean SetPower (double power)
        {
            if (power < 0.0)
                return false;

            if (power > m_MaxPower)
                power = m_MaxPower;

            if (SetPowerCmd (power))
            {
                OnChannelParametersChanged();
                return true;
            }

            return false;

        }

        protected virtual Boolean SetPowerCmd (double power)
        {
            m_Power = power;
            return true;
        }

        public virtual void OnChannelParametersChanged()
        {
            if (MTBAOTFChannelParametersChangedEvent != null)
                MTBAOTFChannelParametersChangedEvent();
        }

        /// <summary>
        /// AOTFChannelId is required, while Attenuator, OnOffSwitch and LineSwitchingSettlingTime
        /// are optional. Errors with the ID or either sub device are rethrown as MTBException
        /// ErrConfigFile with the cause attached. A sub device whose configuration changed marks
        /// this channel as changed too.
        /// </summary>
        public override void InitFromXML (XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
                return;
            if (log.IsDebugEnabled)
                log.Debug ("InitFromXML - MTBRTCtrlAOTFChannel");
            base.InitFromXML (node, toCompare);
            XmlNode xn;
            try
            {
                // A missing element leaves xn null, so the resulting exception is caught and
                // wrapped like a parse error.
                xn = node["AOTFChannelId"];
                m_AOTFChannelId = int.Parse (xn.InnerXml, System.Globalization.NumberStyles.Integer, 
                                                          System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception exc)
            {
                throw new MTBException (
                    MTBResource.Instance.GetResString ("errConfigFile"),
                    MTBExceptionCode.ErrConfigFile, exc, 
                    new Object[] { "AOTFChannel \"" + Name + "\"" });
            }


            xn = node["Attenuator"];
            if (xn != null)
            {
                try
                {
                    string fullClassName = xn.Attributes["Class"].InnerXml;

                    // The class name is resolved in the ZENLELIO.MTB.MicControl namespace with the
                    // entry assembly's version; throwOnError true makes an unknown class raise an
                    // error that the catch below wraps.
                    Type t = Type.GetType (string.Format (@"ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488", 
                                                          fullClassName, Assembly.GetEntryAssembly().GetName().Version), true);

                    m_Attenuator = (MTBRTCtrlAttenuator) Activator.CreateInstance (t);
                    m_Attenuator.InitFromXML (xn, null);
                    if (m_Attenuator.ConfigurationHasChanged)
                        ConfigurationHasChanged = true;
                }
                catch (Exception e)
                {
                    throw new MTBException (MTBResource.Instance.GetResString ("errConfigFile"),
                                            MTBExceptionCode.ErrConfigFile, e,
                                            new Object[] { "MTBRTCtrlAOTF" });
                }
            }

            xn = node["OnOffSwitch"];
            if (xn != null)
            {
                try
                {
                    string fullClassName = xn.Attributes["Class"].InnerXml;

                    Type t = Type.GetType (string.Format (@"ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488", 
                                                          fullClassName, Assembly.GetEntryAssembly().GetName().Version), true);

                    m_OnOffSwitch = (MTBRTCtrlOnOffSwitch) Activator.CreateInstance (t);
                    OnOffSwitch.InitFromXML (xn, null);
                    if (OnOffSwitch.ConfigurationHasChanged)
                        ConfigurationHasChanged = true;
                }
                catch (Exception e)
                {
                    throw new MTBException (MTBResource.Instance.GetResString ("errConfigFile"),
                                            MTBExceptionCode.ErrConfigFile, e,
                                            new Object[] { "MTBRTCtrlAOTF" });
                }
            }

            // Parsed with the invariant culture; a malformed value here throws unwrapped.
            xn = node ["LineSwitchingSettlingTime"];
            if (xn != null)
                m_LineSwitchingSettlingTime = TimeSpan.FromMilliseconds (double.Parse (xn.InnerXml, System.Globalization.CultureInfo.InvariantCulture)); 
        }

        // Init:
        // InitFromXML
        // InitFromHardware
        // FinishInitialization

        public override void Init()
        {
            // The base is initialized before the sub devices.
            base.Init();

            if (m_Attenuator != null)
                m_Attenuator.Init();
            if (m_OnOffSwitch != null)
                m_OnOffSwitch.Init();
        }

        /// <summary>
        /// Sub devices go first and their return values are not used; only the base result is
        /// returned.
        /// </summary>
        public override Boolean InitFromHardware()
        {
            if (m_Attenuator != null)
                m_Attenuator.InitFromHardware(); // Busy sub device when init from hardware is not supported        

            if (m_OnOffSwitch != null)
                m_OnOffSwitch.InitFromHardware(); // Busy sub device when init from hardware is not supported 

            return base.InitFromHardware();
        }

        public override Boolean FinishInitialization()
        {
            if (m_Attenuator != null)
                m_Attenuator.FinishInitialization(); 
            if (m_OnOffSwitch != null)
                m_OnOffSwitch.FinishInitialization(); 
            return base.FinishInitialization();
        }

        /// <summary>
        /// Settling time is checked only after both sub devices report idle. m_IsBusy is written
        /// only when busy, so an idle result leaves it unchanged.
        /// </summary>
        public override Boolean IsBusy // IsBusy of any sub device does not imply that WaitReady would return timeout
        {
            get 
            {
                Boolean isBusy = false;

                if (m_Attenuator != null)
                    isBusy = isBusy || m_Attenuator.IsBusy;

                if (m_OnOffSwitch != null)
                    isBusy = isBusy || m_OnOffSwitch.IsBusy;

                if (!isBusy) // Check line switching settling time only when sub devices are idle
                    isBusy = !IsAOTFLaserLineSetttled;
                
                if (isBusy)
                    m_IsBusy = BusyState.Busy;

                return isBusy;
            } 
        }

        /// <summary>
        /// One timeout budget is shared: the attenuator gets the full timeout, the switch gets what
        /// is left (floored at 0), and then the code sleeps for the smaller of the remaining budget
        /// and the remaining settling time. The result is a fresh IsBusy check, not the local
        /// isReady.
        /// </summary>
        public override bool WaitReady (int timeout)
        {
            if (!IsBusy) 
                return true;

            Stopwatch sw = Stopwatch.StartNew();

            Boolean isReady = true;

            if (m_Attenuator != null)
                isReady = m_Attenuator.WaitReady (timeout);

            if (isReady && m_OnOffSwitch != null)
            {
                // Example: with a 50 ms timeout and an attenuator wait of 45 ms, the switch gets 5
                // ms; at 60 ms elapsed it would get 0.
                int wr_timeout = timeout - (int) sw.ElapsedMilliseconds;
                isReady = m_OnOffSwitch.WaitReady (wr_timeout > 0 ? wr_timeout : 0);
            }

            if (isReady)
            {
                
                // Line switching settling time:
                TimeSpan waitFor;
                // This can be negative when the sub-device waits overran; waitFor is then negative
                // and the sleep is skipped.
                TimeSpan leftForMe   = TimeSpan.FromMilliseconds (timeout).Subtract (sw.Elapsed);

                TimeSpan leftForYou  = RemainingSettlingTime;

                // Example: 5 ms of budget left and 8 ms of settling left gives a 5 ms sleep, after
                // which IsBusy still reports busy.
                if (leftForMe.CompareTo (leftForYou) >= 0)
                {
                    isReady = true;
                    waitFor = leftForYou;
                }
                else
                {
                    isReady = false;
                    waitFor = leftForMe;
                }

                if (waitFor.TotalMilliseconds > 0.0)
                {
                    Thread.Sleep (waitFor);
                }
                    
            }
            return !IsBusy;
        }
        
        public virtual MTBRTAOTFChannelSetting CreateDefaultSetting()
        {
            MTBRTAOTFChannelSetting aotfChannelSetting = new MTBRTAOTFChannelSetting (AOTFChannelId);
            return aotfChannelSetting; 
        }

        /// <summary>
        /// The default setting supplies the channel ID; ResyncSetting fills in the rest.
        /// </summary>
        public virtual MTBRTAOTFChannelSetting CreateCurrentSetting (Boolean forceRead)
        {
            MTBRTAOTFChannelSetting aotfChannelSetting = CreateDefaultSetting();

            ResyncSetting (aotfChannelSetting, forceRead);
            
            return aotfChannelSetting; 
        }

        /// <summary>
        /// BeamID is left untouched when no line is set, so a reused setting keeps its old beam.
        /// forceRead queries the sub devices through ReadOnOff/ReadIntensity; otherwise their
        /// cached properties are used.
        /// </summary>
        public virtual void ResyncSetting (MTBRTAOTFChannelSetting setting, Boolean forceRead)
        {
            if (AOTFLaserLine != null)
                setting.BeamID    = AOTFLaserLine.BeamID;

            if (m_OnOffSwitch != null)
                setting.OnOff     = forceRead ? m_OnOffSwitch.ReadOnOff() : m_OnOffSwitch.OnOff;
            else
                setting.OnOff     = m_OnOff;

            if (m_Attenuator != null)
                setting.Intensity = forceRead ? m_Attenuator.ReadIntensity() : m_Attenuator.Intensity;
            else
                setting.Intensity = m_Intensity;
        }  
    }

}
