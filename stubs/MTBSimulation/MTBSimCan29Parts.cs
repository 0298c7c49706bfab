// Stand-in for the simulated device firmware (assembly MTBSimulation): stand-alone CAN29 nodes of
// 004 whose components create no simulated component of their own, so the node answers for them:
// the focus stabilizer (command number 0x30; it also takes the files the editor's auto-focus and
// Definite Focus 2 pages download) and the FluoArc lamp (command number 0x51). Each keeps the state
// the commands set and answers reads from it; identity requests go to MTBSimCan29Device. And the
// WSB500 piezo focus node of 044, which also takes bracketed text reads.
using System;
using System.Collections;
using System.Xml;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	/// <summary>
	/// Focus stabilizer node (004 MTBCtrlCan29FocusStabilizer): keeps the monitoring registration
	/// (class 0x19), answers the registration query (one part per registration, then the end) and
	/// the status read (status and error: idle, none); keeps the period and the exclusive mode it is
	/// set to (class 0x19), answers their reads (class 0x18) and, while monitoring is registered,
	/// reports them to the registering port (monitoring event, class 2); acknowledges a
	/// stabilization (class 0x1A, answer class 1: no error). The nodes the editor's pages send files to
	/// take them (FileRequest): 0x60 (the auto-focus page, PhxNode.AutoFocus) and 0x16 (the
	/// Definite Focus 2 page); the version of the objective list the unit holds (class 0x18,
	/// number 0xB3, sub 0x41, as the Definite Focus 2 page reads it) is the <Simulation> node's
	/// ObjectiveListVersion (0 where none).
	/// </summary>
	public class MTBSimCan29FocusStabilizer : MTBSimCan29Device
	{
		private byte[] m_Registration;
		private CanReply m_Monitor;
		private ushort m_Status;
		private ushort m_Error;
		private byte[] m_Period = new byte[4];
		private byte m_ExclusiveMode;

		public MTBSimCan29FocusStabilizer(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			byte[] bytes = data as byte[];
			if ((destAddr == 0x60 || destAddr == 0x16) && FileRequest(sourceAddr, destAddr, cmdClass, cmdNr, subNr, pid, bytes, reply))
				return;
			if (cmdClass == 0x18 && cmdNr == 0xB3 && subNr == 0x41 && bytes != null && bytes.Length > 0)
			{
				int version = Setting("ObjectiveListVersion") == null ? 0 : Int32.Parse(Setting("ObjectiveListVersion"));
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid,
					new byte[] { bytes[0], (byte)(version >> 24), (byte)(version >> 16), (byte)(version >> 8), (byte)version });
				return;
			}
			if (cmdNr != (short)CommandClass.StabilizerCommand || bytes == null || bytes.Length == 0)
			{
				base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			if (cmdClass == (short)CanAddresses.CZCFS && subNr == (short)FcsCommandID.MonitoringRegistration)
			{
				m_Registration = bytes;
				m_Monitor = reply;
			}
			else if (cmdClass == (short)CanAddresses.CZCFS && subNr == (short)FcsCommandID.MonitoringDeregistration)
				m_Registration = null;
			else if (cmdClass == (short)CommandClass.MonitoringCommand)
			{
				if (m_Registration != null)
					reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, m_Registration);
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x09, cmdNr, subNr, pid, new byte[] { bytes[0], 0 });
			}
			else if (cmdClass == (short)CanAddresses.CZCFM && subNr == (short)FcsStatID.CtrlBusyStatus)
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x07, cmdNr, subNr, pid,
					new byte[] { bytes[0], (byte)(m_Status >> 8), (byte)m_Status, (byte)(m_Error >> 8), (byte)m_Error });
			else if (cmdClass == (short)CanAddresses.CZCFS && (subNr == (short)FcsCommandID.SetPeriod || subNr == (short)FcsCommandID.SetPeriodLk) && bytes.Length >= 5)
			{
				Array.Copy(bytes, 1, m_Period, 0, 4);
				Report(sourceAddr, destAddr, bytes[0], FcsStatID.Period, m_Period);
			}
			else if (cmdClass == (short)CanAddresses.CZCFS && (subNr == (short)FcsCommandID.SetExclusiveMode || subNr == (short)FcsCommandID.SetExclusiveModeLk) && bytes.Length >= 2)
			{
				m_ExclusiveMode = bytes[1];
				Report(sourceAddr, destAddr, bytes[0], FcsStatID.ExclusiveMode, m_ExclusiveMode);
			}
			else if (cmdClass == (short)CanAddresses.CZCFM && subNr == (short)FcsCommandID.Period)
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x07, cmdNr, subNr, pid, new byte[] { bytes[0], m_Period[0], m_Period[1], m_Period[2], m_Period[3] });
			else if (cmdClass == (short)CanAddresses.CZCFM && subNr == (short)FcsCommandID.ExclusiveMode)
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x07, cmdNr, subNr, pid, new byte[] { bytes[0], m_ExclusiveMode });
			else if (cmdClass == (short)CanAddresses.CZCFZ && (subNr == (short)FcsCommandID.StabilizeNow || subNr == (short)FcsCommandID.StabilizeNowLk))
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, (short)FcsStatQueryID.CommandAcknowledge, cmdNr, subNr, pid, new byte[] { bytes[0], 0, 0 });
		}

		/// <summary>A monitoring event with the new value, while monitoring is registered.</summary>
		private void Report(short host, short node, byte canID, FcsStatID stat, params byte[] value)
		{
			if (m_Registration == null)
				return;
			byte[] data = new byte[value.Length + 1];
			data[0] = canID;
			value.CopyTo(data, 1);
			m_Monitor(CZCom_MessageType.CZCom_MessageType_CAN29, host, node, (short)FcsStatQueryID.MonitoringEvent, (short)CommandClass.StabilizerCommand, (short)stat, 0, data);
		}
	}

	/// <summary>
	/// FluoArc lamp node (004 MTBCtrlCan29FluoArcLamp, MTBCtrlCan29FluorescenceLamp): registers
	/// addressed by the first data byte (1, 2: level positions, 3: active level; the lamp's own
	/// position is read at its CAN id), status (0x0800 idle, 0x0400 busy), monitoring, lock and
	/// operation hours (from the Simulation node's LampHours). A set (class 0x19) stores the value
	/// and, while monitored, reports busy, the new value and idle.
	/// </summary>
	public class MTBSimCan29FluoArc : MTBSimCan29Device
	{
		private readonly int[] m_Registers = { 0, 0, 0, 1 };
		private bool m_Monitored;
		private bool m_Locked;

		public MTBSimCan29FluoArc(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			byte[] bytes = data as byte[];
			if (cmdNr != 0x51 || bytes == null || bytes.Length == 0 || bytes[0] > 3)
			{
				base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			lock (this)
			{
				if (cmdClass == 0x18 && subNr == 0x01)
					Answer(reply, sourceAddr, destAddr, 0x01, pid, 0, (short)0x0800);
				else if (cmdClass == 0x18 && subNr == 0x02)
					Answer(reply, sourceAddr, destAddr, 0x02, pid, bytes[0], (short)m_Registers[bytes[0]]);
				else if (cmdClass == 0x18 && subNr == 0x1F)
					reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x07, cmdNr, subNr, pid, new byte[] { bytes[0], (byte)(m_Monitored ? 1 : 0) });
				else if (cmdClass == 0x18 && subNr == 0x41)
				{
					int hours = Setting("LampHours") == null ? 0 : Int32.Parse(Setting("LampHours"));
					reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x07, cmdNr, subNr, pid, new byte[] { 0, (byte)(hours >> 8), (byte)hours, 0 });
				}
				else if (cmdClass == 0x1B && subNr == 0x1F && bytes.Length > 1)
					m_Monitored = bytes[1] != 0;
				else if (cmdClass == 0x1B && subNr == 0x61 && bytes.Length > 1)
					m_Locked = bytes[1] != 0;
				else if (cmdClass == 0x19 && (subNr == 0x02 || subNr == 0x12) && bytes.Length >= 3 && (subNr == 0x12 || !m_Locked))
				{
					m_Registers[bytes[0]] = (short)((bytes[1] << 8) | bytes[2]);
					if (!m_Monitored)
						return;
					Answer(reply, sourceAddr, destAddr, 0x01, 0, 0, (short)0x0400);
					Answer(reply, sourceAddr, destAddr, 0x02, 0, bytes[0], (short)m_Registers[bytes[0]]);
					Answer(reply, sourceAddr, destAddr, 0x01, 0, 0, (short)0x0800);
				}
			}
		}

		private void Answer(CanReply reply, short host, short node, short subNr, short pid, byte slot, short value)
		{
			reply(CZCom_MessageType.CZCom_MessageType_CAN29, host, node, 0x07, 0x51, subNr, pid, new byte[] { slot, (byte)(value >> 8), (byte)value });
		}
	}

	/// <summary>
	/// WSB500 piezo focus node (044 MTBCtrlWSB500Device): a CAN29 node that also answers the
	/// bracketed text reads of its string interface (006 AutoConfig_WSBDevice sends 0x12, the node
	/// and "[0VN]"; ReportWSB05 "[0VN]") with "[" command "!" value "]", the value from
	/// <State Key='command'> of the <Simulation> node.
	/// </summary>
	public class MTBSimWSB500 : MTBSimCan29Device
	{
		private Hashtable m_State = new Hashtable();

		public MTBSimWSB500(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void InitFromXML(XmlNode node)
		{
			base.InitFromXML(node);
			foreach (XmlElement state in node.SelectNodes("State"))
				m_State[state.GetAttribute("Key")] = state.InnerText;
		}

		protected override object Request(CZCom_MessageType type, object data)
		{
			string frame = data as string;
			int open = frame == null ? -1 : frame.IndexOf('[');
			if (open < 0)
				return null;
			string command = frame.Substring(open + 1).TrimEnd(']');
			return m_State.ContainsKey(command) ? "[" + command + "!" + m_State[command] + "]" : null;
		}
	}
}
