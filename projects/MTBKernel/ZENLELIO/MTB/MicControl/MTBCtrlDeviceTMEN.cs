using System;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlDeviceTMEN : MTBCtrlCanPortDevice
	{
		/// <summary>
		/// Passed to the port as a CZCom_FormatFilter value without further checks.
		/// </summary>
		private const int CanFormatFilter = 4;

		/// <summary>
		/// constructor
		/// <param name="root">MTBCtrlRoot</param>
		/// </summary>
        public MTBCtrlDeviceTMEN(MTBCtrlRoot root) : base(root)
		{
			m_IsCan29 = false;	//Wild supports only CAN2.0 messaging
            m_ApplicationNameDefine = "Wild"; //original name of application
            m_ApplicationName = "Wild"; //actual name of application, 
				//it is set in method GetApplicationName
		}

        public override bool Connect()
		{
            // Set before base.Connect so that the port has these settings when the connection is
            // made. 13 matches the "\r" that Send and SendRead append to every message.
            m_CanPort.TerminationChar = 13;	//Wild uses CR as its termination char
            m_CanPort.FormatFilter = (CZCom_FormatFilter)CanFormatFilter;

            return base.Connect(); //establish the connection
		}

        /// <summary>
        /// read the name of the device
        /// the name may be overwritten in derived classes
        /// </summary>
		public override string GetApplicationName()
		{
            m_ApplicationName = "WildTMEN";
			return m_ApplicationName;
		}

		/// <summary>
		/// read the application version
		/// </summary>
		/// <returns>returns Version or an empty string in case of failure</returns>
        public override string GetApplicationVersion()
        {
            // Only a non-empty version is cached. After a failed read, the empty string is
            // returned and the next call queries the device again.
            if (m_ApplicationVersionString.Length > 0)
                return m_ApplicationVersionString;

            if ((m_Accessibility & MTBAccessibility.ReadWrite) != 0)
            {
                // The results of the first two sends are ignored. Only the reply to the third
                // request is kept as the version.
                Send("200");
                Send("200");
                string val;
                if (SendRead("200", out val))
                {
                    this.m_ApplicationVersionString = val;
                    return m_ApplicationVersionString;
                }
            }
            return string.Empty;
        }

		/// <summary>
		/// execute command and answer is expected,
		/// port must allow Send and Read else answer is empty and operation fails
		/// write message to port, add \r and read the answer
		/// </summary>
		/// <param name="message">command message string</param>
		/// <param name="answer">out answer string</param>
		public override bool SendRead(string message, out string answer)
		{
			// When the port allows neither sync nor async access, this returns false with an empty
			// answer and never touches the port.
			if((m_Accessibility & MTBAccessibility.ReadWrite) == 0)
			{
				answer = string.Empty;
				return false;
			}
            return m_CanPort.SendReadString(message + "\r", out answer,
                m_CanProcID, 0); 
		}

		/// <summary>
		/// send a message over correct port and
		/// add termination sequence '\r'
		/// </summary>
		/// <param name="message">message string</param>
		public override bool Send(string message)
		{
			if((m_Accessibility & MTBAccessibility.ReadWrite) == 0)
				return false;
            return m_CanPort.Send(message + "\r", m_CanProcID); 
		}		
	}
}
