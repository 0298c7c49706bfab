/*
 * Sends raw command bytes through a CanPort set to the raw format filter, pausing after each byte.
 * The pause length can come from configuration through InitFromXML and is shared with subclasses
 * through m_TimeBetweenCommands. Send turns a space-separated hex string into single bytes, while
 * SendRead only forwards to it and returns no answer.
 */
using System;
using BelbeNia;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Xml;
using log4net;
using ZENLELIO.MTB.Api;
using System.Globalization;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlDeviceSutterRaw : MTBCtrlCanPortDevice
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Pause in milliseconds after each byte. It is 100 by default, and configuration can only
        /// replace it with zero or more.
        /// </summary>
        protected int m_TimeBetweenCommands;

        public MTBCtrlDeviceSutterRaw(MTBCtrlRoot root)
            : base(root)
        {
            m_IsCan29 = false;
            m_ApplicationNameDefine = "Lambda";

            m_TimeBetweenCommands = 100;
        }


        #region Init

        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML");
            }
            // Base settings are read first, and their errors are not wrapped here; only the
            // parsing of this element is.
            base.InitFromXML(node, toCompare);

            try
            {
                // Command timeout
                XmlNode xmlNode = node["TimeBetweenCommands"];
                if (xmlNode != null)
                {
                    int timeBetweenCommands = Int32.Parse(xmlNode.InnerXml, CultureInfo.InvariantCulture);
                    // A negative value is ignored and the previous pause kept; e.g. "-5" leaves
                    // 100, and "0" turns the pause off. Non-numeric text throws and is rethrown as
                    // a config-file error naming the device.
                    if (timeBetweenCommands >= 0)
                    {
                        m_TimeBetweenCommands = timeBetweenCommands;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, new Object[] { "Device \"" + Name + "\"" });
            }
        }

        protected override bool InitDeviceFromHardware()
        {
            // The name goes back to its base value before base initialisation, dropping anything
            // appended to it earlier.
            m_ApplicationName = m_ApplicationNameDefine;

            return base.InitDeviceFromHardware();
        }

        #endregion Init

        #region Connection

        public override bool Connect()
        {
            // Set before the base connect so the filter is in effect when the port opens.
            m_CanPort.FormatFilter = CZCom_FormatFilter.CZCom_FormatFilter_Raw;

            bool ResultValue = base.Connect();

            if (ResultValue == true)
            {
                // Read port settings
                ((IPort)m_CanPort).UpdateUsedProperties();
                int Wert = m_CanPort.DataBits;
                Wert = m_CanPort.StopBits;
                Wert = m_CanPort.Parity;
                bool Flag = m_CanPort.bXonXoff;
                Flag = m_CanPort.bHandshake;
            }
            return ResultValue;
        }

        public override string GetApplicationVersion()
        {
            // A fixed version string; nothing is queried from the device.
            m_ApplicationVersionString = "1.0";
            return m_ApplicationVersionString;
        }

        #endregion Connection

        #region Send

        /// <summary>
        ///     Send message
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>True, if successfully</returns>
        public override bool Send(string message)
        {
            if (String.IsNullOrEmpty(message))
            {
                return false;
            }

            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == 0)
            {
                return false;
            }

            // Example: "0A ff" sends 0x0A, pauses, then sends 0xFF. A token that is not hex,
            // including the empty token left by a double space, returns false, but the bytes
            // before it have already gone out.
            string[] byteStrings = message.Split(' ');
            foreach (string byteString in byteStrings)
            {
                byte value;
                if (byte.TryParse(byteString, NumberStyles.AllowHexSpecifier, NumberFormatInfo.InvariantInfo, out value))
                {
                    m_CanPort.SendSyncOutRaw((object)value);
                    if (m_TimeBetweenCommands > 0)
                    {
                        Thread.Sleep(m_TimeBetweenCommands);
                    }
                }
                else
                {
                    return false;
                }
            }
            // True means every token parsed; the result of each SendSyncOutRaw is not checked.
            return true;
        }

		public override bool SendRead(string message, out string answer)
		{
			// answer is always empty; the return value is the one from Send.
			answer = String.Empty;
            return Send(message);
        }

        #endregion Send

        protected override void Dispose(bool disposing)
        {
            // Logging errors are swallowed so that base disposal always runs.
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Dispose");
                }
            }
            catch 
            {
            } 
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
