using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using log4net;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Base class for Sutter devices
	/// Inherited Sutter devices might be specialized regarding the different protocols
	/// </summary>
	public class MTBCtrlDeviceSutter : MTBCtrlCanPortDevice
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="root">Holds the reference to a MTBCtrlRoot</param>
		public MTBCtrlDeviceSutter(MTBCtrlRoot root) : base(root)
		{
			m_IsCan29 = false;
			m_ApplicationNameDefine = "Lambda";
			m_ComponentsStatus = new SortedList<int, ComponentStatus>();
			m_ProtocolType = String.Empty;
			m_ControllerID = "generic";
			m_HasBatchStartEnd = false;
			// 0xFF is the starting value, so under 10-2 the first command waits for its reply
			// unless that byte is 0xFF or 0xEE.
			m_LastByteSent = 0xFF;
			m_CompletionTimeout = 3000;
			m_TimeBetweenCommands = 100;
		}

		/// <summary>
		/// Holds the information about a component connected to the Sutter controller
		/// </summary>
		public class ComponentStatus
		{ 
			/// <summary>
			/// Holds the CAN ID of the component
			/// </summary>
			public readonly int CanID;

			/// <summary>
			/// Gets and sets the status of the device
			/// </summary>
			public byte Status { get; set; } 

			/// <summary>
			/// NC and ER both mark a component as not available, as IsAvailable shows.
			/// </summary>
			public readonly string Config = "NC";

			/// <summary>
			/// Holds the index of the corresponding byte of the status
			/// within the status information for all components
			/// </summary>
			public readonly int StatusByteIndex;

			/// <summary>
			/// Constructor
			/// </summary>
			public ComponentStatus(int canID, string config, int statusByteIndex)
			{ 
				CanID = canID;
				Config = config;
				StatusByteIndex = statusByteIndex;
			} 

			/// <summary>
			/// Gets the state of availability of the component
			/// </summary>
			public bool IsAvailable { get { return (Config != "NC" && Config != "ER"); } } 
		} 

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private SortedList<int, ComponentStatus> m_ComponentsStatus;

		protected string m_ProtocolType;

		/// <summary>
		/// Gets the protocol type as defined within the hardware specifications
		/// </summary>
		public string ProtocolType { get { return m_ProtocolType; } }

		protected string m_ControllerID;

		/// <summary>
		/// Gets the identifier of the current controller as defined
		/// within the hardware specifications
		/// </summary>
		public string ControllerID { get { return m_ControllerID; } }

		protected bool m_HasBatchStartEnd;

		/// <summary>
		/// Gets the state, whether the controller accepts 19/20 and 21/22 synchronous commands
		/// </summary>
		public bool HasBatchStartEnd { get { return m_HasBatchStartEnd; } }

		protected byte m_LastByteSent;

		/// <summary>
		/// Gets the last byte sent by the host application
		/// </summary>
		public byte LastByteSent { get { return m_LastByteSent; } }

		/// <summary>
		/// Expected reply lengths for the 0xCC status and 0xFD identity commands, written as
		/// lengths.
		/// </summary>
		private static Dictionary<byte, byte> AnswerLengths = new Dictionary<byte, byte>{ { (byte)0xCC, 6 }, { (byte)0xFD, 29 } };

		protected int m_CompletionTimeout;

		protected int m_TimeBetweenCommands;

		/// <summary>
		/// Calls <see cref="SendSutter(byte toSend)"/> for each byte within the given array. Each method call
		/// waits for the response. If this response fails, the sending will be stopped and the method
		/// returns false.
		/// </summary>
		/// <param name="toSend">An array of bytes to send. If the protocol type is "10-2", each byte
		///		will be send separately.
		///		<para>If the protocol type is "10-3", the characters 13 and 10 will be added to the
		///		array of bytes automatically.
		///	</param>
		/// <returns>The return value is false, if any of the sending commands goes wrong. Otherwise
		///		it returns true.</returns>
		public bool SendSutter(byte[] toSend)
		{
			for (int i = 0; i < toSend.Length; i++)
			{
				if (!SendSutter(toSend[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Calls <see cref="SendSyncSutter(byte toSend)"/> only for the last byte within the given array.
		/// </summary>
		/// <param name="toSend">An array of bytes to send. If the protocol type is "10-2", each byte
		///		will be send separately.
		///		<para>If the protocol type is "10-3", the characters 13 and 10 will be added to the
		///		bytes of the last index only.</para>
		/// </param>
		/// <returns>The return value is false, if any of the sending commands goes wrong. Otherwise
		///		it returns true.</returns>
		public bool SendSyncSutter(byte[] toSend)
		{
			// Only the last byte waits for a 13-terminated acknowledgement. The earlier bytes use
			// SendSutter, whose reply has to end with the byte itself. An empty array returns true
			// and sends nothing.
			for (int i = 0; i < toSend.Length; i++)
			{
				if (i == toSend.Length - 1)
					return SendSyncSutter(toSend[i]);
				if (!SendSutter(toSend[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Calls <see cref="SendReadSutter(byte toSend,out byte[] answer)"/> only for the last byte
		/// within the given array. All send commands wait for the response.
		/// </summary>
		/// <param name="toSend">An array of bytes to send. If the protocol type is "10-2", each byte
		///		will be send separately.
		///		<para>If the protocol type is "10-3", the 10/13 characters will be added to the
		///		bytes of the last index only.
		///		</para>
		///	</param>
		/// <param name="answer">The answer received from the hardware (Can be null!)</param>
		public bool SendReadSutter(byte[] toSend, out byte[] answer)
		{
			answer = null;
			// Same split as SendSyncSutter, except the last byte's payload is returned. An empty
			// array returns true with answer left null.
			for (int i = 0; i < toSend.Length; i++)
			{
				if (i == toSend.Length - 1)
					return SendReadSutter(toSend[i], out answer);
				if (!SendSutter(toSend[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Forwards to <see cref="SendSyncSutter(byte toSend,out bool acknowledged)"/>
		/// </summary>
		public bool SendSyncSutter(byte toSend)
		{
			bool acknowledged = false;
			return (SendSyncSutter(toSend, out acknowledged) && acknowledged);
		}

		/// <summary>
		/// Succeeds only when the reply ends with the byte just sent. Under 10-2 a repeated byte,
		/// or 0xEE, succeeds as soon as the port accepts it.
		/// </summary>
		public bool SendSutter(byte toSend)
		{
			byte[] answer;
			if (!SendReadToCharacter(toSend, toSend, out answer))
				return false;
			return true;
		}

		/// <summary>
		/// Sends a single byte to the hardware. This routine returns true, if the byte has been
		/// send correctly. If this method is routed to the virtual method <see cref="SendReadToCharacter"/>
		/// the byte send forces the hardware to send an answer that ends with the sended byte.
		/// <para>If the hardware is configured to run in protocol 10-3, the byte 13 needs to be send to
		/// force the hardware to send an answer. The CAN API routines will automatically add the 10/13
		/// characters to the byte array after the result is acknowleged positively.</para>
		/// <para>If the hardware is configured to run in protocol 10-2, the byte send will cause the
		/// hardware to send an answer independently (aynchronously).</para>
		/// <para>If the hardware is configured to run in protocol 10-2, the invoked <see cref="SendReadToCharacter"/>
		/// is not able to evaluate the send result, as there won't be any synchronous answer.</para>
		/// </summary>
		/// <param name="toSend">The byte to send to the hardware</param>
		/// <param name="acknowledged">Holds true if the hardware returns the expected value, false otherwise</param>
		/// <returns>True, if the CAN port is able to send the bytes, false otherwise. This routine won't return
		///		false if the byte send and the hardware responds no answer!</returns>
		public bool SendSyncSutter(byte toSend, out bool acknowledged)
		{
			acknowledged = false;
			byte[] answer;
			if (!SendReadToCharacter(toSend, 13, out answer))
				return false;
			// A two-byte reply is the echoed byte plus 13. A longer reply must have the echo just
			// before the final 13. Any other shape returns true but leaves acknowledged false, so
			// the port send is told apart from the controller's acknowledgement.
			if (answer.Length == 2 && answer[0] == toSend) { acknowledged = true; return true; }
			if (answer.Length > 2 && answer[answer.Length - 2] == toSend) { acknowledged = true; return true; }
			acknowledged = false;
			return true;
		}

		/// <summary>
		/// Sends one single byte to the Sutter controller and waits for the complete answer.
		/// </summary>
		/// <param name="toSend">A byte to send to the hardware</param>
		/// <param name="answer">The byte read as response of the hardware</param>
		/// <returns>True, if the messages was send and a valid response received from the hardware.
		///		This routine will be true even if the response is empty!</returns>
		public bool SendReadSutter(byte toSend, out byte[] answer)
		{
			answer = null;
			byte[] bytes;
			if (!SendReadToCharacter(toSend, 13, out bytes)) return false;

			// The payload lies between the first echo of toSend and the closing 13. For example,
			// the reply { 0xCC, 1, 2, 13 } to 0xCC gives size 4 - 0 - 2 = 2 and the answer { 1, 2
			// }. A reply holding no echo returns false.
			for (int i = 0; i < bytes.Length - 1; i++)
			{
				if (bytes[i] == toSend)
				{
					int size = bytes.Length - i - 2;
					// An echo found just before the closing 13 gives size 0, so an empty answer is
					// still a success.
					if (size <= 0) answer = new byte[]{};
					else
					{
						answer = new byte[size];
						Array.Copy(bytes, i+1, answer, 0, size);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sends a byte and waits for the response. This routine waits until the last byte
		/// of the answer is the value given as parameter "toRead".
		/// </summary>
		/// <param name="toSend">The byte to send to the hardware</param>
		/// <param name="toRead">The byte that shall be the last one of the response</param>
		/// <param name="readBytes">The bytes read from the response (Can be null!)</param>
		/// <returns>True, when the response has been sent correctly. This routine might
		///		return true even if the hardware did not respond!</returns>
		public virtual bool SendReadToCharacter(byte toSend, byte toRead, out byte[] readBytes)
		{
			readBytes = null;

			// Outside protocol 10-3, repeating the last byte sent, or sending 0xEE, takes the
			// send-only path below and gets no reply. Every other byte, and every byte under 10-3,
			// is sent and its reply is awaited.
			if (m_ProtocolType == "10-3" || (toSend != m_LastByteSent && toSend != (byte)0xEE))
			{
				m_LastByteSent = toSend;
				object readBuffer;
				if (m_CanPort.SendReadToCharacterRaw(toSend, toRead, out readBuffer, m_CompletionTimeout))
				{
					try
					{
						byte[] bytes = (byte[])readBuffer;
						// A reply counts only if it is non-empty and ends with toRead. A timeout,
						// a cut-off reply or a failed cast returns false with readBytes left null.
						if (bytes != null && bytes.Length != 0 && bytes[bytes.Length - 1] == toRead)
						{
							readBytes = new byte[bytes.Length];
							System.Array.Copy(bytes, readBytes, bytes.Length);
							return true;
						}
					}
					catch (Exception)
					{
					}
				}
			}
			else
			{
				// The last byte is recorded on this path as well, so a second identical byte also
				// goes out unanswered.
				m_LastByteSent = toSend;
				if (m_CanPort.SendSyncOutRaw(toSend))
				{
					// With no reply to wait for, the pause is the only pacing between commands. A
					// configured value of 0 turns it off.
					if (m_TimeBetweenCommands > 0)
						Thread.Sleep(m_TimeBetweenCommands);
					// An empty array rather than null, so callers may read Length after a true
					// result.
					readBytes = new byte[]{};
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Requests the actual state of the hardware devices and stores the result so that it
		/// can be provided later without any further communication to the hardware.
		/// </summary>
		/// <returns>True, if the state has been read, false otherwise.</returns>
		private bool ReadAndProcessStatus()
		{
			// Status polling exists only under 10-3, and any other protocol returns false. Under
			// 10-3 it returns true even when the read or the parse fails, and the earlier Status
			// values are kept.
			if (m_ProtocolType != "10-3")
				return false;

			object readBuffer;
			byte[] answer = null;
			if (m_CanPort.SendReadToCharacterRaw((byte)0xCC, (short)13, out readBuffer, m_CompletionTimeout)
				&& readBuffer != null)
			{
				try
				{
					answer = (byte[])readBuffer;
					if (answer != null && answer.Length >= 2
						&& answer[0] == 0xCC && answer[answer.Length - 1] == 13)
					{
						foreach(KeyValuePair<int, ComponentStatus> entry in m_ComponentsStatus)
						{
							// Components whose config is NC or ER are never updated, and neither
							// is a component whose byte index lies past the end of a short reply.
							if (entry.Value.IsAvailable && entry.Value.StatusByteIndex < answer.Length)
								entry.Value.Status = answer[entry.Value.StatusByteIndex];
						}
					}
				}
				catch (Exception)
				{
				}
			}
			return true;
		}

		/// <summary>
		/// Gets the state of a given component. This method does not request the hardware
		/// unless <paramref name="forceReadStatus"/> is true.
		/// </summary>
		/// <param name="canID">The CAN ID of the component to query</param>
		/// <param name="forceReadStatus">True, if the status shall be read from the hardware, false otherwise</param>
		/// <returns>The requested status or null</returns>
		internal ComponentStatus GetComponentStatus(int canID, bool forceReadStatus)
		{
			// An unknown CAN ID returns null without touching the hardware, even when a read is
			// forced.
			if (m_ComponentsStatus.ContainsKey(canID))
			{
				if (forceReadStatus)
					ReadAndProcessStatus();
				return m_ComponentsStatus[(int)canID];
			}
			return null;
		}

		/// <summary>
		/// Requests the identification and the configuration of the device installed
		/// </summary>
		protected virtual void ReadConfigurationAndStatus()
		{
			// These go out before identification. Under 10-2, the second 0xEE is always sent
			// without waiting for a reply.
			SendSutter((byte)0xEE);
			SendSutter((byte)0xEE);
			object readBuffer;
			byte[] answer = null;
			string sIdentStr = string.Empty;
			// Cleared so that an unrecognised or missing reply leaves the ID empty.
			// InitDeviceFromHardware then treats the empty application name as failure.
			m_ControllerID = string.Empty;
			if (m_CanPort.SendReadToCharacterRaw((byte)0xFD, (short)13, out readBuffer, m_CompletionTimeout)
				&& readBuffer != null)
			{
				try
				{
					answer = (byte[])readBuffer;
					// A 10-3, 10-B or SC controller answers 0xFD with the echo, an ASCII identity
					// string and 13. The text between the echo and the 13 becomes sIdentStr.
					if (answer != null && answer.Length > 2
						&& answer[0] == 0xFD && answer[answer.Length - 1] == 13)	// 10-3, SC
					{
						sIdentStr = "";
						for (int index = 1; index < answer.Length - 1; index++)
						{
							char ch = Convert.ToChar(answer[index]);
							sIdentStr += ch.ToString();
						}
						// More than 4 characters are needed because only the first four select the
						// controller. A shorter string leaves the protocol and the ID unchanged.
						if (sIdentStr.Length > 4)
						{
							string sDetectController = sIdentStr.Substring(0, 4);
							switch (sDetectController)
							{
							case "10-3":
								m_ProtocolType = "10-3";
								m_ControllerID = sDetectController;
								break;
							case "10-B":
								m_ProtocolType = "10-3";
								m_ControllerID = sDetectController;
								break;
							case "SC-v":
								m_ProtocolType = "10-3";
								m_ControllerID = "SC";
								break;
							default:
								break;
							}
						}
					}
					// A lone 13 in reply to 0xFD marks protocol 10-2. The ID then comes from the
					// configured unique name and stays empty for any other name.
					if (answer != null && answer.Length == 1 && answer[0] == (byte)0x0D)	// 10-2, generic
					{
						m_ProtocolType = "10-2";
						// Note: container will always be Lambda10_2 as the factory does not implement
						// devices for generic controllers.
						if (this.UniqueName == "FilterWheelsShutters_Lambda10_2")
							m_ControllerID = "10-2";
						else if (this.UniqueName == "FilterWheelsShutters_Sutter_generic")
							m_ControllerID = "10-C";
					}
				}
				catch (Exception)
				{
				}
			}
			// The fixed character offsets assume the layout of each controller's identity string.
			// A string that is too short makes Substring throw, and the catch below then leaves
			// only the components added before the throw.
			try
			{
				switch (m_ControllerID)
				{
				case "10-3":
					// Each entry pairs a CAN ID with a two-character config code and its byte
					// position in the 0xCC status reply. Index 3 is skipped here.
					m_ComponentsStatus.Add(1, new ComponentStatus(1, sIdentStr.Substring(7, 2), 1));
					m_ComponentsStatus.Add(2, new ComponentStatus(2, sIdentStr.Substring(12, 2), 2));
					// The third CAN ID reads byte 4 of the status reply, not byte 3.
					m_ComponentsStatus.Add(3, new ComponentStatus(3, sIdentStr.Substring(17, 2), 4));
					m_ComponentsStatus.Add(170, new ComponentStatus(170, sIdentStr.Substring(22, 2), 5));
					m_ComponentsStatus.Add(186, new ComponentStatus(186, sIdentStr.Substring(27, 2), 6));
					break;
				case "10-B":
					// A 10-B string that matches neither prefix adds no components, but the ID
					// stays set, so initialization still succeeds.
					if (sIdentStr.Substring(4, 2) == "W-")
					{
						m_ComponentsStatus.Add(1, new ComponentStatus(1, sIdentStr.Substring(6, 2), 1));
						m_ComponentsStatus.Add(170, new ComponentStatus(170, sIdentStr.Substring(10, 2), 2));
					}
					else if (sIdentStr.Substring(4, 3) == "SA-")
					{
						m_ComponentsStatus.Add(170, new ComponentStatus(170, sIdentStr.Substring(7, 2), 1));
						m_ComponentsStatus.Add(186, new ComponentStatus(186, sIdentStr.Substring(12, 2), 2));
					}
					break;
				case "SC":
					//ID String=Version #(09`09.44.08`)\nConfig. String=1___2___3___SH-69
					m_ApplicationVersionString = sIdentStr.Substring(4, 3);
					m_ComponentsStatus.Add(170, new ComponentStatus(170, sIdentStr.Substring(10, 2), 1));
					break;
				default:
					break;
				}
			}
			catch (Exception)
			{
			}

			// Fills Status for the components just registered. It does nothing unless the protocol
			// is 10-3.
			ReadAndProcessStatus();
			// A non-empty name is what InitDeviceFromHardware takes as a successful detection.
			if (!String.IsNullOrEmpty(m_ControllerID))
				m_ApplicationName = m_ApplicationNameDefine + " " + m_ControllerID;
		}

		/// <summary>
		/// Initializes the device by reading information from the configuration file given
		/// by <paramref name="node"/>.
		/// </summary>
		/// <param name="node">The XML node holding the configuration of this device</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if (log.IsDebugEnabled) log.Debug("InitFromXML");

			base.InitFromXML(node, toCompare);
			try
			{
				XmlNode elem = node["CompletionTimeout"];
				if (elem != null)
				{
					Int32 val = Int32.Parse(elem.InnerXml, CultureInfo.InvariantCulture);
					// Negative values are ignored and the constructor defaults are kept. Text that
					// is not a number throws and is reported as a configuration-file error.
					if (val >= 0) m_CompletionTimeout = val;
				}
				elem = node["TimeBetweenCommands"];
				if (elem != null)
				{
					Int32 val = Int32.Parse(elem.InnerXml, CultureInfo.InvariantCulture);
					if (val >= 0) m_TimeBetweenCommands = val;
				}
			}
			catch (Exception exc)
			{
				throw new ZENLELIO.MTB.Api.MTBException(MTBResource.Instance.GetResString("errConfigFile"), ZENLELIO.MTB.Api.MTBExceptionCode.ErrConfigFile, exc, new object[] { "Device \"" + Name + "\"" });
			}
		}

		/// <summary>
		/// Initializes the application device
		/// </summary>
		protected override bool InitDeviceFromHardware()
		{
			ReadConfigurationAndStatus();

			// An empty name means no controller was recognised. Read and write access are removed
			// and the base initialization is skipped.
			if (m_ApplicationName.Length == 0)
			{
				ConfigurationHasChanged = true;
				m_Accessibility &= ~(MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite);
				return false;
			}

			if (!base.InitDeviceFromHardware())
				return false;

			return true;
		}

		/// <summary>
		/// Is called to finish the initialization of the device
		/// </summary>
		public override bool FinishInitialization()
		{
			if (!base.FinishInitialization())
				return false;

			/* Check for a batch commander component to initialize it */
			MTBCtrlBatchCommanderSutter batcher = (MTBCtrlBatchCommanderSutter)GetComponentFullConfig("MTBBatchCommander");
			if (batcher != null)
			{
				foreach (DictionaryEntry entry1 in m_Components)
				{
					if (entry1.Value is MTBCtrlChangerSutter)
					{
						MTBCtrlChangerSutter ch = (MTBCtrlChangerSutter)entry1.Value;
						// Only changers that still have read or write access are handed to the
						// batch commander.
						if ((ch.Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) != 0)
							batcher.AddBatchComponent(ch);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Connects the CAN port to this device
		/// </summary>
		/// <returns>True, if the CAN port can be connected, false otherwise</returns>
		public override bool Connect()
		{
			// Set before base.Connect, so the filter applies when the port opens. The sync timeout
			// is set afterwards.
			this.m_CanPort.FormatFilter = CZCom_FormatFilter.CZCom_FormatFilter_Raw;
			bool result = base.Connect();
			this.m_CanPort.SyncTimeOut = 5000;
			return result;
		}

		/// <summary>
		/// Retrieves the application version, a module as well as the device
		/// is able to deliver.<para>For Sutter controllers only the SC controllers have a version number.
		/// Lambda 10-2, Lambda 10-3 and Lambda 10-B do not provide a version number.</para>
		/// <para>Lambda 10-C provides a version number, but this driver is not aware.</para></summary>
		/// <returns>Always the version string "1.0"</returns>
		public override string GetApplicationVersion()
		{
			// This overwrites any version that was parsed from an SC identity string.
			m_ApplicationVersionString = "1.0";
			return m_ApplicationVersionString;
		}

		/// <summary>
		/// Sends a hexadecimal encoded string to the controller. The string may be consist of multiple
		/// byte strings, separated by a space <code>(32)</code>. Each of these strings is interpreted as hexadecimal
		/// encoded ASCII value.
		/// </summary>
		/// <param name="message">The string to send</param>
		/// <returns>True, if the Send message was able to send the strings sequentially, false otherwise</returns>
		public override bool Send(string message)
		{
			if (String.IsNullOrEmpty(message))
				return false;

			if ((m_Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
				return false;

			// Tokens that are not valid hex bytes are skipped quietly, so "0A zz 0B" sends 0x0A
			// and 0x0B. If no token parses, nothing is sent and false is returned.
			string[] parts = message.Split(new char[]{' '});
			List<byte> send = new List<byte>();
			foreach (string hexval in parts)
			{
				byte chr;
				if (byte.TryParse(hexval, NumberStyles.AllowHexSpecifier, NumberFormatInfo.InvariantInfo, out chr))
					send.Add(chr);
			}
			if (send.Count <= 0)
				return false;
			return SendSutter(send.ToArray());
		}

		/// <summary>
		/// Sends a hexadecimal encoded message to the controller and returns the response retrieved.
		/// </summary>
		/// <param name="message">The string to send</param>
		/// <param name="answer">The entire response retrieved from the controller</param>
		/// <returns>True, if the string has been transmitted successfully and an answer has been retrieved,
		///		false otherwise.</returns>
		public override bool SendRead(string message, out string answer)
		{
			answer = string.Empty;

			if ((m_Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
				return false;

			// A null message throws here, since only Send checks for null or empty.
			string[] parts = message.Split(new char[]{' '});
			List<byte> send = new List<byte>();
			foreach (string hexval in parts)
			{
				byte chr;
				if (byte.TryParse(hexval, NumberStyles.AllowHexSpecifier, NumberFormatInfo.InvariantInfo, out chr))
					send.Add(chr);
			}
			if (send.Count <= 0) return false;
			byte[] response;
			if (!SendReadSutter(send.ToArray(), out response))
				return false;
			// An empty payload still counts as success, with answer left as an empty string.
			if (response == null || response.Length == 0)
				return true;
			StringBuilder sb = new StringBuilder();
			foreach (byte ch in response)
			{
				// For example, the bytes 1 and 0xAB give "01 AB".
				sb.Append(ch.ToString("X2"));
				sb.Append(' ');
			}
			answer = sb.ToString().Trim();
			return true;
		}


		/// <summary>
		/// Disposes all associated objects
		/// </summary>
		/// <param name="disposing">True, if dispose() has been called, false otherwise</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (log.IsDebugEnabled) log.Debug("Dispose");
			}
			catch {}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}

	/// <summary>
	/// Implements a device driver for controllers using the Sutter controller protocol 10-2
	/// (aka generic, 10-C)
	/// </summary>
	public class MTBCtrlDeviceSutterLambda10_2 : MTBCtrlDeviceSutter
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="root">Holds the reference to a MTBCtrlRoot</param>
		public MTBCtrlDeviceSutterLambda10_2(MTBCtrlRoot root) : base(root)
		{
			m_ProtocolType = "10-2";
		}
	}

	/// <summary>
	/// Implements a device driver for controllers using the Sutter controller protocol 10-3
	/// (121-6* controller - Sutter SC controller do not support protocol 10-3)
	/// </summary>
	public class MTBCtrlDeviceSutterLambda10_3 : MTBCtrlDeviceSutter
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="root">Holds the reference to a MTBCtrlRoot</param>
		public MTBCtrlDeviceSutterLambda10_3(MTBCtrlRoot root) : base(root)
		{
			m_HasBatchStartEnd = true;
			m_ProtocolType = "10-3";
		}
	}
}
