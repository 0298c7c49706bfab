/*
 * Describes how a user port is connected, numbered as in the COM wrapper library.
 */
namespace Interop.RTWrapperLib
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("4AA7E5C8-B15C-4227-A88B-83DD4593BADC", "Interop.RTWrapperLib.enumUserPortConnection")]
    public enum enumUserPortConnection
    {
        eFrontPortConnectedSubHd26 = 1,
        /// <summary>
        /// Each nonzero member is a separate bit, so values can be OR-combined; eNotConnected is
        /// zero, the empty set.
        /// </summary>
        eHasAnalogPorts = 0x10,
        eNotConnected = 0,
        eRearPortISGAdapter = 0x40,
        eRearPortISGConnectedSubHd26 = 4,
        eRearPortISGConnectedSubHd44 = 8,
        eRearPortUserPortAdapter = 0x80,
        eRearPortConnectedSubHd15 = 2,
        eUndefinedConnection = 0x20
    }
}
