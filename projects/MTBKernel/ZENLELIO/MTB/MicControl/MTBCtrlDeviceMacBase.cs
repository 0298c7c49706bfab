/*
 * Wraps the serial MAC protocol on top of the base device's CAN port. High level text commands
 * pass straight through, while low level commands are packed into byte frames by Frame and sent
 * with the device's CanProcID. Read calls accept only a byte array of exactly the requested
 * length. The conversion helpers turn multi-byte answers and parameters between integers and
 * low-byte-first bytes.
 */
using System;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Serial MAC protocol (MAC5000/MAC6000 and controllers speaking it): high level text commands,
    /// and low level frames of device address, command code, data length, data and ':'.
    /// </summary>
    public class MTBCtrlDeviceMacBase : MTBCtrlCanPortDevice
    {
        public static readonly byte s_CommandEnd = 0x3A;         // ':'

        private const byte CmdStartMotor = 0x47;                 // 'G'
        private const byte CmdStopMotor = 0x48;                  // 'H'
        private const byte CmdReadStatus = 0x3F;                 // '?'

        public MTBCtrlDeviceMacBase(MTBCtrlRoot root)
            : base(root)
        {
        }

        public bool HighLevelSendCommand(string command)
        {
            return m_CanPort.SendMacHighLevel(command, CanProcID);
        }

        public bool HighLevelSendReadCommand(string command, out string answer)
        {
            return m_CanPort.SendReadMacHighLevel(command, out answer, CanProcID);
        }

        public bool LowLevelSendCommand(byte DeviceAddress, byte CommandCode, byte[] data)
        {
            return m_CanPort.SendMacLowLevel(Frame(DeviceAddress, CommandCode, data), CanProcID);
        }

        public bool LowLevelSendSyncCommand(byte DeviceAddress, byte CommandCode, byte[] data)
        {
            return m_CanPort.SendSyncOutMacLowLevel(Frame(DeviceAddress, CommandCode, data), CanProcID);
        }

        public bool LowLevelSendReadCommand(byte DeviceAddress, byte CommandCode, int answerLength, out byte[] answer)
        {
            // A read request carries no data; its length byte holds the expected answer length
            // instead, so asking for 2 bytes sends {address, code, 2, ':'}.
            return LowLevelSendReadCommand(new byte[] { DeviceAddress, CommandCode, (byte)answerLength, s_CommandEnd }, answerLength, out answer);
        }

        public bool LowLevelSendReadCommand(byte[] command, int answerLength, out byte[] answer)
        {
            object answerObj;
            // answer is cleared first so it is null on every failure path, including a reply of
            // the wrong type or length.
            answer = null;
            if (!m_CanPort.SendReadMacLowLevel(command, answerLength, out answerObj, CanProcID))
            {
                return false;
            }
            answer = answerObj as byte[];
            return answer != null && answer.Length == answerLength;
        }

        public bool LowLevelReadStatus(byte DeviceAddress, out byte status)
        {
            byte[] answer;
            status = 0;
            // The status query is only three bytes, with no length byte, and expects a single
            // answer byte.
            if (!LowLevelSendReadCommand(new byte[] { DeviceAddress, CmdReadStatus, s_CommandEnd }, 1, out answer))
            {
                return false;
            }
            status = answer[0];
            return true;
        }

        public bool LowLevelStartMotor(byte DeviceAddress)
        {
            return LowLevelSendCommand(DeviceAddress, CmdStartMotor, null);
        }

        public bool LowLevelStopMotor(byte DeviceAddress)
        {
            return LowLevelSendCommand(DeviceAddress, CmdStopMotor, null);
        }

        /// <summary>The lowest count bytes of value, low byte first.</summary>
        public byte[] LowLevelInt32ToParameters(int value, int count)
        {
            byte[] parameters = new byte[count];
            for (int i = 0; i < count; i++)
            {
                // Example: value 1000 (0x03E8) with count 2 gives {0xE8, 0x03}; negative values
                // come out in two's complement.
                parameters[i] = (byte)(value >> (8 * i));
            }
            return parameters;
        }

        public int LowLevelAnswerToInt32(byte[] answer)
        {
            return LowLevelAnswerToInt32(answer, 0, answer.Length);
        }

        /// <summary>count bytes from offset, low byte first, sign-extended from the highest one.</summary>
        public int LowLevelAnswerToInt32(byte[] answer, int offset, int count)
        {
            int value = 0;
            for (int i = count - 1; i >= 0; i--)
            {
                // Bytes are folded from the highest index down, so {0xFE, 0xFF} with count 2 gives
                // 0xFFFE, which the shift pair below sign-extends to -2; with count 4 the top byte
                // already sets the sign.
                value = (value << 8) | answer[offset + i];
            }
            return count < 4 ? (value << (32 - 8 * count)) >> (32 - 8 * count) : value;
        }

        public uint LowLevelAnswerToUInt32(byte[] answer)
        {
            uint value = 0;
            // No sign extension here; with more than four bytes the higher-index ones are shifted
            // out and only the lowest four remain.
            for (int i = answer.Length - 1; i >= 0; i--)
            {
                value = (value << 8) | answer[i];
            }
            return value;
        }

        private static byte[] Frame(byte DeviceAddress, byte CommandCode, byte[] data)
        {
            int len = (data != null) ? data.Length : 0;
            byte[] command = new byte[len + 4];
            command[0] = DeviceAddress;
            command[1] = CommandCode;
            command[2] = (byte)len;
            if (len > 0)
            {
                Array.Copy(data, 0, command, 3, len);
            }
            // The terminator always takes the last slot, so a command with no data becomes
            // {address, code, 0, ':'}.
            command[command.Length - 1] = s_CommandEnd;
            return command;
        }
    }
}
