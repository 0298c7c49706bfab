// Stand-in for the simulated firmware (assembly MTBSimulation) of serial devices of 039-046. Each
// keeps the state its commands set and answers reads from it; the start state comes from the
// <Simulation> node (<State Key='...'>value</State>).
using System;
using System.Collections;
using System.Xml;
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	/// <summary>
	/// Spinning-disk unit (046): text lines "KEY [args] value" set a value, "KEY [args] ?" read it;
	/// the shutter's "SHO" and "SHC" set "SH" to OPEN and CLOSED. Answers are the value, CR, status
	/// ('A' done, 'N' error) and the prompt '>'.
	/// </summary>
	public class MTBSimCSU : MTBSimBase
	{
		private Hashtable m_State = new Hashtable();

		public MTBSimCSU(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void InitFromXML(XmlNode node)
		{
			base.InitFromXML(node);
			if (node != null)
				foreach (XmlElement state in node.SelectNodes("State"))
					m_State[state.GetAttribute("Key")] = state.InnerText;
		}

		protected override object Request(CZCom_MessageType type, object data)
		{
			string line = Convert.ToString(data).TrimEnd('\r');
			if (line == "SHO" || line == "SHC")
				line = "SH " + (line == "SHO" ? "OPEN" : "CLOSED");
			int split = line.LastIndexOf(' ');
			if (split < 0)
				return "\rN>";
			string key = line.Substring(0, split);
			string value = line.Substring(split + 1);
			lock (m_State)
			{
				if (value != "?")
				{
					m_State[key] = value;
					return "\rA>";
				}
				return m_State.ContainsKey(key) ? m_State[key] + "\rA>" : "\rN>";
			}
		}
	}

	/// <summary>
	/// Angle adjuster (040): SOH + command + ETX; answers STX, a type char ('!' done, '?' error,
	/// then 'C' unknown command), the payload and ETX. "V" version (hex), "I" range ("max angle
	/// volt" from <Simulation> Range), "P" position, "Gs<n>" moves to n.
	/// </summary>
	public class MTBSimTIRF : MTBSimBase
	{
		private int m_Position;

		public MTBSimTIRF(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		protected override object Request(CZCom_MessageType type, object data)
		{
			string command = Convert.ToString(data).Trim('\x01', '\x03');
			string answer = null;
			int target;
			lock (this)
			{
				if (command == "V")
					answer = Setting("ApplicationVersion");
				else if (command == "I")
					answer = Setting("Range");
				else if (command == "P")
					answer = m_Position.ToString();
				else if (command.StartsWith("Gs") && Int32.TryParse(command.Substring(2), out target))
				{
					m_Position = target;
					answer = "";
				}
			}
			return answer == null ? "\x02?C\x03" : "\x02!" + answer + "\x03";
		}
	}

	/// <summary>
	/// Measuring stage (045): text commands ending in CR. "0" gives both positions in mm as
	/// "x.xxxXy.yyyY" (start values X, Y of <Simulation>), "200" the version, "101"/"102" set the
	/// X/Y origin at the current place.
	/// </summary>
	public class MTBSimTMEN : MTBSimBase
	{
		private double m_X = Double.NaN;
		private double m_Y;

		public MTBSimTMEN(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		protected override object Request(CZCom_MessageType type, object data)
		{
			lock (this)
			{
				if (Double.IsNaN(m_X))
				{
					m_X = Double.Parse(Setting("X") ?? "0", System.Globalization.CultureInfo.InvariantCulture);
					m_Y = Double.Parse(Setting("Y") ?? "0", System.Globalization.CultureInfo.InvariantCulture);
				}
				switch (Convert.ToString(data).TrimEnd('\r'))
				{
					case "0": return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.000}X{1:0.000}Y\r", m_X, m_Y);
					case "200": return (Setting("ApplicationVersion") ?? "") + "\r";
					case "101": m_X = 0; return "\r";
					case "102": m_Y = 0; return "\r";
				}
				return null;
			}
		}
	}

	/// <summary>
	/// Shutter controller (041): takes one command byte at a time and answers nothing; it keeps the
	/// last command (the shutter state it set).
	/// </summary>
	public class MTBSimUniblitz : MTBSimBase
	{
		private byte m_Command;

		public MTBSimUniblitz(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		protected override object Request(CZCom_MessageType type, object data)
		{
			m_Command = Convert.ToByte(data);
			return null;
		}
	}

	/// <summary>
	/// Filter wheel / shutter controller (039): each command byte is echoed and followed by CR once
	/// done; it keeps the last command per wheel (bit 7 selects wheel B, a 0xFC before it wheel C;
	/// positions above 9 are shutter commands, kept per shutter: 0xA_ A, 0xB_ B). The identity
	/// request (0xFD) is answered with the echo, the <Simulation> Identity (a 10-3 controller's
	/// configuration string) and CR, or with CR alone, as a controller without identity (10-2)
	/// does; the status request (0xCC) with the echo, wheels A and B, 0xFC, wheel C, shutters A
	/// and B, and CR. The start and end of a batch (0xBD, 0xBE) are only echoed.
	/// </summary>
	public class MTBSimSutter : MTBSimBase
	{
		private byte[] m_Wheel = new byte[3];
		private byte[] m_Shutter = { 0xAC, 0xBC };	// both closed
		private bool m_WheelC;

		public MTBSimSutter(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		protected override object Request(CZCom_MessageType type, object data)
		{
			byte command = Convert.ToByte(data);
			string identity = Setting("Identity");
			if (command == 0xFD && identity == null)
				return new byte[] { 0x0D };
			if (command == 0xFD)
				return System.Text.Encoding.GetEncoding(28591).GetBytes("\xFD" + identity + "\r");
			if (command == 0xCC)
				return new byte[] { command, m_Wheel[0], m_Wheel[1], 0xFC, m_Wheel[2], m_Shutter[0], m_Shutter[1], 0x0D };
			if (command == 0xBD || command == 0xBE)
				return new byte[] { command, 0x0D };	// start and end of a batch (10-3)
			if (command < 0xC0 && (command & 0x0F) > 9)
				m_Shutter[(command >> 4) & 1] = command;
			else if (command < 0xC0)
				m_Wheel[m_WheelC ? 2 : command >> 7] = command;
			m_WheelC = command == 0xFC;
			return new byte[] { command, 0x0D };
		}
	}
}

namespace ZENLELIO.MTB.Simulation
{
	/// <summary>
	/// MiniMot stage controller (044): frames 0x12 "0" channel "[" command "]", answers
	/// "[" header "!" value "]". A header with an upper-case letter after its digit sets a value
	/// (hex), the lower-case one reads it back ("1VP"/"1vP"); "1SA" moves to a position read by
	/// "1PA" (at once, so "0po" reports it reached), "0IN" the status, "0VN" the version
	/// (<Simulation> ApplicationVersion); start values from <State Key='channel+read header'>.
	/// </summary>
	public class MTBSimMiniMot : MTBSimBase
	{
		private Hashtable m_Values = new Hashtable();

		public MTBSimMiniMot(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void InitFromXML(XmlNode node)
		{
			base.InitFromXML(node);
			if (node != null)
				foreach (XmlElement state in node.SelectNodes("State"))
					m_Values[state.GetAttribute("Key")] = state.InnerText;
		}

		protected override object Request(CZCom_MessageType type, object data)
		{
			string frame = Convert.ToString(data);
			int open = frame.IndexOf('[');
			if (open < 3 || frame.Length < open + 5)
				return null;
			string channel = frame.Substring(2, open - 2);
			string command = frame.Substring(open + 1).TrimEnd(']');
			string header = command.Substring(0, 3);
			string key = channel + (header == "1SA" ? "pA" : Char.ToLower(header[1]) + header.Substring(2));
			string value = "";
			lock (m_Values)
			{
				if (header == "0VN")
					value = "WS " + (Setting("ApplicationVersion") ?? "60.0");
				else if (header == "0IN")
					value = "00000000";
				else if (header == "0po")
					header = "1SA";
				else if (Char.IsUpper(header[1]) && command.Length > 3)
					m_Values[key] = command.Substring(3);
				else if (Char.IsLower(header[1]) || header == "1PA")
					value = (string)m_Values[key] ?? "00000000";
			}
			return "[" + header + "!" + value + "]";
		}
	}
}
