/*
 * Controls one channel of a driver board as a laser line, talking to the hardware only through the
 * owning device's SendReadNoEvents. Each setter validates or clamps its input, formats a text
 * command with invariant culture, sends it, and passes any non-empty reply to ScanResponse.
 * ScanResponse parses the reply, refreshes the cached frequency, on/off state and measured power,
 * and raises MTBAOTFResponseEvent. InitFromXML must run first: it supplies the line id and
 * frequency range, and the default range from 0 to -1 is empty, so the frequency-setting methods
 * fail until it runs.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Reflection;

using log4net;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Signature of MTBAOTFResponseEvent, which ScanResponse raises with the parsed frequency,
	/// on/off state and measured power, and whether the reply was flagged asynchronous.
	/// </summary>
	public delegate void MTBMDSResponseHandler(double Frequency, MTBOnOff OnOff, double Power, bool bAsync);
	
	/// <summary>
	/// MTBRTCtrlMDSLine is the control of a Modula driver board channel, which is represented
    /// as a laser line in the macro language.
	/// </summary>
	public class MTBRTCtrlMDSLine : MTBCtrlIdent
	{
        // logger
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///  Maximum laser power that can be requested.
        /// </summary>
        private static readonly double m_MaxPower = 26.0;

        /// <summary>
        /// Minimum laser power that can be requested.
        /// </summary>
        private static readonly double m_MinPower = -10.0;        

        /// <summary>
        /// The constructor fills this by casting the given device, so a device of another type
        /// throws there. Every command goes through it, and Dispose sets it to null.
        /// </summary>
        protected MTBRTCtrlDeviceMDS m_DeviceMDS = null;
                       
        /// <summary>
        /// Stays -1 until InitFromXML. ScanResponse reads only one digit after the line marker, so
        /// only ids 0 to 9 can ever match a reply.
        /// </summary>
        private int m_MDSLineId = -1;
		private double m_MinAOTFFrequency = 0;
		private double m_MaxAOTFFrequency = -1;
		
		private double m_AOTFFrequency = 0;
		private MTBOnOff m_OnOff = MTBOnOff.Off;
		private double m_WritePower = 0;		// Requested Laser Power
		/// <summary>
		/// Updated only from parsed replies, never from the requested power.
		/// </summary>
		private double m_Power = 0;				// Measured Laser Power
		
		/// <summary>
		/// Set by any successful ScanResponse, and cleared only when both InitFromHardware attempts
		/// fail.
		/// </summary>
		private bool m_IsAvailable = false;
		
		public MTBRTCtrlMDSLine(MTBCtrlDevice device
			) : base()
		{
			m_DeviceMDS = (MTBRTCtrlDeviceMDS)device;
		}
		
		public int MDSLineId
		{
			get{
				return m_MDSLineId;
			}
		}
		
		public bool IsAvailable {
			get{
				return m_IsAvailable;
			}
		}
		
		public double MinFrequency {
			get{
				return m_MinAOTFFrequency;
			}
		}
		public double MaxFrequency {
			get{
				return m_MaxAOTFFrequency;
			}
		}

		public double Frequency {
			get{
				return m_AOTFFrequency;
			}
		}
		public MTBOnOff OnOff {
			get{
				return m_OnOff;
			}
		}

		public double Power {
			get{
				return m_Power;
			}
		}

		
		public MTBRTCtrlDeviceMDS DeviceMDS {
			get{
				return m_DeviceMDS;
			}
			set{
				m_DeviceMDS = value;
			}
		}

        /// <summary>
        /// Initializes control values from device.
        /// </summary>
        public override bool InitFromHardware()
        {
            // Once the configuration is flagged as changed, the hardware is not queried and the
            // result is false.
            if (ConfigurationHasChanged) return(false);
            // A line that already answered, during an earlier init or in any parsed reply, skips
            // the query.
            if (m_IsAvailable) return (true);
            
            // 
            // get status
            //
            string cmd;
            string retVal;
            // Line id 2 gives the query "L2".
            cmd = string.Format(CultureInfo.InvariantCulture, "L{0:D}", this.m_MDSLineId);
            // The same query is sent at most twice. It counts as success only if the reply also
            // parses and names this line.
            if (m_DeviceMDS.SendReadNoEvents(cmd, out retVal, 200) && this.ScanResponse(retVal, false))
            {
                // Everything is okay
                m_IsAvailable = true;
            }
            else
            {
                // retry
                if (m_DeviceMDS.SendReadNoEvents(cmd, out retVal, 200) && this.ScanResponse(retVal, false))
                {
                    // Everything is okay
                    m_IsAvailable = true;
                }
                else
                {
                    // Obviously something non analyzable is in the controller
                    m_IsAvailable = false;
                    // This makes every later InitFromHardware call return false at once.
                    ConfigurationHasChanged = true;                    
                }
            }
            return (m_IsAvailable);         
        }
        
		/// <summary>
		/// Set the AOTF Line Power in the same format as a laser line
		/// </summary>
		/// <param name="Frequency">0, Frequency</param>
		/// <param name="Power">0, Laser Power</param>
		public bool SetLine(double Frequency, double Power)
        {
            // The range is inclusive. An out-of-range frequency returns false without sending
            // anything.
            if (Frequency < MinFrequency || Frequency > MaxFrequency)
                return (false);
            // Clamped instead of rejected: 30 becomes 26 and -15 becomes -10.
            if (Power < m_MinPower) Power = m_MinPower;
            else if (Power > m_MaxPower) Power = m_MaxPower;
            
            m_WritePower = Power;

            // Compose Command String: L0F100.100D20.0 + CR/LF
            // (L: Line, F: Frequenz, D: Digital Intensity)
            string cmd = string.Format(CultureInfo.InvariantCulture, "L{0:D}F{1,5:F3}D{2,4:F2}", m_MDSLineId, Frequency, Power);
            string retVal;
            bool ret = m_DeviceMDS.SendReadNoEvents(cmd, out retVal);
            // A failed send or an empty reply means failure. Otherwise the result is whether the
            // reply parsed and matched this line. Because bAsync is false, subscribers are
            // notified even when nothing changed.
            if (ret && (retVal != null) && (retVal.Length > 0))
                ret = ScanResponse(retVal, false);
            else
                ret = false;
            return(ret);
        }
        
        /// <summary>
        /// Set the AOTF Line Power in the same format as a laser line
        /// </summary>
        /// <param name="Frequency">0, Frequency</param>
        /// <param name="Power">0, Laser Power</param>
        /// <param name="OnOff">0, On/Off</param>
        public bool SetLine(double Frequency, double Power, MTBOnOff OnOff)
        {
            if (Frequency < MinFrequency || Frequency > MaxFrequency)
                return (false);
            if (Power < m_MinPower) Power = m_MinPower;
            else if (Power > m_MaxPower) Power = m_MaxPower;
            
            // As in the other overload, the clamped value is stored before sending, whether or not
            // the send succeeds.
            m_WritePower = Power;

            // Compose Command String: L0F100.0D20.0O0 + CR/LF
            // (L: Line, F: Frequenz, D: Digital Intensity, O: Output)
            string cmd = string.Format(CultureInfo.InvariantCulture, "L{0:D}F{1,5:F3}D{2,4:F2}O{3:D}", 
                                    m_MDSLineId, Frequency, Power, OnOff == MTBOnOff.On ? 1 : 0);
            string retVal;
            bool ret = m_DeviceMDS.SendReadNoEvents(cmd, out retVal);
            if (ret && (retVal != null) && (retVal.Length > 0))
                ret = ScanResponse(retVal, false);
            else
                ret = false;
            return(ret);
        }
        
        /// <summary>
        /// Sets the AOTF output frequency for this channel.
        /// </summary>
        /// <param name="Frequency">Output frequency.</param>
        /// <returns>True if the Frequency command was successfully sent.</returns>
        public bool SetFrequency(double Frequency)
        {
            // Same inclusive range check as SetLine. The power and output state are left out of
            // the command.
            if (Frequency < this.MinFrequency || Frequency > this.MaxFrequency)
                return (false);

            // Compose Command String: L0F100.100 + CR/LF
            // (L: Channel, F: Frequenz)
            string cmd = string.Format(CultureInfo.InvariantCulture, "L{0:D}F{1,5:F3}", m_MDSLineId, Frequency);
            string retVal;
            bool ret = m_DeviceMDS.SendReadNoEvents(cmd, out retVal);
            if (ret && (retVal != null) && (retVal.Length > 0))
                ret = ScanResponse(retVal, false);
            else
                ret = false;
            return (ret);
        }
        
		public bool SetOnOff(MTBOnOff OnOff)
		{
			// Compose Command String: L3O1 mit CR
			// (L: Line ID, O: On/Off)
			string cmd = string.Format("L{0:D}O{1:D}", m_MDSLineId, OnOff == MTBOnOff.On ? 1 : 0);
			string retVal;
			// Like InitFromHardware, this passes 200 as the third argument, which the other
			// setters leave out.
			bool ret = m_DeviceMDS.SendReadNoEvents(cmd, out retVal, 200);
			if (ret && (retVal != null) && (retVal.Length > 0))
				ret = this.ScanResponse(retVal, false);
			else
				ret = false;
			return(ret);
        }
        
        /// <summary>
        /// Sets the laser power in the channels. The channels are set.
        /// </summary>
        /// <param name="Power">Laser power </param>
        public bool SetPower(double Power)
        {
            // Unlike SetLine, this needs no frequency, so it works even before a range is
            // configured.
            if (Power < m_MinPower) Power = m_MinPower;
            else if (Power > m_MaxPower) Power = m_MaxPower;
            
            m_WritePower = Power;

            // Compose Command String: L0D40.00 mit CR
            string cmd = string.Format(CultureInfo.InvariantCulture, "L{0:D}D{1,4:F2}", m_MDSLineId, Power);
            string retVal;
            bool ret = m_DeviceMDS.SendReadNoEvents(cmd, out retVal);
            if (ret && (retVal != null) && (retVal.Length > 0))
                ret = ScanResponse(retVal, false);
            else
                ret = false;
            return (ret);
        }
        
        public bool SetPowerAD(int PowerAD)
        {
            if (PowerAD < 0) PowerAD = 0;
            else if (PowerAD > 1023) PowerAD = 1023;            
            // Compose Command String: L0P1000 mit CR
            string cmd = string.Format(CultureInfo.InvariantCulture, "L{0:D}P{1:D}", m_MDSLineId, PowerAD);
            string retVal;
            bool ret = m_DeviceMDS.SendReadNoEvents(cmd, out retVal);
            if (ret && (retVal != null) && (retVal.Length > 0))
                ret = ScanResponse(retVal, false);
            else
                ret = false;
            return (ret);
        }

		public bool ScanResponse(string response, bool bAsync)
		{
            // Parses replies of the form l<digit>F<frequency>P<power> followed by a status. It
            // returns false on the first mismatch, before any cached value changes.
            if (response == null || response.Length < 1) return (false);
            // The lowercase 'l' marks the line. The single character after it must be a digit
            // equal to this line's id.
            int idx = response.IndexOf('l');
            if (idx < 0) return (false);
            string num = response.Substring(idx + 1, 1);
            int lineNr = 0;
            if (!int.TryParse(num, out lineNr))
                return (false);
            if (lineNr != m_MDSLineId) return (false);
            // The first 'F' starts the frequency and the first 'P' starts the power. P must come
            // after F.
            idx = response.IndexOf('F');
            if (idx < 0) return (false);
            int idxP = response.IndexOf('P');
            if (idxP < 0 || idxP < idx) return (false);
            
            MTBOnOff zOnOff; 
            // The status is either 'S' followed by a digit (0 is Off, any other digit is On) or
            // the literal "Off" or "On" after P. "Off" is checked first.
            int idxS = response.IndexOf('S');
            if (idxS < 0)
            {
                idxS = response.IndexOf("Off");
                if (idxS > 0 && idxS > idxP)
                    zOnOff = MTBOnOff.Off;
                else
                {
                    idxS = response.IndexOf("On");
                    if (idxS > 0 && idxS > idxP)
                        zOnOff = MTBOnOff.On;
                    else
                        return (false);
                }
            }
            else
            {
                // An 'S' before P rejects the reply. The fallback search is not tried in that
                // case.
                if (idxS < idxP)
                    return (false);
                int onOff = -1;
                if (!int.TryParse(response.Substring(idxS + 1, 1), out onOff))
                    return (false);
                zOnOff = (onOff == 0 ? MTBOnOff.Off : MTBOnOff.On);
            }
            
            // For "l0F100.000P20.00S1", the frequency text is "100.000", between F and P. The
            // power text is "20.00", between P and S. The state is On.
            string strAOTFFrequency = response.Substring(idx + 1, idxP - idx - 1);
            double zAOTFFrequency = -1;
            // Only leading white space, a sign and a decimal point are allowed. Exponents,
            // thousands separators and trailing white space make the parse fail.
            if (!double.TryParse(strAOTFFrequency, NumberStyles.AllowLeadingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
			                               CultureInfo.InvariantCulture, out zAOTFFrequency))
				return (false);

            string strPower = response.Substring(idxP + 1, idxS - idxP - 1);
            double zPower = -1;
            if (!double.TryParse(strPower, NumberStyles.AllowLeadingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
			                               CultureInfo.InvariantCulture, out zPower))
				return (false);

			// Any well-formed reply for this line marks it available, even if no value changed.
			m_IsAvailable = true;
            bool update = false;
            // The frequency counts as changed on any exact difference.
            if (zAOTFFrequency != m_AOTFFrequency)
            {
                m_AOTFFrequency = zAOTFFrequency;
                update = true;
            }
            if (zOnOff != m_OnOff)
            {
                m_OnOff = zOnOff;
                update = true;
            }
            // Power is compared after rounding to hundredths. 20.004 and 20.001 both give 2000 and
            // count as equal, while 20.006 gives 2001.
            if (((int)(zPower*100.0 + 0.5)) != ((int)(m_Power * 100.0 + 0.5)))
            {
                m_Power = zPower;
                update = true;
            }
            //
            // raise the event
            //
			if (MTBAOTFResponseEvent != null && (!bAsync || update))
			    MTBAOTFResponseEvent(m_AOTFFrequency, m_OnOff, m_Power, bAsync);
				
			return (true);
		}
		
		#region XML Configuration handling

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            // A null node leaves every value at its default.
            if (node == null) return;

            if (log.IsDebugEnabled) log.Debug("InitFromXML - MTBRTCtrlAOTFChannelMDS");

            // The base settings are read first. A missing child element fails on InnerXml, and
            // that error, like a parse error, is rethrown as a config-file MTBException naming
            // this channel.
            base.InitFromXML(node, toCompare);
            try
            {
                //
                // MDS Line ID
                //
                XmlNode _xmlDeviceNumber = node["MDSLineId"];
                m_MDSLineId = Int32.Parse(_xmlDeviceNumber.InnerXml, NumberStyles.Integer,
                             CultureInfo.InvariantCulture);
                // min frequency
                _xmlDeviceNumber = node["AOTFFrequencyMin"];
                m_MinAOTFFrequency = Double.Parse(_xmlDeviceNumber.InnerXml, NumberStyles.Float,
                             CultureInfo.InvariantCulture);
                // max frequency
                _xmlDeviceNumber = node["AOTFFrequencyMax"];
                m_MaxAOTFFrequency = Double.Parse(_xmlDeviceNumber.InnerXml, NumberStyles.Float,
                             CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                throw new MTBException(
							MTBResource.Instance.GetResString("errConfigFile"),
							MTBExceptionCode.ErrConfigFile, ex,
							new object[] { "AOTFChannelMDS \"" + this.Name + "\"" });
            }
            // Compared against the previous instance only if nothing has been flagged yet. A
            // toCompare of another type throws on the cast.
            if ((toCompare != null) && !ConfigurationHasChanged)
            {
                MTBRTCtrlMDSLine _toCompare = (MTBRTCtrlMDSLine)toCompare;
                if ((_toCompare.m_MDSLineId != m_MDSLineId) ||
                    (_toCompare.MinFrequency != m_MinAOTFFrequency) ||
                    (_toCompare.MaxFrequency != m_MaxAOTFFrequency))
                {
                    // Because of changes in one of the forenamed configuration values it is 
                    // necessary to restart.
                    ConfigurationHasChanged = true;
                }
            }
        }

		#endregion
		
		#region Implement IDisposable

        /// <summary>
        /// Raised only from ScanResponse.
        /// </summary>
        public event MTBMDSResponseHandler MTBAOTFResponseEvent = null;
        protected override void Dispose(bool disposing)
		{
		    try
			{
				if (log.IsDebugEnabled) log.Debug("Dispose - MTBRTCtrlAOTFChannelMDS");
				
                // Drops the device reference, so any command sent afterwards fails. The finally
                // block calls base.Dispose even if logging throws.
                m_DeviceMDS = null;
			}
            catch
		    {
		    }
		    finally
		    {
                // 
                // always call base!
                //
                base.Dispose(disposing);
		    }
		}
		#endregion
	}
}
