using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Serial controller speaking the MAC protocol: high level commands are text, low level
    /// commands are frames of device address, command code, length, data (low byte first) and ':'.
    /// </summary>
    public class MTBCtrlDeviceMacBase : MTBCtrlCanPortDevice
    {
        /// <summary>End character of a low level command.</summary>
        public static readonly byte s_CommandEnd = 0x3A;         // ':'

        public MTBCtrlDeviceMacBase(MTBCtrlRoot root)
            : base(root)
        {
        }

        public bool HighLevelSendCommand(string command)
        {
            return m_CanPort.SendMacHighLevel(command, m_CanProcID);
        }

        public bool HighLevelSendReadCommand(string command, out string answer)
        {
            return m_CanPort.SendReadMacHighLevel(command, out answer, m_CanProcID);
        }

        public bool LowLevelSendCommand(byte deviceAddress, byte commandCode, byte[] data)
        {
            int len = (data != null) ? data.Length : 0;
            byte[] command = new byte[len + 4];
            command[0] = deviceAddress;
            command[1] = commandCode;
            command[2] = (byte)len;
            if (len > 0)
            {
                Array.Copy(data, 0, command, 3, len);
            }
            command[command.Length - 1] = s_CommandEnd;
            return m_CanPort.SendMacLowLevel(command, m_CanProcID);
        }

        /// <summary>Fails unless exactly answerLength bytes come back.</summary>
        public bool LowLevelSendReadCommand(byte deviceAddress, byte commandCode, int answerLength, out byte[] answer)
        {
            byte[] command = new byte[] { deviceAddress, commandCode, (byte)answerLength, s_CommandEnd };
            object answerObj;
            answer = null;
            if (!m_CanPort.SendReadMacLowLevel(command, answerLength, out answerObj, m_CanProcID))
            {
                return false;
            }
            answer = answerObj as byte[];
            return answer != null && answer.Length == answerLength;
        }

        /// <summary>The value's low count bytes, low byte first.</summary>
        public byte[] LowLevelInt32ToParameters(int value, int count)
        {
            byte[] parameters = new byte[count];
            for (int i = 0; i < count; i++)
            {
                parameters[i] = (byte)(value >> (8 * i));
            }
            return parameters;
        }

        public int LowLevelAnswerToInt32(byte[] answer)
        {
            return LowLevelAnswerToInt32(answer, 0, answer.Length);
        }

        /// <summary>count bytes from offset, low byte first, signed by the highest one.</summary>
        public int LowLevelAnswerToInt32(byte[] answer, int offset, int count)
        {
            int value = (sbyte)answer[offset + count - 1];
            for (int i = count - 2; i >= 0; i--)
            {
                value = (value << 8) | answer[offset + i];
            }
            return value;
        }
    }
}
