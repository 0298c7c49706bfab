// Stand-in for the CAN communication server's port coclass BelbeNia.PortClass (COM server, not
// available here; its [ComImport] declaration is 005 Interop.BelbeNia.5.cs). No server runs behind
// it: the port keeps the settings it is given, hands out process IDs, never opens, and every
// send or request answers false.
using System;

namespace BelbeNia
{
	public class PortClass : MarshalByRefObject, Port
	{
		private string m_Address = "";
		private short m_LastProcID;
		private short m_LockProcID;

		public event _IPortEvents_ReceivedCharEventHandler ReceivedChar;
		public event _IPortEvents_ReceivedEventHandler Received;
		public event _IPortEvents_ReceivedSyncEventHandler ReceivedSync;
		public event _IPortEvents_ReceivedCANMessageEventHandler ReceivedCANMessage;
		public event _IPortEvents_ReceivedCANMessageSyncEventHandler ReceivedCANMessageSync;
		public event _IPortEvents_ErrorNumberEventHandler ErrorNumber;
		public event _IPortEvents_ErrorDescriptionEventHandler ErrorDescription;
		public event _IPortEvents_ErrorEventHandler Error;

		public CZCom_PortType PortType { get; set; }
		public int PortNumber { get; set; }
		public int Baudrate { get; set; }
		public short DataBits { get; set; }
		public sbyte Parity { get; set; }
		public short StopBits { get; set; }
		public bool bHandshake { get; set; }
		public bool bXonXoff { get; set; }
		public sbyte TerminationChar { get; set; }
		public CZCom_FormatFilter FormatFilter { get; set; }
		public CZCom_ReceiveMode ReceiveMode { get; set; }
		public int SyncTimeOut { get; set; }
		public string IPAddress { get { return m_Address; } }
		public string USBProductName { get { return m_Address; } }
		public bool IsConnected { get { return false; } }
		public bool IsConnectionReady { get { return false; } }

		public void set_IPAddress(object pVal) { m_Address = Convert.ToString(pVal); }
		public bool get_IsRS232PortAvailable(int PortNbr) { return false; }
		public short GetProcID() { return ++m_LastProcID; }
		public bool ReleaseProcID(short sPID) { return true; }
		public bool Disconnect(short sPID) { return true; }

		public bool LockPort(short sPID)
		{
			if (m_LockProcID != 0 && m_LockProcID != sPID)
			{
				return false;
			}
			m_LockProcID = sPID;
			return true;
		}

		public bool UnLockPort(short sPID)
		{
			if (m_LockProcID != sPID)
			{
				return false;
			}
			m_LockProcID = 0;
			return true;
		}

		public bool Connect(short sPID, CZCom_PortType portType, int PortNbr, object Addr_Baudr) { return ConnectSync(sPID, portType, PortNbr, Addr_Baudr); }

		/// <summary>Keeps the settings; the port does not open (no CAN server).</summary>
		public bool ConnectSync(short sPID, CZCom_PortType portType, int PortNbr, object Addr_Baudr)
		{
			if (portType != CZCom_PortType.CZCom_PortType_Unchanged)
			{
				PortType = portType;
			}
			PortNumber = PortNbr;
			if (Addr_Baudr is int)
			{
				Baudrate = (int)Addr_Baudr;
			}
			else if (Addr_Baudr is string)
			{
				m_Address = (string)Addr_Baudr;
			}
			return false;
		}

