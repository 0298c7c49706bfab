using System;
using System.Timers;
using System.Threading;
using System.IO.Ports;
using System.Windows.Forms;
using System.Globalization;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Class for communication with the MAC 6000 Interface card.
    /// </summary>
    internal class MTBConfigIOWelratoMAC : MTBConfigIO
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="port">A serial ludlport object, that has already been opened.</param>
        public MTBConfigIOWelratoMAC(IPort port, short procID)
            : base(port, procID)
        {
        }
        #endregion

        #region Public member functions

        /// <summary>
        /// Reads the MAC controller info (identification version and date)
        /// </summary>
        /// <param name="ApplicationName">Output: The controller name</param>
        /// <param name="ApplicationVersion">Output: The controller version number</param>
        /// <param name="ApplicationDate">Output: The controller date</param>
        /// <returns>true if successful, else false</returns>
        public bool ReadControllerInfo(out string ApplicationName, out float ApplicationVersion, out DateTime ApplicationDate)
        {
            // Every out value gets a sentinel first, so the early false return leaves NaN and
            // MinValue that callers can recognise as not read.
            ApplicationName = string.Empty;
            ApplicationVersion = float.NaN;
            ApplicationDate = DateTime.MinValue;
            string strAnswer = null;
            bool bCtrlrRecognized = false;

            // read controller identification string. Ex: "MAC5000, Version 1.05 10/17/03 6K.92"
            if (!m_port.SendReadMacHighLevel("VER", out strAnswer, m_procID))
            {
                return false;
            }

            // parse string
            string[] strWords = strAnswer.Split(new char[] { ' ', '\t', '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries);
            // The answer only counts when it contains the word "Version"; otherwise the name stays
            // empty and the method returns false.
            if (Array.IndexOf(strWords, "Version") >= 0)
            {
                if (Array.IndexOf(strWords, "MAC6000") >= 0)
                {
                    ApplicationName = "MAC6000";
                    bCtrlrRecognized = true;
                }
                else if (Array.IndexOf(strWords, "MAC5000") >= 0)
                {
                    ApplicationName = "MAC5000";
                    bCtrlrRecognized = true;
                }
                if (bCtrlrRecognized)
                {
                    // The first token that parses as an invariant decimal becomes the version,
                    // e.g. "1.05" from "MAC5000, Version 1.05 10/17/03". Plain integer tokens
                    // parse as well, so a digits-only token ahead of the version would be taken
                    // instead.
                    foreach (string subString in strWords)
                    {
                        float fValue;
                        if (float.TryParse(subString, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out fValue))
                        {
                            ApplicationVersion = fValue;
                            break;
                        }
                    }
                }
                // A one second pause after a recognised VER reply, before any further command is
                // sent.
                System.Threading.Thread.Sleep(1000);
            }
            if (bCtrlrRecognized && ApplicationName == "MAC6000")
            {
                // get date via MAC6000 native command:
                m_port.SendMacHighLevel("report off", m_procID);
                // High-level reporting is switched off and one second passes before the native
                // command is sent.
                System.Threading.Thread.Sleep(1000);
                byte[] bytAnswer;
                if (MAC6000SendReadCommand(0x20, 0x54, 2, new byte[0], out bytAnswer))
                {
                    if (bytAnswer.Length >= 4)
                    {
                        byte bytDay = bytAnswer[0];
                        byte bytMonth = bytAnswer[1];
                        // The year is little-endian in two bytes: bytes 0xD3,0x07 give 211 + 256*7
                        // = 2003.
                        int iYear = bytAnswer[2] + 256 * bytAnswer[3];
                        // A day or month outside the calendar throws here, and this method does
                        // not catch it.
                        ApplicationDate = new DateTime(iYear, bytMonth, bytDay);
                    }
                }
            }

            return bCtrlrRecognized;
        }

        /// <summary>
        /// Reads the MAC module identification, switches and version/date info.
        /// </summary>
        /// <param name="DeviceAddress">Device address</param>
        /// <param name="Identification">Output: The module identification text (5-letter code)</param>
        /// <param name="Switches">Output: The positions of the module switches</param>
        /// <param name="Version">Output: The module firmware version number</param>
        /// <param name="Date">Output: The module firmware date</param>
        /// <returns>true if successful, else false</returns>
        public bool ReadModuleInfo(byte DeviceAddress, out string Identification, out byte Switches, out float Version, out DateTime Date)
        {
            Identification = "";
            Switches = 0;
            Version = 0.0f;
            Date = new DateTime();
            byte[] bytAnswer1, bytAnswer2;
            // The controller answer has a syntax default, so we can do a low level read command:
            //    one byte device address, one byte command code, one byte answer length, 0x3A (3A = ':')
            byte[] bytCommand = new byte[] { DeviceAddress, 0x69, 6, s_CommandEnd };
            // Both reads send the identical command; the two replies differ in content, and the
            // code cannot tell which one comes first.
            if (!LowLevelSendReadCommand(bytCommand, 6, out bytAnswer1))
                return false;
            if (!LowLevelSendReadCommand(bytCommand, 6, out bytAnswer2))
                return false;
            try
            {
                // The command is sent twice. The answer starting with '0' holds date and version,
                // the other one holds identification and switches.
                if (bytAnswer1[0] == 0x30)       // is the first char 0?
                {                                // then swap answers
                    byte[] bytMemory = bytAnswer1;
                    bytAnswer1 = bytAnswer2;
                    bytAnswer2 = bytMemory;
                }
                // After the swap, the date/version answer must be in bytAnswer2; if neither reply
                // began with '0', the data cannot be split.
                if (bytAnswer2[0] != 0x30)	  // no answer starts with '0', exit
                {
                    return false;
                }
                // The year is sent as two digits: 0..50 maps to 2000..2050 and 51..255 to
                // 1951..2155, e.g. 3 becomes 2003 and 99 becomes 1999.
                int iYear = (bytAnswer2[3] <= 50) ? (2000 + bytAnswer2[3]) : (1900 + bytAnswer2[3]);
                // An invalid month or day makes DateTime throw, which the catch turns into false.
                Date = new DateTime(iYear, bytAnswer2[1], bytAnswer2[2]);
                char[] chars = new char[5];
                for (int i = 0; i < 5; i++)
                {
                    chars[i] = Convert.ToChar(bytAnswer1[i]);
                }
                Identification = new string(chars);
                Switches = bytAnswer1[5];
                // The version is sent in tenths, so byte 12 gives 1.2.
                Version = (float)(bytAnswer2[4] / 10.0);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Communication with MAC 6000 (native commands):
        /// One byte device address (e.g. 0x20 for the main board), one byte command code,
        /// one integer index and the data bytes. The answer will be returned in 'answer'.
        /// </summary>
        /// <param name="DeviceAddress">I-Device</param>
        /// <param name="CommandCode">CommandCode</param>
        /// <param name="Index">Index</param>
        /// <param name="data">Data bytes</param>
        /// <param name="answer">Answer of controller</param>
        /// <returns>true on success</returns>
        public bool MAC6000SendReadCommand(byte DeviceAddress, byte CommandCode, int Index, byte[] data, out byte[] answer)
        {
            answer = null;
            object answerObj;
            bool bReturn = m_port.SendReadMac6000(DeviceAddress, CommandCode, (short)Index, data, out answerObj, m_procID);
            if (bReturn)
            {
                // The port returns an untyped object; anything other than a byte array counts as a
                // failure even when the send succeeded.
                if (answerObj != null && answerObj.GetType() == typeof(byte[]))
                {
                    answer = (byte[])answerObj;
                }
                else
                {
                    bReturn = false;
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Communication with MAC controllers (low level commands):
        /// One byte device address, one byte command code, one byte data length,
        /// the data bytes and one byte end: 0x3A.
        /// </summary>
        /// <param name="DeviceAddress">I-Device</param>
        /// <param name="CommandCode">CommandCode</param>
        /// <param name="data">Data bytes</param>
        /// <returns>true on success</returns>
        public bool LowLevelSendCommand(byte DeviceAddress, byte CommandCode, byte[] data)
        {
            // A null data array is treated like an empty one. The frame is address, code, length,
            // data, ':', so it is 4 bytes longer than the data.
            int len = (data != null) ? data.Length : 0;
            byte[] command = new byte[len + 4];
            command[0] = DeviceAddress;
            command[1] = CommandCode;
            // The length byte is truncated, so data longer than 255 bytes would announce the wrong
            // length.
            command[2] = (byte)len;
            if (len > 0)
            {
                System.Array.Copy(data, 0, command, 3, len);
            }
            command[command.Length - 1] = s_CommandEnd; // end is ':'
            return LowLevelSendCommand(command);
        }

        /// <summary>
        /// Communication with MAC controllers (low level commands):
        /// One byte device address, one byte command code, one byte answer length,
        /// one byte end: 0x3A. The answer will be returned in 'answer'.
        /// </summary>
        /// <param name="DeviceAddress">Device address</param>
        /// <param name="CommandCode">Command code</param>
        /// <param name="answerLength">Answer length</param>
        /// <param name="answer">Controller reply</param>
        /// <returns>true on success</returns>
        public bool LowLevelSendReadCommand(byte DeviceAddress, byte CommandCode, int answerLength, out byte[] answer)
        {
            byte[] command = new byte[]{
                DeviceAddress, CommandCode, (byte)answerLength, s_CommandEnd};  // end is ':'
            return LowLevelSendReadCommand(command, answerLength, out answer);
        }

        /// <summary>
        /// Reads the status byte
        /// </summary>
        /// <param name="DeviceAddress">Device address</param>
        /// <param name="status">status byte</param>
        /// <returns>true on success</returns>
        public bool LowLevelReadStatus(byte DeviceAddress, out byte status)
        {
            byte[] command = new byte[] { DeviceAddress, 0x3F, s_CommandEnd };

            byte[] answer;
            if (LowLevelSendReadCommand(command, 1, out answer))
            {
                // Reading answer[0] is safe because success implies that exactly one byte came
                // back.
                status = answer[0];
                return true;
            }
            status = 0;
            return false;
        }

        /// <summary>
        /// Write a low level byte array to the controller using the run mode
        /// </summary>
        /// <param name="command">Command</param>
        /// <returns>true on success</returns>
        public virtual bool LowLevelSendCommand(byte[] command)
        {
            return m_port.SendMacLowLevel(command, m_procID);
        }

        /// <summary>
        /// Write a low level byte array to the controller using the run mode and waits for a reply
        /// </summary>
        /// <param name="command">Command</param>
        /// <param name="answerLength">Answer length</param>
        /// <param name="answer">Controller reply</param>
        /// <returns>true on success</returns>
        public virtual bool LowLevelSendReadCommand(byte[] command, int answerLength, out byte[] answer)
        {
            answer = null;
            object answerObj;
            bool bReturn = m_port.SendReadMacLowLevel(command, answerLength, out answerObj, m_procID);
            if (bReturn)
            {
                if (answerObj != null && answerObj.GetType() == typeof(byte[]))
                {
                    answer = (byte[])answerObj;
                    // A reply that is shorter or longer than announced is reported as failure,
                    // although answer still holds the bytes.
                    bReturn = (answer.Length == answerLength);
                }
                else
                {
                    bReturn = false;
                }
            }
            return bReturn;
        }
        #endregion

        #region Public member variables
        /// <summary>
        /// End character indicates the end of a command
        /// </summary>
        public static readonly byte s_CommandEnd = 0x3A;         // ':'
        /// <summary>
        /// Character to be send at the very end of a command sequence
        /// </summary>
        public static readonly char s_SendTermChar = '\r';     // 0x0D
        /// <summary>
        /// Character received at the very end of a response sequence
        /// </summary>
        public static readonly char s_ReceiveTermChar = '\n';		// 0x0A
        #endregion
    }
}
