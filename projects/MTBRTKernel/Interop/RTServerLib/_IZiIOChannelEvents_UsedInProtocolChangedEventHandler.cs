/*
 * Delegate for a COM event whose handlers receive a single bool argument, vbUsed; TypeIdentifier
 * makes the type equivalent across assemblies.
 */
using System.Runtime.InteropServices;


namespace Interop.RTServerLib
{
	[TypeIdentifier("DBA49980-2AA3-4835-B955-E576183E10EC", "Interop.RTServerLib._IZiIOChannelEvents_UsedInProtocolChangedEventHandler")]
	public delegate void _IZiIOChannelEvents_UsedInProtocolChangedEventHandler(bool vbUsed);
}
