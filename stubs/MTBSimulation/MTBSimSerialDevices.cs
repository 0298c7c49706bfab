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
	/// answers are the value, CR, status ('A' done, 'N' error) and the prompt '>'.
	/// </summary>
	public class MTBSimCSU : MTBSimBase, ISimulatedSerialNode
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

		public object Request(CZCom_MessageType type, object data)
		{
			string line = Convert.ToString(data).TrimEnd('\r');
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
	/// Angle adjuster (040): SOH + command + ETX; answers SOH, a type char ('!' done, '?' error,
	/// then 'C' unknown command), the payload and ETX. "V" version (hex), "I" range ("max angle
	/// volt" from <Simulation> Range), "P" position, "Gs<n>" moves to n.
	/// </summary>
	public class MTBSimTIRF : MTBSimBase, ISimulatedSerialNode
	{
		private int m_Position;

		public MTBSimTIRF(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public object Request(CZCom_MessageType type, object data)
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
			return answer == null ? "\x01?C\x03" : "\x01!" + answer + "\x03";
		}
	}

	/// <summary>
	/// Measuring stage (045): text commands ending in CR. "0" gives both positions in mm as
	/// "x.xxxXy.yyyY" (start values X, Y of <Simulation>), "200" the version, "101"/"102" set the
	/// X/Y origin at the current place.
	/// </summary>
	public class MTBSimTMEN : MTBSimBase, ISimulatedSerialNode
	{
		private double m_X = Double.NaN;
		private double m_Y;

		public MTBSimTMEN(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public object Request(CZCom_MessageType type, object data)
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
	public class MTBSimUniblitz : MTBSimBase, ISimulatedSerialNode
	{
		private byte m_Command;

		public MTBSimUniblitz(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public object Request(CZCom_MessageType type, object data)
		{
			m_Command = Convert.ToByte(data);
			return null;
		}
	}

	/// <summary>
	/// Filter wheel / shutter controller of the 10-2 kind (039): each command byte is echoed and
	/// followed by CR once done; it keeps the last command per wheel (bit 7 selects wheel B). The
	/// identity request (0xFD) is answered with CR alone, as a controller without identity does.
	/// </summary>
	public class MTBSimSutter : MTBSimBase, ISimulatedSerialNode
	{
		private byte[] m_Wheel = new byte[2];

		public MTBSimSutter(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public object Request(CZCom_MessageType type, object data)
		{
			byte command = Convert.ToByte(data);
			if (command == 0xFD)
				return new byte[] { 0x0D };
			if (command < 0xC0)
				m_Wheel[command >> 7] = command;
			return new byte[] { command, 0x0D };
		}
	}
}
