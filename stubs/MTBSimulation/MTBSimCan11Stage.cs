// Stand-in for the simulated firmware of a CAN11 stage (033 MTBCtrlStageMCU28 on an MCU28, joined
// to the CAN11 stand simulator MTBSimCan11Device): axes X and Y, commands start with the axis
// letter. It keeps per axis the position ("p" reads six hex digits, 24-bit two's complement, "P<hex>"
// sets the counter), on/off ("M2,<0|1>", read "m2"), handwheel ("M8,<0|1>", read "m8") and speed
// ("V<n>", read "v"); "T<hex>" moves to the target, which takes a while: "m1" reports bit 0 (moving)
// until the axis stands at the target. "S" and "R0,0" stop the axis where it is.
using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimCan11Stage : IMTBSimComponent, IMTBSimCan11Component
	{
		private class Axis
		{
			public int Position, Speed;
			public string OnOff = "1", Handwheel = "0";
			public int Moves, Move;
		}

		private Hashtable m_Axes = new Hashtable();

		/// <summary>Built by MTBCtrlStage.InitFromXML, which passes the device and true.</summary>
		public MTBSimCan11Stage(IMTBSimDevice device, bool stage)
		{
			m_Axes["X"] = new Axis();
			m_Axes["Y"] = new Axis();
		}

		public void InitFromXML(XmlNode node)
		{
		}

		/// <summary>The answer to a command for one of the axes, null for none (or not an axis command).</summary>
		public string Answer(string cmd)
		{
			Axis axis = cmd.Length > 1 ? (Axis)m_Axes[cmd.Substring(0, 1)] : null;
			if (axis == null)
				return null;
			string c = cmd.Substring(1), arg = c.Length > 1 ? c.Substring(1) : "";
			lock (axis)
			{
				switch (c)
				{
					case "p": return (axis.Position & 0xFFFFFF).ToString("X6");
					case "m1": return axis.Move != 0 ? "1" : "0";
					case "m2": return axis.OnOff;
					case "m8": return axis.Handwheel;
					case "v": return axis.Speed.ToString(CultureInfo.InvariantCulture);
					case "S": case "R0,0": axis.Move = 0; return null;
				}
				if (c.StartsWith("M2,"))
					axis.OnOff = c.Substring(3);
				else if (c.StartsWith("M8,"))
					axis.Handwheel = c.Substring(3);
				else if (c[0] == 'V')
					Int32.TryParse(arg, out axis.Speed);
				else if (c[0] == 'P' || c[0] == 'T')
				{
					int value = Int32.Parse(arg, NumberStyles.AllowHexSpecifier);
					if (value >= 0x800000)
						value -= 0x1000000;
					if (c[0] == 'P')
						axis.Position = value;
					else
						MoveTo(axis, value);
				}
			}
			return null;
		}

		/// <summary>Moves for a time that grows with the distance, then stands at the target.</summary>
		private void MoveTo(Axis axis, int target)
		{
			int move = axis.Move = ++axis.Moves;
			int duration = 100 + Math.Min(1000, Math.Abs(target - axis.Position) / 100);
			ThreadPool.QueueUserWorkItem(delegate
			{
				Thread.Sleep(duration);
				lock (axis)
				{
					if (axis.Move != move)
						return;
					axis.Position = target;
					axis.Move = 0;
				}
			});
		}
	}
}
