// Stand-in for the simulated firmware of the X-Cite light source (030 MTBCtrlDeviceXCiteExacte) on
// a serial port: two-letter text commands, each answered (empty when there is nothing to report,
// "e" for an unknown command). It keeps the intensity ("dNNN", read "dd"), the light ("bb"/"ss")
// and the shutter ("mm"/"zz"); "uu" gives them as status bits (1 light, 2 shutter, 4 lamp ready,
// 15 iris at rest).
using System;
using System.Globalization;
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimXCite : MTBSimBase
	{
		private int m_Intensity;
		private bool m_Light;
		private bool m_Shutter;

		public MTBSimXCite(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		protected override object Request(CZCom_MessageType type, object data)
		{
			string command = Convert.ToString(data).Trim();
			lock (this)
			{
				switch (command)
				{
					case "uu":
						return ((m_Light ? 1 << 1 : 0) | (m_Shutter ? 1 << 2 : 0) | (1 << 4) | (1 << 15)).ToString(CultureInfo.InvariantCulture);
					case "dd":
						return m_Intensity.ToString(CultureInfo.InvariantCulture);
					case "vv":
						return Setting("ApplicationVersion") ?? "10";
					case "GSN":
						return Setting("SerialNumber") ?? "0";
					case "bb": m_Light = true; return "";
					case "ss": m_Light = false; return "";
					case "mm": m_Shutter = true; return "";
					case "zz": m_Shutter = false; return "";
					case "tt": case "jj": case "cc": case "ll": case "nn": case "yy": case "xx":
						return "";
				}
				int intensity;
				if (command.Length == 4 && command[0] == 'd' && Int32.TryParse(command.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out intensity))
				{
					m_Intensity = intensity;
					return "";
				}
				return "e";
			}
		}
	}
}
