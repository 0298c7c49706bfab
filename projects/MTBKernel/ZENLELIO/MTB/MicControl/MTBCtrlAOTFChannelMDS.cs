using System;
using System.Reflection;
using System.Xml;
using System.Globalization;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Encapsulates an MDS AOTF Channel
	/// </summary>
	internal class MTBCtrlAOTFChannelMDS : MTBCtrlIdent
	{
		#region Logger

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#endregion // Logger

		#region Members

		/// <summary>
		/// The micControl device (interface between measuring device and this object)
		/// </summary>
		protected MTBCtrlDevice			m_Device;
		protected MTBCtrlDeviceMDS		m_DeviceMDS;

		/// <summary>
		/// The MDS channel associated to this AOTF channel
		/// </summary>
		private int						m_MDSChannelId;
		private int						m_AOTFChannelId;

		/// <summary>
		/// The AOTF frequency range
		/// </summary>
		private double					m_MinAOTFFrequency;

		/// <summary>
		/// The AOTF frequency range
		/// </summary>
		private double					m_MaxAOTFFrequency;
		
		/// <summary>
		/// Limits for the power value sent with the 'D' command. Requests outside the range are
		/// clamped, not refused.
		/// </summary>
		private static readonly double	m_MinPower = -10.0;
		
		private static readonly double	m_MaxPower = 26.0;
		
		/// <summary>
		/// The AOTF allowed lines
		/// </summary>
		private MTBOnOff[]				m_AllowedLines;

		/// <summary>
		/// The AOTF frequency in MHz
		/// </summary>
		private double					m_AOTFFrequency;

		/// <summary>
		/// The AOTF associated Laserline
		/// </summary>
		private MTBCtrlLaserLineMDS		m_AOTFLaserLine;

		/// <summary>
		/// The AOTF state (e.g. "on", "off")
		/// </summary>
		private MTBOnOff				m_OnOff;

		/// <summary>
		/// The AOTF power to set in percent
		/// </summary>
		private double					m_WritePower;

		/// <summary>
		/// The AOTF power of current laser in percent
		/// </summary>
		private double					m_Power;
		private bool					m_IsAvailable;
		private bool					m_IsUsed;
	
		#endregion // Members

		#region Construction
		
		/// <summary>
		/// Ctor of a MDSChannel  
		/// </summary>
		/// <param name="device">The micControl driver</param>
		/// 
		public MTBCtrlAOTFChannelMDS(MTBCtrlDevice device)
		{
			m_Device					= device;
			m_DeviceMDS					= (MTBCtrlDeviceMDS)device;
			m_MDSChannelId				= -1;
			m_AOTFChannelId				= -1;
			m_MinAOTFFrequency			= 0.0;
			// A max below the min means no frequency is allowed until the limits are read from the
			// configuration.
			m_MaxAOTFFrequency			= -1.0;
			m_AllowedLines				= null;
			m_OnOff						= MTBOnOff.Off;
			m_AOTFFrequency				= 0.0;
			m_AOTFLaserLine				= null;
			m_WritePower				= 0.0;
			m_Power						= 0.0;
			m_IsAvailable				= false;
			m_IsUsed					= false;

		}

		/// <summary>
		/// Setting internal  
		/// </summary>
		/// <param name="device">The micControl driver</param>
		/// 
		public MTBCtrlAOTFChannelMDS(MTBCtrlDevice device, Int32 MDSChannelId, bool IsUsed)
		{
			m_Device					= device;
			// The device passed in must be an MTBCtrlDeviceMDS, or this cast throws.
			m_DeviceMDS					= (MTBCtrlDeviceMDS)device;
			m_MDSChannelId				= MDSChannelId;
			m_IsUsed					= IsUsed;
			m_MinAOTFFrequency			= 0.0;
			m_MaxAOTFFrequency			= -1.0;
			m_AllowedLines				= null;
			m_OnOff						= MTBOnOff.Off;
			m_AOTFFrequency				= 0.0;
			m_Power						= 0.0;
			m_IsAvailable				= false;
		}


		#endregion Construction
		#region Properties


		/// <summary>
		/// Gets the MDS channel Id (channel no.)
		/// </summary>
		/// 
		public int MDSChanneId
		{
			get
			{
				return m_MDSChannelId;
			}
		}

		/// <summary>
		/// Gets and sets the AOTF channel Id 
		/// </summary>
		/// 
		public int AOTFChannelId
		{
			get
			{
				return m_AOTFChannelId;
			}
			set
			{
				m_AOTFChannelId = value;
			}
		}

		public bool IsAvailable
		{
			get
			{
				return m_IsAvailable;
			}
		}

		public bool IsUsed
		{
			get
			{
				return m_IsUsed;
			}
		}

		public double MinFrequency
		{
			get
			{
				return m_MinAOTFFrequency;
			}
		}

		public double MaxFrequency
		{
			get
			{
				return m_MaxAOTFFrequency;
			}
		}

		/// <summary>
		/// Gets and sets the AOTF allowed lines 
		/// </summary>
		/// 
		public MTBOnOff[] AllowedLines
		{
			get
			{
				return m_AllowedLines;
			}
			set
			{
				m_AllowedLines = value;
			}
		}

		/// <summary>
		/// Gets the AOTF channel frequency in MHz
		/// </summary>
		/// 
		public double Frequency
		{
			get
			{
				return m_AOTFFrequency;
			}
		}

		/// <summary>
		/// Gets and sets the AOTF laser line (associated if existing)
		/// </summary>
		/// 
		public MTBCtrlLaserLineMDS AOTFLaserLine
		{
			get
			{
				return m_AOTFLaserLine;
			}
			set
			{
				m_AOTFLaserLine = value;
			}
		}

		/// <summary>
		/// Gets the AOTF "on/off" state (e.g. "on/off")
		/// </summary>
		/// 
		public MTBOnOff OnOff
		{
			get
			{
				return m_OnOff;
			}
		}


		/// <summary>
		/// Gets the AOTF power state in percent of current laser
		/// </summary>
		/// 
		public double Power
		{
			get
			{
				return m_Power;
			}
		}

		///<summary>
		/// Da das Geraet nicht gebaut wird wenn die Schnittstelle
		/// zur Hardware nicht hergestellt werden kann, muss die Geraeteschnittstelle
		/// noch von aussen gesetzt werden.
		/// Das Geraeteobjekt wird mit DetectHardware gebaut.
		/// </summary>
		public MTBCtrlDeviceMDS DeviceMDS
		{
			get
			{
				return m_DeviceMDS;
			}
			set
			{
				 m_DeviceMDS = value;
			}
		}


		/// <summary>
		/// Reads the MDS AOTF channel values from the MDS.
		/// 
		/// </summary>
		/// <exception cref="MtbException">An error has occurred with the hardware.</exception>
		/// 
		public override bool InitFromHardware()
		{
			// The query string is just the channel tag, e.g. "L3" for channel 3. The reply goes
			// through ScanResponse like any set command.
			string s			= string.Format(CultureInfo.InvariantCulture, "L{0:D}", m_MDSChannelId);
			string response;
			bool retVal			= m_DeviceMDS.SendReadNoEvents(s, out response, 200);

			// When the send fails, response is still passed to ScanResponse, which returns false
			// on null or empty, so the second attempt runs.
			if (!retVal)
				m_IsAvailable	= false;

			retVal				= ScanResponse(response, false);

			if (retVal)
			{
				m_IsAvailable	= true;
				return m_IsAvailable;
			}

			// Second attempt.
			retVal				= m_DeviceMDS.SendReadNoEvents(s, out response, 200);
			if (retVal)
				retVal			= ScanResponse(response, false);

			m_IsAvailable		= retVal;
			return m_IsAvailable;
		}


		/// <summary>
		///	<para>Sets the AOTF frequency of laser and the "on/off".
		///	</para>
		/// </summary>
		/// <param name="Frequency">New frequency for AOTF in MHz for the AOTF of the Laser. </param>
		/// <param name="OnOff">Flag for device "on" or "off" .</param>
		/// 
		/// <returns>Bool for succes. </returns>
		/// 
		public bool SetFrequency(double Frequency, MTBOnOff OnOff)
		{
			// The range comes from the configuration. Before InitFromXML the max is -1 and the min
			// is 0, so every frequency is rejected until limits are loaded.
			if ((Frequency < MinFrequency) || (Frequency > MaxFrequency))
			{
				return false;
			}


			// Frequency is sent with three decimals, and power below with two, e.g. channel 1 at
			// 110 MHz, on, gives "L1F110.000O1". Invariant culture keeps the decimal point a dot.
			string s = string.Format(CultureInfo.InvariantCulture, "L{0:D}F{1,5:F3}O{2:D}", 
					m_MDSChannelId, Frequency, ((OnOff == MTBOnOff.On) ? 1 : 0));

			String response;
			bool retVal	= m_DeviceMDS.SendReadNoEvents(s, out response);
			if (retVal && response != null && response.Length > 0)
			{
				retVal	= ScanResponse(response, false);

			}
			else
			{
				retVal	= false;
			}

			return retVal;
		}

		/// <summary>
		///	<para>Sets the AOTF laser frequency , the Power and the Laser "on/off".
		///	</para>
		/// </summary>
		/// <param name="Frequency">New frequency for AOTF in MHz for the AOTF of the Laser. </param>
		/// <param name="OnOff">Flag for device "on" or "off" .</param>
		/// <param name="Power">New power for AOTF in percent.</param>
		/// 
		/// <returns>Bool for succes. </returns>
		///  
		/// <exception cref="MtbException">An error has occurred with the hardware.</exception>
		/// 
		public bool SetFrequency(double Frequency, MTBOnOff OnOff, double Power)
		{
			if ((Frequency < MinFrequency) || (Frequency > MaxFrequency))
			{
				return false;
			}

			// Limit Power.
			if (Power < m_MinPower)
			{
				Power = m_MinPower;
			}
			else if (Power > m_MaxPower)
			{
				Power = m_MaxPower;
			}

			m_WritePower = Power;
			string s = string.Format(CultureInfo.InvariantCulture, "L{0:D}F{1,5:F3}D{2,4:F2}O{3:D}",
				m_MDSChannelId, Frequency, Power, ((OnOff == MTBOnOff.On) ? 1 : 0));

			String response;
			bool retVal	= m_DeviceMDS.SendReadNoEvents(s, out response);
			if (retVal && response != null && response.Length > 0)
			{
				retVal	= ScanResponse(response, false);
			}
			else
			{
				retVal	= false;
			}

			return retVal;
		}

		/// <summary>
		///	<para>Sets the AOTF power and laser "on/off".
		///	</para>
		/// </summary>
		/// <param name="Power">New power for AOTF in percent.</param>
		/// <param name="OnOff">Flag for device "on" or "off" .</param>
		/// 
		/// <returns>Bool for succes. </returns>
		///  
		/// <exception cref="MtbException">An error has occurred with the hardware.</exception>
		/// 
		public bool SetPower(double Power, MTBOnOff OnOff)
		{
			if (Power < m_MinPower)
			{
				Power = m_MinPower;
			}
			else if (Power > m_MaxPower)
			{
				Power = m_MaxPower;
			}

			m_WritePower = Power;
			string s = string.Format(CultureInfo.InvariantCulture, "L{0:D}D{1,4:F2}O{2:D}",
					m_MDSChannelId, Power, ((OnOff == MTBOnOff.On) ? 1 : 0));

			String response;
			bool retVal = m_DeviceMDS.SendReadNoEvents(s, out response);
			if (retVal && response != null && response.Length > 0)
			{
				retVal = ScanResponse(response, false);

			}
			else
			{
				retVal = false;
			}

			return retVal;
		}


		/// <summary>
		///	<para>Sets the AOTF on/offstate.
		///	</para>
		/// </summary>
		/// <param name="OnOff">FLag for AOTF on/off.</param>
		/// 
		/// <returns>Bool for succes. </returns>
		///  
		/// <exception cref="MtbException">An error has occurred with the hardware.</exception>
		/// 
		public bool SetOnOff(MTBOnOff OnOff)
		{
			// Unlike the other commands, no culture is given here; only integers are formatted, so
			// the result does not depend on culture.
			string s			= string.Format("L{0:D}O{1:D}", m_MDSChannelId, ((OnOff == MTBOnOff.On) ? 1 : 0));
			
			String response;
			bool retVal			= m_DeviceMDS.SendReadNoEvents(s, out response, 200);

			if (retVal && response != null && response.Length > 0)
			{
				retVal			= ScanResponse(response, false);
			}
			else
			{
				retVal			= false;
			}

			return retVal;
		}


		
		/// <summary>
		///	<para>Sets only the AOTF power on channel.	</para>
		/// </summary>
		/// <param name="Power">New power for AOTF in percent.</param>
		/// 
		/// <returns>Bool for succes. </returns>
		///  
		/// <exception cref="MtbException">An error has occurred with the hardware.</exception>
		/// 
		public bool SetPower(double Power) 
		{
			if (Power < m_MinPower)
			{
				Power = m_MinPower;
			}
			else if (Power > m_MaxPower)
			{
				Power = m_MaxPower;
			}

			m_WritePower = Power;
			string s = string.Format(CultureInfo.InvariantCulture, "L{0:D}D{1,4:F2}",
					m_MDSChannelId, Power);

			String response;
			bool retVal	= m_DeviceMDS.SendReadNoEvents(s, out response);
			if (retVal && response != null && response.Length > 0)
			{
				retVal	= ScanResponse(response, false);

			}
			else
			{
				retVal	= false;
			}
	
			return retVal;
		}


		/// <summary>
		///	<para>Sets only the AOTF power on oscilator in digit.	</para>
		/// </summary>
		/// <param name="PowerAD">New power for AOTF in Digits.</param>
		/// 
		/// <returns>Bool for succes. </returns>
		///  
		/// <exception cref="MtbException">An error has occurred with the hardware.</exception>
		/// 
		public bool SetPowerAD(int PowerAD)
		{
			// The raw oscillator value is clamped to 0..1023, e.g. 2000 becomes 1023 and -5
			// becomes 0.
			if (PowerAD < 0)
			{
				PowerAD = 0;
			}
			else if (PowerAD > 1023)
			{
				PowerAD = 1023;
			}

			string s = string.Format(CultureInfo.InvariantCulture, "L{0:D}P{1:D}",
					m_MDSChannelId, PowerAD);

			String response;
			bool retVal	= m_DeviceMDS.SendReadNoEvents(s, out response);
			if (retVal && response != null && response.Length > 0)
			{
				retVal	= ScanResponse(response, false);

			}
			else
			{
				retVal	= false;
			}

			return retVal;
		}

		#endregion
		#region Implementation


		/// <summary>
		/// Interprets the response from the MDS (as well as Acousto Configuration).
		/// 
		/// The answer has the following format:
		///	<para><u>Synchronous</u>: l&lt;MDSChannelId&gt;F&lt;Frequency&gt;[P&lt;Power%&gt;]&lt;OnOff&gt;<br/>
		///   e.g.:  "l1F110.000S1" or "l1F110.000P1O0"
		///	</para>
		/// <para>Where <br/>
		/// &lt;Frequency&gt; is a float wit leading "+""/"-" e.g. +110 <br/>
		/// &lt;Power%&gt; is a percentage float with one decimal after the dot e.g. 0.5<br/>
		/// &lt;OnOff&gt; is 0=offstate and 1=state.
		///	</para>
		/// </summary>
		/// <param name="response">The response received from the MDS.</param>
		/// 
		/// <returns>True if response could be scanned successfully</returns>
		/// 
		public bool ScanResponse(string response, bool bAsync)
		{
			if (response == null || response.Length < 1)
				return false;

			// The first 'l' in the reply is taken as the start of the channel tag; a reply for
			// another channel is rejected below rather than applied here.
			int nPos = response.IndexOf('l');
			if (nPos < 0)
				return false;


			// Only one character after 'l' is read as the channel number, so only channels 0 to 9
			// can be matched; a two-digit channel never matches this object.
			string s			= response.Substring(nPos + 1, 1);
			int nChannel		= 0;
			if (!int.TryParse(s, out nChannel))
			{
				return false;
			}

			// Verify if this channel.
			if (nChannel != m_MDSChannelId)
			{
				return false;
			}


			// Frequency
			nPos	= response.IndexOf('F');
			if (nPos < 0)
			{
				return false;
			}


			// Power
			int nPosPower = response.IndexOf('P');
			if (nPosPower < 0)
			{
				return false;
			}

			// 'F' must come before 'P', or the frequency substring below would have a negative
			// length.
			if (nPosPower < nPos)
				return false;


			// OnOff
			//-------
			// full format: l1Oonoff;T3;S1
			// short format: l2Oonoff;T3
			//---
			// onoff = 0/1 
			// where S0/1 original on/off state
			int nPosOnOff	= response.IndexOf('S');

			MTBOnOff onOff;
			// Without an 'S' marker, the text "Off" is tried before "On", so a reply containing
			// both is read as off.
			if (nPosOnOff < 0)
			{
				// No valid format 
				nPosOnOff = response.IndexOf("Off");
				if (nPosOnOff > 0 && nPosOnOff > nPosPower)
				{
					// On successful response inicating off mode.
					// Set state off
					onOff = MTBOnOff.Off;
				}
				else
				{
					nPosOnOff = response.IndexOf("On");
					if (nPosOnOff > 0 && nPosOnOff > nPosPower)
					{
						// On successful response inicating on mode.
						// Set state on
						onOff = MTBOnOff.On;
					}
					else
					{
						// Illegal OnOff Mode
						return false;
					}
				}
			}
			else
			{
				// The on/off marker must come after 'P'; the power substring below relies on this
				// order to get a non-negative length.
				if (nPosOnOff < nPosPower)
					return false;

				int nValue			= -1;
				// Only the single digit after 'S' is read; any nonzero digit counts as on.
				if (!int.TryParse(response.Substring(nPosOnOff + 1, 1), out nValue))
				{
					return false;
				}
				onOff				= (nValue == 0) ? MTBOnOff.Off : MTBOnOff.On;
			}


			// Analyze and set values decoded from the answer string.
			string sTemp		= response.Substring(nPos + 1, nPosPower - nPos - 1);
			double actFrequency = -1.0;
			// Exponents and thousands separators are not allowed, so only plain signed decimals
			// such as "+110.000" parse; anything else rejects the whole reply.
			if(!Double.TryParse(sTemp, System.Globalization.NumberStyles.AllowLeadingWhite 
				| System.Globalization.NumberStyles.AllowLeadingSign 
				| System.Globalization.NumberStyles.AllowDecimalPoint, 
				CultureInfo.InvariantCulture, out actFrequency))
			{
				return false;
			}

			// The power text runs from after 'P' up to the on/off marker, e.g. "1.5" in the
			// example above. With "Off" or "On" as the marker this still works, because both must
			// come after 'P'.
			sTemp				= response.Substring(nPosPower + 1, nPosOnOff - nPosPower - 1);
			double actPower		= -1.0;
			if(!Double.TryParse(sTemp, System.Globalization.NumberStyles.AllowLeadingWhite 
				| System.Globalization.NumberStyles.AllowLeadingSign 
				| System.Globalization.NumberStyles.AllowDecimalPoint, 
				CultureInfo.InvariantCulture, out actPower))
			{
				return false;
			}

			// Any reply that parses fully marks the channel available, even if it arrived
			// asynchronously.
			m_IsAvailable	= true;
			bool isChanged	= false;
			if (actFrequency != m_AOTFFrequency)
			{
				m_AOTFFrequency = actFrequency;
				isChanged		= true;
			}
			if (onOff != m_OnOff)
			{
				m_OnOff			= onOff;
				isChanged		= true;
			}
			// Power is compared after rounding to hundredths, so changes smaller than about 0.005
			// do not count as changes and do not trigger the async event. The power is also not
			// stored in that case.
			if ((int)(actPower * 100 + 0.5) != (int)(m_Power * 100 + 0.5))
			{
				m_Power			= actPower;
				isChanged		= true;
			}

			// Asynchronous replies are reported only when something changed. Replies to our own
			// commands always raise the response event, even when nothing changed.
			if (bAsync)
			{
				if(isChanged && MTBAOTFAsyncResponseEvent != null)
				{
					MTBAOTFAsyncResponseEvent(m_AOTFFrequency, m_OnOff, m_Power);
				}
			}
			else
			{
				if (MTBAOTFResponseEvent != null)
				{
					MTBAOTFResponseEvent(m_AOTFFrequency, m_OnOff, m_Power);
				}
			}
			return true;
		}
		#endregion
		#region Configuration

		/// <summary>
		/// Sets the values from the XML file, as they are saved in the system file "LaserCtrl.xml"
		/// </summary>
		/// <param name="node">The node in the XML file.</param>
		/// <param name="toCompare">For changing the hardware - if != null, toCompare is
		/// an element with which this LightPath must be compared.</param>
		/// <exception cref="MtbException">An error has occurred with the hardware or in reading the data.</exception>
		/// 
		public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null) return;

			// Any channel present in the configuration counts as used, even if parsing below
			// fails.
			m_IsUsed			= true;

			if (log.IsDebugEnabled)
			{
				log.Debug("InitFromXML");
			}

			base.InitFromXML(node, toCompare);

			// Values readed from File.... support changing.
			try
			{
				XmlNode	nodeVal = node["MDSChannelId"];
				// A missing element makes nodeVal null and throws here; this is reported as a
				// configuration file error that names this channel.
				m_MDSChannelId	= Int32.Parse(nodeVal.InnerXml, NumberStyles.Integer, CultureInfo.InvariantCulture);

				nodeVal			= node["AOTFFrequencyMin"];
				m_MinAOTFFrequency = Double.Parse(nodeVal.InnerXml, NumberStyles.Float, CultureInfo.InvariantCulture);

				nodeVal			= node["AOTFFrequencyMax"];
				m_MaxAOTFFrequency  = Double.Parse(nodeVal.InnerXml, NumberStyles.Float, CultureInfo.InvariantCulture);

			}
			catch (Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), unchecked((MTBExceptionCode)(-2147217405)), ex, "AOTFChannel \"" + Name + "\"");
			}


			//
			// If a comparison item exists, then signal changes.
			//
			if (toCompare != null && ConfigurationHasChanged == false)
			{
				MTBCtrlAOTFChannelMDS oScan = (MTBCtrlAOTFChannelMDS)toCompare;
				if(m_MDSChannelId != oScan.m_MDSChannelId
					|| m_MinAOTFFrequency != oScan.MinFrequency
					|| m_MaxAOTFFrequency != oScan.MaxFrequency)
				{
					ConfigurationHasChanged = true;
				}
			}
		}

		#endregion

		#region Events

		public event MTBAOTFResponseHandler MTBAOTFResponseEvent;
		public event MTBAOTFResponseHandler MTBAOTFAsyncResponseEvent;

	
		#endregion // Events

		#region Dispose
		/// <summary>
		/// Called from the outside by the automation server or internally in destructor.
		/// For cleaning up the object. 
		/// </summary>
		/// <param name="disposing">Called from user - not from destructor.</param>
		/// 
		protected override void Dispose (bool disposing)
		{
			try
			{
				if (log.IsDebugEnabled)
				{
					log.Debug("Dispose");
				}
				
				// The device reference is dropped so no command can reach the hardware after
				// disposal; any later call fails on a null device.
				m_DeviceMDS		= null;
				m_AllowedLines	= null;
			}
			catch {}
			finally
			{
				base.Dispose (disposing);
			}
		}

		#endregion // Dispose

	}
}
