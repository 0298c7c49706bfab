// Stand-in for the CAN communication server's port coclass BelbeNia.PortClass (COM server, not
// available here; its [ComImport] declaration is projects/Interop.BelbeNia/BelbeNia/Interop.BelbeNia.PortClass.cs). The port keeps the
// settings it is given and hands out process IDs; it opens when a simulated device is attached to
// its port type and number on the in-process bus (SimulatedBus.cs). CAN29 messages go to that
// device, its answers come back as the read result or as ReceivedCANMessageSync (answers during
// the send) and ReceivedCANMessage (later ones); answers to a plain text Send are also raised as
// Received (raw data, as the MDS devices read them). CAN11 and serial text requests go the same way
// with the text as data (message types CAN11, String, MAC_HIGH), MAC low level frames, USB-HID
// reports and raw bytes as bytes (MAC_LOW, HID, Raw). Other requests answer false (nobody answers).
// The USB device search finds the simulated devices on USB ports, a port's number as product ID.
using System;
using System.Collections;
using System.Text;

namespace BelbeNia
{
	public class PortClass : MarshalByRefObject, Port
	{
		private string m_Address = "";
		private short m_LastProcID;
		private short m_LockProcID;
		private ISimulatedNode m_Node;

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
		public bool IsConnected { get { return m_Node != null; } }
		public bool IsConnectionReady { get { return m_Node != null; } }

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void set_IPAddress(object pVal) { m_Address = Convert.ToString(pVal); }
		public bool get_IsRS232PortAvailable(int PortNbr) { return false; }
		public short GetProcID() { return ++m_LastProcID; }
		public bool ReleaseProcID(short sPID) { return true; }
		public bool Disconnect(short sPID)
		{
			m_Node = null;
			return true;
		}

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

		/// <summary>Keeps the settings; opens if a simulated device is attached to the port.</summary>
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
			m_Node = SimulatedBus.Find(PortType, PortNumber);
			return m_Node != null;
		}

