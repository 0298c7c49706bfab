// Stand-in for the simulated firmware of the Palm stage controller (034 MTBCtrlDevicePalm) on a
// serial port: text commands ending in '#'. Reads ("RR#", "0STAT#", "0RP#", "RS#") are answered
// at once; other commands answer later as Palm messages (bytes): the move mode, the speed, and
// at the end of a positioning ("0PXY#x,y,speed,mode") the reached position ("0RE").
// The stage keeps its position and speed and is initialized and calibrated. With a <Simulation>
// Travel, its limit switches sit at -Travel and +Travel: a move stops there and, after the "0RE",
// reports the switch ("0LHWX,L", R for the upper one).
using System;
using System.Threading;
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimPalm : MTBSimBase
	{
		private int m_X;
		private int m_Y;
		private int m_Speed = 100;

		public MTBSimPalm(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			string name = Convert.ToString(data).Trim().Split('#')[0];
			if (name == "RR" || name == "0STAT" || name == "0RP" || name == "RS")
			{
				base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			ThreadPool.QueueUserWorkItem(delegate
			{
				string palm = Request(msgType, data) as string;
				foreach (string message in palm == null ? new string[0] : palm.Split('\n'))
					reply(CZCom_MessageType.CZCom_MessageType_Palm, sourceAddr, destAddr, 0, 0, 0, 0, System.Text.Encoding.ASCII.GetBytes(message));
			});
		}

		protected override object Request(CZCom_MessageType type, object data)
		{
			string command = Convert.ToString(data).Trim();
			int hash = command.IndexOf('#');
			string name = hash < 0 ? command : command.Substring(0, hash);
			string[] args = hash < 0 ? new string[0] : command.Substring(hash + 1).Split(',');
			switch (name)
			{
				case "RR":
					return "RR,BIOS " + (Setting("BIOSVersion") ?? "1") + ",APP " + (Setting("ApplicationVersion") ?? "1");
				case "0STAT":
					return "0STAT1,0,1";
				case "0RP":
					return "0RPE" + m_X + "," + m_Y;
				case "RS":
					return "RS0";
				case "0RM":
					return "0MC#XY";
				case "0MN":
				case "0MZ":
					return name + "#XY";
				case "0MC":	// continuous mode of one axis (and its velocity range): "0MCX,3"
					return name + String.Join(",", args);
				case "0VB":
					m_Speed = Int32.Parse(args[0]);
					return "0VB" + m_Speed;
				case "0PXY":
					Thread.Sleep(100);	// the move takes its time
					m_X = Int32.Parse(args[0]);
					m_Y = Int32.Parse(args[1]);
					string switches = Limit("X", ref m_X) + Limit("Y", ref m_Y);
					return "0RE" + m_X + "," + m_Y + switches;
			}
			return null;
		}

		// Stops the axis at the limit switch it would pass and returns the switch's report.
		private string Limit(string axis, ref int position)
		{
			int travel = Int32.Parse(Setting("Travel") ?? Int32.MaxValue.ToString());
			if (Math.Abs(position) < travel)
				return "";
			position = Math.Sign(position) * travel;
			return "\n0LHW" + axis + "," + (position < 0 ? "L" : "R");
		}
	}
}
