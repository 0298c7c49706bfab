/*
 * Drives a cooling machine over a CAN port with text commands, and paces those commands with a
 * shared lock, a manual-reset event and a periodic timer. SendCmd and SendReadCmd add a carriage
 * return and pass the string to the port. The public Send, SendRead and GetApplicationVersion put
 * null and access checks in front of them. ReadStatus parses the answer to "status" into an
 * integer and caches it; DoMonitoring copies that value into the status bytes and hands it to a
 * monitoring delegate. Status returns the cached value while monitoring and a fresh read
 * otherwise, and Dispose stops the timer before closing the event.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Globalization;
using log4net;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Julabo ME cooling machine.
    /// </summary>
    public class MTBCtrlDeviceME : MTBCtrlCanPortDevice
    {
        #region Log
        /// <summary>
        /// Logger instance for this class.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// Pacing interval in milliseconds. It is the timer period set in the constructor and the
        /// longest time a send waits for the event; InitFromXML may replace it, clamped to at least
        /// 0.
        /// </summary>
        private int m_TimeBetweenCommands = 250;
        private Timer m_LastCommandTimer = null;
        /// <summary>
        /// Manual-reset event that the timer sets and every send resets, so a send soon after
        /// another waits for the next tick or until m_TimeBetweenCommands elapses.
        /// </summary>
        private EventWaitHandle m_CommandSynchronizer = null;
        /// <summary>
        /// Static, so commands from all instances of this class go out one at a time.
        /// </summary>
        private static object m_Locker = new object();

        /// <summary>
        /// Last status parsed by ReadStatus; failed reads leave it unchanged.
        /// </summary>
        private int m_Status;

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public MTBCtrlDeviceME(MTBCtrlRoot root) : base(root)
        {
            m_IsCan29 = false;
            m_StatusBytes.IsCan11 = false;
            // ApplicationName must be equal to the name in channel section XML-file
            m_ApplicationNameDefine = "JulaboME";
            m_ApplicationName = "JulaboME";
            m_TimeBetweenCommands = 250;
            // Created signaled so the first command is not held back.
            m_CommandSynchronizer = new EventWaitHandle(true, EventResetMode.ManualReset);
            // Fires every m_TimeBetweenCommands milliseconds, first after one interval, to re-open
            // the event.
            m_LastCommandTimer = new Timer(LastCommandTimerFunc, null, m_TimeBetweenCommands, m_TimeBetweenCommands);
        }

        #region serial communication
        /// <summary>
        /// Send a read command to Julabo hardware.
        /// Inner use only.
        /// </summary>
        /// <param name="toSend"></param>
        /// <param name="answer"></param>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public bool SendReadCmd(string toSend, out string answer)
        {
            bool result;
            lock (m_Locker)
            {
                // Waits for the timer to signal, but no longer than m_TimeBetweenCommands, so a
                // missed tick delays a command by at most one interval.
                m_CommandSynchronizer.WaitOne(m_TimeBetweenCommands);
                result = m_CanPort.SendReadString(toSend + '\r', out answer, m_CanProcID, 1000);
                // Resetting after the send makes the next command wait for the following timer
                // tick.
                m_CommandSynchronizer.Reset();
            }
            // On failure the answer is returned untrimmed, as the port left it.
            if (!result)
            {
                return false;
            }
            // Strips the line ending and padding so callers can split and parse the answer
            // directly.
            answer = answer.Trim(new char[] { ' ', '\r', '\n' });    // remove spaces
            return result;
        }

        /// <summary>
        /// Send a command to Julabo hardware.
        /// Inner use only.
        /// </summary>
        /// <param name="toSend"></param>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public bool SendCmd(string toSend)
        {
            bool result;
            lock (m_Locker)
            {
                m_CommandSynchronizer.WaitOne(m_TimeBetweenCommands);
                result = m_CanPort.Send(toSend + '\r', m_CanProcID);
                m_CommandSynchronizer.Reset();
            }
            return result;
        }

        /// <summary>
        /// Timer callback; the null check covers ticks that arrive after Dispose has closed and
        /// cleared the event.
        /// </summary>
        private void LastCommandTimerFunc(object state)
        {
            if (null != m_CommandSynchronizer)
            {
                m_CommandSynchronizer.Set();
            }
        }

        #endregion serial communication

        #region proxy interface

        /// <summary>
        /// read whole status of cooling machine.
        /// </summary>
        /// <returns></returns>
        private int ReadStatus()
        {
            string result;
            if (!SendReadCmd("status", out result))
            {
                // int.MinValue is the failure sentinel that DoMonitoring checks for.
                return int.MinValue;
            }
            int status = 0;
            try
            {
                // Status of all relay output using a 16 character string with the leading bit first. . The character "0" shows, that output is swiched off and "1" shows, that the  output is switched on .
                // example: 00000000 00000000 shows that all relay outputs are switched off. 
                //          00000001 00000000 shows that OUT1 is switched on, OUT2 switched off.
                string[] substrings = result.Split(' ');
                if (substrings.Length > 0)
                {
                    // Only the first space-separated token is used, parsed as a decimal integer,
                    // so for "00000001 00000000" the status becomes 1. An empty answer splits into
                    // one empty token, and its parse failure is caught below.
                    status = Int32.Parse(substrings[0], CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                // A parse error, such as a non-numeric or too-large token, is reported with the
                // same sentinel as a send failure.
                return int.MinValue;
            }

            m_Status = status;
            return status;
        }

        internal int Status
        {
            // While monitoring, DoMonitoring keeps m_Status current, so the cached value spares an
            // extra command on the port.
            get { return IsMonitoring ? m_Status : ReadStatus(); }
        }

        /// <summary>
        /// InitFromXML, overriden to handle specific XML data.
        /// </summary>
        /// <param name="node"></param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML");
            }
            base.InitFromXML(node, toCompare);

            XmlNode NodeTimeBetweenCommands = node["TimeBetweenCommands"];
            if (NodeTimeBetweenCommands != null)
            {
                // A non-numeric value makes Int32.Parse throw out of this method; if the element
                // is absent, the constructor default of 250 stays.
                m_TimeBetweenCommands = Int32.Parse(NodeTimeBetweenCommands.InnerXml, CultureInfo.InvariantCulture);
                if (m_TimeBetweenCommands < 0)
                {
                    m_TimeBetweenCommands = 0;
                }
            }
        }

        /// <summary>
        /// InitDeviceFromHardware, overriden.
        /// </summary>
        /// <returns></returns>
        protected override bool InitDeviceFromHardware()
        {
            if (!base.InitDeviceFromHardware())
            {
                return false;
            }
            return true;
        }

        public override bool Connect()
        {
            // Commands end with a carriage return but answers end with this character; both port
            // settings must be in place before base.Connect runs.
            m_CanPort.TerminationChar = 0x0a;                 // Julabo termination character is \n
            // Exchanges data as strings, matching SendReadString and the trimming in SendReadCmd.
            m_CanPort.FormatFilter = CZCom_FormatFilter.CZCom_FormatFilter_String;
            return base.Connect();
        }

        /// <summary>
        /// Name of the application.
        /// </summary>
        /// <returns>Returns the name of the application.</returns>
        public override string GetApplicationName()
        {
            m_ApplicationName = "JulaboME";
            return m_ApplicationName;
        }

        /// <summary>
        /// Version of the application.
        /// </summary>
        /// <returns>Returns the version.</returns>
        public override string GetApplicationVersion()
        {
            // Once a version has been parsed it is cached, so later calls send no command.
            if (m_ApplicationVersionString.Length > 0)
            {
                return m_ApplicationVersionString;
            }

            // Without hardware or local control, no command is sent and an empty string is
            // returned.
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                return string.Empty;
            }

            string answer;
            if (!SendReadCmd("version", out answer))
            {
                return string.Empty;
            }
            int startPos = answer.IndexOf("VERSION");
            if (startPos < 0)
            {
                // An answer without the marker returns the cache, which is still empty at this
                // point, so the next call tries again.
                return m_ApplicationVersionString;
            }
            string ss = answer.Substring(startPos);
            string[] substrings = ss.Split(' ');
            double result;
            // Takes the token right after the marker and formats it with two decimals; for
            // example, "VERSION 2.1" becomes "2.10".
            if (substrings.Length > 1 && double.TryParse(substrings[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
            {
                m_ApplicationVersionString = result.ToString("F2", CultureInfo.InvariantCulture);
            }
            return m_ApplicationVersionString;
        }

        /// <summary>
        /// Send command without answer.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public override bool Send(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return false;
            }
            // Same access rule as GetApplicationVersion: without hardware or local control,
            // nothing is sent.
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                return false;
            }

            if (!SendCmd(message))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Send command, answer expected.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="answer"></param>
        /// <returns></returns>
        public override bool SendRead(string message, out string answer)
        {
            // Set first so that answer is empty on every early return.
            answer = string.Empty;
            if (string.IsNullOrEmpty(message))
            {
                return false;
            }
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                return false;
            }

            if (!SendReadCmd(message, out answer))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Synchronized on the instance like the send methods, so a monitoring pass never overlaps
        /// another synchronized call on this object.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void DoMonitoring()
        {
            int status = ReadStatus();
            if (status == int.MinValue)
            {
                // A failed read skips the pass and leaves the status bytes and m_Status as they
                // were.
                return;
            }
            // Stores the four bytes of the status, in the machine's byte order, at offset 0 of the
            // status bytes.
            m_StatusBytes.SetBytes(0, BitConverter.GetBytes(status));
            // Check monitoring
            bool report, track;
            int intMonitoringType;
            MTBStatusMonitoringDelegate monitoringDelegate;
            // Asks the status bytes whether entry 0, 0 is set up for monitoring; if so, the
            // delegate receives the full status with the report and track flags.
            if (m_StatusBytes.IsToMonitor(0, 0, out report, out track, out monitoringDelegate, out intMonitoringType))
            {
                monitoringDelegate(0, status, report, track);
            }
        }
        #endregion proxy interface

        #region dispose
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Dispose");
                }
                // Stopping the timer first, and then closing and clearing the event, lets a later
                // callback see null and skip Set.
                if (m_LastCommandTimer != null)
                {
                    m_LastCommandTimer.Dispose();
                }
                if (m_CommandSynchronizer != null)
                {
                    m_CommandSynchronizer.Close();
                    m_CommandSynchronizer = null;
                }
            }
            catch
            {
            }
            finally
            {
                // Runs even if disposing the timer or event throws, because those exceptions are
                // swallowed above.
                base.Dispose(disposing);
            }
        }
        #endregion dispose
    }
}
