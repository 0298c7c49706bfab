// Stand-in for the simulated firmware of the SCD5 position display (032 MTBCtrlDeviceSCD5) on a
// serial port: text commands ending in '\r'. It shows the X and Y position (start values from
// <Simulation> X, Y in mm) as "value mm"; "MX0"/"MY0" set the axis to zero, "SV" gives the
// version; the mode commands ("M..") are accepted.
using System;
using System.Globalization;
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimSCD5 : MTBSimBase
	{
		private double[] m_Position;

		public MTBSimSCD5(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		protected override object Request(CZCom_MessageType type, object data)
		{
			string command = Convert.ToString(data).Trim();
			lock (this)
			{
				if (m_Position == null)
					m_Position = new double[] { Start("X"), Start("Y") };
				if (command == "X" || command == "Y")
					return m_Position[command == "X" ? 0 : 1].ToString("F3", CultureInfo.InvariantCulture) + " mm\r";
				if (command == "MX0" || command == "MY0")
					m_Position[command == "MX0" ? 0 : 1] = 0;
				if (command == "SV")
					return (Setting("ApplicationVersion") ?? "1.0") + "\r";
				return command.StartsWith("M") ? "" : null;
			}
		}

		private double Start(string axis)
		{
			return Setting(axis) == null ? 0 : Double.Parse(Setting(axis), CultureInfo.InvariantCulture);
		}
	}
}
