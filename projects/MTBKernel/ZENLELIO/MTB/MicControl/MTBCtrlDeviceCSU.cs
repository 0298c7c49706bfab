using System;
using System.Threading;
using System.Globalization;
using log4net;
using Microsoft.Win32;

using ZENLELIO.MTB.Api;
using System.Runtime.CompilerServices;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary> 
    /// MTB control device CSU. 
    /// </summary> 
    public class MTBCtrlDeviceCSU : MTBCtrlCanPortDevice
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MTBCtrlDeviceCSU"/> class.
        /// </summary>
        /// <param name="root">The MTB Root.</param>
        public MTBCtrlDeviceCSU(MTBCtrlRoot root)
            : base(root)
        {
            m_IsCan29 = false;
            m_ApplicationNameDefine = "CSU";
        }

        /// <summary>
        /// Function to send the string and read the answer in a synchronized way.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool SendReadCSU(string send, out string answer)
        {
            answer = "";
            string strAnswer;
            int ret;


            // The carriage return terminates the command, matching the termination character 13
            // set in Connect, and the reply is awaited for up to 10000 ms.
            if (!m_CanPort.SendReadString(send + "\r", out strAnswer, m_CanProcID, 10000)) return false;
            /* Der Antwortstring hinten abschneiden. Er endet mit 0x0D,0x0A,'>'
             */
            char lastChar = strAnswer[strAnswer.Length - 2];
            // The reply ends in 0x0D, 0x0A, '>', so the status letter sits just before these three
            // characters and is dropped along with them; a reply shorter than three characters
            // makes the indexing here throw.
            strAnswer = strAnswer.Remove(strAnswer.Length - 3);
            /* Der letzte Buchstabe muss 'A' sein.
             * Bei Fehlern 'N'.
             */
            if ('N' == lastChar)
            {
                string errStr = String.Format(MTBResource.Instance.GetResString("errCommand"), send);
#pragma warning disable 0618
                ret = (int)(MTBMessageID.LastError + 11); // CSU_PortError
#pragma warning restore 0618
                OnMTBError((MTBExceptionCode)ret, errStr);
                return false;
            }
            answer = strAnswer;
            return true;
        }

        /// <summary>
        /// Function to send the string without waiting for an answer.
        /// </summary>
        public bool SendCSU(string send)
        {
            // Returns whether the work item was queued, not whether the device accepted the
            // command; a device error is still reported through OnMTBError from the pool thread.
            return ThreadPool.QueueUserWorkItem(SendCSUAsync, send);
        }

        /// <summary>
        /// Helper method to send the string without waiting for an answer.
        /// </summary>
        private void SendCSUAsync(Object send)
        {
            string tmp;
            // The answer is discarded; the method is synchronized, so a queued send waits its turn
            // behind any other send in progress on this instance.
            SendReadCSU((string)send, out tmp);
        }

        /// <summary>
        /// Connects MTB with device.
        /// </summary>
        public override bool Connect()
        {
            /* Prepare the CAN port for the communication with the CSU */
            m_CanPort.TerminationChar = 13;
            // Both settings must be in place before the base connect so the port frames replies as
            // carriage-return-terminated strings from the start.
            m_CanPort.FormatFilter = BelbeNia.CZCom_FormatFilter.CZCom_FormatFilter_String;

            return base.Connect();
        }

        /// <summary>
        /// Ask device to get device application name and software version.
        /// </summary>
        public override string GetApplicationName()
        {
            string answer;

            // A zero mask or one without the CAN bit means the device cannot be reached over CAN,
            // so nothing is sent.
            if ((int)m_Accessibility == 0 || ((int)m_Accessibility & (int)MTBCtrlAccessibility.ReadWrite) == 0)
            {
                return String.Empty;
            }

            if (!SendReadCSU("SYSTEM ?", out answer))
                m_ApplicationName = String.Empty;
            else
            {
                // If the reply lacks "CSU=1", the previously stored name is kept unchanged.
                if (answer.Contains("CSU=1"))
                    m_ApplicationName = "CSU";
            }

            return m_ApplicationName;
        }

        /// <summary>
        /// Ask device to get device version.
        /// </summary>
        public override string GetApplicationVersion()
        {
            // A version read once is cached and returned without asking the device again.
            if (m_ApplicationVersionString.Length > 0)
                return m_ApplicationVersionString;

            if ((int)m_Accessibility == 0 || ((int)m_Accessibility & (int)MTBCtrlAccessibility.ReadWrite) == 0)
            {
                return String.Empty;
            }

            string answer;

            if (!SendReadCSU("VER ?", out answer))
                return String.Empty;

            try
            {
                // The reply is kept only if it parses as an invariant-culture number, such as
                // "1.23"; otherwise the cache stays empty and the next call asks again.
                double.Parse(answer, CultureInfo.InvariantCulture.NumberFormat);
                m_ApplicationVersionString = answer;
            }
            catch
            {
                m_ApplicationVersionString = String.Empty;
            }

            return m_ApplicationVersionString;
        }

        /// <summary>
        /// Ask device to get device version date.
        /// </summary>
        public override string GetApplicationDate()
        {
            string answer = String.Empty;

            if ((int)m_Accessibility == 0 || ((int)m_Accessibility & (int)MTBCtrlAccessibility.ReadWrite) == 0)
            {
                return String.Empty;
            }

            // Unlike the version, the cached date is returned only after the accessibility check
            // passes.
            if (m_ApplicationDateString.Length > 0)
                return m_ApplicationDateString;

            if (!SendReadCSU("BUILDTIME ?", out answer))
                return String.Empty;

            try
            {
                DateTime appdate = DateTime.Parse(answer);
                // The escaped slashes keep '/' literal regardless of culture, so 5 March 2014
                // becomes "03/05/14".
                m_ApplicationDateString = appdate.ToString(@"MM\/dd\/yy");
            }
            catch
            {
                m_ApplicationDateString = String.Empty;
            }

            return m_ApplicationDateString;
        }

        /// <summary>
        /// Send command to device without waiting for an answer
        /// </summary>  
        /// <returns>
        ///   <c>true</c> if command was sent successfully else <c>false</c>
        /// </returns>
        /// <param name="message">Command to send</param>
        public override bool Send(string message)
        {
            if ((int)m_Accessibility == 0 || ((int)m_Accessibility & (int)MTBCtrlAccessibility.ReadWrite) == 0)
            {
                return false;
            }
            return SendCSU(message);
        }

        /// <summary>
        /// Send command to device and wait for answer (sync function)
        /// </summary>
        public override bool SendRead(string message, out string answer)
        {
            if ((int)m_Accessibility == 0 || ((int)m_Accessibility & (int)MTBCtrlAccessibility.ReadWrite) == 0)
            {
                answer = string.Empty;
                return false;
            }
            return SendReadCSU(message, out answer);
        }
    }
}
