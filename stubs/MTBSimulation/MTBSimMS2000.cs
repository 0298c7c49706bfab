// Stand-in for the simulated device firmware (assembly MTBSimulation): the XY stage controller of
// 010 on the MAC protocol. High level text: "N" and "WHO" name, "V" ":A Version: " and the version (006
// ReportASI_MS2000 cuts those 12 characters), "CD" date (from <Simulation>),
// "MC X+|-" motor on/off, "<CMD> X=<v> Y=<v>" stores values, "<CMD> X? Y?" answers "X=<v> Y=<v>".
// Low level frames {address, code, length, data (low byte first), ':'} to axis 24 (X) or 25 (Y):
// 84 moves to a 24-bit position, 97 position, 108 position and status, 126 status (0x01 moving,
// 0x02 motor on, 0x10 idle), 83/115 set/read the speed.
using System;
using System.Collections;
using System.Threading;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimMS2000 : MTBSimBase
	{
		private Hashtable m_Values = new Hashtable();
		private int[] m_Position = new int[2];
		private bool[] m_Moving = new bool[2];
		private bool[] m_On = { true, true };
		private int[] m_Speed = new int[2];

		public MTBSimMS2000(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			object answer = null;
			lock (this)
			{
				if (msgType == CZCom_MessageType.CZCom_MessageType_MAC_HIGH && data is string)
					answer = HighLevel(((string)data).Trim());
				else if (msgType == CZCom_MessageType.CZCom_MessageType_MAC_LOW && data is byte[] && ((byte[])data).Length >= 4)
					answer = LowLevel((byte[])data);
			}
			if (answer != null)
				reply(msgType, sourceAddr, destAddr, 0, 0, 0, pid, answer);
		}

		private string HighLevel(string cmd)
		{
			if (cmd == "N" || cmd == "WHO")
				return Setting("ApplicationName");
			if (cmd == "V")
				return ":A Version: " + Setting("ApplicationVersion");
			if (cmd == "CD")
				return Setting("ApplicationDate") ?? "";
			string[] args = cmd.Split(' ');
			string answer = "";
			for (int i = 1; i < args.Length; i++)
			{
				string axis = args[i].Substring(0, 1);
				if (args[0] == "MC")
					m_On[axis == "X" ? 0 : 1] = args[i].EndsWith("+");
				else if (args[i].EndsWith("?"))
					answer += (answer.Length > 0 ? " " : "") + axis + "=" + (m_Values[args[0] + axis] ?? "0");
				else if (args[i].Contains("="))
					m_Values[args[0] + axis] = args[i].Substring(2);
			}
			return answer.Length > 0 ? answer : ":A";
		}

		private byte[] LowLevel(byte[] frame)
		{
			int axis = frame[0] == 24 ? 0 : 1;
			byte status = (byte)((m_Moving[axis] ? 0x01 : 0x10) | (m_On[axis] ? 0x02 : 0));
			switch (frame[1])
			{
				case 126: return new byte[] { status };
				case 97: return Bytes(m_Position[axis], 3);
				case 108: return new byte[] { (byte)m_Position[axis], (byte)(m_Position[axis] >> 8), (byte)(m_Position[axis] >> 16), status };
				case 115: return Bytes(m_Speed[axis], 2);
				case 83:
					m_Speed[axis] = frame[3] | (frame[4] << 8);
					return null;
				case 84:
					Move(axis, (((sbyte)frame[5]) << 16) | (frame[4] << 8) | frame[3]);
					return null;
			}
			return null;
		}

		private static byte[] Bytes(int value, int count)
		{
			byte[] bytes = new byte[count];
			for (int i = 0; i < count; i++)
				bytes[i] = (byte)(value >> (8 * i));
			return bytes;
		}

		/// <summary>Moves for a time that grows with the distance, then stands at the target.</summary>
		private void Move(int axis, int target)
		{
			m_Moving[axis] = true;
			int duration = Math.Min(100 + Math.Abs(target - m_Position[axis]) / 100, 1000);
			ThreadPool.QueueUserWorkItem(delegate
			{
				Thread.Sleep(duration);
				lock (this)
				{
					m_Position[axis] = target;
					m_Moving[axis] = false;
				}
			});
		}
	}
}
