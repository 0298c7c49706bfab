/*
 * Delegate for a COM event that passes lClientCount by reference, so a handler can read the count
 * and replace it.
 */
using System.Runtime.InteropServices;


namespace Interop.RTServerLib
{
	[TypeIdentifier("DBA49980-2AA3-4835-B955-E576183E10EC", "Interop.RTServerLib._IZiLowLevelProtocolServerEvents_CheckClientCountEventHandler")]
	public delegate void _IZiLowLevelProtocolServerEvents_CheckClientCountEventHandler(ref int lClientCount);
}
