/*
 * Turns the inherited port into a request/response link with an MDS controller. Connect starts a
 * reader thread: OnReceived queues raw byte chunks, and HandleReceivedData assembles
 * zero-terminated messages from them and passes each to OnAsyncResponse. Senders claim the single
 * pending-command slot m_AsyncCommandState under m_CommandSynchronizer, so one command is in
 * flight at a time; OnAsyncResponse stores the next message as its answer and pulses the waiters.
 * Messages not consumed as answers are checked for version and serial-number reports, and the rest
 * are left to derived classes. GetMDSPorts picks candidate COM ports from the registry for
 * automatic connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.Threading;
using log4net;
using Microsoft.Win32;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Base class of all MDS-Devices
	/// it opens a RS232 port and handle the response of the commands
	/// </summary>
	public class MTBCtrlDeviceMDSBase : MTBCtrlCanPortDevice
	{
		/// <summary>
		/// state of the outgoing command waiting for its response
		/// </summary>
		private class AsyncCommandState
		{
			/// <summary>
			/// Text of the command as passed by the caller, without the "\n\r" that InternalSend
			/// appends when writing.
			/// </summary>
			public string m_Command;
			/// <summary>
			/// Filled by OnAsyncResponse; it stays empty when the wait times out or the command is
			/// displaced, which InternalSendRead reports as failure.
			/// </summary>
			public string m_Response;
			public bool m_IsReady;
            /// <summary>
            /// When true, OnAsyncResponse stops after storing the answer and returns true, so the
            /// answer is not checked for version or serial-number reports.
            /// </summary>
            public bool m_NoEvents;

			public AsyncCommandState()
			{
				Reset();
			}

            /// <summary>
            /// Used by GetDeviceAccess for each new command; the response starts empty, so a wait
            /// that ends without an answer yields an empty string.
            /// </summary>
            public AsyncCommandState(string command, bool bSendReadUsed)
            {
                m_Command = command;
                m_Response = String.Empty;
				m_IsReady = true;
                m_NoEvents = bSendReadUsed;
            }

            public void Reset()
            {
                m_Command = String.Empty;
				m_Response = String.Empty;
				m_IsReady = true;
                m_NoEvents = false;
            }
		}

		#region Fields

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Byte chunks from the port's Received event waiting for the reader thread; the queue
        /// object is also the lock and monitor that pair OnReceived with HandleReceivedData.
        /// </summary>
        private Queue m_ReceivedDataQueue = new Queue();
        private Thread m_ReceivedDataThread;
        /// <summary>
        /// The command currently awaiting its answer, or null when the device is free; it is read
        /// and replaced only while holding m_CommandSynchronizer, whose monitor also carries the
        /// wake-ups between senders and the reader.
        /// </summary>
        private AsyncCommandState m_AsyncCommandState = null;
		private object m_CommandSynchronizer = null;

		/// <summary>
		/// Set by CheckForApplicationVersion once a version report has been parsed; CheckConnection
		/// polls it to decide whether the device answered.
		/// </summary>
		protected bool m_IsInitialized = false;
		/// <summary>
		/// Set only when the report that initialized the device also contained the Q prompt text;
		/// GetSerialNumber queries the device only when this is true.
		/// </summary>
		protected bool m_SupportsSerialNumber = false;

        #endregion

        public MTBCtrlDeviceMDSBase(MTBCtrlRoot root)
            : base(root)
        {
            m_CommandSynchronizer = new object();
            // Subscribed in the constructor, so data is queued as soon as the port delivers it;
            // the queue is drained only after Connect has started the reader thread.
            m_CanPort.Received += new _IPortEvents_ReceivedEventHandler(OnReceived);
        }

        #region AsyncCommand handling
        /// <summary>
        /// Runs on the port's event; null chunks are dropped here, and Pulse wakes the reader if it
        /// is blocked in Monitor.Wait.
        /// </summary>
        private void OnReceived(object data)
        {
            if (data != null)
            {
                lock (m_ReceivedDataQueue)
                {
                    m_ReceivedDataQueue.Enqueue(data);
                    Monitor.Pulse(m_ReceivedDataQueue);
                }
            }
        }

        /// <summary>
        /// Body of the reader thread started by Connect. The parser state is declared outside the
        /// loop, so a message split across several chunks is assembled as a whole; the text is
        /// reset only when a message is delivered.
        /// </summary>
        private void HandleReceivedData()
        {
            string actualstring = "";
            string lastChars = "";
            bool actualIsEvent = false;
            bool actualIsLine = false;

            while (true)
            {
                object m_ReceivedData = null;

                lock (m_ReceivedDataQueue)
                {
                    if (m_ReceivedDataQueue.Count == 0)
                    {
                        // no data in the queue, wait until new data comes in
                        // Wait releases the lock and restarts when pulsed 
                        Monitor.Wait(m_ReceivedDataQueue);
                    }
                    m_ReceivedData = m_ReceivedDataQueue.Dequeue();
                }

                if (m_ReceivedData == null)
                {
                    // we got the flag to end the thread : return => thread ends (for all restart of the queue there will be a new thread)
                    return;
                }
                try
                {
                    // A chunk that is not a byte array throws here; the catch below logs it and
                    // drops the rest of that chunk while the parser state is kept.
                    byte[] onereceivedData = (byte[])m_ReceivedData;
                    for (int jj = 0; jj < onereceivedData.Length; jj++)
                    {
                        // Both flags are cleared for every byte; only a zero byte can set them.
                        actualIsLine = false;
                        actualIsEvent = false;
                        byte onebyte = onereceivedData[jj];
                        // A zero byte is the message terminator (Connect sets it as the port's
                        // termination character). Its meaning depends on the terminator characters
                        // just before it: a trailing '?' ends a message; a trailing "\n\r" ends a
                        // whole message only when the text starts with 'l', otherwise it ends one
                        // line of a multi-line reply; anything else discards the collected
                        // terminators.
                        if (onebyte == 0)
                        {
                            if (lastChars.EndsWith("?"))
                            {
                                actualIsEvent = true;
                            }
                            else
                            {
                                if (lastChars.EndsWith("\n\r"))
                                {
                                    if (actualstring.StartsWith("l"))
                                    {
                                        actualIsEvent = true;
                                    }
                                    else
                                    {
                                        actualIsLine = true;
                                    }
                                }
                                else
                                {
                                    lastChars = "";
                                }
                            }
                        }
                        else
                        {
                            // Each byte becomes one char by its numeric value. '\n', '\r' and '?'
                            // are kept out of the text and only collected as terminators; any
                            // other character clears them, so only terminators directly before the
                            // zero byte count.
                            char actualchar = System.Convert.ToChar(onebyte);
                            if ((actualchar != '\n') &&
                                 (actualchar != '\r') &&
                                 (actualchar != '?'))
                            {
                                actualstring += actualchar.ToString();
                                lastChars = "";
                            }
                            else
                            { // and there are two characters at the end  
                                lastChars += actualchar.ToString();
                            }
                        }
                        // Separates lines of a multi-line reply; the text is not delivered yet.
                        // Example: abc, newline, carriage return, zero byte, then def, '?', zero
                        // byte yields the single message "abc\ndef".
                        if (actualIsLine && !actualstring.EndsWith("\n") && actualstring.Length > 0)
                        {
                            actualstring += "\n";
                        }
                        if (actualIsEvent)
                        {
                            // Runs synchronously on the reader thread, so no further bytes are
                            // parsed until the handler returns.
                            OnAsyncResponse(actualstring);
                            actualstring = "";
                        }
                    } // foreach(onebyte)
                }
                catch (Exception e)
                {
                    if (log.IsErrorEnabled)
                        log.Error("Exception while processing data reveived from MDS:  " + e.Message, e);
                }
            }
        }

        /// <summary>
        /// handle the received data
        /// </summary>
        /// <param name="dataStr"></param>
        /// <returns>true if the result is evaluated (this prevents other MDSControler to try interpretation of this response) </returns>
        protected virtual bool OnAsyncResponse(string dataStr)
        {
            if (log.IsDebugEnabled)
                log.Debug("OnAsyncResponse, received from MDS: " + dataStr);
            // Any message arriving while a command is pending is taken as that command's answer,
            // whatever its content. Clearing the slot and pulsing all waiters wakes both
            // WaitCommandResponse and senders queued in GetDeviceAccess.
            lock (m_CommandSynchronizer)
            {
                if (m_AsyncCommandState != null)
                {
                    m_AsyncCommandState.m_Response = dataStr;
					m_AsyncCommandState.m_IsReady = true;
                    bool asSendReadCommand = m_AsyncCommandState.m_NoEvents;
                    m_AsyncCommandState = null;
                    Monitor.PulseAll(m_CommandSynchronizer);
                    // wenn das Kommando von SendReadNoEvents gesendet wurde,
                    // darf es nicht als Event ausgewertet werden
                    if (asSendReadCommand)
                    {
                        return true;
                    }
                }
            }

            // Answers to commands sent without the no-events flag also reach this point and are
            // checked like unsolicited messages; an empty message is consumed without further
            // checks.
            if (dataStr.Length == 0)
            {
                return true;
            }

            // A serial-number report is checked before a version report; either one is consumed
            // and not passed on to derived classes.
            if (CheckForSerialNumber(dataStr))
            {
                return true;
            }
            else if (CheckForApplicationVersion(dataStr))
            {
                return true;
            }

            // otherwise this string will be handled in the derived classes
            return false;
        }

        /// <summary>
        /// This method sets the outgoing command
        /// </summary>
        /// <param name="command"></param>
        private AsyncCommandState GetDeviceAccess(string command, bool bSendReadUsed, int Timeout)
        {
            // Loops until the slot is free: a pulse from OnAsyncResponse, WaitCommandResponse or
            // ResetCommandState leads back to the null check, where another waiter may have
            // claimed the slot first. If no pulse comes within Timeout milliseconds, the pending
            // command is replaced; its waiter then sees a different state, stops waiting and gets
            // an empty answer. The method never returns null.
            while (true)
            {
                lock (m_CommandSynchronizer)
                {
                    if (m_AsyncCommandState == null)
                    {
                        m_AsyncCommandState = new AsyncCommandState(command, bSendReadUsed);
                        return m_AsyncCommandState;
                    }

                    // if there is already an outgoing command, wait until this command is done, timeout after some secconds
                    if (!Monitor.Wait(m_CommandSynchronizer, Timeout))
                    {
                        // sending the old message was timed out, force the sending of the new message
                        m_AsyncCommandState = new AsyncCommandState(command, bSendReadUsed);
                        return m_AsyncCommandState;
                    }
                }
            }
        }

        /// <summary>
        /// Returns once the slot no longer holds this command, because OnAsyncResponse answered it
        /// or a newer sender displaced it. Every pulse restarts the wait with the full Timeout, so
        /// the total wait can be longer when other threads pulse meanwhile.
        /// </summary>
        private void WaitCommandResponse(AsyncCommandState commandState, int Timeout)
        {
            while (true)
            {
                lock (m_CommandSynchronizer)
                {
                    if (commandState != m_AsyncCommandState)
                    {
                        // state no longer waiting?
                        break;
                    }
                    // On timeout the slot is freed and queued senders in GetDeviceAccess are woken
                    // instead of waiting out their own timeout.
                    if (!Monitor.Wait(m_CommandSynchronizer, Timeout))
                    {
                        // timed out:
                        m_AsyncCommandState = null;
                        Monitor.PulseAll(m_CommandSynchronizer);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the slot only if it still holds this command, so a newer command claimed in the
        /// meantime stays pending.
        /// </summary>
        private void ResetCommandState(AsyncCommandState commandState)
        {
            lock (m_CommandSynchronizer)
            {
                if (commandState == m_AsyncCommandState)
                {
                    m_AsyncCommandState = null;
                    Monitor.PulseAll(m_CommandSynchronizer);
                }
            }
        }
        #endregion

        #region Internal Send / SendRead
        /// <summary>
        /// Sends and blocks until the answer arrives or the wait ends; a Timeout of 0 means 2000
        /// ms. Returns true only for a non-empty answer; a timed-out or displaced command leaves
        /// its response empty, so the result is false with answer set to an empty string.
        /// </summary>
        public bool InternalSendRead(string message, out string answer, bool bNoEvents, int Timeout)
        {
            AsyncCommandState commandState = this.InternalSend(message, bNoEvents);
            if (commandState == null)
            {
                answer = String.Empty;
                return false;
            }
            this.WaitCommandResponse(commandState, Timeout == 0 ? 2000 : Timeout);
            answer = commandState.m_Response;
            return !String.IsNullOrEmpty(answer);
        }

        /// <summary>
        /// Claims the command slot before writing, waiting up to 2000 ms for a previous command,
        /// and appends "\n\r" as the line terminator. If writing fails the slot is released so
        /// later senders are not blocked. On success the slot stays claimed until an answer
        /// arrives, so a caller that does not wait still delays the next sender.
        /// </summary>
        private AsyncCommandState InternalSend(string message, bool bNoEvents)
        {
            if (message == null)
            {
                return null;
            }
            if (log.IsDebugEnabled)
                log.Debug("InternalSend, send to MDS:" + message);
            AsyncCommandState commandState = this.GetDeviceAccess(message, bNoEvents, /* 2000 ms */ 2000);
            if (commandState == null)
            {
                return null;
            }
            if (!m_CanPort.Send(message + "\n\r", m_CanProcID))
            {
                this.ResetCommandState(commandState);
                return null;
            }
            return commandState;
        }

        /// <summary>
        /// Removes every zero, '\n', '\r' and '?' character wherever it occurs, so lines of a
        /// multi-line answer are joined without separators. Example: "Q123\n" becomes "Q123". Null
        /// or empty input gives an empty string.
        /// </summary>
        public string CleanResponse(string response)
        {
            string returnstring = "";
            if (!String.IsNullOrEmpty(response))
            {
                char[] responsechars = response.ToCharArray();
                for (int i = 0; i < responsechars.Length; i++)
                {
                    if ((responsechars[i] != 0) &&
                         (responsechars[i] != '\n') &&
                         (responsechars[i] != '\r') &&
                         (responsechars[i] != '?'))
                    {
                        returnstring += responsechars[i].ToString();
                    }
                }
            }
            return returnstring;
        }

        #endregion

		#region Check responses

		/// <summary>
		/// Recognises a version report by the text "MDS". Once initialized, any message containing
		/// it is consumed without reparsing, so the first successful parse sticks.
		/// </summary>
		protected bool CheckForApplicationVersion(string response)
		{
			int indexMDS = response.IndexOf("MDS");
			if (indexMDS < 0)
			{
				return false;
			}
			if (m_IsInitialized)
			{
				return true;
			}
			// Parsing starts at "MDS"; the first space-separated token is taken as the application
			// name.
			string partMDS = response.Substring(indexMDS);

			string applicationName = null;
			string applicationVersionString = null;
			float applicationVersion = 0;
			string applicationDateString = null;
			DateTime putative;

			string[] parts = partMDS.Split(new char[] { ' ' });
			if (parts.Length >= 1) applicationName = parts[0];

			if (parts.Length > 1)
			{
				// The first token starting with 'V' is the version: the 'V' is removed, and a
				// trailing 'b' is ignored for the number but kept in the stored string. If the
				// number does not parse, the string is reset so a later 'V' token can be tried.
				// After a version is found, the first token matching dd/MM/yy is the date and ends
				// the scan. Example: "MDS V2.31b" gives name "MDS", version string "2.31b" and
				// version 2.31.
				for (int ii = 1; ii < parts.Length; ii++)
				{
					if (applicationVersionString == null && parts[ii].StartsWith("V"))
					{
						applicationVersionString = parts[ii].Substring(1);
						if (!float.TryParse(applicationVersionString.TrimEnd(new char[] { 'b' }), System.Globalization.NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out applicationVersion))
						{
							applicationVersion = 0;
							applicationVersionString = null;
						}
					}

					if (applicationVersionString != null && DateTime.TryParseExact(parts[ii], "dd/MM/yy", CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault | DateTimeStyles.AssumeLocal, out putative))
					{
						applicationDateString = parts[ii];
						break;
					}
				}
			}

			// Name and version are both required; the date may stay null.
			if (applicationName != null && applicationVersionString != null)
			{
				m_ApplicationName = applicationName;
				m_ApplicationVersion = applicationVersion;
				m_ApplicationVersionString = applicationVersionString;
				m_ApplicationDateString = applicationDateString;
				m_IsInitialized = true;
			}

			// At least version V2.31 3 Oct 2010 responds correctly to the Q command.
			if (m_IsInitialized && (partMDS.IndexOf("Q -->") > 0))
			{
				// Only a report that has just initialized the device can set this flag, because an
				// already initialized device returned earlier.
				m_SupportsSerialNumber = true;
			}

			return m_IsInitialized;
		}

		/// <summary>
		/// Treats any message starting with 'Q' as a serial-number report and consumes it. The
		/// first value is kept; later reports are consumed but do not overwrite it. Example:
		/// "Q12345" stores "12345".
		/// </summary>
		protected bool CheckForSerialNumber(string response)
		{
			if(response.StartsWith("Q"))
			{
				if (String.IsNullOrEmpty(m_SerialNumber))
				{
					m_SerialNumber = response.Substring(1);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Waits for the reader thread to parse a version report, which sets m_IsInitialized; this
		/// thread only sends an empty line and sleeps. Up to two attempts of 2000 ms each are made.
		/// If the first send fails no retry is made, and the result is false unless a report
		/// already arrived.
		/// </summary>
		protected bool CheckConnection()
		{
			// wenn schon Verbindung therstellt ist zurueckkehren, 
			// es ist kein versuch mehr fehlerfrei irgendewelche vorhanden MDS anzusprechen
			if (this.m_IsInitialized)
			{
				return true;
			}

			// reset the device (in some case more than 500Ms are needed) :
			if (this.m_CanPort.Send("\n\r", m_CanProcID) == true)
			{
				Thread.Sleep(2000);
				if (this.m_IsInitialized == false)
				{
					if (this.m_CanPort.Send("\n\r", m_CanProcID) == false)
					{
						return false;
					}
					Thread.Sleep(2000);
				}
			}

			if (!this.m_IsInitialized)
			{
				return false;
			}

			return m_IsInitialized;
		}
        #endregion

        #region Connect
        /// <summary>
        /// Candidate port found during automatic detection; m_isOK is cleared when another registry
        /// entry maps to the same COM number.
        /// </summary>
        protected class __MDSPortInfo
        {
            public enum DriverType { Unknown, Usbser, Thesycon }

            public __MDSPortInfo()
            {
                m_PortNo = 0;
                m_Type = DriverType.Unknown;
                m_isOK = true;
            }

            public int m_PortNo;
            public DriverType m_Type;
            public bool m_isOK;
        }

        /// <summary>
        /// Returns candidate MDS COM port numbers, or null if none. SERIALCOMM values give the COM
        /// number and driver type of each serial device; entries of unknown driver type are dropped
        /// and repeated numbers are marked as conflicts. Then only ports that the USB enumeration
        /// lists as active port-class instances under the given device key are kept, with
        /// conflict-free ports placed first.
        /// </summary>
        public static int[] GetMDSPorts()
        {
            // alle moeglichen MDS-Ports aus der "HARDWARE\DEVICEMAP\SERIALCOMM" heraussuchen
			List<__MDSPortInfo> mdsportinfos = new List<__MDSPortInfo>();
			RegistryKey deviceMap = null;
			try
			{
				deviceMap = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
				// Value names are device paths, used only to tell the driver type; the value data
				// holds the port name such as "COM7".
				string[] valueNames = deviceMap != null ? deviceMap.GetValueNames() : new string[0];

				for (int ii = 0; ii < valueNames.Length; ii++)
				{
					__MDSPortInfo.DriverType driverTyp = __MDSPortInfo.DriverType.Unknown;
					string dmName = valueNames[ii].ToLowerInvariant();
					if (dmName.Contains(@"thcdca"))
					{
						driverTyp = __MDSPortInfo.DriverType.Thesycon;
					}
					else if (dmName.Contains(@"usbser"))
					{
						driverTyp = __MDSPortInfo.DriverType.Usbser;
					}
					if (deviceMap.GetValueKind(valueNames[ii]) == RegistryValueKind.String)
					{
						string mapping = (string)deviceMap.GetValue(valueNames[ii]);
						// Case-insensitive prefix match; "COM12" gives 12, and names whose rest is
						// not a number are skipped.
						if (mapping.StartsWith("COM", true, CultureInfo.InvariantCulture))
						{
							string sno = mapping.Substring(3);
							int no = 0;
							if (Int32.TryParse(sno, NumberStyles.Number, CultureInfo.InvariantCulture, out no))
							{
								__MDSPortInfo portInfo = new __MDSPortInfo();
								portInfo.m_PortNo = no;
								portInfo.m_Type = driverTyp;
								mdsportinfos.Add(portInfo);
							}
						}
					}
				}
			}
			finally
			{
				if (deviceMap != null)
				{
					deviceMap.Close();
				}
			}

            //Ports auf Eindeutigkeit pruefen
            SortedList<int, __MDSPortInfo> mdsportinfosorted = new SortedList<int, __MDSPortInfo>();
            // Keyed by port number, so the later result keeps ascending port order. A repeated
            // number marks the entry already stored as a conflict, whatever the driver type of the
            // repeat; the repeat itself is not stored.
            for (int j = 0; j < mdsportinfos.Count; j++)
            {
                if (mdsportinfosorted.ContainsKey(mdsportinfos[j].m_PortNo))
                {
                    mdsportinfosorted[mdsportinfos[j].m_PortNo].m_isOK = false;
                    if (log.IsErrorEnabled)
                        log.Error("MTBCtrlDeviceMDSBase, automatic detection of USB serial port for MDS Controller: conflict detected at port COM" + mdsportinfos[j].m_PortNo.ToString());
                }
				else if (mdsportinfos[j].m_Type != __MDSPortInfo.DriverType.Unknown)
				{
					mdsportinfosorted.Add(mdsportinfos[j].m_PortNo, mdsportinfos[j]);
					if (log.IsDebugEnabled)
						log.Debug("MTBCtrlDeviceMDSBase, automatic detection of USB serial port for MDS Controller: port COM" + mdsportinfos[j].m_PortNo.ToString() +
							", driver type " + mdsportinfos[j].m_Type.ToString() +
							" found in HKLM\\HARDWARE\\DEVICEMAP\\SERIALCOMM");
				}
            }

            if (mdsportinfosorted.Count == 0)
            {
                if (log.IsDebugEnabled)
                    log.Debug("MTBCtrlDeviceMDSBase, automatic detection of USB serial port for MDS Controller: no appropriate port found in HKLM\\HARDWARE\\DEVICEMAP\\SERIALCOMM");
                return null;
            }

            //Nehme nur USB-Ports, die auch als solche in der USB-Aufzählung stehen
            /*
                1. das Register ["HKLM\SYSTEM\CurrentControlSet\Enum\USB\VID_04D8&PID_000A"] durchsuchen nach allen "???????????????"
                2. diese werden durchsucht, ob es in ["HKLM\SYSTEM\CurrentControlSet\Enum\USB\VID_04D8&PID_000A\???????????????"
                    der Eintrag "Control" vorhanden ist (nur dann ist es aktiv)
                3. "Class" soll "Ports" sein und "ClassGUID" soll "{4D36E978-E325-11CE-BFC1-08002BE10318}" sein
                4. unter ["HKLM\SYSTEM\CurrentControlSet\Enum\USB\VID_04D8&PID_000A\???????????????\Device Parameters" muss ein "PortName" z.B."COM7" sein
            */
            List<__MDSPortInfo> usbserialports = new List<__MDSPortInfo>();
            RegistryKey subKeyVIDPID = null;
            try
            {
                subKeyVIDPID = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_04D8&PID_000A");
                string[] subkeynames = subKeyVIDPID != null ? subKeyVIDPID.GetSubKeyNames() : new string[0];
                RegistryKey subSubKey = null;
                try
                {
                    // The previous instance key is closed at the start of each pass and the last
                    // one in the finally block, because the continue statements skip the end of
                    // the loop body.
                    for (int i = 0; i < subkeynames.Length; i++)
                    {
                        if (subSubKey != null)
                        {
                            subSubKey.Close();
                            subSubKey = null;
                        }
                        subSubKey = subKeyVIDPID.OpenSubKey(subkeynames[i]);
                        RegistryKey rcdtmp = null;
                        rcdtmp = subSubKey.OpenSubKey("Control");
                        if (rcdtmp == null)
                        {
                            if (log.IsWarnEnabled)
                                log.Warn(@"MTBCtrlDeviceMDSBase, automatic detection of USB serial port for MDS Controller: subkey entry " +
                                            subkeynames[i] + @" of VID_04D8&PID_000A is not active, subkey Control is missing");
                            continue;
                        }
                        else
                        {
                            rcdtmp.Close();
                        }
                        if ((subSubKey.GetValue("Class") == null) ||
                            (subSubKey.GetValueKind("Class") != RegistryValueKind.String) ||
                            ((string)subSubKey.GetValue("Class") != "Ports"))
                        {
                            if (log.IsErrorEnabled)
                                log.Error(@"MTBCtrlDeviceMDSBase, automatic detection of USB serial port for MDS Controller: missing Class value in USB Enum at subkey " +
                                            subkeynames[i] + @" of VID_04D8&PID_000A");
                            continue;
                        }
                        if ((subSubKey.GetValue("ClassGUID") == null) ||
                            (subSubKey.GetValueKind("ClassGUID") != RegistryValueKind.String) ||
                            ((string)subSubKey.GetValue("ClassGUID")).ToUpperInvariant() != "{4D36E978-E325-11CE-BFC1-08002BE10318}")
                        {
                            if (log.IsErrorEnabled)
                                log.Error(@"MTBCtrlDeviceMDSBase, automatic detection of USB serial port for MDS Controller: missing or wrong ClassGUID value in USB Enum at subkey " +
                                            subkeynames[i] + @" of VID_04D8&PID_000A");
                            continue;
                        }

                        string sPortName = string.Empty;
                        RegistryKey deviceparam = null;
                        try
                        {
                            deviceparam = subSubKey.OpenSubKey("Device Parameters");
                            if ((deviceparam.GetValue("PortName") != null) && (deviceparam.GetValueKind("PortName") == RegistryValueKind.String))
                            {
                                sPortName = (string)deviceparam.GetValue("PortName");
                            }
                        }
                        finally
                        {
                            if (deviceparam != null)
                            {
                                deviceparam.Close();
                            }
                        }

						// If Device Parameters has no usable PortName, a PortName value directly
						// on the instance key is used.
						if (String.IsNullOrEmpty(sPortName) && (subSubKey.GetValue("PortName") != null) && (subSubKey.GetValueKind("PortName") == RegistryValueKind.String))
						{
							sPortName = (string)subSubKey.GetValue("PortName");
						}

						if (String.IsNullOrEmpty(sPortName))
						{
							if (log.IsErrorEnabled)
								log.Error(@"MTBCtrlDeviceMDSBase, automatic detection of USB serial port for MDS Controller: missing PortName value in USB Enum at subkey " +
											subkeynames[i] + @" of VID_04D8&PID_000A");
							continue;
						}
                        
						if (!sPortName.StartsWith("COM", true, CultureInfo.InvariantCulture))
						{
							continue;
						}
						string sNo = sPortName.Substring(3);
						int no = 0;
						if (!Int32.TryParse(sNo, NumberStyles.Number, CultureInfo.InvariantCulture, out no))
						{
							continue;
						}

                        // Only ports also found in SERIALCOMM with a known driver are used; the
                        // shared info object carries their conflict flag into the result.
                        if (mdsportinfosorted.ContainsKey(no))
                        {
                            usbserialports.Add(mdsportinfosorted[no]);
                        }
                        else
                        {
                            if (log.IsErrorEnabled)
                                log.Error(@"MTBCtrlDeviceMDSBase, automatic detection of USB serial port for MDS Controller: MDS port found in USB Enum at COM" +
                                            no.ToString() + " but not in DEVICEMAP");
                        }
                    }
                }
                finally
                {
                    if (subSubKey != null)
                    {
                        subSubKey.Close();
                        subSubKey = null;
                    }
                }
            }
            finally
            {
                if (subKeyVIDPID != null)
                {
                    subKeyVIDPID.Close();
                }
            }

			if (usbserialports.Count == 0)
			{
				return null;
			}
			// Sized for all matches; the first loop copies ports without conflict, the second
			// appends conflicted ones, so automatic connection tries them last. Example: matches
			// COM3 (conflict) and COM5 give [5, 3].
			int[] result = new int[usbserialports.Count];
			int jj = 0;
			for (int ii = 0; ii < usbserialports.Count; ii++)
			{
				if (usbserialports[ii].m_isOK)
				{
					result[jj] = usbserialports[ii].m_PortNo;
					jj++;
				}
			}
			for (int ii = 0; ii < usbserialports.Count; ii++)
			{
				if (!usbserialports[ii].m_isOK)
				{
					result[jj] = usbserialports[ii].m_PortNo;
					jj++;
				}
			}
			return result;
		}

        /// <summary>
        /// open the RS232 port and configure it
        /// </summary>
        /// <returns></returns>
        public override bool Connect()
        {
            // The zero termination character and raw format set up the byte stream that
            // HandleReceivedData parses; they are set before base.Connect opens the port.
            m_CanPort.TerminationChar = 0;
            m_CanPort.FormatFilter = CZCom_FormatFilter.CZCom_FormatFilter_Raw;

            // start the Thread handling the receives
            m_ReceivedDataThread = new Thread(new ThreadStart(HandleReceivedData));
            m_ReceivedDataThread.Start();

            // asynchronous interface:
            m_CanPort.ReceiveMode = (CZCom_ReceiveMode)512;
            if (!base.Connect())
            {
                return false;
            }
            m_CanPort.ReceiveMode = (CZCom_ReceiveMode)512;
            return true;
        }

        /// <summary>
        /// With a configured port of 0 on real hardware, ports from GetMDSPorts are tried in order
        /// and the first one that opens and passes CheckConnection is used; if all fail,
        /// ConnectedPortNo holds the last port tried. Otherwise the configured port is opened by
        /// the base class and must also pass CheckConnection.
        /// </summary>
        protected override bool ConnectToPort(int ConfiguredPortNo, out int ConnectedPortNo)
        {
            if (!this.Simulated && (ConfiguredPortNo == 0))
            {
                ConnectedPortNo = 0;

                int[] ports = GetMDSPorts();
                if (ports == null)
                {
                    if (log.IsErrorEnabled)
                        log.Error("No USB serial port detected for MDS Controller");
                    return false;
                }
                for (int i = 0; i < ports.Length; i++)
                {
                    ConnectedPortNo = ports[i];
                    if (m_CanPort.ConnectSync(m_CanProcID, PortType, ConnectedPortNo, PortBaud))
                    {
                        if (CheckConnection())
                            return true;
                    }
                }
                return false;
            }
            else
            {
                return (base.ConnectToPort(ConfiguredPortNo, out ConnectedPortNo) && CheckConnection());
            }
        }

		/// <summary>
		/// Queries the device only when the version report showed support and no number is known
		/// yet. The query uses the no-events flag, so the answer bypasses the checks in
		/// OnAsyncResponse and is parsed here after CleanResponse strips the terminators. If the
		/// query fails, the stored value is returned unchanged.
		/// </summary>
		public override string GetSerialNumber()
		{
			string response;
			if (m_SupportsSerialNumber && String.IsNullOrEmpty(m_SerialNumber))
			{
				if (this.InternalSendRead("q", out response, true, /* 2000 ms */ 2000))
				{
					CheckForSerialNumber(this.CleanResponse(response));
				}
			}
			return m_SerialNumber;
		}

		#endregion

		#region Implement MTBCtrlDevice

		/// <summary>
		/// Passing Timeout 0 selects the 2000 ms default; the answer also goes through the version
		/// and serial-number checks in OnAsyncResponse.
		/// </summary>
		public override bool SendRead(string message, out string answer)
		{
			// If we don't have send/read-access, return immediately
			if (((int)m_Accessibility & 6) == 0)
			{
				answer = String.Empty;
				return false;
			}
			return this.InternalSendRead(message, out answer, false, 0);
		}

		/// <summary>
		/// Same as SendRead, but the answer is only returned to the caller and not checked further;
		/// a Timeout of 0 means 2000 ms.
		/// </summary>
		public bool SendReadNoEvents(string message, out string answer, int Timeout)
		{
			// If we don't have send/read-access, return immediately
			if (((int)m_Accessibility & 6) == 0)
			{
				answer = String.Empty;
				return false;
			}
            return this.InternalSendRead(message, out answer, true, Timeout);
		}

        /// <summary>
        /// Uses the default 2000 ms wait.
        /// </summary>
        public bool SendReadNoEvents(string message, out string answer)
        {
            // If we don't have send/read-access, return immediately
            if (((int)m_Accessibility & 6) == 0)
            {
                answer = String.Empty;
                return false;
            }
            return this.InternalSendRead(message, out answer, true, 0);
        }

		/// <summary>
		/// Returns true once the text is written, without waiting for an answer; the command keeps
		/// the slot until an answer arrives or a later sender's 2000 ms wait in GetDeviceAccess
		/// runs out.
		/// </summary>
		public override bool Send(string message)
		{
			// If we don't have send/read-access, return immediately
			if (((int)m_Accessibility & 6) == 0)
			{
				return false;
			}
			return this.InternalSend(message, false) != null;
		}
		#endregion
	}
}
