/*
 * Drives the light source over a CAN port with carriage-return-terminated text commands and serves
 * as the shared channel for the lamp, shutter and changer components. Every command passes through
 * the synchronized SendReadCmd, which paces traffic with an auto-reset event and a one-shot timer
 * that re-signals it m_TimeBetweenCommands milliseconds after each command. The status value read
 * with "uu" is cached in m_StatusByte and decoded by the bit properties the components query.
 * DoMonitoring re-reads that value and passes bits 1, 2 and 15 to the registered monitoring
 * delegates.
 */
namespace ZENLELIO.MTB.MicControl
{
    using System;
    using System.Xml;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Globalization;

    using BelbeNia;
    using ZENLELIO.MTB.Api;

    /// <summary>
    /// The XCite Exacte device
    /// </summary>
    public class MTBCtrlDeviceXCiteExacte : MTBCtrlCanPortDevice
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Pause in milliseconds between commands; defaults to 5 and may be replaced by the
        /// TimeBetweenCommands XML element, with negative values clamped to 0.
        /// </summary>
        private int m_TimeBetweenCommands;
        /// <summary>
        /// One-shot timer restarted after every command; its callback signals
        /// m_CommandSynchronizer.
        /// </summary>
        private System.Threading.Timer m_LastCommandTimer;
        /// <summary>
        /// Created signaled, so the first command does not wait; Dispose nulls it, after which
        /// SendReadCmd fails at once.
        /// </summary>
        private System.Threading.EventWaitHandle m_CommandSynchronizer;
		/// <summary>
		/// Last successfully parsed status value; StatusByte returns it instead of querying while
		/// monitoring is active.
		/// </summary>
		private int m_StatusByte;

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="root">the root object</param>
        public MTBCtrlDeviceXCiteExacte(MTBCtrlRoot root)
            :
            base(root)
        {
            m_IsCan29 = false;
            m_StatusBytes.IsCan11 = false;
            m_ApplicationNameDefine = "XCite";
            m_ApplicationName = "XCite";
            
            m_TimeBetweenCommands = 5;
            m_CommandSynchronizer = new EventWaitHandle(true, EventResetMode.AutoReset);
            m_LastCommandTimer = new Timer(new TimerCallback(LastCommandTimerFunc), null, Timeout.Infinite, Timeout.Infinite);
        }

        #endregion

        #region private methods

        /// <summary>
        /// sends read command using SendReadString and checks the device answer for error responds
        /// </summary>
        /// <param name="toSend">string to send</param>
        /// <param name="answer">the answer</param>
        /// <returns>true if successful</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool SendReadCmd(string toSend, out string answer)
        {
            // The wait ends when the timer signals or the timeout runs out, so a command is
            // delayed by at most m_TimeBetweenCommands; the auto-reset consumes the signal, and
            // the wait result is ignored.
            if (m_CommandSynchronizer != null)
                m_CommandSynchronizer.WaitOne(m_TimeBetweenCommands);
            else
            {
                answer = String.Empty;

                return false;
            }

            // The appended "\r" matches the termination character 13 set in Connect; the device
            // has 1000 ms to answer.
            bool retVal = m_CanPort.SendReadString(toSend + "\r", out answer, m_CanProcID, 1000);
            // The pacing timer restarts even when the exchange failed.
            m_LastCommandTimer.Change(m_TimeBetweenCommands, Timeout.Infinite);

            if (!retVal)
                return false;

            // Spaces and carriage returns are trimmed, so a reply " e\r" becomes "e", the
            // single-letter error answer, which is reported through OnMTBError and returned as
            // failure.
            answer = answer.Trim(new char[] { ' ', '\r' });

            if (answer.Length == 1 &&
                answer[0] == 'e')
            {
                string errMsg = String.Format(MTBResource.Instance.GetResString("errCommand"), toSend);
                base.OnMTBError(MTBExceptionCode.ERR_COMMAND_FAILED, errMsg);
                return false;
            }

            return retVal;
        }

        /// <summary>
        /// Timer callback that releases the next waiting command.
        /// </summary>
        private void LastCommandTimerFunc(object state)
        {
            if (m_CommandSynchronizer != null)
                m_CommandSynchronizer.Set();
        }

        /// <summary>
        /// Returns int.MinValue on a failed exchange or a non-numeric answer, leaving m_StatusByte
        /// unchanged; callers test for that value. An answer of "16" parses to 16, which sets only
        /// bit 4.
        /// </summary>
        private int ReadStatusBytes()
        {
            string result;
            if (!SendReadCmd("uu", out result))
                return int.MinValue;

            int statusByte;
            try
            {
                statusByte = int.Parse(result, CultureInfo.InvariantCulture);
            }
            catch
            {
                return int.MinValue;
            }

            m_StatusByte = statusByte;
            return statusByte;
        }

