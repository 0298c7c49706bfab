// Stand-in for the simulated device firmware (assembly MTBSimulation): CAN29 nodes of the slide
// scanner and stand parts (037, 042) and the REO nodes (038, 043). One keeps a statistics log
// (records from its <Simulation> node) and answers the log read (class 0x15, command 0xA0, list
// 96) with one answer per record and a closing answer; one keeps the trigger mode a controller
// sets (class 25) and answers its reads (class 24) from it (command 0x55, sub 0x60); one keeps the
// definition of each of its pulse generators (command 160, sub 97) and answers its reads (and its
// reflector wheel's number of positions). A REO node keeps monitoring per command number and the
// values its <Simulation> node lists, each by command and sub-number (and index, for the reads and
// writes that send one).
using System;
using System.Collections;
using System.Text;
using System.Threading;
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

	/// <summary>
	/// Pollux reflector node (037 MTBCtrlPulseGeneratorPollux): keeps the definition of each pulse
	/// generator a write (25/160/97: port, interval, duration, count) sets and answers its read
	/// (24/160/97 with the port) with the port and the definition (all 0 until set). Its changer
	/// nodes answer the number of positions of a wheel (0x18/80/8: wheel, then the count) from
	/// <Changer Node=".." Nr="..">positions</Changer>, as the reflector turret's writer asks it.
	/// </summary>
	public class MTBSimCan29PulseGeneratorDevice : MTBSimCan29Device
	{
		private Hashtable m_Definitions = new Hashtable();

		public MTBSimCan29PulseGeneratorDevice(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			byte[] bytes = data as byte[];
			if (cmdNr == 160 && subNr == 97 && bytes != null && bytes.Length > 0 && (cmdClass == 24 || cmdClass == 25))
			{
				if (cmdClass == 25)
					m_Definitions[bytes[0]] = bytes.Clone();
				else
				{
					byte[] answer = (byte[])m_Definitions[bytes[0]] ?? new byte[11];
					answer[0] = bytes[0];
					reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, answer.Clone());
				}
				return;
			}
			if (AnswerPositions(destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, bytes, reply))
				return;
			base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
		}
	}

	/// <summary>
	/// REO node (038, 043): its node states (<Simulation> NodeStates) and running state (0: ready);
	/// per command number the monitoring byte a configuration (class 27) sets; and the values its
	/// <Simulation> lists as <Value CmdNr Read Size Set Select Moving Answer>start</Value>, each kept in its
	/// own Size bytes (big-endian, from the start number, else 0) under its command and read
	/// sub-number. A read (class 24) of it is answered from it; a write (class 25) of its Set
	/// sub-number sets it from the written bytes, is answered (class 9, the Set sub-number: the value
	/// set, or with Answer="Status" its status, 0: done, as the zoom selection is; the answer to the
	/// device's write) and reports it (class 7, the read sub-number). A
	/// drive's value (Moving) is set when its move is done, 200 ms later, between the reports of its
	/// moving state (class 7, sub-number 1): the Moving bits at the write, 0 when done. A value with
	/// Select is kept in parts of the written length (the observation and illumination zoom): a write
	/// sets each part whose bit the value of sub-number Select holds (1: first, 2: second).
	/// A value with Index is one of a table read with that index as its data (a reflector
	/// position's filter index, a filter's name; without Size the text): the read is answered with
	/// the index and the value (class 8, as the microscope manager takes it). A write of its Set
	/// sub-number (the index, then the value: a nosepiece slot's label index, 006
	/// WriteConfigREONosepiece) sets it, answered and reported as above, the report with the index.
	/// </summary>
	public class MTBSimREO : MTBSimCan29Device
	{
		private Hashtable m_Values = new Hashtable();
		private Hashtable m_Monitoring = new Hashtable();

		public MTBSimREO(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		/// <summary>The listed value of the command whose attribute (Read or Set) is the sub-number; null: none.</summary>
		private XmlElement Listed(short cmdNr, string attribute, short subNr)
		{
			return m_Settings == null ? null : (XmlElement)m_Settings.SelectSingleNode("Value[@CmdNr='" + cmdNr + "' and @" + attribute + "='" + subNr + "' and not(@Index)]");
		}

		/// <summary>The listed table value of the command whose attribute (Read or Set) is the sub-number, at the index the data starts with; null: none.</summary>
		private XmlElement Entry(short cmdNr, string attribute, short subNr, byte[] bytes)
		{
			return m_Settings == null || bytes == null || bytes.Length == 0 ? null
				: (XmlElement)m_Settings.SelectSingleNode("Value[@CmdNr='" + cmdNr + "' and @" + attribute + "='" + subNr + "' and @Index='" + bytes[0] + "']");
		}

		/// <summary>The answer to a read of a table value (the index, then the value); null: none listed.</summary>
		private byte[] Indexed(short cmdNr, short subNr, byte[] bytes)
		{
			XmlElement value = Entry(cmdNr, "Read", subNr, bytes);
			if (value == null)
				return null;
			byte[] kept = Kept(value);
			byte[] answer = new byte[1 + kept.Length];
			answer[0] = bytes[0];
			kept.CopyTo(answer, 1);
			return answer;
		}

		/// <summary>The bytes kept of a listed value, given its read sub-number.</summary>
		private byte[] Kept(short cmdNr, short readSubNr)
		{
			return Kept(Listed(cmdNr, "Read", readSubNr));
		}

		/// <summary>The bytes kept of a listed value (a table value's by its index).</summary>
		private byte[] Kept(XmlElement value)
		{
			string key = value.GetAttribute("CmdNr") + "/" + value.GetAttribute("Read") + "/" + value.GetAttribute("Index");
			if (!m_Values.ContainsKey(key))
			{
				m_Values[key] = Start(value);
			}
			return (byte[])m_Values[key];
		}

		/// <summary>A listed value's start: its Size bytes (big-endian, from the start number, else 0); without Size its text.</summary>
		private static byte[] Start(XmlElement value)
		{
			if (!value.HasAttribute("Size"))
				return Encoding.ASCII.GetBytes(value.InnerText);
			byte[] bytes = new byte[Int32.Parse(value.GetAttribute("Size"))];
			long start = value.InnerText.Length == 0 ? 0 : Int64.Parse(value.InnerText);
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = (byte)(start >> (8 * (bytes.Length - 1 - i)));
			return bytes;
		}

		/// <summary>Sets a listed value from the written bytes, answers the write and reports the value.</summary>
		private void Set(XmlElement value, short host, short node, short cmdNr, short pid, byte[] bytes, CanReply reply)
		{
			short read = Int16.Parse(value.GetAttribute("Read"));
			byte[] kept = Kept(value);
			// a table value: the index, then the value
			int skip = value.HasAttribute("Index") ? 1 : 0;
			int length = Math.Min(bytes.Length - skip, kept.Length);
			int parts = value.HasAttribute("Select") ? Kept(cmdNr, Int16.Parse(value.GetAttribute("Select")))[0] : 1;
			for (int part = 0; (part + 1) * length <= kept.Length; part++)
				if ((parts >> part & 1) != 0)
					Array.Copy(bytes, skip, kept, part * length, length);
			reply(CZCom_MessageType.CZCom_MessageType_CAN29, host, node, 9, cmdNr, Int16.Parse(value.GetAttribute("Set")), pid, value.GetAttribute("Answer") == "Status" ? new byte[] { 0 } : kept.Clone());
			reply(CZCom_MessageType.CZCom_MessageType_CAN29, host, node, 7, cmdNr, read, pid, skip == 0 ? kept.Clone() : Indexed(cmdNr, read, bytes));
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			// an index may come as one byte (the editor's REO auto-configuration sends it so)
			byte[] bytes = data is byte ? new byte[] { (byte)data } : data as byte[];
			byte[] answer;
			XmlElement value;
			lock (this)
			{
				if (cmdClass == 0x20 && cmdNr == 1 && subNr == 2)
					answer = new byte[] { Byte.Parse(Setting("NodeStates") ?? "0") };
				else if (cmdClass == 0x20 && subNr == 2)
					answer = new byte[] { 0 };
				else if (cmdClass == 0x20 && subNr == 3)
					answer = new byte[] { m_Monitoring.ContainsKey(cmdNr) ? (byte)m_Monitoring[cmdNr] : (byte)0 };
				else if (cmdClass == 0x1B && bytes != null && bytes.Length > 0)
				{
					m_Monitoring[cmdNr] = bytes[0];
					return;
				}
				else if (cmdClass == 24 && Listed(cmdNr, "Read", subNr) != null)
					answer = (byte[])Kept(cmdNr, subNr).Clone();
				else if (cmdClass == 24 && (answer = Indexed(cmdNr, subNr, bytes)) != null)
				{
					reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 8, cmdNr, subNr, pid, answer);
					return;
				}
				else if (cmdClass == 25 && bytes != null && bytes.Length > 0 && (value = Listed(cmdNr, "Set", subNr) ?? Entry(cmdNr, "Set", subNr, bytes)) != null)
				{
					string moving = value.GetAttribute("Moving");
					if (moving.Length == 0)
					{
						Set(value, sourceAddr, destAddr, cmdNr, pid, bytes, reply);
						return;
					}
					// a drive: moving now, at the value and stopped when its move is done
					reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 7, cmdNr, 1, pid, new byte[] { Byte.Parse(moving) });
					ThreadPool.QueueUserWorkItem(delegate
					{
						Thread.Sleep(200);
						lock (this)
						{
							Set(value, sourceAddr, destAddr, cmdNr, pid, bytes, reply);
							reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 7, cmdNr, 1, pid, new byte[] { 0 });
						}
					});
					return;
				}
				else
				{
					base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
					return;
				}
			}
			reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, answer);
		}
	}
}
