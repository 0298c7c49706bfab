/*
 * Gives configuration code access to device registers and parameters through a BelbeNia IPort and
 * a process id supplied by the caller. MTBConfigIO keeps the port and id and wraps port locking.
 * MTBConfigIOCAN11 adds text-command reads and writes sent as CAN11 messages, and throws a
 * resource-text exception whenever the port reports failure. MTBConfigIOAxioplan2 builds
 * parameter-block transfers on those calls: it selects a block and a start entry with AX0 and AX1
 * commands, then reads or writes the entries, all between Lock and UnLock. MTBConfigIOAquila casts
 * its AquNode and AquDescriptorID arguments to short and ushort and passes them to the
 * MTBConfigIOCAN11 base.
 */
using System;
using System.Globalization;
using System.Threading;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Zugriff auf Register und Parameter von GIs/Siddarta.
	/// </summary>
	public class MTBConfigIO
	{
    /// <summary>
    /// Port and process id are stored as given, without null checks, and every port call in the
    /// subclasses passes m_procID along with its request.
    /// </summary>
    protected BelbeNia.IPort m_port;
    protected short m_procID;
    public MTBConfigIO(IPort port, short procID)
    {
      this.m_port = port;
      this.m_procID = procID;
    }
    /// <summary>
    /// Throws the resource text when LockPort returns false. ReadParam and WriteParam call this
    /// before their try block, so a failed lock never reaches the UnLock in their finally.
    /// </summary>
    public void Lock()
    {
      if (!this.m_port.LockPort(this.m_procID))
      {
        throw new Exception(MTBConfigResource.GetResString("Exception.IOLockError"));
      }
    }
    /// <summary>
    /// Same pattern as Lock. Because callers run it in a finally block, an exception thrown here
    /// replaces any exception that is already propagating.
    /// </summary>
    public void UnLock()
    {
      if (!this.m_port.UnLockPort(this.m_procID))
      {
        throw new Exception(MTBConfigResource.GetResString("Exception.IOUnLockError"));
      }
    }
  }

    /// <summary>
    /// Every member converts AquNode to short and AquDescriptorID to ushort by a plain cast and
    /// forwards the other arguments unchanged, so the underlying enum numbers are what reach the
    /// base methods.
    /// </summary>
    public class MTBConfigIOAquila : MTBConfigIOCAN29
    {
        public MTBConfigIOAquila(BelbeNia.IPort port, short procId)
            : base(port, procId)
        {
        }
        public void CheckConnection(AquNode node)
        {
            base.CheckConnection((short)node);
        }
        public double GetFirmwareVersion(AquNode destNode)
        {
            return base.GetFirmwareVersion((short)destNode);
        }
        public double GetFirmwareVersion(AquNode destNode, out string type)
        {
            return base.GetFirmwareVersion((short)destNode, out type);
        }
        public double GetFirmwareVersion(AquNode destNode, out string type, out int major, out int minor)
        {
            return base.GetFirmwareVersion((short)destNode, out type, out major, out minor);
        }
        public byte ReadByte(AquNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, int timeout, byte answerOffset, int expectedAnswerLength)
        {
            return base.ReadByte((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, answerOffset, expectedAnswerLength);
        }
        public short ReadShort(AquNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, int timeout, byte answerOffset, int expectedAnswerLength)
        {
            return base.ReadShort((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, answerOffset, expectedAnswerLength);
        }
        public ushort ReadUShort(AquNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, int timeout, byte answerOffset, int expectedAnswerLength)
        {
            return base.ReadUShort((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, answerOffset, expectedAnswerLength);
        }
        public int ReadLong(AquNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, int timeout, byte answerOffset, int expectedAnswerLength)
        {
            return base.ReadLong((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, answerOffset, expectedAnswerLength);
        }
        public string ReadString(AquNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, int timeout, byte answerOffset, int expectedAnswerLength)
        {
            return base.ReadString((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, answerOffset, expectedAnswerLength);
        }
        public byte[] SendRead(AquNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, int timeout, int expectedAnswerLength)
        {
            return base.SendRead((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, expectedAnswerLength);
        }
        public void Send(AquNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data)
        {
            base.Send((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data);
        }
        public byte ReadByteDescriptorEntry(AquNode node, AquDescriptorID descriptorId, byte entryNumber)
        {
            return base.ReadByteDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
        }
        public sbyte ReadSByteDescriptorEntry(AquNode node, AquDescriptorID descriptorId, byte entryNumber)
        {
            return base.ReadSByteDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
        }
        public ushort ReadUShortDescriptorEntry(AquNode node, AquDescriptorID descriptorId, byte entryNumber)
        {
            return base.ReadUShortDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
        }
        public short ReadShortDescriptorEntry(AquNode node, AquDescriptorID descriptorId, byte entryNumber)
        {
            return base.ReadShortDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
        }
        public int ReadLongDescriptorEntry(AquNode node, AquDescriptorID descriptorId, byte entryNumber)
        {
            return base.ReadLongDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
        }
        public float ReadFloatDescriptorEntry(AquNode node, AquDescriptorID descriptorId, byte entryNumber)
        {
            return base.ReadFloatDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
        }
        public string ReadTextDescriptorEntry(AquNode node, AquDescriptorID descriptorId, byte entryNumber)
        {
            return base.ReadTextDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
        }
        public byte[] ReadDescriptorEntry(AquNode node, AquDescriptorID descriptorId, byte entryNumber)
        {
            return base.ReadDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
        }
        public void LockDescriptor(AquNode node)
        {
            base.LockDescriptor((short)node);
        }
        public void UnlockDescriptor(AquNode node)
        {
            base.UnlockDescriptor((short)node);
        }
        public void UpdateDescriptor(AquNode node)
        {
            base.UpdateDescriptor((short)node);
        }
        public void WriteDescriptorEntry(AquNode node, AquDescriptorID descriptorId, byte entryNumber, Can29DescriptorEntryDataFormat format, object data)
        {
            base.WriteDescriptorEntry((short)node, (ushort)descriptorId, entryNumber, format, data);
        }
    }

	/// <summary>
	/// Zugriff auf Register und Parameter des Axioplans.
	/// </summary>
	public class MTBConfigIOAxioplan2 : MTBConfigIOCAN11
	{
	public MTBConfigIOAxioplan2(IPort port, short procID)
      : base(port, procID)
    {
    }
    /// <summary>
    /// Selects the block with "AX0,block" and the start with "AX1,start", then reads "Ax" len times
    /// into consecutive slots. For example, block 2, start 10 and len 3 send "AX0,2" and "AX1,10"
    /// and then make three reads.
    /// </summary>
    public ulong[] ReadParam(short destNode, int block, int start, int len)
    {
      this.Lock();
      ulong[] array = new ulong[len];
      try
      {
        this.Write(destNode, string.Format(CultureInfo.InvariantCulture, "AX0,{0}", new object[]{block}));
        this.Write(destNode, string.Format(CultureInfo.InvariantCulture, "AX1,{0}", new object[]{start}));
        for (int i = 0; i < len; i++)
        {
          try
          {
            // A failed read is retried once after 200 ms. A second failure leaves the loop through
            // the outer catch.
            array[i] = (ulong) this.ReadDec(destNode, "Ax");
          }
          catch (Exception)
          {
            Thread.Sleep(200);
            array[i] = (ulong) this.ReadDec(destNode, "Ax");
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure is rewrapped with the node, the block and the entry range from start to
        // start+len, keeping the original as InnerException. For example, start 10 and len 3
        // report 10 and 13.
        throw new Exception(string.Format(
			CultureInfo.InvariantCulture,
			MTBConfigResource.GetResString("Exception.IOReadParameter"),
			new object[]{destNode, block, start, start + len}), ex);
      }
      finally
      {
        this.UnLock();
      }
      return array;
    }
    /// <summary>
    /// data must hold at least len values. A shorter array throws inside the try and is reported as
    /// a write-parameter error.
    /// </summary>
    public void WriteParam(short destNode, int block, int start, int len, ulong[] data, short numberOfDigits)
    {
      this.Lock();
      try
      {
        this.Write(destNode, string.Format(CultureInfo.InvariantCulture, "AX0,{0}", new object[]{block}));
        this.Write(destNode, string.Format(CultureInfo.InvariantCulture, "AX1,{0}", new object[]{start}));
        for (int i = 0; i < len; i++)
        {
          // numberOfDigits picks the text form of each value. 1 gives hex (10 becomes "AXA"), 3
          // gives three decimal digits (7 becomes "AX007"), and 4 gives four hex digits (255
          // becomes "AX00FF"). Wider values are not cut, so 300 with 1 gives "AX12C". Any other
          // numberOfDigits sends nothing for that entry.
          if (numberOfDigits == 1)
          {
            this.Write(destNode, string.Format(CultureInfo.InvariantCulture, "AX{0:X1}", new object[]{data[i]}));
          }
          else
          {
            if (numberOfDigits == 3)
            {
              this.Write(destNode, string.Format(CultureInfo.InvariantCulture, "AX{0:D3}", new object[]{data[i]}));
            }
            else
            {
              if (numberOfDigits == 4)
              {
                this.Write(destNode, string.Format(CultureInfo.InvariantCulture, "AX{0:X4}", new object[]{data[i]}));
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOWriteParameter"),
                                          new object[] { destNode, block, start, start + len }), ex);
      }
      finally
      {
        this.UnLock();
      }
    }
    /// <summary>
    /// Sends "AX3,3", then reads "Ax1,0" and discards the number, so only the read's success
    /// matters. Unlike ReadParam and WriteParam, it does not take the port lock.
    /// </summary>
    public void FixWrittenParam(short destNode)
    {
      try
      {
        this.Write(destNode, "AX3,3");
        this.ReadDec(destNode, "Ax1,0");
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format(
			CultureInfo.InvariantCulture,
			MTBConfigResource.GetResString("Exception.IOFixParameter"),
			new object[]{destNode}), ex);
      }
    }
  }

	/// <summary>
	/// Zugriff auf Register und Parameter von CAN-Devices mit CAN 1.x.
	/// </summary>
	public class MTBConfigIOCAN11 : MTBConfigIO
	{
    public MTBConfigIOCAN11(IPort port, short procID)
      : base(port, procID)
    {
    }
    /// <summary>
    /// Probes node 16 with "Tn0" and ignores the value. Any send or parse failure becomes a
    /// no-connection exception.
    /// </summary>
    public void CheckConnection()
    {
      try
      {
        this.ReadDec(16, "Tn0");
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IONoConnection")), ex);
      }
    }
    /// <summary>
    /// These overloads fill the out values they don't need with locals, and all of them end in the
    /// four-out version.
    /// </summary>
    public double GetFirmwareVersion(short destNode)
    {
      string str;
      int num;
      int num2;
      return this.GetFirmwareVersion(destNode, out str, out num, out num2);
    }
    public double GetFirmwareVersion(short destNode, out string type)
    {
      int num;
      int num2;
      return this.GetFirmwareVersion(destNode, out type, out num, out num2);
    }
    public double GetFirmwareVersion(short destNode, out string type, out int major, out int minor)
    {
      //type without version to get only major and minor main version,
      //not the sub version (branch version)
      string text = this.ReadString(destNode, "Tv");
      // Reads fixed positions of the "Tv" reply: characters 0-1 are the type, character 4 is major
      // and characters 6-7 are minor. The result is major + minor/100, so major 2 and minor 5 give
      // 2.05. A reply shorter than eight characters makes Substring throw
      // ArgumentOutOfRangeException.
      type = text.Substring(0, 2);
      major = int.Parse(text.Substring(4, 1), CultureInfo.InvariantCulture);
      minor = int.Parse(text.Substring(6, 2), CultureInfo.InvariantCulture);
      return (double)major + 0.01 * (double)minor;
    }
    /// <summary>
    /// The three reads send cmd through SendReadCan11Msg with the constant 16 and the stored
    /// process id. A false return becomes an exception naming cmd and destNode. This overload
    /// returns the reply text untouched.
    /// </summary>
    public string ReadString(short destNode, string cmd)
    {
      string s;
      if (!this.m_port.SendReadCan11Msg(destNode, 16, cmd, out s, this.m_procID))
      {
        throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadError"), new object[]{cmd, destNode}));
      }
      return s;
    }
    public int ReadDec(short destNode, string cmd)
    {
      string text;
      if (!this.m_port.SendReadCan11Msg(destNode, 16, cmd, out text, this.m_procID))
      {
        throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadError"), new object[]{cmd, destNode}));
      }
      // Parse errors are not wrapped, so a non-decimal reply reaches the caller as a
      // FormatException.
      return int.Parse(text, CultureInfo.InvariantCulture);
    }
    public int ReadHex(short destNode, string cmd)
    {
      string text;
      if (!this.m_port.SendReadCan11Msg(destNode, 16, cmd, out text, this.m_procID))
      {
        throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOReadError"), new object[]{cmd, destNode}));
      }
      // The reply must be bare hex digits: "1F" gives 31, while a "0x" prefix fails to parse.
      return int.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
    }
    /// <summary>
    /// Sends cmd to destNode as a CAN11 message with the same constant 16 as the reads and zeros in
    /// the other numeric arguments. Unlike the reads, it returns no reply text.
    /// </summary>
    public void Write(short destNode, string cmd)
    {
      if (!this.m_port.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN11, destNode, 16, 0, 0, 0, this.m_procID, cmd))
      {
        throw new Exception(string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.IOWriteError"), new object[]{cmd, destNode}));
      }
    }
  }
}
