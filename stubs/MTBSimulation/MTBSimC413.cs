// Stand-in for the simulated firmware of the C-413 piezo controller (036 MTBCtrlDeviceC413) on a
// serial port: text commands "CMD axis [value]". It keeps each axis' position and velocity;
// moves ("MOV") end at once, so the motion byte (0x05) reports no axis moving and the ready byte
// (0x07) is 0xB1. Reads answer "axis=value".
using System;
using System.Collections.Generic;
using System.Globalization;
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimC413 : MTBSimBase
	{
		private readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();

		public MTBSimC413(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		protected override object Request(CZCom_MessageType type, object data)
		{
			string command = Convert.ToString(data).Trim('\n', ' ');
			if (command == "\x05")
				return "0";
			if (command == "\x07")
				return "\u00B1";
			if (command == "*IDN?")
				return "(simulated),C-413," + (Setting("SerialNumber") ?? "0") + "," + (Setting("ApplicationVersion") ?? "1.0");
			string[] parts = command.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length < 2)
				return null;
			lock (m_Values)
			{
				float value;
				if (parts[0].EndsWith("?"))
				{
					string key = parts[0].TrimEnd('?') + " " + parts[1];
					return parts[1] + "=" + (m_Values.TryGetValue(key, out value) ? value : 0f).ToString(CultureInfo.InvariantCulture);
				}
				if (parts.Length > 2 && Single.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
					m_Values[(parts[0] == "MOV" ? "POS" : parts[0]) + " " + parts[1]] = value;
			}
			return null;
		}
	}
}
