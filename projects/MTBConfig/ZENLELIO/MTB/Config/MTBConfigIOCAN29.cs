/*
 * Sends CAN2.9 request/response messages to nodes on a port and turns the replies into typed
 * values, always with source 0x10 and the process ID held by the base class. SendRead is the one
 * path for every read: it sends through m_port, throws on transport failure, can check the reply
 * length, and hands the raw bytes back. The Read* helpers, the firmware query and the descriptor
 * routines each take those bytes and convert them from an offset. Send is the counterpart that
 * expects no reply. The descriptor methods use command 21 with different classes and subcommands
 * to read, write, lock, unlock and update entries, and check a 16-bit error code in the reply.
 */
using System;
using BelbeNia;
using System.Globalization;
using ZENLELIO.MTB.MicControl;



namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Adds CAN2.9 message framing and reply checking on top of MTBConfigIO, whose m_port and
    /// m_procID every message here uses; errors are thrown as plain Exception with text from
    /// MTBConfigResource, some wrapping the lower failure as inner exception.
    /// </summary>
    public class MTBConfigIOCAN29 : MTBConfigIO
    {
        public MTBConfigIOCAN29(IPort port, short procId)
            : base(port, procId)
        {
        }

        /// <summary>
        /// Probes the node with a fixed read (class 0x18, command 1, subcommand 1), a 500 ms
        /// timeout and a required 1-byte reply. Any failure is rewrapped as the single
        /// IONoConnection exception, whether the port gives no answer, the length differs or a
        /// nonzero error code comes back.
        /// </summary>
        public void CheckConnection(short node)
        {
            try
            {
                SendRead(node, 0x18, 1, 1, null, 500, 1);
            }
            catch (Exception ex)
            {
				throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IONoConnection"), new object[0]), ex);
              }
        }

        /// <summary>
        /// Discards type, major and minor, but both reads are still sent.
        /// </summary>
        public double GetFirmwareVersion(short destNode)
        {
            string type;
            int major, minor;
            return GetFirmwareVersion(destNode, out type, out major, out minor);
        }

        public double GetFirmwareVersion(short destNode, out string type)
        {
            int major, minor;
            return GetFirmwareVersion(destNode, out type, out major, out minor);
        }

        /// <summary>
        /// Makes two reads on class 0x18, command 2, with the default timeout and no length check:
        /// subcommand 9 gives the type string and subcommand 7 the version string. The version is
        /// split by position, chars 0-1 as major and chars 3-5 as minor, skipping index 2, then
        /// combined as major + minor/1000; for "12.345" that is 12 + 0.345 = 12.345. A version
        /// shorter than six characters, or with non-digit fields, makes Substring or Int32.Parse
        /// throw.
        /// </summary>
        public double GetFirmwareVersion(short destNode, out string type, out int major, out int minor)
        {
            // read the firmware type
            byte[] ret = SendRead(destNode, 0x18, 2, 9, null, 0, -1);
            type = MTBTool.ConvertCan29String(ret, 0);

            // read the FWversion
            ret = SendRead(destNode, 0x18, 2, 7, null, 0, -1);
            string version = MTBTool.ConvertCan29String(ret, 0);
            major = Int32.Parse(version.Substring(0, 2), CultureInfo.InvariantCulture);
            minor = Int32.Parse(version.Substring(3, 3), CultureInfo.InvariantCulture);
            return (double)(major + 0.001 * minor);
        }

        // CAN2.9 commands simplification:
        // NOTE:
        // 1. a timeout of 0 means that the default timeout is used
        // 2. an expectedAnswerLength of -1 means do not compare the received answer length with a given value. 
        //    The length will directly be returned with the conversion functions that return arrays (e.g. string)!
        public byte ReadByte(short destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, Int32 timeout, byte answerOffset, Int32 expectedAnswerLength)
        {
            // Indexes the raw reply directly, so a null reply or one that does not reach
            // answerOffset fails here with the runtime's exception.
            byte[] ret = SendRead(destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, expectedAnswerLength);
            return ret[answerOffset];
        }

        public Int16 ReadShort(short destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, Int32 timeout, byte answerOffset, Int32 expectedAnswerLength)
        {
            byte[] ret = SendRead(destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, expectedAnswerLength);
            // The other typed readers use the same pattern of send first, then convert at
            // answerOffset, and differ only in the MTBTool converter.
            return MTBTool.ConvertCan29Short(ret, answerOffset);
        }

        public UInt16 ReadUShort(short destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, Int32 timeout, byte answerOffset, Int32 expectedAnswerLength)
        {
            byte[] ret = SendRead(destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, expectedAnswerLength);
            return MTBTool.ConvertCan29UShort(ret, answerOffset);
        }

        public Int32 ReadLong(short destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, Int32 timeout, byte answerOffset, Int32 expectedAnswerLength)
        {
            byte[] ret = SendRead(destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, expectedAnswerLength);
            return MTBTool.ConvertCan29Long(ret, answerOffset);
        }

        public UInt32 ReadULong(short destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, Int32 timeout, byte answerOffset, Int32 expectedAnswerLength)
        {
            byte[] ret = SendRead(destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, expectedAnswerLength);
            return MTBTool.ConvertCan29ULong(ret, answerOffset);
        }

        public Single ReadFloat(short destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, Int32 timeout, byte answerOffset, Int32 expectedAnswerLength)
        {
            byte[] ret = SendRead(destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, expectedAnswerLength);
            return MTBTool.ConvertCan29Float(ret, answerOffset);
        }

        public string ReadString(short destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, Int32 timeout, byte answerOffset, Int32 expectedAnswerLength)
        {
          byte[] ret = SendRead(destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, expectedAnswerLength);
          return MTBTool.ConvertCan29String( ret, answerOffset );
        }

        /// <summary>
        /// Returns the raw reply bytes, or null when the port hands back no answer object. With
        /// expectedAnswerLength below 0 the reply is returned unchecked. Otherwise the length must
        /// match exactly or be two longer. In the longer case the last two bytes are read as an
        /// error code: a nonzero code throws IOCANError, and a zero code is accepted with the full
        /// array returned, trailing bytes included. Example: expected 4 and received 6 with a zero
        /// code yields all 6 bytes.
        /// </summary>
        public byte[] SendRead(short destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, Int32 timeout, Int32 expectedAnswerLength)
        {
            Object answer;
            if (!m_port.SendReadCan29Msg(destNode, 0x10, cmdClass, cmdNbr, cmdSubNbr, data, out answer, m_procID, timeout))
            {
                string reqString = String.Format(CultureInfo.InvariantCulture, "Can29(Dest: 0x{0:X}, Src: 0x10, CmdClass: 0x{1:X}, CmdNbr: 0x{2:X}, CmdSubNbr: 0x{3:X},  ProcID: 0x{4:X})", destNode, cmdClass, cmdNbr, cmdSubNbr, m_procID);

                throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadError"),
                    reqString, destNode));
            }

            // A null answer skips the length check even when a length was requested, so a caller
            // that indexes the result receives a null array.
            if (answer == null)
                return null;

            if (expectedAnswerLength >= 0)
            {
                byte[] answerData = (byte[])answer;
                int receivedLen = answerData.Length;
                if (receivedLen != expectedAnswerLength)
                {
                    // Exactly two extra bytes are taken as a trailing error code; any other
                    // mismatch, such as expected 4 and received 5, is reported as a malformed
                    // reply.
                    if (receivedLen == expectedAnswerLength + 2)
                    {
                        // we may have received an Error-Code at the end-position
                        UInt16 errCode = MTBTool.ConvertCan29UShort(answerData, receivedLen - 2);
                        if (errCode != 0)
                        {
                            string reqString = String.Format(CultureInfo.InvariantCulture, "Can29(Dest: 0x{0:X}, Src: 0x10, CmdClass: 0x{1:X}, CmdNbr: 0x{2:X}, CmdSubNbr: 0x{3:X},  ProcID: 0x{4:X})", destNode, cmdClass, cmdNbr, cmdSubNbr, m_procID);

                            throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOCANError"),
                                reqString, destNode, errCode));
                        }

                        // we can ignore the received Error-Code as its value is 0. But we need to evaluate the last byte!!
                    }
                    else
                    {
                        string reqString = String.Format(CultureInfo.InvariantCulture, "Can29(Dest: 0x{0:X}, Src: 0x10, CmdClass: 0x{1:X}, CmdNbr: 0x{2:X}, CmdSubNbr: 0x{3:X},  ProcID: 0x{4:X})", destNode, cmdClass, cmdNbr, cmdSubNbr, m_procID);

                        throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadError"),  // response format error
                            reqString, destNode));
                    }
                }
            }

            return (byte[])answer;
        }

        /// <summary>
        /// Sends a CAN2.9 message without waiting for a reply; only the port's boolean result is
        /// checked, and false becomes IOWriteError.
        /// </summary>
        public void Send(short destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data)
        {
            if (!m_port.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, destNode, 0x10, cmdClass, cmdNbr, cmdSubNbr, m_procID, data))
            {
                string reqString = String.Format(CultureInfo.InvariantCulture, "Can29(Dest: {0:X}, Src: 16, CmdClass: {1:X}, CmdNbr: {2:X}, CmdSubNbr: {3:X},  ProcID: {4:X})", destNode, cmdClass, cmdNbr, cmdSubNbr, m_procID);

                throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOWriteError"),
                    reqString, destNode));
            }
        }

        /// <summary>
        /// Every typed descriptor reader works the same way. It fetches the entry with
        /// ReadDescriptorEntry, compares the type byte at index 3 with the code for the wanted
        /// type, and decodes the value from index 4. The codes used are 1 text, 2 sbyte, 3 byte, 4
        /// short, 5 ushort, 6 long, 7 unsigned long, 16 float and 17 double. A mismatch throws
        /// IOReadDescriptorEntryWrongDataFormat with a type label, entry, descriptor and node.
        /// </summary>
        public byte ReadByteDescriptorEntry(short node, UInt16 descriptorId, byte entryNumber)
        {
            byte[] entry = ReadDescriptorEntry(node, descriptorId, entryNumber);

            if (entry[3] != 3)
            {
				throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadDescriptorEntryWrongDataFormat"), new object[] { "byte", entryNumber, descriptorId, node }));
            }
            return entry[4];
        }

        public sbyte ReadSByteDescriptorEntry(short node, UInt16 descriptorId, byte entryNumber)
        {
            byte[] entry = ReadDescriptorEntry(node, descriptorId, entryNumber);

            if (entry[3] != 2)
            {
				throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadDescriptorEntryWrongDataFormat"), new object[] { "sbyte", entryNumber, descriptorId, node }));
            }
            // The byte is reinterpreted as signed, so 0xFF yields -1.
            return (sbyte)entry[4];
        }

        public UInt16 ReadUShortDescriptorEntry(short node, UInt16 descriptorId, byte entryNumber)
        {
            byte[] entry = ReadDescriptorEntry(node, descriptorId, entryNumber);

            if (entry[3] != 5)
            {
				throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadDescriptorEntryWrongDataFormat"), new object[] { "ushort", entryNumber, descriptorId, node }));
            }
            return MTBTool.ConvertCan29UShort(entry, 4);
        }

        public Int16 ReadShortDescriptorEntry(short node, UInt16 descriptorId, byte entryNumber)
        {
            byte[] entry = ReadDescriptorEntry(node, descriptorId, entryNumber);

            if (entry[3] != 4)
            {
				throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadDescriptorEntryWrongDataFormat"), new object[] { "short", entryNumber, descriptorId, node }));
            }
            return MTBTool.ConvertCan29Short(entry, 4);
        }

        public UInt32 ReadULongDescriptorEntry(short node, UInt16 descriptorId, byte entryNumber)
        {
            byte[] entry = ReadDescriptorEntry(node, descriptorId, entryNumber);

            if (entry[3] != 7)
            {
          throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadDescriptorEntryWrongDataFormat"), new object[] { "long", entryNumber, descriptorId, node }));
            }
            return MTBTool.ConvertCan29ULong(entry, 4);
        }

        public Int32 ReadLongDescriptorEntry(short node, UInt16 descriptorId, byte entryNumber)
        {
            byte[] entry = ReadDescriptorEntry(node, descriptorId, entryNumber);

            if (entry[3] != 6)
            {
          throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadDescriptorEntryWrongDataFormat"), new object[] { "long", entryNumber, descriptorId, node }));
            }
            return MTBTool.ConvertCan29Long(entry, 4);
        }

        public float ReadFloatDescriptorEntry(short node, UInt16 descriptorId, byte entryNumber)
        {
            byte[] entry = ReadDescriptorEntry(node, descriptorId, entryNumber);

            if (entry[3] != 16)
            {
				throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadDescriptorEntryWrongDataFormat"), new object[] { "float", entryNumber, descriptorId, node }));
            }
            return MTBTool.ConvertCan29Float(entry, 4);
        }

        public double ReadDoubleDescriptorEntry(short node, UInt16 descriptorId, byte entryNumber)
        {
            byte[] entry = ReadDescriptorEntry(node, descriptorId, entryNumber);

            if (entry[3] != 17)
            {
				throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadDescriptorEntryWrongDataFormat"), new object[] { "double", entryNumber, descriptorId, node }));
            }
            return MTBTool.ConvertCan29Double(entry, 4);
        }

        public string ReadTextDescriptorEntry(short node, UInt16 descriptorId, byte entryNumber)
        {
            byte[] entry = ReadDescriptorEntry(node, descriptorId, entryNumber);

            if (entry[3] != 1)
            {
				throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadDescriptorEntryWrongDataFormat"), new object[] { "text", entryNumber, descriptorId, node }));
            }
            return MTBTool.ConvertCan29String(entry, 4);
        }

        /// <summary>
        /// Reads one entry with class 0x18, command 21, subcommand 4, the default timeout and no
        /// length check; MTBTool.ConvertCan29Data packs the descriptor ID and entry number into the
        /// payload. Send and reply errors are rewrapped as IOReadDescriptorEntry with the original
        /// as inner exception. The whole reply is returned, with the entry type at byte 3 and the
        /// value from byte 4, and the typed readers rely on that layout.
        /// </summary>
        public byte[] ReadDescriptorEntry(short node, UInt16 descriptorId, byte entryNumber)
        {
            byte[] answer;
            try
            {
                byte[] data = MTBTool.ConvertCan29Data(descriptorId, entryNumber);
                answer = SendRead(node, 0x18 /* GHM */, 21, 4, data, 0, -1);
            }
            catch (Exception ex)
            {
				throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadDescriptorEntry"), new object[] { entryNumber, descriptorId, node }), ex);
            }
            // Type 0 marks an entry without data, which is reported as its own error instead of
            // being returned.
            if (answer[3] == 0x00) // ENTRY_TYPE_NONE
            {
				throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadDescriptorEntryNoData"), new object[] { entryNumber, descriptorId, node }));
            }
            return answer;
        }

        /// <summary>
        /// Sets the node's descriptor mode to locked by sending 0x01 with class 0x19, command 21,
        /// subcommand 0x20. A reply longer than one byte carries a 16-bit error code at offset 1; a
        /// null or one-byte reply counts as success.
        /// </summary>
        public void LockDescriptor(short node)
        {
            byte[] data = { 0x01 /* DescriptorLock */ };
            // descriptor lock is only allowed with DB-index field filled with interal database Mob
            byte[] answerLock;
            answerLock = SendRead(node, 0x19 /* MOB */, 21, 0x20, data, 0, -1);

            if (answerLock != null && answerLock.Length > 1)
            {
                UInt16 errorCode = MTBTool.ConvertCan29UShort(answerLock, 1);
                if (errorCode != 0)
                {
                    // On failure the node is first sent back to normal mode, except for code 0xAD,
                    // where no unlock is sent. If that unlock itself fails, its
                    // DescriptorUnlockFailed exception replaces DescriptorLockFailed.
                    if (errorCode != 0xAD)
                    {
                        UnlockDescriptor(node);
                    }
					throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.DescriptorLockFailed"), new object[] { errorCode, node }));
                }
            }
        }

        /// <summary>
        /// Same command as LockDescriptor with mode byte 0x00 and the same reply rule: error code
        /// at offset 1, and null or one-byte replies accepted.
        /// </summary>
        public void UnlockDescriptor(short node)
        {
            byte[] data = { 0x00 /* Normal */ };
            // descriptor lock is only allowed with DB-index field filled with interal database Mob
            byte[] answerLock;
            answerLock = SendRead(node, 0x19 /* MOB */, 21, 0x20, data, 0, -1);

            if (answerLock != null && answerLock.Length > 1)
            {
                UInt16 errorCode = MTBTool.ConvertCan29UShort(answerLock, 1);
                if (errorCode != 0)
                {
					throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.DescriptorUnlockFailed"), new object[] { errorCode, node }));
                }
            }
        }

        /// <summary>
        /// Sends subcommand 0x1F with no data and allows 0x1388 = 5000 ms instead of the default
        /// timeout. Unlike lock and unlock, the error code is read from offset 0; null or one-byte
        /// replies count as success.
        /// </summary>
        public void UpdateDescriptor(short node)
        {
            byte[] answerUpdate = SendRead(node, 0x19, 21, 0x1F, null, 0x1388 /* 5 sec */, -1);

            if (answerUpdate != null && answerUpdate.Length > 1)
            {
                UInt16 errorCode = MTBTool.ConvertCan29UShort(answerUpdate, 0);
                if (errorCode != 0)
                {
					throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.DescriptorUpdateFailed"),
						new object[] { errorCode, node }));
                }
            }
        }

        /// <summary>
        /// Writes one entry with class 0x19, command 21, subcommand 0x10; MTBTool.ConvertCan29Data
        /// packs the descriptor ID, entry number, format code and value into the payload. Send
        /// failures are wrapped as IOWriteDescriptorEntry with an inner exception. A reply of two
        /// or more bytes whose 16-bit code at offset 0 is nonzero throws the same message without
        /// one.
        /// </summary>
        public void WriteDescriptorEntry(short node, UInt16 descriptorId, byte entryNumber, Can29DescriptorEntryDataFormat format, Object data)
        {
            byte[] answer;
            try
            {
                byte[] convertedData = MTBTool.ConvertCan29Data(descriptorId, entryNumber, (byte)format, data);
                answer = SendRead(node, 0x19 /* MOB */, 21, 0x10, convertedData, 0, -1);
            }
            catch (Exception ex)
            {
				throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOWriteDescriptorEntry"), new object[] { entryNumber, descriptorId, node }), ex);
            }
            if (answer != null && answer.Length > 1)
            {
                if (MTBTool.ConvertCan29UShort(answer, 0) != 0)
                {
					throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOWriteDescriptorEntry"), new object[] { entryNumber, descriptorId, node }));
                }
            }
        }
    }
}
