/*
 * Holds user port configuration values from the COM wrapper library; apart from zero, each member
 * is a distinct single bit.
 */
namespace Interop.RTWrapperLib
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("4AA7E5C8-B15C-4227-A88B-83DD4593BADC", "Interop.RTWrapperLib.enumUserPortConfiguration")]
    public enum enumUserPortConfiguration
    {
        eUserPortInvalid = 0,
        eUserPortPCIe = 1,
        /// <summary>
        /// Bits can be OR-combined, e.g. DigIoEnable 8 | DigIoGroup1IsOutput 0x20 = 0x28; without
        /// [Flags], ToString of such a value prints the number.
        /// </summary>
        eUserPortPCIeG1AdcOnRearPort = 0x400,
        eUserPortPCIeG1DacOnRearPort = 0x200,
        eUserPortPCIeG1DigInEnable = 0x10,
        eUserPortPCIeG1DigIoEnable = 8,
        eUserPortPCIeG1DigIoGroup1IsOutput = 0x20,
        eUserPortPCIeG1DigIoGroup2IsOutput = 0x40,
        eUserPortPCIeG1DigIoGroup3IsOutput = 0x80,
        eUserPortPCIeG1DigIoGroup4IsOutput = 0x100,
        eUserPortPCIeG1DigIoOnRearPort = 4,
        eUserPortPCIeG1LogicLevel5V = 2
    }
}