		/// <summary>
		/// Sends a CAN29 message to the device on the port. Answers given during the send are
		/// collected in answers (null: raised as ReceivedCANMessageSync), later ones are raised as
		/// ReceivedCANMessage.
		/// </summary>
		private bool Deliver(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNbr, short subNr, short pid, object data, ArrayList answers)
		{
			ISimulatedNode node = m_Node;
			if (node == null)
				return false;
			ArrayList during = new ArrayList();
			bool sending = true;
			SimulatedBus.Monitor(CZCom_MonitorMode.CZCom_MonitorMode_SendMsg, PortNumber, msgType, destAddr, sourceAddr, cmdClass, cmdNbr, subNr, pid, data);
			node.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNbr, subNr, pid, data,
				delegate(CZCom_MessageType t, short d, short s, short c, short n, short sn, short p, object v)
				{
					SimulatedBus.Monitor(CZCom_MonitorMode.CZCom_MonitorMode_ReceiveMsg, PortNumber, t, d, s, c, n, sn, p, v);
					_IPortEvents_ReceivedEventHandler received = Received;
					if (answers == null && t == CZCom_MessageType.CZCom_MessageType_String && received != null)
						received(v);
					lock (during)
					{
						if (sending)
						{
							during.Add(new object[] { t, d, s, c, n, sn, p, v });
							return;
						}
					}
					_IPortEvents_ReceivedCANMessageEventHandler handler = ReceivedCANMessage;
					if (handler != null)
						handler(t, d, s, c, n, sn, p, v);
				});
			lock (during)
			{
				sending = false;
			}
			foreach (object[] m in during)
			{
				if (answers != null && answers.Count == 0)
				{
					answers.Add(m[7]);
					continue;
				}
				_IPortEvents_ReceivedCANMessageSyncEventHandler handler = ReceivedCANMessageSync;
				if (handler != null)
					handler((CZCom_MessageType)m[0], (short)m[1], (short)m[2], (short)m[3], (short)m[4], (short)m[5], (short)m[6], m[7]);
			}
			return true;
		}

		public bool SendChar(short c) { return false; }
		public bool Send(object var, short sPID) { return Deliver(CZCom_MessageType.CZCom_MessageType_String, 0, 0, 0, 0, 0, sPID, var, null); }
		public bool SendSync(object var, int lTimeOut, short sPID) { return false; }
		public bool SendMessage(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, short sPID, object vData) { return Deliver(MsgType, DestAddr, SourceAddr, CmdClass, CmdNbr, sSubNr, sPID, vData, null); }
		public bool SendMessageSync(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, short sPID, object vData, int lTimeOut) { return false; }
		public bool SendSubbus(short SubbusAddr, object var, short sPID) { return false; }
		public bool SendSyncSubbus(short SubbusAddr, object var, int lTimeOut, short sPID) { return false; }
		public bool SendMessageSubbus(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short SubbusAddr, short CmdClass, short CmdNbr, short sSubNr, short sPID, object vData) { return SendMessage(MsgType, DestAddr, SourceAddr, CmdClass, CmdNbr, sSubNr, sPID, vData); }
		public bool SendMessageSyncSubbus(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short SubbusAddr, short Cmdass, short CmdNbr, short sSubNr, short sPID, object vData, int lTimeOut) { return false; }
		public bool SendReadCan11(string SendData, out string pReadData, short sPID) { return SendReadText(CZCom_MessageType.CZCom_MessageType_CAN11, 0, 0, SendData, out pReadData, sPID); }
		public bool SendReadCan11Msg(short DestAddr, short SourceAddr, string SendData, out string pReadData, short sPID) { return SendReadText(CZCom_MessageType.CZCom_MessageType_CAN11, DestAddr, SourceAddr, SendData, out pReadData, sPID); }
		public bool SendReadCan11Subbus(short SubbusAddr, string SendData, out string pReadData, short sPID) { return SendReadCan11(SendData, out pReadData, sPID); }
		public bool SendReadCan11MsgSubbus(short DestAddr, short SourceAddr, short SubbusAddr, string SendData, out string pReadData, short sPID) { return SendReadCan11Msg(DestAddr, SourceAddr, SendData, out pReadData, sPID); }

		/// <summary>A text request (CAN11 or serial string): the first answer is the read result (bytes as ASCII text).</summary>
		private bool SendReadText(CZCom_MessageType msgType, short destAddr, short sourceAddr, string data, out string answer, short pid)
		{
			ArrayList answers = new ArrayList();
			answer = null;
			if (!Deliver(msgType, destAddr, sourceAddr, 0, 0, 0, pid, data, answers) || answers.Count == 0)
				return false;
			answer = answers[0] is byte[] ? Encoding.ASCII.GetString((byte[])answers[0]) : answers[0] as string;
			return true;
		}
		public bool SendReadCan29(object vData, out object pReadData, short sPID, int lTimeOut) { pReadData = null; return false; }
		public bool SendReadCan29Msg(short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, object vData, out object pReadData, short sPID, int lTimeOut)
		{
			ArrayList answers = new ArrayList();
			pReadData = null;
			if (!Deliver(CZCom_MessageType.CZCom_MessageType_CAN29, DestAddr, SourceAddr, CmdClass, CmdNbr, sSubNr, sPID, vData, answers) || answers.Count == 0)
				return false;
			pReadData = answers[0];
			return true;
		}
		public bool SendReadCan29Subbus(short SubbusAddr, object vData, out object pReadData, short sPID, int lTimeOut) { pReadData = null; return false; }
		public bool SendReadCan29MsgSubbus(short SubbusAddr, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, object vData, out object pReadData, short sPID, int lTimeOut) { return SendReadCan29Msg(DestAddr, SourceAddr, CmdClass, CmdNbr, sSubNr, vData, out pReadData, sPID, lTimeOut); }
		/// <summary>The USB devices present: the simulated devices attached to a USB port, whose number is their product ID.</summary>
		public int SearchUSBDevices() { return SimulatedBus.Ports(CZCom_PortType.CZCom_PortType_USB).Length; }
		public bool UpdateUsedProperties() { return false; }
		public bool SendReadString(string SendData, out string pReadData, short sPID, int lTimeOut) { return SendReadText(CZCom_MessageType.CZCom_MessageType_String, 0, 0, SendData, out pReadData, sPID); }
		/// <summary>The product ID (its port number) of the Number-th USB device SearchUSBDevices found; no name or serial number.</summary>
		public bool GetUSBDeviceProperties(int Number, out short pPoductId, out string pName, out string pSerialNumber)
		{
			int[] ports = SimulatedBus.Ports(CZCom_PortType.CZCom_PortType_USB);
			pPoductId = Number < ports.Length ? (short)ports[Number] : (short)0;
			pName = "";
			pSerialNumber = "";
			return Number < ports.Length;
		}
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
		public bool SendReadHID(object vData, out object pReadData, int lTimeOut)
		{
			ArrayList answers = new ArrayList();
			pReadData = null;
			if (!Deliver(CZCom_MessageType.CZCom_MessageType_HID, 0, 0, 0, 0, 0, 0, vData, answers) || answers.Count == 0)
				return false;
			pReadData = answers[0];
			return true;
		}
		public bool ReadHID(byte Command, out byte pReadParam, int lTimeOut) { pReadParam = 0; return false; }
		public bool SetHID(byte Command, byte Param, int lTimeOut) { return false; }
		public bool SendRawLowLevel(object Command, short sPID) { return false; }
		public bool SendSyncOutRawLowLevel(object Command, short sPID) { return Deliver(CZCom_MessageType.CZCom_MessageType_Raw, 0, 0, 0, 0, 0, sPID, Command, null); }
		public bool SendReadRawLowLevel(object Command, int AnswerLength, out object pAnswer, short sPID) { pAnswer = null; return false; }
		public bool SendRawHighLevel(string Command, short sPID) { return false; }
		public bool SendSyncOutRawHighLevel(string Command, short sPID) { return false; }
		public bool SendReadRawHighLevel(string Command, out string pAnswer, short sPID) { pAnswer = null; return false; }
		public bool SendSyncOutMacLowLevel(object Command, short sPID) { return SendMacLowLevel(Command, sPID); }
		public bool SendMacLowLevel(object Command, short sPID) { return Deliver(CZCom_MessageType.CZCom_MessageType_MAC_LOW, 0, 0, 0, 0, 0, sPID, Command, null); }
		public bool SendReadMacLowLevel(object Command, int AnswerLength, out object pAnswer, short sPID)
		{
			ArrayList answers = new ArrayList();
			pAnswer = null;
			if (!Deliver(CZCom_MessageType.CZCom_MessageType_MAC_LOW, 0, 0, 0, 0, 0, sPID, Command, answers) || answers.Count == 0)
				return false;
			pAnswer = answers[0];
			return true;
		}
		public bool SendMacHighLevel(string Command, short sPID) { return Deliver(CZCom_MessageType.CZCom_MessageType_MAC_HIGH, 0, 0, 0, 0, 0, sPID, Command, null); }
		public bool SendSyncOutMacHighLevel(string Command, short sPID) { return false; }
		public bool SendReadMacHighLevel(string Command, out string pAnswer, short sPID) { return SendReadText(CZCom_MessageType.CZCom_MessageType_MAC_HIGH, 0, 0, Command, out pAnswer, sPID); }
		public bool SendMac6000(short DevAddr, short CmdNbr, short sIndex, object vData, short sPID) { return false; }
		public bool SendSyncOutMac6000(short DevAddr, short CmdNbr, short sIndex, object vData, short sPID) { return false; }
		public bool SendReadMac6000(short DevAddr, short CmdNbr, short sIndex, object vData, out object pAnswer, short sPID) { pAnswer = null; return false; }
		public bool SendMacRequest(byte request, short sPID) { return false; }
		public bool SendRaw(object Command) { return false; }
		public bool SendSyncOutRaw(object Command) { return Deliver(CZCom_MessageType.CZCom_MessageType_Raw, 0, 0, 0, 0, 0, 0, Command, null); }
		public bool SendReadRaw(object Command, int AnswerLength, out object pAnswer, int lTimeOut) { pAnswer = null; return false; }
		/// <summary>The device's answer up to and including the termination character; false if it has none.</summary>
		public bool SendReadToCharacterRaw(object Command, short TerminationChar, out object pAnswer, int lTimeOut)
		{
			ArrayList answers = new ArrayList();
			pAnswer = null;
			byte[] answer = Deliver(CZCom_MessageType.CZCom_MessageType_Raw, 0, 0, 0, 0, 0, 0, Command, answers) && answers.Count > 0 ? answers[0] as byte[] : null;
			int end = answer == null ? -1 : Array.IndexOf(answer, (byte)TerminationChar);
			if (end < 0)
				return false;
			byte[] read = new byte[end + 1];
			Array.Copy(answer, read, end + 1);
			pAnswer = read;
			return true;
		}
	}
}
