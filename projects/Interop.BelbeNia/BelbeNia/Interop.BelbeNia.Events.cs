// Declarations the 005 files use but do not hold: the coclass interfaces, the event interfaces,
// the remaining event delegates (signatures from _IPortEvents / _IMonitorEvents) and the port
// settings properties the callers read and write.
namespace BelbeNia
{
	public interface Port : IPort, _IPortEvents_Event
	{
	}

	public interface Simulation : ISimulation
	{
	}

	public partial interface IPort
	{
		CZCom_PortType PortType { get; set; }
		int PortNumber { get; set; }
		int Baudrate { get; set; }
		short DataBits { get; set; }
		sbyte Parity { get; set; }
		short StopBits { get; set; }
		bool bHandshake { get; set; }
		bool bXonXoff { get; set; }
		sbyte TerminationChar { get; set; }
		CZCom_FormatFilter FormatFilter { get; set; }
		CZCom_ReceiveMode ReceiveMode { get; set; }
		int SyncTimeOut { get; set; }
		string USBProductName { get; }
		bool IsConnected { get; }
		bool IsConnectionReady { get; }
	}

	public delegate void _IPortEvents_ReceivedEventHandler(object vData);

	public delegate void _IPortEvents_ReceivedSyncEventHandler(object vData, short sPID);

	public delegate void _IPortEvents_ErrorDescriptionEventHandler(short sPID, string sError);

	public delegate void _IPortEvents_ErrorEventHandler(CZCom_Error ErrorNbr, short sPID, string sError);

	public delegate void _IMonitorEvents_MonitorASCIIEventHandler(CZCom_MonitorMode MonMode, short PortNbr, CZCom_Error ErrorStateNbr, string stText);

	public delegate void _IMonitorEvents_MonitorRawDataEventHandler(CZCom_MonitorMode MonMode, short PortNbr, string stTime, object vData);

	public interface _IPortEvents_Event
	{
		event _IPortEvents_ReceivedCharEventHandler ReceivedChar;
		event _IPortEvents_ReceivedEventHandler Received;
		event _IPortEvents_ReceivedSyncEventHandler ReceivedSync;
		event _IPortEvents_ReceivedCANMessageEventHandler ReceivedCANMessage;
		event _IPortEvents_ReceivedCANMessageSyncEventHandler ReceivedCANMessageSync;
		event _IPortEvents_ErrorNumberEventHandler ErrorNumber;
		event _IPortEvents_ErrorDescriptionEventHandler ErrorDescription;
		event _IPortEvents_ErrorEventHandler Error;
	}

	public interface _IMonitorEvents_Event
	{
		event _IMonitorEvents_MonitorASCIIEventHandler MonitorASCII;
		event _IMonitorEvents_MonitorRawDataEventHandler MonitorRawData;
		event _IMonitorEvents_MonitorMessageEventHandler MonitorMessage;
		event _IMonitorEvents_MonitorPIDEventHandler MonitorPID;
	}

	/// <summary>Serial parity setting of an RS-232 port (the serial device control values).</summary>
	public enum PORT_PARITY_Enum
	{
		NOPARITY = 0,
		ODDPARITY = 1,
		EVENPARITY = 2,
		MARKPARITY = 3,
		SPACEPARITY = 4
	}

	/// <summary>Serial stop-bit setting of an RS-232 port.</summary>
	public enum PORT_STOPBITS_Enum
	{
		ONESTOPBIT = 0,
		ONE5STOPBITS = 1,
		TWOSTOPBITS = 2
	}
}
