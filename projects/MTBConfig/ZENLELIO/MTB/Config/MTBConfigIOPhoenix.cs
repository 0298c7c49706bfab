/*
 * Lets callers address Phoenix nodes and descriptors with the PhxNode and PhxDescriptorID types
 * instead of raw numbers. Each method casts its node to short and any descriptor ID to ushort,
 * then calls the inherited CAN2.9 method of the same name. Every message, reply check and
 * exception therefore comes from MTBConfigIOCAN29 unchanged, and no state is added.
 */
using System;
using BelbeNia;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
  /// <summary>
  /// Operations without an overload here, such as ReadULong, ReadFloat, ReadULongDescriptorEntry or
  /// ReadDoubleDescriptorEntry, stay callable through the inherited short and ushort signatures.
  /// </summary>
  public class MTBConfigIOPhoenix: MTBConfigIOCAN29
  {

    /// <summary>
    /// Passes port and process ID unchanged to MTBConfigIOCAN29.
    /// </summary>
    public MTBConfigIOPhoenix(IPort port, short procId):base(port,procId) {}


    public void CheckConnection(PhxNode node)
    {
      // The cast to short is what selects the inherited overload; passing node uncast would match
      // this method again and recurse without end. The same holds for every wrapper below.
      CheckConnection((short)node);
    }

    public double GetFirmwareVersion(PhxNode destNode)
    {
      return GetFirmwareVersion((short)destNode);
    }

    public double GetFirmwareVersion(PhxNode destNode, out string type)
    {
      return GetFirmwareVersion((short)destNode, out type);
    }

    /// <summary>
    /// The base method fills the out parameters: type from the firmware type read, and major and
    /// minor parsed from the version string.
    /// </summary>
    public double GetFirmwareVersion(PhxNode destNode, out string type, out int major, out int minor)
    {
      return GetFirmwareVersion((short)destNode, out type, out major, out minor);
    }

    public byte ReadByte(PhxNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, Int32 timeout, byte answerOffset, Int32 expectedAnswerLength)
    {
      return ReadByte((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, answerOffset, expectedAnswerLength);
    }

    public Int16 ReadShort(PhxNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, Int32 timeout, byte answerOffset, Int32 expectedAnswerLength)
    {
      return ReadShort((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, answerOffset, expectedAnswerLength);
    }

    public UInt16 ReadUShort(PhxNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, Int32 timeout, byte answerOffset, Int32 expectedAnswerLength)
    {
      return ReadUShort((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, answerOffset, expectedAnswerLength);
    }

    public Int32 ReadLong(PhxNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, Int32 timeout, byte answerOffset, Int32 expectedAnswerLength)
    {
      return ReadLong((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, answerOffset, expectedAnswerLength);
    }

    public string ReadString(PhxNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, Int32 timeout, byte answerOffset, Int32 expectedAnswerLength)
    {
      return ReadString((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, answerOffset, expectedAnswerLength);
    }

    /// <summary>
    /// Returns the base reply as is, including null or the two trailing error-code bytes it may
    /// keep.
    /// </summary>
    public byte[] SendRead(PhxNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, Int32 timeout, Int32 expectedAnswerLength)
    {
      return SendRead((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, expectedAnswerLength);
    }

    public void Send(PhxNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data)
    {
      Send((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data);
    }

    /// <summary>
    /// Descriptor wrappers also cast the ID to ushort, the type the base methods pack into the
    /// request payload.
    /// </summary>
    public byte ReadByteDescriptorEntry(PhxNode node, PhxDescriptorID descriptorId, byte entryNumber)
    {
      return ReadByteDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
    }

    public sbyte ReadSByteDescriptorEntry(PhxNode node, PhxDescriptorID descriptorId, byte entryNumber)
    {
      return ReadSByteDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
    }

    public UInt16 ReadUShortDescriptorEntry(PhxNode node, PhxDescriptorID descriptorId, byte entryNumber)
    {
      return ReadUShortDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
    }

    public Int16 ReadShortDescriptorEntry(PhxNode node, PhxDescriptorID descriptorId, byte entryNumber)
    {
      return ReadShortDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
    }

    public Int32 ReadLongDescriptorEntry(PhxNode node, PhxDescriptorID descriptorId, byte entryNumber)
    {
      return ReadLongDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
    }

    public float ReadFloatDescriptorEntry(PhxNode node, PhxDescriptorID descriptorId, byte entryNumber)
    {
      return ReadFloatDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
    }

    public string ReadTextDescriptorEntry(PhxNode node, PhxDescriptorID descriptorId, byte entryNumber)
    {
      return ReadTextDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
    }

    public byte[] ReadDescriptorEntry(PhxNode node, PhxDescriptorID descriptorId, byte entryNumber)
    {
      return ReadDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
    }

    /// <summary>
    /// Lock, unlock and update keep the base reply rules, including the unlock sent after a failed
    /// lock unless the code is 0xAD.
    /// </summary>
    public void LockDescriptor(PhxNode node)
    {
      LockDescriptor((short)node);
    }

    public void UnlockDescriptor(PhxNode node)
    {
      UnlockDescriptor((short)node);
    }

    public void UpdateDescriptor(PhxNode node)
    {
      UpdateDescriptor((short)node);
    }

    /// <summary>
    /// format and data pass through untouched; the base method packs them into the payload with
    /// MTBTool.ConvertCan29Data.
    /// </summary>
    public void WriteDescriptorEntry(PhxNode node, PhxDescriptorID descriptorId, byte entryNumber, Can29DescriptorEntryDataFormat format, Object data)
    {
      WriteDescriptorEntry((short)node, (ushort)descriptorId, entryNumber, format, data);
    }
  }
}
