// Stand-in for the simulated device firmware (assembly MTBSimulation): a simulated CAN11 stand
// (text protocol of 018). The stand answers its identity requests from the <Simulation> node
// (ApplicationName, ApplicationVersion, ApplicationDate, BIOSName, BIOSVersion, BIOSDate, CPUType;
// "Tv" and "Tv1" as "<two letters of the name>_V<version, '_' for '.'>", as 006 ReportCan11Base
// and 018 MTBCtrlCan11Device read them), those sent to another node from its <Unit CanNode="node">
// child, the lamp operation hours ("Ch20", 018 MTBCtrlCan11FluorescenceLamp, 006 ReportFluoArc) from its
// <LampHours>, status bytes ("Sb<n>") and the node query ("Tn<n>") as 0 (no key, nothing pending); a message sent as plain text
// ("HPAX0,3": destination and source as letters, A for 1, then the command) it takes as that command, and
// answers it in the same form. It keeps a parameter
// table (block "AX0,<n>", entry "AX1,<n>", value "AX<value>", read "Ax"; "Ax1,<n>" reads the entry
// selected; start values <Param Block=".." Entry="..">value</Param>); its changers keep
// motorization, position and number of positions, move on "CR<id>,<pos>" (shutters "CK<id>,<pos>")
// and report position 0 while they turn. Lamps keep their values in two register tables:
// "CV<n>,<v>" / "Cv<n>" (intensity, levels) and "CT<n>,<v>" / "Ct<n>" (lamp mode 10: bit 0 off, bit
// 1 remote, bit 2 3200K, read singly as "Ct8", "Ct6", "Ct7"; level 20). Chosen here: those single
// reads as the bits of register 10, and a lamp starts switched off at level 1. Servos keep their
// position ("CS<id>,<pos>", read "Cs<id>,1"; motorization "Cs<id>,0"). The ApoTome control unit
// (008 MTBCtrlCan11ApoTome) keeps its operation state ("Cb9"), trigger wait ("Cb8") and hardware
// trigger channel and edge, set by "CB10,<channel>" / "CB11,<edge>" and read as "Cb10" / "Cb11".
// Chosen here: it starts running (state 2), not waiting, channel 0, rising edge (1).
using System;
using System.Collections;
using System.Threading;
using System.Xml;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimCan11Device : MTBSimBase
	{
		private Hashtable m_Params = new Hashtable();
		/// <summary>Lamp registers: "V<n>" and "T<n>"; a lamp starts switched off at level 1.</summary>
		private Hashtable m_Lamp = new Hashtable();
		private string m_Block = "0", m_Entry = "0";
		/// <summary>ApoTome registers, keyed by their read command.</summary>
		private Hashtable m_ApoTome = new Hashtable();

		public MTBSimCan11Device(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
			m_Lamp["T10"] = "1";
			m_Lamp["T20"] = "1";
			m_ApoTome["Cb9"] = "2";
			m_ApoTome["Cb8"] = "0";
			m_ApoTome["Cb10"] = "0";
			m_ApoTome["Cb11"] = "1";
		}

		public override void InitFromXML(XmlNode node)
		{
			base.InitFromXML(node);
			foreach (XmlElement param in node.SelectNodes("Param"))
				m_Params[param.GetAttribute("Block") + "," + param.GetAttribute("Entry")] = param.InnerText;
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			string cmd = data as string;
			if (cmd == null || msgType != CZCom_MessageType.CZCom_MessageType_CAN11 && (msgType != CZCom_MessageType.CZCom_MessageType_String || cmd.Length < 2))
				return;
			string answer;
			lock (this)
			{
				// a plain text is the message in its text form: destination and source letter, then the command
				answer = msgType == CZCom_MessageType.CZCom_MessageType_String ? Answer(cmd.Substring(2), (short)(cmd[0] - 'A' + 1)) : Answer(cmd, destAddr);
			}
			if (answer != null)
				reply(msgType, sourceAddr, destAddr, 0, 0, 0, pid, msgType == CZCom_MessageType.CZCom_MessageType_String ? cmd.Substring(1, 1) + cmd.Substring(0, 1) + answer : answer);
		}

		/// <summary>A value of the <Simulation> node, of its <Unit> for the node where it has one; null if none.</summary>
		private string Setting(string name, short node)
		{
			XmlNode unit = m_Settings == null ? null : m_Settings.SelectSingleNode("Unit[@CanNode='" + node + "']");
			return unit == null ? Setting(name) : unit[name] == null ? null : unit[name].InnerText;
		}

		private string Answer(string cmd, short node)
		{
			switch (cmd)
			{
				case "Tv":
					return (Setting("ApplicationName", node) + "  ").Substring(0, 2) + "_V" + (Setting("ApplicationVersion", node) ?? "1.00").Replace('.', '_');
				case "Tv1": return Setting("BIOSVersion", node) == null ? "" : (Setting("BIOSName", node) + "  ").Substring(0, 2) + "_V" + Setting("BIOSVersion", node).Replace('.', '_');
				case "Ty1": return Setting("BIOSDate", node) ?? "";
				case "Ty2": return Setting("ApplicationDate", node) ?? "";
				case "Ty7":
				case "Ty30": return Setting("CPUType", node) ?? "";
				case "Ch20": return Setting("LampHours", node);
				case "Ax": return (string)m_Params[m_Block + "," + m_Entry] ?? "00";
				case "Ct6": case "Ct7": case "Ct8":
					return ((Int32.Parse((string)m_Lamp["T10"]) >> (cmd == "Ct8" ? 0 : cmd == "Ct6" ? 1 : 2)) & 1).ToString();
			}
			if (cmd.StartsWith("Sb") || cmd.StartsWith("Tn"))
				return "0";
			if (cmd.StartsWith("Ax1,"))
				return m_Entry;
			if (m_ApoTome.ContainsKey(cmd))
				return (string)m_ApoTome[cmd];
			if (cmd.StartsWith("CB10,") || cmd.StartsWith("CB11,"))
				m_ApoTome[cmd.StartsWith("CB10,") ? "Cb10" : "Cb11"] = cmd.Substring(cmd.IndexOf(',') + 1);
			else if (cmd.StartsWith("AX0,"))
				m_Block = cmd.Substring(4);
			else if (cmd.StartsWith("AX1,"))
				m_Entry = cmd.Substring(4);
			else if (cmd.StartsWith("AX") && !cmd.StartsWith("AX3,"))
				m_Params[m_Block + "," + m_Entry] = cmd.Substring(2);
			else if ((cmd.StartsWith("Cv") || cmd.StartsWith("Ct")) && cmd.IndexOf(',') < 0)
				return (string)m_Lamp[cmd.Substring(1, 1).ToUpper() + cmd.Substring(2)] ?? "0";
			else if ((cmd.StartsWith("CV") || cmd.StartsWith("CT")) && cmd.IndexOf(',') > 2)
				m_Lamp[cmd.Substring(1, cmd.IndexOf(',') - 1)] = cmd.Substring(cmd.IndexOf(',') + 1);
			foreach (object component in m_Components.ToArray())
			{
				string answer = component is IMTBSimCan11Component ? ((IMTBSimCan11Component)component).Answer(cmd) : null;
				if (answer != null)
					return answer;
			}
			return null;
		}
	}

	/// <summary>A component of the CAN11 stand: its answer to a command, null for none.</summary>
	public interface IMTBSimCan11Component
	{
		string Answer(string cmd);
	}

	/// <summary>CAN11 changer, built by MTBCtrlChanger: "Cr<id>,0|1|2" read, "CR<id>,<pos>" moves.</summary>
	public class MTBSimCan11Changer : IMTBSimComponent, IMTBSimCan11Component
	{
		/// <summary>Command letter: "R" for changers, "K" for shutters.</summary>
		protected string m_Letter = "R";
		private string m_CanID;
		private string m_Motorization;
		private short m_MaxPosition;
		private int m_Position = 1;
		private bool m_Moving;

		public MTBSimCan11Changer(IMTBSimDevice device, string canId, string motorization, short maxPos)
		{
			m_CanID = canId;
			m_Motorization = motorization;
			m_MaxPosition = maxPos;
		}

		/// <summary>The <Simulation> node of the component: start position.</summary>
		public void InitFromXML(XmlNode node)
		{
			if (node["Position"] != null)
				m_Position = Int32.Parse(node["Position"].InnerText);
		}

		public string Answer(string cmd)
		{
			string[] args = cmd.Substring(2).Split(',');
			if (args.Length != 2 || args[0] != m_CanID || cmd.Substring(0, 2).ToUpper() != "C" + m_Letter)
				return null;
			lock (this)
			{
				if (cmd[1] == m_Letter.ToLower()[0])
					return args[1] == "0" ? m_Motorization : args[1] == "2" ? m_MaxPosition.ToString() : (m_Moving ? 0 : m_Position).ToString();
				int target;
				if (cmd[1] == m_Letter[0] && Int32.TryParse(args[1], out target) && target >= 1 && target <= m_MaxPosition && !m_Moving)
					Move(target);
			}
			return null;
		}

		/// <summary>Turns for a time that grows with the distance, then stands at the target.</summary>
		private void Move(int target)
		{
			m_Moving = true;
			int duration = 100 + 100 * Math.Abs(target - m_Position);
			ThreadPool.QueueUserWorkItem(delegate
			{
				Thread.Sleep(duration);
				lock (this)
				{
					m_Position = target;
					m_Moving = false;
				}
			});
		}
	}

	/// <summary>CAN11 shutter (MTBCtrlCan11Shutter): a changer read with "Ck<id>,…", moved with "CK<id>,<pos>".</summary>
	public class MTBSimCan11Shutter : MTBSimCan11Changer
	{
		public MTBSimCan11Shutter(IMTBSimDevice device, string canId, string motorization, short maxPos)
			: base(device, canId, motorization, maxPos)
		{
			m_Letter = "K";
		}
	}

	/// <summary>
	/// CAN11 servo (MTBCtrlCan11Servo): "Cs<id>,0" reads the motorization, "Cs<id>,1" the
	/// position, "CS<id>,<pos>" sets it (within the servo's range).
	/// </summary>
	public class MTBSimCan11Servo : IMTBSimComponent, IMTBSimCan11Component
	{
		private string m_CanID, m_Motorization;
		private short m_Min, m_Max;
		private int m_Position;

		public MTBSimCan11Servo(IMTBSimDevice device, string canId, string motorization, short min, short max)
		{
			m_CanID = canId;
			m_Motorization = motorization;
			m_Min = min;
			m_Max = max;
			m_Position = min;
		}

		public void InitFromXML(XmlNode node)
		{
		}

		public string Answer(string cmd)
		{
			string[] args = cmd.Substring(2).Split(',');
			int value;
			if (args.Length != 2 || args[0] != m_CanID || !Int32.TryParse(args[1], out value))
				return null;
			lock (this)
			{
				if (cmd.StartsWith("Cs"))
					return value == 0 ? m_Motorization : m_Position.ToString();
				if (cmd.StartsWith("CS") && value >= m_Min && value <= m_Max)
					m_Position = value;
			}
			return null;
		}
	}
}
