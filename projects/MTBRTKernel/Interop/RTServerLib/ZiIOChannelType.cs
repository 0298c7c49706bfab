/*
 * Lists the channel kinds that AddChannel accepts; TypeIdentifier matches this local enum to the
 * COM library's enum.
 */
namespace Interop.RTServerLib
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("DBA49980-2AA3-4835-B955-E576183E10EC", "Interop.RTServerLib.ZiIOChannelType")]
    public enum ZiIOChannelType
    {
        /// <summary>
        /// Members are out of numeric order, and the numbers are what pass to COM;
        /// default(ZiIOChannelType) is ziIOChannelTypeDigitalOut, not Unknown.
        /// </summary>
        ziIOChannelTypeAnalogIn = 4,
        ziIOChannelTypeAnalogOut = 5,
        ziIOChannelTypeDigitalIn = 1,
        ziIOChannelTypeDigitalMultiIn = 3,
        ziIOChannelTypeDigitalMultiOut = 2,
        ziIOChannelTypeDigitalOut = 0,
        ziIOChannelTypeUnknown = 6
    }
}
