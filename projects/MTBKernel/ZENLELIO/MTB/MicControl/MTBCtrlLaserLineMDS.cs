/*
 * Models one laser line as a lamp whose intensity is applied through an AOTF channel. The line's
 * power (0..1) maps to an integer position by rounding power*100, so 0.456 gives 46. InitFromXML
 * reads the AOTF component id and laser parameters. Init then picks up the controller's shared
 * lock object and the AOTF module, so it must run before any command or locked property.
 * SetAOTFChannel binds a channel and subscribes to its responses, and those responses drive the
 * power, position and on/off events. A zero intensity keeps the line logically On while the
 * channel itself is Off, and m_SwitchedOffByIntensity tracks that state.
 */
using System;
using ZENLELIO.MTB.Api;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using System.Reflection;
using log4net;


namespace ZENLELIO.MTB.MicControl
{
    internal class MTBCtrlLaserLineMDS : MTBCtrlLamp, IMTBLaserLine
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private int m_Wavelength;

        private int m_AOTFLaserLineId = -1;

        private double m_AOTFFrequency = 0.0;
        private double m_MaxPower = 0.0;
        private double m_Power = 0.0; 
        private bool m_SwitchedOffByIntensity = false;
        private MTBScale m_IntensityScale = null;

        private MTBCtrlMultiChannelAOTF m_AOTF = null;
        private string m_IDAOTF = null;
        private MTBCtrlAOTFChannelMDS m_AOTFChannel = null;
        
        private int m_OutputChannel = 0;
        private bool m_CanSwitchOn = false;

        private object m_SyncObject = null;

        public MTBCtrlLaserLineMDS(MTBCtrlDevice device)
            : base(device)
        {
            // Laser defaults: the only switchable feature is on/off, the line starts Off, and it
            // stays inactive until InitFromXML finds a LaserLine element.
            m_IsCan29 = false;
            m_UseMonitoringThreads = false;
            m_HasRelativePositioning = false;
            m_Has3200K = false;
            m_HasOnOff = true;
            m_HasRemote = false;
            m_3200K = MTBOnOff.Off;
            m_OnOff = MTBOnOff.Off;
            m_Remote = MTBOnOff.On;
            m_LightPathLocation = MTBLightPathLocations.Reflected;
            m_IsActive = false;
            m_LampType = MTBLampType.Laser;
        }

        public int AOTFLaserLineId
        {
            get { return m_AOTFLaserLineId; }
            set { m_AOTFLaserLineId = value; }
        }
        public double Frequency
        {
            get { return m_AOTFFrequency; }
        }
        public MTBCtrlAOTFChannelMDS AOTFChannel
        {
            get { return m_AOTFChannel; }
        }

        public bool SetAOTFChannel(MTBCtrlAOTFChannelMDS channel, bool switchOn)
        {
            if (channel == null) return false;

            // A line holds at most one channel, so an old one is released first, without sending
            // it an Off command.
            if (m_AOTFChannel != null && channel != m_AOTFChannel)
            {   // wechsle Kanel auf dem Laserlinien sind
                ReleaseAOTFChannel(false);
            }

            if (m_AOTFChannel == null)
            {   // neue Kanelbelegung
                m_AOTFChannel = channel;
                m_AOTFChannel.AOTFLaserLine = this;

                m_AOTFChannel.MTBAOTFResponseEvent += new MTBAOTFResponseHandler(OnAOTFResponse);
                m_AOTFChannel.MTBAOTFAsyncResponseEvent += new MTBAOTFResponseHandler(OnAOTFAsyncResponse);
            }

            // Without switchOn, the current logical state is kept; with it, On is requested.
            MTBOnOff onOff = switchOn ? MTBOnOff.On : m_OnOff;
            if (onOff == MTBOnOff.On)
            {   // Laserline ausschalten wenn Intensitaet =< 0.1
                // If the intensity counts as zero, the channel is sent Off while the flag records
                // that the line is still logically On.
                if (IsZeroIntensity((int)(m_Power*100.0+0.5)))
                {
                    m_SwitchedOffByIntensity = true;
                    onOff = MTBOnOff.Off;
                }
            }

            // The result of SetFrequency on the new channel is the method's result.
            if (channel.SetFrequency(m_AOTFFrequency, onOff, m_Power))
            {
                return true;
            }

            return false;
        }

