// Stand-in for the CAN communication server's bus monitor coclass BelbeNia.MonitorClass (COM
// server, not available here). It offers the monitor events; with no server behind it nothing
// is monitored, so they are never raised.
using System;

namespace BelbeNia
{
	public class MonitorClass : MarshalByRefObject, _IMonitorEvents_Event
	{
		public event _IMonitorEvents_MonitorASCIIEventHandler MonitorASCII;
		public event _IMonitorEvents_MonitorRawDataEventHandler MonitorRawData;
		public event _IMonitorEvents_MonitorMessageEventHandler MonitorMessage;
		public event _IMonitorEvents_MonitorPIDEventHandler MonitorPID;
	}
}
