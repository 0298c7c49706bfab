// Stand-in for the CAN communication server's bus monitor coclass BelbeNia.MonitorClass (COM
// server, not available here). It sees every message that goes over the simulated bus
// (SimulatedBus.cs), in this process or another, and raises MonitorMessage (SendMsg/ReceiveMsg) for it.
using System;
using System.Text;

namespace BelbeNia
{
	public class MonitorClass : MarshalByRefObject, _IMonitorEvents_Event
	{
		public event _IMonitorEvents_MonitorASCIIEventHandler MonitorASCII;
		public event _IMonitorEvents_MonitorRawDataEventHandler MonitorRawData;
		public event _IMonitorEvents_MonitorMessageEventHandler MonitorMessage;
		public event _IMonitorEvents_MonitorPIDEventHandler MonitorPID;

		public MonitorClass()
		{
			SimulatedBus.AddMonitor(this);
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		internal void Show(CZCom_MonitorMode mode, short portNo, string time, CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data)
		{
			_IMonitorEvents_MonitorMessageEventHandler message = MonitorMessage;
			_IMonitorEvents_MonitorASCIIEventHandler ascii = MonitorASCII;
			try
			{
				if (message != null)
					message(mode, portNo, time, msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data);
				// the ASCII event reports the ASCII modes (errors, states), not the messages
				if (ascii != null && mode < CZCom_MonitorMode.CZCom_MonitorMode_SendMsg)
				{
					StringBuilder text = new StringBuilder(String.Format("{0:X2}>{1:X2} {2:X2} {3:X2} {4:X2} [{5}]", sourceAddr, destAddr, cmdClass, cmdNr, subNr, pid));
					if (data is byte[])
						text.Append(" " + BitConverter.ToString((byte[])data).Replace('-', ' '));
					else if (data is string)
						text.Append(" " + data);
					ascii(mode, portNo, CZCom_Error.CZCom_Error_NoError, text.ToString());
				}
			}
			catch
			{
				// a monitor client that went away must not disturb the bus
			}
		}
	}
}