        #endregion

        #region internal methods

        internal int StatusByte
        {
            get
            {
                // While monitoring, DoMonitoring keeps the cache current, so no extra command is
                // sent; otherwise the value is read live.
                if (IsMonitoring)
                    return m_StatusByte;

                return ReadStatusBytes();
            }
        }

        internal bool IsLampReady
        {
            get
            {
                // Bit 4 set means ready; with 16, (16 >> 4) & 1 is 1. A failed read yields
                // int.MinValue, whose bit 4 after the arithmetic shift is 0, so the lamp reads as
                // not ready.
                return (((this.StatusByte >> 4) & 1) != 0);
            }
        }

        internal bool IsIrisMoving
        {
            get
            {
                // A cleared bit 15 means moving.
                return (((this.StatusByte >> 15) & 1) == 0);
            }
        }

        internal bool IsFrontPanelLocked
        {
            get
            {
                return (((this.StatusByte >> 5) & 1) == 1);
            }
        }

        /// <summary>
        /// Skips the command when the front panel is already in the requested state, and waits 20
        /// ms after sending.
        /// </summary>
        internal bool LockUnlockFrontPanelCmd(bool doLock)
        {
            if (doLock == IsFrontPanelLocked)
                return true;

            if (!Send(doLock ? "ll" : "nn"))
                return false;

            System.Threading.Thread.Sleep(20);
            return true;
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Initializes the device from xml data and reads the optional
        /// time between commands
		/// </summary>
		/// <param name="node">the settings node to initialize from</param>
        /// <param name="toCompare">empty identity object just to cache identity</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");

            base.InitFromXML(node, toCompare);

			// Optional element; Int32.Parse throws on content that is not an integer.
			XmlNode item = node["TimeBetweenCommands"];
            if (item != null)
            {
                m_TimeBetweenCommands = Int32.Parse(item.InnerXml, CultureInfo.InvariantCulture);
                if (m_TimeBetweenCommands < 0)
                    m_TimeBetweenCommands = 0;
            }
        }

        /// <summary>
        /// Implements MTBCtrlDevice.InitDeviceFromHardware
        /// </summary>
        /// <returns>true if initializing was successful</returns>
        protected override bool InitDeviceFromHardware()
        {
            if (!base.InitDeviceFromHardware())
                return false;

            bool retVal = false;
            // Up to five attempts; success needs a reply that is empty after trimming.
            for (short i = 0; i < 5; i++)
            {
                string result;
                if (SendReadCmd("tt", out result) &&
                    result == String.Empty)
                {
                    retVal = true;
                    break;
                }
            }

            if (!retVal)
                return false;

            // The cast still calls the overridden Send, so the accessibility check applies; both
            // follow-up commands must succeed.
            if (!((MTBCtrlDevice)this).Send("jj"))
                return false;

            if (!((MTBCtrlDevice)this).Send("cc"))
                return false;

            return true;
        }
        #endregion

        #region MTBCtrlDevice interface implementation

        /// <summary>
        /// changes the communication protocol and connects use synchronous communication
        /// </summary>
        /// <remarks>must not be over-ridden</remarks>
        /// <returns>true if successful</returns>
        public override bool Connect()
        {
            // Must be set before base.Connect so the port splits replies on carriage return (13)
            // and delivers them as strings.
            m_CanPort.TerminationChar = (sbyte)13;
            m_CanPort.FormatFilter = CZCom_FormatFilter.CZCom_FormatFilter_String;

            return base.Connect();
        }

		/// <summary>
		/// Implements MTBDevice.GetApplicationName
		/// </summary>
		/// <returns>the application name</returns>
        public override string GetApplicationName()
        {
            // Replaces the name set in the constructor with a fixed display name.
            m_ApplicationName = "XCite Exacte";
            return m_ApplicationName;
        }


        /// <summary>
        /// Implements MTBDevice.GetApplicationVersion
        /// </summary>
        /// <returns>the app version</returns>
        public override string GetApplicationVersion()
        {
            // Cached after the first successful read; the device is queried only when the cache is
            // empty and hardware or local control is available.
            if (m_ApplicationVersionString.Length > 0)
                return m_ApplicationVersionString;

            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
                return String.Empty;

            string result;
            if (!SendReadCmd("vv", out result))
                return String.Empty;

            double version;
            // The reply is divided by ten, so "15" becomes "1.5"; if parsing fails the cache stays
            // empty and the next call asks again.
            if (Double.TryParse(result, out version))
            {
                version /= 10.0;
                m_ApplicationVersionString = version.ToString("F1", CultureInfo.InvariantCulture);
            }

            return m_ApplicationVersionString;
        }


