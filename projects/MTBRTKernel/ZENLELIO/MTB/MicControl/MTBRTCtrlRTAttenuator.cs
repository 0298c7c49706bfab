/*
 * Drives a continuously adjustable attenuator through one real-time DAC object, converting
 * intensity percentages to DAC values and back linearly against the DAC maximum. InitFromXML reads
 * the DAC RtId and timing values; InitFromHardware then resolves the DAC from the wrapper manager
 * and takes its range; FinishInitialization reads the starting value. A write is skipped when the
 * requested value is within a small tolerance of the cached one. After a write, the hardware is
 * read again only once the response duration has passed, and IsBusy stays true until the settling
 * time has elapsed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTCtrlRTAttenuator : MTBRTCtrlAttenuator
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Key used to look up the DAC object in the wrapper manager.
        /// </summary>
        private String m_DacRtId;
        /// <summary>
        /// Null until InitFromHardware succeeds. While null, reads and writes only touch the cached
        /// value.
        /// </summary>
        protected MTBRTCtrlRTWrapperManager.RtIoDac m_Dac;
        /// <summary>
        /// Cached DAC value: either the last one written or the last reading accepted.
        /// </summary>
        protected double m_DacValue;
        /// <summary>
        /// On both read and write, differences smaller than this count as no change.
        /// </summary>
        protected double m_MaxDeviation;
        /// <summary>
        /// Defaults to 1.0 and is replaced by the DAC maximum in InitFromHardware. It is the
        /// divisor in both intensity conversions.
        /// </summary>
        protected double m_MaxDacValue;
        protected double m_MinDacValue;
        /// <summary>
        /// DateTime.MinValue means no write has happened yet.
        /// </summary>
        protected DateTime m_LastSetTime;
        protected DateTime m_LastGetTime;
        /// <summary>
        /// Milliseconds, since it is compared against TotalMilliseconds; the default is 0.5 ms.
        /// </summary>
        protected double m_SettlingTime;
        /// <summary>
        /// Milliseconds after a write before a fresh hardware read is taken.
        /// </summary>
        protected double m_ResponseDuration;

        public MTBRTCtrlRTAttenuator() : base()
        {
            m_AttenuationCapability = MTBRTAttenuationCapability.Continual;
            m_LastSetTime = DateTime.MinValue;
            m_LastGetTime = DateTime.MinValue;
            m_ResponseDuration = 0.0;
            m_SettlingTime = 0.5;
            m_MaxDacValue = 1.0;
            m_MinDacValue = 0.0;
            m_DacValue = 0.0;
            m_MaxDeviation = 0.00005;
        }

        new public String RtId
        {
            get
            {
                return m_DacRtId;
            }
        }

        #region DAC related stuff

        public virtual double DacValue
        {
            get
            {
                // Reads the hardware only when no read has happened since the last write and the
                // response duration has passed. Before any write, both timestamps are MinValue,
                // the difference is 0 and not negative, so the cached value is returned.
                if ((m_LastGetTime.Subtract(m_LastSetTime).TotalMilliseconds < 0.0) && (DateTime.UtcNow.Subtract(m_LastSetTime).TotalMilliseconds >= m_ResponseDuration))
                {
                    ReadDacValue();
                }
                return m_DacValue;
            }
        }

        public virtual double ReadDacValue()
        {
            double newValue = m_DacValue;
            
            if (m_Dac != null)
            {
                newValue = m_Dac.Value;
            }

            m_LastGetTime = DateTime.UtcNow;

            // A reading within the tolerance leaves the cache as it is.
            if (Math.Abs(newValue - m_DacValue) > m_MaxDeviation)
            {
                // Before any write, any reading is accepted, even one outside the range. After
                // that, out-of-range readings are ignored.
                if ((((newValue >= m_MinDacValue) && (newValue <= m_MaxDacValue))) || (m_LastSetTime == DateTime.MinValue))
                {
                    // Is the new value within range or is it the initial call?
                    m_DacValue = newValue;                    
                }

                if (log.IsDebugEnabled)
                {
                    log.Debug("ReadDacValue( " + m_DacRtId + ") read value: " + newValue + ", tDiff(ms): " + m_LastGetTime.Subtract(m_LastSetTime).TotalMilliseconds);
                }
            }
            
            return m_DacValue;
        }

        public virtual bool SetDacValue(double dacValue)
        {
            // Writes when nothing has been written yet, or when the target differs from the
            // current value by more than the tolerance. Reading DacValue here may refresh the
            // cache from hardware first. The method always returns true.
            if ((m_LastSetTime == DateTime.MinValue) || (Math.Abs(dacValue - DacValue) > m_MaxDeviation))
            {
                m_IsBusy = BusyState.Busy;

                if (m_Dac != null)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("SetDacValue( " + m_Dac.RtId + ") set value: " + dacValue);
                    }
                    m_Dac.Value = dacValue;
                }

                // The cache and timestamp are updated even without a DAC, so DacValue and IsBusy
                // follow the requested value.
                m_DacValue = dacValue;
                m_LastSetTime = DateTime.UtcNow;
            }

            return true;
        }

        public virtual double GetDacValueFromIntensity(double intensity)
        {
            // Scales by the maximum alone, then clamps. Example: intensity 40 with maximum 1.0
            // gives 0.4, and intensity 150 gives 1.5, which is clamped to 1.0.
            double dacValue = intensity / 100.0 * m_MaxDacValue; // Assumption: dacRange goes from 0..1

            if (dacValue > m_MaxDacValue)
            {
                dacValue = m_MaxDacValue;
            }
            else if (dacValue < m_MinDacValue)
            {
                dacValue = m_MinDacValue;
            }

            return dacValue;
        }

        public virtual double GetIntensityFromDacValue(double dacValue)
        {
            // Clamps first, then scales: a DAC value of 0.25 with maximum 1.0 gives 25, and 1.3 is
            // clamped to 1.0, giving 100.
            if (dacValue > m_MaxDacValue)
            {
                dacValue = m_MaxDacValue;
            }
            else if (dacValue < m_MinDacValue)
            {
                dacValue = m_MinDacValue;
            }

            return dacValue / m_MaxDacValue * 100.0; // Assumption: dacRange goes from 0..1;
        }
        #endregion
        #region IMTBRTCtrlAttenuator Members

        public override double Intensity
        {
            get
            {
                // May trigger a hardware read through DacValue before the conversion.
                double dacValue = DacValue;
                return GetIntensityFromDacValue(dacValue);
            }
        }

        public override double MinIntensity
        {
            get
            {
                // With the default range, this is 0.
                return GetIntensityFromDacValue(m_MinDacValue);
            }
        }

        public override Boolean SetIntensity(double intensity)
        {
            double dacValue = GetDacValueFromIntensity(intensity);
            return SetDacValue(dacValue);
        }

        /// <summary>
        /// Always reads fresh from the hardware, unlike Intensity, which may return the cached
        /// value.
        /// </summary>
        public override Double ReadIntensity()
        {
            double dacValue = ReadDacValue();
            return GetIntensityFromDacValue(dacValue);
        }

        public override Boolean IsBusy
        {
            get
            {
                // Not busy if nothing has been written yet or the settling time has passed since
                // the last write. SetDacValue sets the busy state, and it is cleared lazily here.
                if ((m_LastSetTime == DateTime.MinValue) || (DateTime.UtcNow.Subtract(m_LastSetTime).TotalMilliseconds >= m_SettlingTime))
                {
                    m_IsBusy = BusyState.NotBusy;
                }
                return m_IsBusy != BusyState.NotBusy;
            }
        }

        public override Boolean WaitReady(Int32 timeout)
        {
            if (!IsBusy)
            {
                return true;
            }

            DateTime startTime = DateTime.UtcNow;
            // Polls about once a millisecond until the attenuator is ready or timeout milliseconds
            // have passed; returns false if it is still busy.
            while ((IsBusy) && (DateTime.UtcNow.Subtract(startTime).TotalMilliseconds < timeout))
            {
                System.Threading.Thread.Sleep(1);
            }

            if (IsBusy)
            { // timeout
                return false;
            }
            return true;
        }

        #endregion
        #region IMTBRTCtrlLLProtocolController Members

        /// <summary>
        /// Converts the intensity to a DAC value first. If the DAC is resolved, its own
        /// serialisation is used; otherwise a placeholder command node carrying the DAC value is
        /// built.
        /// </summary>
        public virtual XElement CreateLLPNodeForSetIntensityCmd(double intensity, string description)
        {
            double dacValue = GetDacValueFromIntensity(intensity);

            if (m_Dac != null)
            {
                return m_Dac.LLPSaveSetValueCmdToXML(description, dacValue);
            }
            XElement node = new XElement("LowLevelProtocolRtIoSetValueCommand");
            node.SetAttributeValue("Type", "LowLevelProtocolDummySetValueCommand");
            node.SetAttributeValue("Name", description);
            XElement subCmdNode = new XElement("DummySetDacSubCmd");
            subCmdNode.SetAttributeValue("Name", description);
            subCmdNode.SetAttributeValue("Value", dacValue);
            node.Add(subCmdNode);

            return node;
        }


        public override void Uninitialize()
        {
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Uninitialize - MTBRTCtrlRTAttenuator");
                }
            }
            catch
            {
                /*MTBRTMicObject may already have been disposed*/
            }
            finally
            {
                // Done in finally, so the DAC reference is dropped even if logging throws.
                m_Dac = null;
            }
        }
        #endregion
        #region IMTBAssemblyPart

        /// <summary>
        /// Initializes the object values from specified XML data.
        /// </summary>
        /// <param name="node">XmlNode of an XmlDevice</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
            {
                return;
            }

            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML - MTBRTCtrlRTAttenuator");
            }

            base.InitFromXML(node, toCompare);

            // The RtId attribute is required here; without it, reading InnerXml throws
            // NullReferenceException.
            m_DacRtId = node.Attributes["RtId"].InnerXml;

            XmlNode attribNode = node["ResponseDuration"];
            if (attribNode != null)
            {
                // Invariant culture makes "0.5" parse the same way under any locale. Malformed
                // text throws FormatException.
                m_ResponseDuration = Double.Parse(attribNode.InnerXml, CultureInfo.InvariantCulture);
            }

            attribNode = node["SettlingTime"];
            if (attribNode != null)
            {
                m_SettlingTime = Double.Parse(attribNode.InnerXml, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Real initialization of the MTB-Application from hardware.
        /// The execution final decides which kind of initialization will be done
        /// </summary>
        public override bool InitFromHardware()
        {
            // Once the configuration has been marked as changed, hardware initialization is
            // refused.
            if (ConfigurationHasChanged)
            {
                return false;
            }

            if (!base.InitFromHardware())
            {
                return false;
            }

            // A null result marks the configuration as changed and fails the initialization. An
            // object of another type makes the cast throw.
            m_Dac = (MTBRTCtrlRTWrapperManager.RtIoDac) MTBRTCtrlRTWrapperManager.Instance.GetRtIoObject(m_DacRtId);
            if (m_Dac == null)
            {
                ConfigurationHasChanged = true;
                return false;
            }
            m_MinDacValue = m_Dac.MinValue;
            m_MaxDacValue = m_Dac.MaxValue;

            return true;
        }
        #endregion

        #region IMTBRTCtrlComponent Members

        public override bool FinishInitialization()
        {
            if (ConfigurationHasChanged)
            {
                return false;
            }

            // Reads before the base finishes, so the cache starts from the hardware value. Because
            // no write has happened yet, any reading is accepted, whatever its range.
            ReadDacValue(); // get initial values
            return base.FinishInitialization();
        }
        #endregion
    }
}
