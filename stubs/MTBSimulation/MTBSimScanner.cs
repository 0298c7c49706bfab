// Stand-in for the simulated device firmware (assembly MTBSimulation): CAN29 nodes of the slide
// scanner and stand parts (037, 042). One keeps a statistics log (records from its <Simulation>
// node) and answers the log read (class 0x15, command 0xA0, list 96) with one answer per record
// and a closing answer; one keeps the trigger mode a controller sets (class 25) and answers its
// reads (class 24) from it (command 0x55, sub 0x60). A stand-alone changer with several monitoring
// requesters (043) answers the monitoring read (class 0x15) with one record per requester.
using System;
using System.Collections;
using System.Text;
using System.Xml;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimCan29StatisticsDevice : MTBSimCan29Device
	{
		public MTBSimCan29StatisticsDevice(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		/// <summary>
		/// A log record: CAN address, device ID, serial (8 bytes), current flag, parameter ID,
		/// value and limit (4 bytes each, big-endian), description (zero-terminated).
		/// </summary>
		private static byte[] Record(XmlElement record)
		{
			byte[] text = Encoding.ASCII.GetBytes(record.GetAttribute("Description"));
			byte[] data = new byte[21 + text.Length];
			data[0] = Convert.ToByte(record.GetAttribute("CanAddress"), 16);
			data[1] = Convert.ToByte(record.GetAttribute("DeviceID"), 16);
			data[10] = (byte)(record.GetAttribute("Current") == "true" ? 1 : 0);
			data[11] = Byte.Parse(record.GetAttribute("Parameter"));
			uint value = UInt32.Parse(record.GetAttribute("Value"));
			uint limit = UInt32.Parse(record.GetAttribute("Limit"));
			for (int i = 0; i < 4; i++)
			{
				data[12 + i] = (byte)(value >> (8 * (3 - i)));
				data[16 + i] = (byte)(limit >> (8 * (3 - i)));
			}
			text.CopyTo(data, 20);
			return data;
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			if (cmdClass == 0x15 && cmdNr == 0xA0 && subNr == 96)
			{
				if (m_Settings != null)
				{
					foreach (XmlElement record in m_Settings.SelectNodes("Statistics/Record"))
						reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, Record(record));
				}
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x09, cmdNr, subNr, pid, new byte[0]);
				return;
			}
			base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
		}
	}

	public class MTBSimCan29TriggerDevice : MTBSimCan29Device
	{
		private byte m_TriggerMode;

		public MTBSimCan29TriggerDevice(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			if (cmdNr == 0x55 && subNr == 0x60 && (cmdClass == 24 || cmdClass == 25))
			{
				byte[] bytes = data as byte[];
				if (cmdClass == 25 && bytes != null && bytes.Length > 0)
					m_TriggerMode = bytes[0];
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, new byte[] { m_TriggerMode });
				return;
			}
			base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
		}
	}

	public class MTBSimCan29MultiClientChanger : MTBSimCan29Changer
	{
		public MTBSimCan29MultiClientChanger(IMTBSimDevice device, string canId, string motorization, short maxPos)
			: base(device, canId, motorization, maxPos)
		{
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdClass == 0x15 && subNr == (short)CmdSubG29DriveC.Monitoring)
			{
				// the one requester (CAN ID, three bytes, monitoring state at position 4), in the
				// closing answer (class 0x09), which the reader also evaluates as a record
				Send(reply, node, host, 0x09, cmdNr, subNr, pid, m_CanID, (byte)0, (byte)0, (byte)0, (byte)(m_Monitor != null ? DriveMonitoring.ON : DriveMonitoring.OFF));
				return;
			}
			base.Handle(node, host, cmdClass, cmdNr, subNr, pid, data, reply);
		}
	}

	/// <summary>
	/// REO node (038): its node states (<Simulation> NodeStates) and running state (0: ready); per
	/// command number the monitoring byte a configuration (class 27) sets and the position a write
	/// (class 25) sets, read back with class 24 and the read sub-number of <Component CmdNr Read>,
	/// and reported as an event (class 7) with it.
	/// </summary>
	public class MTBSimREO : MTBSimCan29Device
	{
		private Hashtable m_Position = new Hashtable();
		private Hashtable m_Monitoring = new Hashtable();

		public MTBSimREO(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		private short ReadSub(short cmdNr)
		{
			XmlElement component = m_Settings == null ? null : (XmlElement)m_Settings.SelectSingleNode("Component[@CmdNr='" + cmdNr + "']");
			return component == null ? (short)-1 : Int16.Parse(component.GetAttribute("Read"));
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			byte[] bytes = data as byte[];
			byte answer;
			lock (this)
			{
				if (cmdClass == 0x20 && cmdNr == 1 && subNr == 2)
					answer = Byte.Parse(Setting("NodeStates") ?? "0");
				else if (cmdClass == 0x20 && subNr == 2)
					answer = 0;
				else if (cmdClass == 0x20 && subNr == 3)
					answer = m_Monitoring.ContainsKey(cmdNr) ? (byte)m_Monitoring[cmdNr] : (byte)0;
				else if (cmdClass == 0x1B && bytes != null && bytes.Length > 0)
				{
					m_Monitoring[cmdNr] = bytes[0];
					return;
				}
				else if (cmdClass == 24 && subNr == ReadSub(cmdNr))
					answer = m_Position.ContainsKey(cmdNr) ? (byte)m_Position[cmdNr] : (byte)0;
				else if (cmdClass == 25 && bytes != null && bytes.Length > 0 && ReadSub(cmdNr) >= 0)
				{
					m_Position[cmdNr] = bytes[0];
					reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 7, cmdNr, ReadSub(cmdNr), pid, new byte[] { bytes[0] });
					return;
				}
				else
				{
					base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
					return;
				}
			}
			reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, new byte[] { answer });
		}
	}
}
