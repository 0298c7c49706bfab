using System;
using System.Linq;
using System.Text;
using ZENLELIO.MTB.Api;
using System.Threading;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// CAN device for the changers. It wraps two-byte HID commands, reads all status bytes in one
    /// request and dispatches them to monitored components.
    /// </summary>
    public class MTBCtrlAuroxSD62Device : MTBCtrlCanPortDevice
    {
        protected bool m_HasButtonsOnOff;
        private MTBOnOff m_ButtonsOnOff;
        private ManualResetEvent m_MessageSynchronizer;
        private byte[] m_AnswerArray;
        protected byte m_StatusLength;
        /// <summary>
        /// Only RESULT messages are kept. The byte array replaces the previous answer and releases
        /// a waiter.
        /// </summary>
        private void OnCanMessageReceived(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            if (msgType != CZCom_MessageType.CZCom_MessageType_HID)
                return;
            //Save the byte array answerArray
            m_AnswerArray = (byte[])message;
            m_MessageSynchronizer.Set();

        }

        /// <summary>ctor</summary>
        /// <param name="root">The parent root</param>
        public MTBCtrlAuroxSD62Device(MTBCtrlRoot root)
            : base(root)
        {
            m_ApplicationNameDefine = "AuroxSD62";
            m_HasButtonsOnOff = false;
            m_StatusLength = 10;
        }

        /// <summary>
        /// Status request 0x1F. Each byte shifts down one place, dropping the echoed command byte
        /// at index 0. The length is unchanged and the last byte keeps its value.
        /// </summary>
        private byte[] ReadStatusBytes()
        {
            byte[] inBytes;
            if (!SendReadAurox(0x1f, 0, out inBytes))
                return null;
            for (int i = 1; i < inBytes.Length; i++)
                inBytes[i - 1] = inBytes[i];
            return inBytes;
        }

        #region Aurox functions (ammount of protocol knowledge to be sent to rest of Compound SW)

        /// <summary>Send a HID</summary>
        /// <param name="data1">First data byte</param>
        /// <param name="data2">Second data byte</param>
        /// <returns>true if succeeded</returns>
        internal bool SendAurox(byte data1, byte data2)
        {
            // The reply is discarded, but success still needs a reply that echoes data1.
            byte[] answer;

            return SendReadAurox(data1, data2, out answer);
        }

        /// <summary>Send a HID and receive an answer</summary>
        /// <returns>true if succeeded</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        internal bool SendReadAurox(byte data1, byte data2, out byte[] answer)
        {
            // Synchronized on the instance, so only one request per device is in flight at a time.
            answer = null;

            //send request
            object arr;
            if (!m_CanPort.SendReadHID(new byte[] { data1, data2 }, out arr, 1000))
                return false;
            answer = (byte[])arr;
            if (answer == null)
                return false;
            if (answer.Length == 0)
                return false;
            // The reply must echo the command byte. On a mismatch false is returned, but answer
            // still holds that reply.
            if (answer[0] != data1)
                return false;

            return true;
        }

        /// <summary>Read the buttons state from device</summary>
        /// <returns>On controlled component: buttons state. Otherwise mtbOn</returns>
        virtual internal MTBOnOff ReadButtonsOnOff()
        {
            // Without button control, buttons always report on. A failed read reports off.
            if (!m_HasButtonsOnOff)
                return MTBOnOff.On;
            byte[] answer;
            if (!SendReadAurox(0x18, 0, out answer))
                return MTBOnOff.Off;
            // Reply byte 1 equal to 0x01 means on. Any other value is off.
            if (answer[1] == 0x01)
                return MTBOnOff.On;
            else
                return MTBOnOff.Off;
        }

        /// <summary>Switches the buttons On and Off</summary>
        /// <param name="onOff">ON or Off</param>
        /// <returns>true if succeeded</returns>
        virtual internal bool SetButtonsOnOff(MTBOnOff onOff)
        {
            if (!m_HasButtonsOnOff)
                return true;
            // The cache changes only after a successful send, so an unchanged state sends nothing
            // and a failed send is tried again next time.
            if (onOff == m_ButtonsOnOff)
                return true;

            // Command 0x27 with 0x01 for on and 0x02 for off.
            if (!SendAurox(0x27, (onOff == MTBOnOff.On) ? (byte)0x01 : (byte)0x02))
                return false;
            m_ButtonsOnOff = onOff;
            return true;
        }

        #endregion

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Connect to the device</summary>
        /// <returns>true if succeeded</returns>
        public override bool Connect()
        {
            if (log.IsDebugEnabled)
                log.Debug("Connect " + Name);

            // The HID format filter must be set before base.Connect runs.
            m_CanPort.FormatFilter = CZCom_FormatFilter.CZCom_FormatFilter_HID;

            // The base result is ignored, so Connect always reports true.
            base.Connect();

            return true;
        }

        /// <summary>Read special properties from xml</summary>
        /// <param name="node">node to read from</param>
        /// <param name="toCompare">the parent to compare channels with</param>
        public override void InitFromXML(System.Xml.XmlNode node, MTBCtrlIdent toCompare)
        {
            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");

            base.InitFromXML(node, toCompare);
        }

		/// <summary>Initializes the component from the connected hardware. Must be overridden by controlled components</summary>
		/// <returns>true if succeeded</returns>
		public override bool InitFromHardware()
		{
			if (!base.InitFromHardware())
				return false;

            // Seeds the button cache from hardware, so SetButtonsOnOff skips commands that would
            // change nothing.
            m_ButtonsOnOff = ReadButtonsOnOff();

            return true;
        }

        /// <summary>
        /// Send a read hardware command to the device and wait for an answer
        /// </summary>
        /// <param name="message">The command to send</param>
        /// <param name="answer">The answer from the device</param>
        /// <returns>true, if it could be sent</returns>
        public override bool SendRead(string message, out string answer)
        {
            answer = string.Empty;

            // Raw commands are refused unless accessibility has a bit of 0x06 set.
            if (((((int)m_Accessibility) & 0x06) == 0))
                return false;
                
            byte[] ba;
            try
            {
                if (string.IsNullOrEmpty(message))
                    return false;
                // The message holds up to two hex bytes separated by spaces, e.g. "4F 01" ->
                // {0x4F, 0x01}. A single token leaves the second byte 0. A third token or a bad
                // token throws and returns false.
                string[] command = message.Trim().Split(new char[] { ' ', });
                byte[] data = new byte[2];
                for (int i = 0; i < command.Length; i++)
                    data[i] = Convert.ToByte(command[i], 16);
                if (!SendReadAurox(data[0], data[1], out ba))
                    return false;
            }
            catch
            {
                return false;
            }
            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // The reply is formatted as uppercase hex pairs, each followed by a space, e.g.
                // {0x4F, 0x01} -> "4F 01 ".
                for (int i = 0; i < ba.Length; i++)
                {
                    sb.Append(ba[i].ToString("X2"));
                    sb.Append(" ");
                }
                answer = sb.ToString();
            }
            catch
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Send a hardware command to the device and don't wait for an answer
        /// </summary>
        /// <param name="message">The command to send</param>
        /// <returns>true, if it could be sent</returns>
        public override bool Send(string message)
        {
            if (((((int)m_Accessibility) & 0x06) == 0))
                return false;
            try
            {
                if (string.IsNullOrEmpty(message))
                    return false;
                // Parsed the same way as SendRead. The device reply is not returned.
                string[] command = message.Trim().Split(new char[] { ' ', });
                byte[] data = new byte[2];
                for (int i = 0; i < command.Length; i++)
                    data[i] = Convert.ToByte(command[i], 16);
                if (!SendAurox(data[0], data[1]))
                    return false;
            }
            catch
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Reads the application name in the format name of firmware number?
        /// </summary>
        /// <returns>The application name und possibly the device version in the format name of application version number?</returns>
        public override string GetApplicationName()
        {
            // Nothing is read from the device: it carries the name it is expected to have.
            m_ApplicationName = m_ApplicationNameDefine;

            return m_ApplicationName;
        }

        /// <summary>
        /// Reads the application version
        /// </summary>
        /// <returns>The application version in the format v.r.rv?</returns>
        public override string GetApplicationVersion()
        {
            // Cached after the first successful read. An empty result is read again on the next
            // call.
            if (!string.IsNullOrEmpty(m_ApplicationVersionString))
                return m_ApplicationVersionString;

            if (((((int)m_Accessibility) & 0x06) == 0))
                return string.Empty;

            byte[] inBytes;
            if (!SendReadAurox(0x00, 0x00, out inBytes))
                return string.Empty;

            // Reply bytes 1 to 3 are joined as "a.bc", e.g. 4, 1, 2 -> "4.12".
            m_ApplicationVersionString = String.Format("{0}.{1}{2}", inBytes[1], inBytes[2], inBytes[3]);
            return m_ApplicationVersionString;
        }

        /// <summary>
        /// Reads the device's serial number
        /// </summary>
        /// <returns>The serial number</returns>
        public override string GetSerialNumber()
        {
            if (!string.IsNullOrEmpty(m_SerialNumber))
                return m_SerialNumber;

            if (((((int)m_Accessibility) & 0x06) == 0))
                return string.Empty;

            byte[] inBytes;
            if (!SendReadAurox(0x19, 0x00, out inBytes))
                return string.Empty;

            // Needs four bytes after the echoed command byte.
            if (inBytes.Length < 5)
                return string.Empty;
            // Bytes 4 down to 1 are printed in that order, e.g. bytes 1..4 = 0x78 0x56 0x34 0x12
            // -> "12345678". The result is cached only on success.
            m_SerialNumber = string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", inBytes[4], inBytes[3], inBytes[2], inBytes[1]);
            return m_SerialNumber;
        }

		/// <summary>
		/// Synchronized like SendReadAurox. A failed or short status read skips the whole cycle.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public override void DoMonitoring()
		{
            byte[] inBytes = ReadStatusBytes();
			if ((inBytes == null) || (inBytes.Length < m_StatusLength))
				return;
            // Byte 9 carries the button state. It is read only with button control, which also
            // needs m_StatusLength above 9.
            if (m_HasButtonsOnOff)
                m_ButtonsOnOff = ((inBytes[9] == (byte)1) ? MTBOnOff.On : MTBOnOff.Off);
			MTBStatusMonitoringDelegate monitFnkt;
			int monitPos;
			bool trueInverted, logicOR;
			// Dispatch starts at status byte 3. Each requested byte goes to its handler as bit 0
			// with both flags false.
			for (short monitIndex = 3; monitIndex < m_StatusLength; monitIndex++)
			{
				if (!m_StatusBytes.ByteIsRequested(monitIndex))
					continue;
				if (m_StatusBytes.IsToMonitor(monitIndex, (short)0, out trueInverted, out logicOR, out monitFnkt, out monitPos))
				{
					monitFnkt((int)monitIndex, inBytes[monitIndex], false, false);
				}
			}
		}
    }
}