        public bool ReleaseAOTFChannel(bool bSwitchOff)
        {
            bool success = true;

            if (m_AOTFChannel != null)
            {
                m_SwitchedOffByIntensity = false;

                if (bSwitchOff)
                {   // diese Laseline ausschalten
                    // Only this branch can make success false; a release without switching off
                    // always returns true.
                    success = m_AOTFChannel.SetOnOff(MTBOnOff.Off);
                }
                
                // Handlers are detached before the references are cleared, so this line no longer
                // receives responses from the channel.
                m_AOTFChannel.MTBAOTFAsyncResponseEvent -= new MTBAOTFResponseHandler(OnAOTFAsyncResponse);
                m_AOTFChannel.MTBAOTFResponseEvent -= new MTBAOTFResponseHandler(OnAOTFResponse);

                m_AOTFChannel.AOTFLaserLine = null;

                m_AOTFChannel = null;
            }

            return success;
        }

        public bool IsMyAOTFFrequency(double Frequency)
        {
            // The difference is scaled by ten and truncated, so any difference of less than about
            // 0.1 in either direction matches: 0.05 gives 0.5, which becomes 0 (a match), while
            // 0.1 gives 1 (no match).
            return ((int)((Frequency - m_AOTFFrequency) * 10.0)) == 0;
        }

        public void UpdateCanSwitchOn(bool canSwitchOn)
        {
            // The output channel is refreshed on every call, even when the switch-on permission
            // does not change.
            UpdateOutputChannel();

            // Listeners are notified only on a real change, and each handler is invoked
            // asynchronously.
            if (canSwitchOn != m_CanSwitchOn)
            {
                m_CanSwitchOn = canSwitchOn;
                if (MTBCanSwitchOnChangedEvent != null)
                {	// Events weiterleiten
                    foreach (MTBCanSwitchOnChangedHandler singleCast in MTBCanSwitchOnChangedEvent.GetInvocationList())
                    {
                        try
                        {
                            AsyncHelper.FireAndForget(m_UniqueName, singleCast, canSwitchOn);
                        }
                        catch (Exception e)
                        {
                            MTBCanSwitchOnChangedEvent -= singleCast;   // auf keinen Fall mehr rufen, sonst evt. zeitnah die naechste Exception
                            AsyncHelper.TraceEventException(e, MTBCanSwitchOnChangedEvent);
                        }
                    }
                }
            }
        }

        public void UpdateOutputChannel()
        {
            // 0 stands for "no channel bound".
            int outputChannel = (m_AOTFChannel != null) ? m_AOTFChannel.AOTFChannelId : 0;
            OnOutputChannelChanged(outputChannel);
        }

        private void OnOutputChannelChanged(int OutputChannel)
        {
            if (OutputChannel != m_OutputChannel)
            {
                m_OutputChannel = OutputChannel;

                if (MTBOutputChannelChangedEvent != null)
                {	// Events weiterleiten
                    foreach (MTBOutputChannelChangedHandler singleCast in MTBOutputChannelChangedEvent.GetInvocationList())
                    {
                        try
                        {
                            AsyncHelper.FireAndForget(m_UniqueName, singleCast, OutputChannel);
                        }
                        catch (Exception e)
                        {
                            MTBOutputChannelChangedEvent -= singleCast;   // auf keinen Fall mehr rufen, sonst evt. zeitnah die naechste Exception
                            AsyncHelper.TraceEventException(e, MTBOutputChannelChangedEvent);
                        }
                    }
                }
            }
        }

        private void OnAOTFAsyncResponse(double Frequency, MTBOnOff OnOff, double Power)
        {
            // Asynchronous responses come from the channel's side, so they take the shared
            // controller lock before changing state.
            lock (m_SyncObject)
            {
                OnAOTFResponse(Frequency, OnOff, Power);

                // After an asynchronous response, the current position is reported as settled.
                OnPositionSettledRaw(m_Position);
                m_SettledPosition = m_Position;
            }
        }

        private void OnAOTFResponse(double Frequency, MTBOnOff OnOff, double Power)
        {
            if (IsMyAOTFFrequency(Frequency))
            {
                // Power, and with it the position, is updated before the on/off state.
                OnAOTFPowerChanged(Power);

                // While the channel is Off only because of zero intensity, the line still reports
                // On.
                if (OnOff == MTBOnOff.On || m_SwitchedOffByIntensity)
                {
                    OnAOTFOnOffChanged(MTBOnOff.On);
                }
                else
                {
                    OnAOTFOnOffChanged(MTBOnOff.Off);
                }
            }
            else
            {
                // A response at another frequency means the channel no longer serves this line, so
                // the line is unbound and reported Off.
                ReleaseAOTFChannel(false);
                OnAOTFOnOffChanged(MTBOnOff.Off);
            }
        }

