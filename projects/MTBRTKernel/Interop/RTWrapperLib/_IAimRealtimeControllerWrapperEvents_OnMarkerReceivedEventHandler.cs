/*
 * Delegate signature for the controller's marker-received COM event, which carries an int marker
 * ID and a double time.
 */
using System.Runtime.InteropServices;

namespace Interop.RTWrapperLib
{
	[TypeIdentifier("4AA7E5C8-B15C-4227-A88B-83DD4593BADC", "Interop.RTWrapperLib._IAimRealtimeControllerWrapperEvents_OnMarkerReceivedEventHandler")]
	public delegate void _IAimRealtimeControllerWrapperEvents_OnMarkerReceivedEventHandler([In] int MarkerID, [In] double MarkerTime);
}
