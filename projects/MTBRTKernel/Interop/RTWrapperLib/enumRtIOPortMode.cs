/*
 * Gives the direction mode of an I/O port, numbered as in the COM wrapper library.
 */
namespace Interop.RTWrapperLib
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("4AA7E5C8-B15C-4227-A88B-83DD4593BADC", "Interop.RTWrapperLib.enumRtIOPortMode")]
    public enum enumRtIOPortMode
    {
        /// <summary>
        /// Invalid is -1, so default(enumRtIOPortMode) is eRtIOPortMode_In rather than invalid.
        /// </summary>
        eRtIOPortMode_In = 0,
        eRtIOPortMode_InOut = 2,
        eRtIOPortMode_Invalid = -1,
        eRtIOPortMode_Out = 1
    }
}
