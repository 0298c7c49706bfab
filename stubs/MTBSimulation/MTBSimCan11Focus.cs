// Stand-in for the simulated firmware of a CAN11 focus drive (015 MTBCtrlFocusAxioPlanVert on
// MTBCtrlCan11Axis, joined to the CAN11 stand simulator MTBSimCan11Device): commands start with
// "Z", positions travel as six hex digits (24-bit two's complement). It keeps the position ("Zp";
// "ZT<hex>" moves to a target, "ZB<hex>" by an offset, which takes a while; "ZS" stops), the
// speed ("ZV"/"Zv") and acceleration ("ZA"/"Za") in decimal, origin ("ZO"/"Zo") and software
// limits ("ZU"/"Zu", "ZL"/"Zl") in hex, the mode registers ("ZM<n>,<v>"/"Zm<n>", 006
// PropCfgFocus_Axioplan2: handwheel, software limits, parfocality) in decimal, the flags
// ("ZF+<hex>", "ZF-<hex>", read "ZFc") and the work state ("ZWU" work 1, "ZWD" load 4, read
// "Zw"). News are kept until read: "NO" (reporting on) answers FF, "NR" (off) answers 0 and drops
// them, "Nr" hands the oldest ("-" for none): a move reports status "a" (work state 11, moving:
// the layout MTBCtrlFocusAxioPlanVert reads) when it starts, and "g<position>" and status "a"
// (work state) when it stands. Chosen here: the drive starts at 0 in the work state, values not
// yet set read 0.
using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimCan11Focus : IMTBSimComponent, IMTBSimCan11Component
	{
		private Hashtable m_Values = new Hashtable();
		private Queue m_News = new Queue();
		private int m_Position, m_Flags, m_WorkState = 1, m_Move;

		/// <summary>Built by MTBCtrlCan11Axis.InitFromXML with the device.</summary>
		public MTBSimCan11Focus(IMTBSimDevice device)
		{
		}

		public void InitFromXML(XmlNode node)
		{
		}

		private static string Hex(int value)
		{
			return (value & 0xFFFFFF).ToString("X6");
		}

		private static int FromHex(string text)
		{
			int value = Int32.Parse(text, NumberStyles.AllowHexSpecifier);
			return value >= 0x800000 ? value - 0x1000000 : value;
		}

		public string Answer(string cmd)
		{
			lock (this)
			{
				switch (cmd)
				{
					case "NO": return "FF";
					case "NR": m_News.Clear(); return "0";
					case "Nr": return m_News.Count > 0 ? (string)m_News.Dequeue() : "-";
					case "Zp": return Hex(m_Position);
					case "Zw": return m_WorkState.ToString("X");
					case "ZFc": return m_Flags.ToString("X");
					case "ZS": Stand(m_Position); return null;
					case "ZWU": case "ZWD":
						m_WorkState = cmd == "ZWU" ? 1 : 4;
						m_News.Enqueue("a" + Hex(m_WorkState << 16));
						return null;
				}
				if (cmd.Length < 2 || cmd[0] != 'Z')
					return null;
				char c = cmd[1];
				string arg = cmd.Substring(2);
				if ("vaoul".IndexOf(c) >= 0 && arg.Length == 0)
					return (string)m_Values[c] ?? (c == 'v' || c == 'a' ? "0" : Hex(0));
				if (c == 'm')
					return (string)m_Values["m" + arg] ?? "0";
				if ("VAOUL".IndexOf(c) >= 0 && arg.Length > 0)
					m_Values[Char.ToLower(c)] = arg;
				else if (c == 'M' && arg.IndexOf(',') > 0)
					m_Values["m" + arg.Substring(0, arg.IndexOf(','))] = arg.Substring(arg.IndexOf(',') + 1);
				else if (c == 'F' && arg.Length > 1)
					m_Flags = arg[0] == '+' ? m_Flags | Int32.Parse(arg.Substring(1), NumberStyles.AllowHexSpecifier) : m_Flags & ~Int32.Parse(arg.Substring(1), NumberStyles.AllowHexSpecifier);
				else if ((c == 'T' || c == 'B') && arg.Length == 6)
					MoveTo(c == 'T' ? FromHex(arg) : m_Position + FromHex(arg));
			}
			return null;
		}

		/// <summary>Moves for a time that grows with the distance, then stands at the target.</summary>
		private void MoveTo(int target)
		{
			int move = ++m_Move;
			int duration = 100 + Math.Min(1000, Math.Abs(target - m_Position) / 100);
			m_News.Enqueue("a" + Hex((11 << 16) | 0x0002));
			ThreadPool.QueueUserWorkItem(delegate
			{
				Thread.Sleep(duration);
				lock (this)
				{
					if (m_Move == move)
						Stand(target);
				}
			});
		}

		/// <summary>The drive stands at the position and reports it.</summary>
		private void Stand(int position)
		{
			m_Move++;
			m_Position = position;
			m_News.Enqueue("g" + Hex(position));
			m_News.Enqueue("a" + Hex(m_WorkState << 16));
		}
	}
}
