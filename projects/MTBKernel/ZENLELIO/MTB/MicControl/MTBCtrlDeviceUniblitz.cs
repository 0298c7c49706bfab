using System;
using System.Reflection;
using System.Xml;
using log4net;
using ZENLELIO.MTB.Api;
using System.Threading;
using System.Globalization;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class for MTBCtrlDeviceUniblitz
    /// </summary>
    public class MTBCtrlDeviceUniblitz : MTBCtrlCanPortDevice
    {
        #region private Fields

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int m_TimeBetweenCommands;
        private System.Threading.Timer m_LastCommandTimer;
        private EventWaitHandle m_CommandSynchronizer;
        #endregion
        #region public Methods

        /// <summary>
        /// Constructor for MTBCtrlDeviceUniblitz
        /// </summary>
        /// <param name="root">Parent Root Object</param>
        public MTBCtrlDeviceUniblitz(MTBCtrlRoot root): base(root)
        {
            m_IsCan29 = false;
            m_ApplicationNameDefine = "UB";
            m_ApplicationName = "UB";

            // Default minimum gap between commands in ms. TimeBetweenCommands in the configuration
            // overrides it.
            m_TimeBetweenCommands = 25;
            // Starts signaled so the first Send goes out at once. AutoReset lets each Send consume
            // the signal.
            m_CommandSynchronizer = new EventWaitHandle(true, EventResetMode.AutoReset);
            m_LastCommandTimer = new System.Threading.Timer(LastCommandTimerFunc, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// sends the given byte
        /// </summary>
        public bool Send(byte toSend)
        {
            // The wait is bounded by the gap and its result is ignored. The send proceeds once the
            // previous command's timer fires or the gap elapses, whichever comes first. With a gap
            // of 0 there is no wait.
            m_CommandSynchronizer.WaitOne(m_TimeBetweenCommands);
            bool sendOK = ((BelbeNia.IPort)m_CanPort).SendSyncOutRawLowLevel(toSend, 0);
            // Restarted after every send. Its callback re-signals the synchronizer after the gap.
            m_LastCommandTimer.Change(m_TimeBetweenCommands, Timeout.Infinite);
            return sendOK;
        }

        private void LastCommandTimerFunc(object state)
        {
            m_CommandSynchronizer.Set();
        }

        /// <summary>
        /// Inits the Uniblitz device from the Configuration file
        /// </summary>
        /// <param name="node">Xml-Node with Device data</param>
        /// <param name="toCompare"> The MTBCtrlIdent Object to compare with after init to check if config data fits the identified hardware</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");

            base.InitFromXML(node, toCompare);

            XmlNode timebetweencommandsx = node["TimeBetweenCommands"];
            if (null != timebetweencommandsx) {
                m_TimeBetweenCommands = int.Parse(timebetweencommandsx.InnerXml, CultureInfo.InvariantCulture);
                // A negative gap would make WaitOne wait forever (-1) or throw, so it is clamped
                // to 0, which disables the pause.
                if (m_TimeBetweenCommands < 0) {
                    m_TimeBetweenCommands = 0;
                }
            }
        }

        /// <summary>
        /// Connects to hardware and Adds the Device to the root
        /// </summary>
        public override bool Connect()
        {
            ((BelbeNia.IPort)m_CanPort).FormatFilter = BelbeNia.CZCom_FormatFilter.CZCom_FormatFilter_Raw;
            // The filter is set before the base connects, so the port is opened for raw messages.
            return base.Connect();
        }

        /// <summary>
        /// get the application name of the configuration
        /// </summary>
        public override string GetApplicationName()
        {
            // Always returns this fixed name, overwriting any value set earlier.
            m_ApplicationName = "UBVxMDx";
            return m_ApplicationName;
        }

        /// <summary>
        /// get application version of the configuration
        /// </summary>
        public override string GetApplicationVersion()
        {
            m_ApplicationVersionString = "1.0";

            return m_ApplicationVersionString;

        }

        /// <summary>
        /// Sends a message to the device.
        /// </summary>
        /// <param name="message">Message to be send</param>
        /// <returns>true if successful else false</returns>
        public override bool Send(string message)
        {
            if (string.IsNullOrEmpty(message))
                return false;

            if ((m_Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
                return false;

            // Only the first character is sent, truncated to one byte; for example, 'A' gives
            // 0x41. Any further characters are ignored.
            return Send((byte)message[0]);
        }

        /// <summary>
        /// Sends a message to the device and reads the reply
        /// </summary>
        /// <param name="message">Message to be send</param>
        /// <param name="answer">Error message if sending or reading failed</param>
        /// <returns>true if successful else false</returns>
        public override bool SendRead(string message, out string answer)
        {
            // The answer is always empty, because nothing is read back. The result reflects only
            // the send.
            answer = string.Empty;
            if (string.IsNullOrEmpty(message))
                return false;

            if ((m_Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
                return false;

            return Send((byte)message[0]);
        }
        #endregion
        #region protected Methods

        /// <summary>
        /// disposes the MTBCtrlDeviceUniblitz object
        /// </summary>
        /// <param name="disposing">Unmanaged resources are always released when the method is called. Managed objects are released when the parameter is true and the method has been called directly or indirectly by a user's code. Managed objects are never disposed if the parameter is false.</param>
        protected override void Dispose(bool disposing)
        {
            try {
                if (log.IsDebugEnabled)
                    log.Debug("Dispose");
                if (null != m_LastCommandTimer) {
                    // Null checks and the try keep Dispose from throwing, so base.Dispose always
                    // runs.
                    m_LastCommandTimer.Dispose();
                }
                if (null != m_CommandSynchronizer) {
                    m_CommandSynchronizer.Close();
                }
            } catch {
                // don't throw exceptions within dispose, just ignore the exception
            } finally {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