		public bool SendChar(short c) { return false; }
		public bool Send(object var, short sPID) { return false; }
		public bool SendSync(object var, int lTimeOut, short sPID) { return false; }
		public bool SendMessage(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, short sPID, object vData) { return false; }
		public bool SendMessageSync(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, short sPID, object vData, int lTimeOut) { return false; }
		public bool SendSubbus(short SubbusAddr, object var, short sPID) { return false; }
		public bool SendSyncSubbus(short SubbusAddr, object var, int lTimeOut, short sPID) { return false; }
		public bool SendMessageSubbus(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short SubbusAddr, short CmdClass, short CmdNbr, short sSubNr, short sPID, object vData) { return false; }
		public bool SendMessageSyncSubbus(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short SubbusAddr, short Cmdass, short CmdNbr, short sSubNr, short sPID, object vData, int lTimeOut) { return false; }
		public bool SendReadCan11(string SendData, out string pReadData, short sPID) { pReadData = null; return false; }
		public bool SendReadCan11Msg(short DestAddr, short SourceAddr, string SendData, out string pReadData, short sPID) { pReadData = null; return false; }
		public bool SendReadCan11Subbus(short SubbusAddr, string SendData, out string pReadData, short sPID) { pReadData = null; return false; }
		public bool SendReadCan11MsgSubbus(short DestAddr, short SourceAddr, short SubbusAddr, string SendData, out string pReadData, short sPID) { pReadData = null; return false; }
		public bool SendReadCan29(object vData, out object pReadData, short sPID, int lTimeOut) { pReadData = null; return false; }
		public bool SendReadCan29Msg(short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, object vData, out object pReadData, short sPID, int lTimeOut) { pReadData = null; return false; }
		public bool SendReadCan29Subbus(short SubbusAddr, object vData, out object pReadData, short sPID, int lTimeOut) { pReadData = null; return false; }
		public bool SendReadCan29MsgSubbus(short SubbusAddr, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, object vData, out object pReadData, short sPID, int lTimeOut) { pReadData = null; return false; }
		public int SearchUSBDevices() { return 0; }
		public bool UpdateUsedProperties() { return false; }
		public bool SendReadString(string SendData, out string pReadData, short sPID, int lTimeOut) { pReadData = null; return false; }
		public bool GetUSBDeviceProperties(int Number, out short pPoductId, out string pName, out string pSerialNumber) { pPoductId = 0; pName = null; pSerialNumber = null; return false; }
		public bool SendSyncOutCan11(string SendData, short sPID) { return false; }
		public bool SendSyncOutCan11Msg(short DestAddr, short SourceAddr, string SendData, short sPID) { return false; }
		public bool SendSyncOutCan29(object vData, short sPID) { return false; }
		public bool SendSyncOutCan29Msg(short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, object vData, short sPID) { return false; }
		public bool SendSyncOut(object var, short sPID) { return false; }
		public bool SendSyncOutMessage(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, short sPID, object vData) { return false; }
		public int SearchMDSDevices() { return 0; }
		public bool GetMDSProperties(int Number, out short pPortNumber, out string pSerialNumber) { pPortNumber = 0; pSerialNumber = null; return false; }
		public bool GetMDSSerialNumber(int PortNumber, out string pSerialNumber) { pSerialNumber = null; return false; }
		public bool GetMDSPort(string SerialNumber, out short pPortNumber) { pPortNumber = 0; return false; }
		public bool GetMDSFirmwareVersion(int PortNumber, out string pFirmwareVersion) { pFirmwareVersion = null; return false; }
		public int SearchFFIDevices() { return 0; }
		public bool GetFFIProperties(int Number, out short pPortNumber, out string pSerialNumber) { pPortNumber = 0; pSerialNumber = null; return false; }
		public bool GetFFISerialNumber(int PortNumber, out string pSerialNumber) { pSerialNumber = null; return false; }
		public bool GetFFIPort(string SerialNumber, out short pPortNumber) { pPortNumber = 0; return false; }
		public bool GetFFIFirmwareVersion(int PortNumber, out string pFirmwareVersion) { pFirmwareVersion = null; return false; }
		public int SearchHidDevices() { return 0; }
		public bool GetHidDeviceProperties(int Number, out short pVendorId, out short pPoductId, out string pSerialNumber) { pVendorId = 0; pPoductId = 0; pSerialNumber = null; return false; }
		public bool SendReadHID(object vData, out object pReadData, int lTimeOut) { pReadData = null; return false; }
		public bool ReadHID(byte Command, out byte pReadParam, int lTimeOut) { pReadParam = 0; return false; }
		public bool SetHID(byte Command, byte Param, int lTimeOut) { return false; }
		public bool SendRawLowLevel(object Command, short sPID) { return false; }
		public bool SendSyncOutRawLowLevel(object Command, short sPID) { return false; }
		public bool SendReadRawLowLevel(object Command, int AnswerLength, out object pAnswer, short sPID) { pAnswer = null; return false; }
		public bool SendRawHighLevel(string Command, short sPID) { return false; }
		public bool SendSyncOutRawHighLevel(string Command, short sPID) { return false; }
		public bool SendReadRawHighLevel(string Command, out string pAnswer, short sPID) { pAnswer = null; return false; }
		public bool SendSyncOutMacLowLevel(object Command, short sPID) { return false; }
		public bool SendMacLowLevel(object Command, short sPID) { return false; }
		public bool SendReadMacLowLevel(object Command, int AnswerLength, out object pAnswer, short sPID) { pAnswer = null; return false; }
		public bool SendMacHighLevel(string Command, short sPID) { return false; }
		public bool SendSyncOutMacHighLevel(string Command, short sPID) { return false; }
		public bool SendReadMacHighLevel(string Command, out string pAnswer, short sPID) { pAnswer = null; return false; }
		public bool SendMac6000(short DevAddr, short CmdNbr, short sIndex, object vData, short sPID) { return false; }
		public bool SendSyncOutMac6000(short DevAddr, short CmdNbr, short sIndex, object vData, short sPID) { return false; }
		public bool SendReadMac6000(short DevAddr, short CmdNbr, short sIndex, object vData, out object pAnswer, short sPID) { pAnswer = null; return false; }
		public bool SendMacRequest(byte request, short sPID) { return false; }
		public bool SendRaw(object Command) { return false; }
		public bool SendSyncOutRaw(object Command) { return false; }
		public bool SendReadRaw(object Command, int AnswerLength, out object pAnswer, int lTimeOut) { pAnswer = null; return false; }
		public bool SendReadToCharacterRaw(object Command, short TerminationChar, out object pAnswer, int lTimeOut) { pAnswer = null; return false; }
	}
}
