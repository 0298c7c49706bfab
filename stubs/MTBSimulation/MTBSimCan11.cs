// Stand-in for the simulated device firmware (assembly MTBSimulation): a simulated CAN11 stand
// (text protocol of 018). The stand answers its identity requests from the <Simulation> node
// (ApplicationName, ApplicationVersion, ApplicationDate, BIOSVersion, BIOSDate, CPUType), status
// bytes ("Sb<n>") as 0 (no key, nothing pending) and keeps a parameter table (block "AX0,<n>",
// entry "AX1,<n>", value "AX<value>", read "Ax"); its changers keep motorization, position and
// number of positions, move on "CR<id>,<pos>" and report position 0 while they turn.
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
		private string m_Block = "0", m_Entry = "0";

		public MTBSimCan11Device(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			string cmd = data as string;
			if (msgType != CZCom_MessageType.CZCom_MessageType_CAN11 || cmd == null)
				return;
			string answer;
			lock (this)
			{
				answer = Answer(cmd);
			}
			if (answer != null)
				reply(msgType, sourceAddr, destAddr, 0, 0, 0, pid, answer);
		}

		private string Answer(string cmd)
		{
			switch (cmd)
			{
				case "Tv":
					return (Setting("ApplicationName") + "  ").Substring(0, 2) + "_V" + (Setting("ApplicationVersion") ?? "1.00").Replace('.', '_');
				case "Tv1": return Setting("BIOSVersion") ?? "";
				case "Ty1": return Setting("BIOSDate") ?? "";
				case "Ty2": return Setting("ApplicationDate") ?? "";
				case "Ty7":
				case "Ty30": return Setting("CPUType") ?? "";
				case "Ax": return (string)m_Params[m_Block + "," + m_Entry] ?? "00";
			}
			if (cmd.StartsWith("Sb"))
				return "0";
			if (cmd.StartsWith("AX0,"))
				m_Block = cmd.Substring(4);
			else if (cmd.StartsWith("AX1,"))
				m_Entry = cmd.Substring(4);
			else if (cmd.StartsWith("AX") && !cmd.StartsWith("AX3,"))
				m_Params[m_Block + "," + m_Entry] = cmd.Substring(2);
			foreach (object component in m_Components.ToArray())
			{
				if (component is MTBSimCan11Changer || component is MTBSimCan11Stage)
				{
					string answer = component is MTBSimCan11Stage ? ((MTBSimCan11Stage)component).Answer(cmd) : ((MTBSimCan11Changer)component).Answer(cmd);
					if (answer != null)
						return answer;
				}
			}
			return null;
		}
	}

	/// <summary>CAN11 changer, built by MTBCtrlChanger: "Cr<id>,0|1|2" read, "CR<id>,<pos>" moves.</summary>
	public class MTBSimCan11Changer : IMTBSimComponent
	{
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
			if (args.Length != 2 || args[0] != m_CanID)
				return null;
			lock (this)
			{
				if (cmd.StartsWith("Cr"))
					return args[1] == "0" ? m_Motorization : args[1] == "2" ? m_MaxPosition.ToString() : (m_Moving ? 0 : m_Position).ToString();
				int target;
				if (cmd.StartsWith("CR") && Int32.TryParse(args[1], out target) && target >= 1 && target <= m_MaxPosition && !m_Moving)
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
}
