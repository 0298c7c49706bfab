using System;
using System.Linq;
using System.Windows.Forms;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
		/// <summary>
		/// Configuration IO for Aurora without bootloader. All methods expect CAN node as destination.
		/// No knowledge about PortServer constants is required. To talk to a CAN node with a bootloader
		/// use the more general <see cref="MTBConfigIOCAN29" />. All methods support different CAN node types as destination. 
		/// </summary>
		public class MTBConfigIOAurora : MTBConfigIOCAN29
		{
				/// <summary>
				/// The port and procId are handed to the base unchanged; all traffic from this
				/// class goes through that port.
				/// </summary>
				public MTBConfigIOAurora(IPort port, short procId)
						: base(port, procId)
				{
				}
#region low level interface, uses enum

				/// <summary>
				/// Low level calls below only translate the node enum to the short node number the
				/// base class expects, so behaviour, timeouts and exceptions are those of the base.
				/// </summary>
				public void CheckConnection(AurNode node)
				{
						// AurNode is narrowed to short before the call, so every node value must
						// fit in 16 signed bits; a larger enum value would wrap silently instead
						// of failing.
						base.CheckConnection((short)node);
				}

				public double GetFirmwareVersion(AurNode destNode)
				{
						return base.GetFirmwareVersion((short)destNode);
				}

				public double GetFirmwareVersion(AurNode destNode, out string type)
				{
						return base.GetFirmwareVersion((short)destNode, out type);
				}

				public double GetFirmwareVersion(AurNode destNode, out string type, out int major, out int minor)
				{
						return base.GetFirmwareVersion((short)destNode, out type, out major, out minor);
				}

				/// <summary>
				/// answerOffset selects where in the reply the value starts, and
				/// expectedAnswerLength is the reply size the base waits for; both are forwarded as
				/// given.
				/// </summary>
				public byte ReadByte(AurNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, int timeout, byte answerOffset, int expectedAnswerLength)
				{
						return base.ReadByte((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, answerOffset, expectedAnswerLength);
				}

				public short ReadShort(AurNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, int timeout, byte answerOffset, int expectedAnswerLength)
				{
						return base.ReadShort((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, answerOffset, expectedAnswerLength);
				}

				public ushort ReadUShort(AurNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, int timeout, byte answerOffset, int expectedAnswerLength)
				{
						return base.ReadUShort((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, answerOffset, expectedAnswerLength);
				}

				public int ReadLong(AurNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, int timeout, byte answerOffset, int expectedAnswerLength)
				{
						return base.ReadLong((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, answerOffset, expectedAnswerLength);
				}

				public string ReadString(AurNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, int timeout, byte answerOffset, int expectedAnswerLength)
				{
						return base.ReadString((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, answerOffset, expectedAnswerLength);
				}

				/// <summary>
				/// Returns the raw reply bytes; use this when the answer does not fit one of the
				/// typed read helpers above.
				/// </summary>
				public byte[] SendRead(AurNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data, int timeout, int expectedAnswerLength)
				{
						return base.SendRead((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data, timeout, expectedAnswerLength);
				}

				/// <summary>
				/// Sends without waiting for a reply, so no timeout or answer length applies.
				/// </summary>
				public void Send(AurNode destNode, short cmdClass, short cmdNbr, short cmdSubNbr, byte[] data)
				{
						base.Send((short)destNode, cmdClass, cmdNbr, cmdSubNbr, data);
				}

#endregion

#region Descriptor halpers

				/// <summary>
				/// Read a descriptor entry as byte value.
				/// </summary>
				/// <param name="node">The destination node to read the descriptor from. This may be a normal AURORA node or the bootloader.</param>
				/// <param name="descriptorId">The 16bit descriptor ID.</param>
				/// <param name="entryNumber">The 8bit entry number of the descriptor to read.</param>
				/// <returns>The byte value stored in the descriptor.</returns>
				public byte ReadByteDescriptorEntry(AurNode node, AurDescriptorID descriptorId, byte entryNumber)
				{
						// The descriptor ID enum is cast to ushort, matching the 16 bit descriptor
						// ID on the bus; enum values above 65535 would be truncated.
						return base.ReadByteDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
				}

				/// <summary>
				/// Read a descriptor entry as SByte value.
				/// </summary>
				/// <param name="node">The destination node to read the descriptor from. This may be a normal AURORA node or the bootloader.</param>
				/// <param name="descriptorId">The 16bit descriptor ID.</param>
				/// <param name="entryNumber">The 8bit entry number of the descriptor to read.</param>
				/// <returns>The value as signed byte stored in the descriptor.</returns>
				public SByte ReadSByteDescriptorEntry(AurNode node, AurDescriptorID descriptorId, byte entryNumber)
				{
						return base.ReadSByteDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
				}

				/// <summary>
				/// Read a descriptor entry as unsigned 16 bit value.
				/// </summary>
				/// <param name="node">The destination node to read the descriptor from. This may be a normal AURORA node or the bootloader.</param>
				/// <param name="descriptorId">The 16bit descriptor ID.</param>
				/// <param name="entryNumber">The 8bit entry number of the descriptor to read.</param>
				/// <returns>The unsigned 16 bit value stored in the descriptor.</returns>
				public ushort ReadUShortDescriptorEntry(AurNode node, AurDescriptorID descriptorId, byte entryNumber)
				{
						// The base call's result is cast to ushort again, so the value returned
						// here is always read as 0 to 65535 whatever signed type the base returns;
						// a raw 0xFFFF stays 65535 rather than becoming -1.
						return (ushort)base.ReadUShortDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
				}

				/// <summary>
				/// Read a descriptor entry as signed 16 bit value.
				/// </summary>
				/// <param name="node">The destination node to read the descriptor from. This may be a normal AURORA node or the bootloader.</param>
				/// <param name="descriptorId">The 16bit descriptor ID.</param>
				/// <param name="entryNumber">The 8bit entry number of the descriptor to read.</param>
				/// <returns>The signed 16 bit value stored in the descriptor.</returns>
				public short ReadShortDescriptorEntry(AurNode node, AurDescriptorID descriptorId, byte entryNumber)
				{
						return base.ReadShortDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
				}

				/// <summary>
				/// Read a descriptor entry as 32 bit value.
				/// </summary>
				/// <param name="node">The destination node to read the descriptor from. This may be a normal AURORA node or the bootloader.</param>
				/// <param name="descriptorId">The 16bit descriptor ID.</param>
				/// <param name="entryNumber">The 8bit entry number of the descriptor to read.</param>
				/// <returns>The 32 bit value stored in the descriptor.</returns>
				public int ReadLongDescriptorEntry(AurNode node, AurDescriptorID descriptorId, byte entryNumber)
				{
						return base.ReadLongDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
				}

				/// <summary>
				/// Read a descriptor entry as a 32-bit float value.
				/// </summary>
				/// <param name="node">The destination node to read the descriptor from. This may be a normal AURORA node or the bootloader.</param>
				/// <param name="descriptorId">The 16bit descriptor ID.</param>
				/// <param name="entryNumber">The 8bit entry number of the descriptor to read.</param>
				/// <returns>The 32-bit float value stored in the descriptor.</returns>
				public float ReadFloatDescriptorEntry(AurNode node, AurDescriptorID descriptorId, byte entryNumber)
				{
						return base.ReadFloatDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
				}

				/// <summary>
				/// Read a descriptor entry which contains text (UTF-8 encoded without termination). This method will read the whole descriptor and extract the string using the given entry number.
				/// </summary>
				/// <param name="node">The destination node to read the descriptor from. This may be a normal AURORA node or the bootloader.</param>
				/// <param name="descriptorId">The 16bit descriptor ID.</param>
				/// <param name="entryNumber">The 8bit entry number of the descriptor to read.</param>
				/// <returns>The UTF8 encoded descriptor entry.</returns>
				public string ReadTextDescriptorEntry(AurNode node, AurDescriptorID descriptorId, byte entryNumber)
				{
						// Reads the whole descriptor and cuts out one entry, so it costs more bus
						// traffic than the scalar reads.
						return base.ReadTextDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
				}

				/// <summary>
				/// Read a descriptor entry as byte array. This method will read the whole descriptor and extract the byte array using the given entry number.
				/// </summary>
				/// <param name="node">The destination node to read the descriptor from. This may be a normal AURORA node or the bootloader.</param>
				/// <param name="descriptorId">The 16bit descriptor ID.</param>
				/// <param name="entryNumber">The 8bit entry number of the descriptor to read.</param>
				/// <returns>A byte array of the descriptor's entry.</returns>
				public byte[] ReadDescriptorEntry(AurNode node, AurDescriptorID descriptorId, byte entryNumber)
				{
						// Like the text read this fetches the complete descriptor before
						// extracting the entry bytes.
						return base.ReadDescriptorEntry((short)node, (ushort)descriptorId, entryNumber);
				}

				/// <summary>
				/// Locks the descriptor of a node. This is required after one or multiple descriptor entry write operations.
				/// </summary>
				/// <param name="node">The destination node to read the descriptor from. This may be a normal AURORA node or the bootloader.</param>
				public void LockDescriptor(AurNode node)
				{
						// Call this after the last write of a batch, not after each one, so that
						// several entries can be written within one unlock/lock pair.
						base.LockDescriptor((short)node);
				}

				/// <summary>
				/// Unlocks the descriptor of a node. This is required before one or multiple descriptor entry write operations.<br/>
				/// </summary>
				/// <param name="node">The destination node to read the descriptor from. This may be a normal AURORA node or the bootloader.</param>
				public void UnlockDescriptor(AurNode node)
				{
						// Must precede any WriteDescriptorEntry on the same node; the order
						// unlock, write, lock, then UpdateDescriptor where needed is kept by the
						// caller, not here.
						base.UnlockDescriptor((short)node);
				}

				/// <summary>
				/// Verify the descriptor of a node. This will take the values stored as entry in the descriptor for other resources, 
				/// e.g. logging channel list and will notify the node. This is required after one or multiple descriptor entry write 
				/// operations on very specific entries. Otherwise the behaviour of the node isn't changed immediately.
				/// </summary>
				/// <param name="node">The destination node to read the descriptor from. This may be a normal AURORA node or the bootloader.</param>
				public void UpdateDescriptor(AurNode node)
				{
						// Only needed for entries the node copies into other resources; plain
						// value entries take effect without it.
						base.UpdateDescriptor((short)node);
				}

				/// <summary>
				/// Write a descriptor entry with the given value. The value must match the format specified in the CAN29 protocol. This is 
				/// the raw value without any conversion e. g. as 32 bit value. It must be unlocked to write whole descriptor or the single entry.
				/// </summary>
				/// <param name="node">The destination node to write the descriptor to. This may be a normal AURORA node or the bootloader.</param>
				/// <param name="descriptorId">The 16bit descriptor ID.</param>
				/// <param name="entryNumber">The 8bit entry number of the descriptor to write.</param>
				/// <param name="format">The format type of the data according to CAN29 protocol, e.g. Byte will expect byte.</param>
				/// <param name="data">The value to store in the descriptor.</param>
				public void WriteDescriptorEntry(AurNode node, AurDescriptorID descriptorId, byte entryNumber, Can29DescriptorEntryDataFormat format, object data)
				{
						// The data object is passed through unchanged, so its runtime type has to
						// match the format argument; this wrapper performs no conversion or check
						// of its own.
						base.WriteDescriptorEntry((short)node, (ushort)descriptorId, entryNumber, format, data);
				}

#endregion
		}
}