        private void OnAOTFOnOffChanged(MTBOnOff OnOff)
        {
            // Events fire only on an actual change, and m_OnOff is updated after OnOnOffChanged is
            // called.
            if (OnOff != m_OnOff)
            {
                OnOnOffChanged(OnOff);
                m_OnOff = OnOff;
            }
        }
        private void OnAOTFPowerChanged(double Power)
        {
            m_Power = Power;
            int position = (int)(m_Power * 100.0 + 0.5);

            UpdatePosition(position);
        }

        /*
         * Checks, if native AD value is close to zero
         * Distinguishes whether a intensity scale is available
         */
        private bool IsZeroIntensity(int ADValue)
        {
            // With a "%" scale, the raw value is scaled and compared with 0.1; otherwise only a
            // raw value of 0 counts as zero.
            if (m_IntensityScale != null)
                return m_IntensityScale.GetScaledValue(ADValue) < 0.1;
            else
                return ADValue == 0;
        }

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null) return;
            if (log.IsDebugEnabled) log.Debug("InitFromXML");

            base.InitFromXML(node, toCompare);

            try
            {
                XmlNode sub;

                // A missing RLPredec element yields null and a NullReferenceException here, which
                // the catch below turns into a configuration MTBException.
                sub = node["RLPredec"];
                m_IDAOTF = sub.InnerXml;

                sub = node["LaserLine"];
                // The LaserLine element is optional, but once it is present, a missing attribute
                // or an unparsable value also ends up in the configuration exception.
                if (sub != null)
                {
                    string sWavelength = sub.Attributes["Wavelength"].InnerXml;
                    m_Wavelength = int.Parse(sWavelength);

                    string sAOTFFrequency = sub.Attributes["AOTFFrequency"].InnerXml;
                    // Invariant culture is used, so a value like "488.5" parses the same under any
                    // locale.
                    m_AOTFFrequency = Double.Parse(sAOTFFrequency, NumberFormatInfo.InvariantInfo);

                    string sMaxPower = sub.Attributes["MaxPower"].InnerXml;
                    m_MaxPower = Double.Parse(sMaxPower, NumberFormatInfo.InvariantInfo);

                    m_IsActive = true;
                }
            }
            catch (Exception e)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBCtrlConstants.EXCEPTION_CONFIG, e, "LaserLine \"" + Name + "\"");
            }

            // im Config-Vergleich abpruefen, ob der ConfigHasChanged-Status uebernommen werden muss
            if (toCompare != null && !base.ConfigurationHasChanged)
            {
                // The compared configuration is assumed to be a laser line of this type; only
                // wavelength, frequency and maximum power count as changes.
                MTBCtrlLaserLineMDS toCompareLaserLine = (MTBCtrlLaserLineMDS)toCompare;
                if (m_Wavelength != toCompareLaserLine.m_Wavelength ||
                    m_AOTFFrequency != toCompareLaserLine.m_AOTFFrequency ||
                    m_MaxPower != toCompareLaserLine.m_MaxPower)
                {
                    base.ConfigurationHasChanged = true;
                }
            }
        }

        public override void Init()
        {
            // The owning device must be an MTBCtrlDeviceMDS whose Init has already set Controller,
            // or this cast or lookup fails.
            base.Init();
            m_SyncObject = ((MTBCtrlDeviceMDS)m_Device).Controller.SyncObject;

            // The id was read from RLPredec in InitFromXML.
            m_AOTF = (MTBCtrlMultiChannelAOTF)m_Device.GetComponentFullConfig(m_IDAOTF);

            /*
             * Determine, if this is is less-than-null-value distinguishingly instrument
             * Test, if intensity in % (scale), whether tested is -> Wert<0.1
             */
            if(PositionScales.Contains("%"))
            {
                // If no "%" scale exists, IsZeroIntensity falls back to testing for a raw value of
                // 0.
                m_IntensityScale = PositionScales["%"];
            }

        }


		protected override bool SetOnOffCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
        {
            bool success = false;
            lock (m_SyncObject)
            {
                // Asking for the current state returns false without any busy update or command.
                if (onOff == m_OnOff) return success;

                m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

                if (onOff == MTBOnOff.On)
                {
                    if (m_AOTFChannel == null)
                    {   // ein-/ausschalten ueber AOTF-Modul
                        // With no channel bound, the request goes to the AOTF module as a whole.
                        success = m_AOTF.SwitchLineOn(this);
                    }
                    else
                    {
                        m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

                        // At zero intensity, the channel stays Off and only the logical state
                        // becomes On, counted as success.
                        if (IsZeroIntensity((int)(m_Power*100.0+0.5)))
                        {   // Laserline einschalten wenn Intensitaet =< 0.1
                            success = true;
                            m_SwitchedOffByIntensity = true;
                            OnAOTFOnOffChanged(MTBOnOff.On);
                        }
                        else
                        {
                            success = m_AOTFChannel.SetOnOff(MTBOnOff.On);
                        }

                        // The module is told after every on/off change of a bound channel so it
                        // can recompute switch-on permissions.
                        m_AOTF.UpdateCanSwitchOn();
                    }
                }
                else
                {   // onOff ist off
                    if (m_AOTFChannel != null)
                    {
                        // Once the line is Off, it is no longer "off by intensity".
                        m_SwitchedOffByIntensity = false;
                        if (m_AOTFChannel.OnOff == MTBOnOff.On)
                        {   // wenn die Laser-Linie ueber den AOTF-Kanal eingeschaltet wurde
                            success = m_AOTFChannel.SetOnOff(MTBOnOff.Off);
                        }
                        else
                        {	// sonst die Events manuell nachholen
                            // The channel is already Off, typically because of zero intensity, so
                            // no response will come and the Off event is raised here.
                            OnAOTFOnOffChanged(MTBOnOff.Off);
                        }

                        m_AOTF.UpdateCanSwitchOn();
                    }
                }

                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
            }

            return success;
        }

        public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            // An unchanged position returns false without notifying anyone.
            if (position == ReadPosition())
                return false;

            bool success = true;
            // The position is a percentage, so 37 gives an intensity of 0.37 for SetPower.
            double intensity = position / 100.0;    // Intensitaet als Wert 0..1

            lock (m_SyncObject)
            {
                OnTargetPositionChanged(position);
                m_TargetPosition = position;

                if (m_AOTFChannel != null)
                {
                    MTBOnOff onOff = m_AOTFChannel.OnOff;
                    // Dropping to zero intensity while the channel is On switches the channel Off
                    // but keeps the line logically On.
                    if (IsZeroIntensity(position))
                    {   // Laserline ausschalten wenn Intensitaet =< 0.1
                        if (m_AOTFChannel.OnOff == MTBOnOff.On)
                        {
                            onOff = MTBOnOff.Off;
                            m_SwitchedOffByIntensity = true;
                        }
                    }
                    else
                    {
                        // Raising the intensity from zero while the line is logically On switches
                        // the channel back On.
                        if (m_OnOff == MTBOnOff.On && m_SwitchedOffByIntensity)
                        {
                            onOff = MTBOnOff.On;
                            m_SwitchedOffByIntensity = false;
                        }
                    }

                    // The on/off state is sent to the channel only when it has to change;
                    // otherwise only the power is sent.
                    if (onOff != m_AOTFChannel.OnOff)
                    {
                        success = m_AOTFChannel.SetPower(intensity, onOff);
                    }
                    else
                    {
                        success = m_AOTFChannel.SetPower(intensity);
                    }
                }
                else
                {   // Sim-Mode
                    OnAOTFPowerChanged(intensity);
                }

                // The position is marked settled whether or not the channel command succeeded.
                OnPositionSettledRaw(m_Position);
                m_SettledPosition = m_Position;

                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
            }

            return success;
        }
		
        protected override MTBOnOff ReadOnOff()
        {
            return m_OnOff;
        }

        public override bool IsBusy
        {
            get	            
            {
                return (m_IsBusy != BusyState.NotBusy);    
            }
        }
        public override int ReadPosition()
        {
            // The same rounding as OnAOTFPowerChanged, so a power of 0.456 reads as 46.
            return (int)(m_Power * 100.0 + 0.5);
        }

        public Int16 Wavelength
        {
            // The wavelength is parsed as an int and narrowed to 16 bits here.
            get { return (Int16) m_Wavelength; }
        }

        public bool CanSwitchOn
        {
            get 
            {
                // These properties share the controller lock with the response handlers, so they
                // are valid only after Init.
                lock (m_SyncObject) { return m_CanSwitchOn; }
            }
        }
        public event MTBCanSwitchOnChangedHandler MTBCanSwitchOnChangedEvent;

        public int OutputChannel
        {
            get 
            {
                lock (m_SyncObject) { return m_OutputChannel; }
            }
        }
        public event MTBOutputChannelChangedHandler MTBOutputChannelChangedEvent;

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled) log.Debug("Dispose");

                // The channel is released without switching it off; exceptions here are swallowed,
                // and base disposal runs regardless.
                ReleaseAOTFChannel(false);

                m_AOTF = null;
                m_SyncObject = null;
            }
            catch { }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