        /// <summary>
        /// Implements the MTBDevice.GetSerialNumber()
        /// </summary>
        /// <returns>the device's serial number</returns>
        public override string GetSerialNumber()
        {
            // Cached after the first successful read; an unreachable device yields an empty string
            // without caching.
            if (m_SerialNumber.Length > 0)
                return m_SerialNumber;

            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
                return String.Empty;

            string temp;
            if (!SendReadCmd("GSN", out temp))
                return String.Empty;

            m_SerialNumber = temp;
            return m_SerialNumber;
        }


		/// <summary>
		/// MTBCtrlDevice.Send
		/// </summary>
		/// <param name="message">message to be sent</param>
		/// <returns>true if successful</returns>
        public override bool Send(string message)
        {
            // The reply is discarded; only the success of the exchange is returned.
            if (String.IsNullOrEmpty(message))
                return false;

            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
                return false;

            string answer;
            return SendReadCmd(message, out answer);
        }


		/// <summary>
		/// MTBCtrlDevice.SendRead
		/// </summary>
		/// <param name="message">message to be sent</param>
		/// <param name="answer">answer</param>
		/// <returns>true if successful</returns>
        public override bool SendRead(string message, out string answer)
        {
            // The answer is empty on every early return.
            answer = string.Empty;
            if (String.IsNullOrEmpty(message))
                return false;

            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
                return false;

            return SendReadCmd(message, out answer);
        }


		/// <summary>
		/// dispatches StatusByte changes to the corresponding components
		/// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void DoMonitoring()
        {
            // A failed read skips the whole cycle, so no delegate sees a change.
            int bytes = ReadStatusBytes();
            if (bytes == int.MinValue)
                return;

            // BitConverter emits the low byte first on little-endian platforms, so byte 0 holds
            // bits 0–7 and byte 1 holds bits 8–15.
            m_StatusBytes.SetBytes(0, BitConverter.GetBytes(bytes));

            bool isSet, wasSet;
            int index;
            MTBStatusMonitoringDelegate mon;

            // Only bits 1, 2 and 15 reach delegates; bits 3 to 5 are skipped explicitly and the
            // others have no case.
            for (short i = 0; i < (short)16; i++)
            {
                switch (i)
                {
                    case 3:    // skip because bit reserved for huge XCite 120
                        continue;
                    case 4:    // skip because bit reserved for huge XCite 120
                        continue;
                    case 5:    // skip because bit reserved for huge XCite 120
                        continue;
                    case 1:
					case 2:
                        if (m_StatusBytes.IsToMonitor(0, i, out isSet, out wasSet, out mon, out index))
                            mon(i, (bytes >> i) & 1, isSet, wasSet);

                        break;
                    case 15:
                        // Bit 15 is looked up as bit 7 of byte 1, matching the byte layout written
                        // above.
                        if (m_StatusBytes.IsToMonitor(1, (short)(i - 8), out isSet, out wasSet, out mon, out index))	    // IRIs, we don't have CAN11 for XCite
                            mon(i, (bytes >> i) & 1, isSet, wasSet);
                        break;
                }
            }
        }
        #endregion

        #region IDisposable implementation
        /// <summary>
        /// Implements MTBDevice.Dispose
        /// </summary>
        /// <remarks>Will be called by the shell after an instance shall be removed</remarks>
        /// <param name="disposing">see MTBObject.Dispose</param>
        protected override void Dispose(bool disposing)
        {
            // The two shutdown commands are sent before the synchronizer is closed, because
            // SendReadCmd fails once it is null; exceptions are swallowed so base.Dispose always
            // runs.
            try
            {
                if (log.IsDebugEnabled)
                    log.Debug("Dispose");

                ((MTBCtrlDevice)this).Send("yy");
                ((MTBCtrlDevice)this).Send("xx");

                if (m_LastCommandTimer != null)
                    m_LastCommandTimer.Dispose();

                if (m_CommandSynchronizer != null)
                {
                    // Nulling the handle makes any later SendReadCmd and timer callback skip it.
                    m_CommandSynchronizer.Close();
                    m_CommandSynchronizer = null;
                }
            }
            catch
            { }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
