using System;
using System.Text;
using System.IO.Ports;
using ZENLELIO.MTB.Api;

using log4net;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Connects to a MS2000 device.
    /// </summary>
    public class MTBCtrlDeviceMS2000 : MTBCtrlDeviceMacBase
    {
        /// <summary>
        /// Creates a new instance of MTBCtrlDeviceMS2000.
        /// This constructor is called to create a new instance of a specific controller.
        /// </summary>
        /// <param name="root">The parent controller root.</param>
        public MTBCtrlDeviceMS2000(MTBCtrlRoot root)
            : base(root)
        {
            // overwrite default values
            m_ApplicationNameDefine = "ASI";
        }

        /// <summary>
        /// Connect to the serial port.
        /// </summary>
        /// <returns></returns>
        public override bool Connect()
        {            
            bool success = base.Connect();
            
            return success;
        }
        #region public overrides ZENLELIO.MTB.Api.MTBCtrlDevice
        /// <summary>
        /// Send user message to stand.
        /// </summary>
        /// <param name="message">User message to send to stand.</param>
        /// <returns></returns>
        public override bool Send(string message)
        {
            // Sending needs Write or Execute access, and either one is enough.
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                return false;
            }

            return HighLevelSendCommand(message);
        }

        /// <summary>
        /// The get application name command for a specific driver.
        /// </summary>
        /// <returns>Application name.</returns>
        public override string GetApplicationName()
        {
            // The name is cached after the first non-empty reply. An empty reply is not cached, so
            // the next call asks again.
            if (m_ApplicationName.Length > 0)
            {
                return m_ApplicationName;
            }
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                return String.Empty;
            }
            string s;
            if (!HighLevelSendReadCommand("N", out s))
            {
                return String.Empty;
            }
            m_ApplicationName = s;
            return m_ApplicationName;
        }

        /// <summary>
        /// The get application version command for MS 2000.
        /// </summary>
        /// <returns>State version as string.</returns>
        public override string GetApplicationVersion()
        {
            // Sample values for the different MS 2000 Software versions
            //
            // for instance MS2000_8.5_9/6/10
            // for instance MS2000_Calibration_Version_6_1st_release_11/21/05

            if (m_ApplicationVersionString.Length > 0)
            {
                return m_ApplicationVersionString;
            }
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                return String.Empty;
            }
            string s;
            if (!HighLevelSendReadCommand("V", out s))
            {
                return String.Empty;
            }
                        
            // Look for the version. 
            StringBuilder stVersion = new StringBuilder();
            Boolean isSeperator = false;
            double d;
            // Collects the first run of digits with at most one dot after the model prefix that ends
            // at the first '_'. A second dot, or a non-digit after something was collected, ends the run.
            for (int i = s.IndexOf('_') + 1; i < s.Length; i++)
            {
                if (s[i] == '.')
                {
                    if (isSeperator && stVersion.Length > 0)
                    {
                        break;
                    }
                    stVersion.Append(s[i]);
                    isSeperator = true;
                }
                else
                {
                    if (System.Char.IsDigit(s[i]))
                    {
                        stVersion.Append(s[i]);
                    }
                    else
                    {
                        if (stVersion.Length > 0)
                        {
                            break;
                        }
                    }
                }
            }

            // The version is cached only if the collected text parses as a number. Otherwise an
            // empty string is returned and the next call asks again.
            if (Double.TryParse(stVersion.ToString(), out d))
            {
                m_ApplicationVersionString = stVersion.ToString();
            }

            // return the result
            return m_ApplicationVersionString;
        }

        /// <summary>
        /// Reading the application date.
        /// </summary>
        /// <returns>Application date as string.</returns>
        public override string GetApplicationDate()
        {
            //sample date
            //10:10:13     May 14 2007

            if (m_ApplicationDateString.Length > 0)
            {
                return m_ApplicationDateString;
            }
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == 0)
            {
                return String.Empty;
            }
            string s;
            if (!HighLevelSendReadCommand("CD", out s))
            {
                return String.Empty;
            }

            // Look for the version. 
            string[] answer = s.Split(':');
            if (answer.Length == 0)
            {
                return String.Empty;
            }

            DateTime dtDate;
            // The text after the time of day is parsed. The result is stored as an invariant
            // short date.
            string datePart = answer[answer.Length - 1].Trim();
            int space = answer.Length > 1 ? datePart.IndexOf(' ') : -1;
            if (DateTime.TryParse(space >= 0 ? datePart.Substring(space) : datePart, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out dtDate))
            {
                m_ApplicationDateString = dtDate.ToString("d", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            }
            return m_ApplicationDateString;
        }

        #endregion

    }
}
