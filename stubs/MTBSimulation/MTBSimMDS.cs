// Stand-in for the simulated firmware of the MDS AOTF controller (026 MTBCtrlDeviceMDS) on a
// serial port: text commands ending in "\n\r", each answered with text, "\n\r?" and a zero byte.
// A bare "\n\r" gives the banner ("MDS V<ApplicationVersion> Q -->"), "q" the serial number
// ("Q<SerialNumber>"), "i0"/"i1" the control mode ("IMode --> 0|1"). It keeps frequency, power and
// on/off of the channels 1-8; "L<ch>" reads a channel, "L<ch>" followed by F<freq>, D<power> and
// O<0|1> (any of them) sets it; both answer "l<ch>F<freq>P<power>S<0|1>".
// Running, it is plugged in as the USB MDS is: the registry entries of its driver name its port
// (read by the editor's MTBConfigIOMDS.GetMDSPorts).
using System;
using System.Globalization;
using System.Security;
using System.Text;
using BelbeNia;
using Microsoft.Win32;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimMDS : MTBSimBase
	{
		private double[] m_Frequency = { 0, 100, 100, 100, 100, 100, 100, 100, 100 };
		private double[] m_Power = new double[9];
		private bool[] m_On = new bool[9];
		private int m_Mode;

		public MTBSimMDS(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void StartSimulation()
		{
			base.StartSimulation();
			Plug(true);
		}

		public override void Dispose()
		{
			base.Dispose();
			Plug(false);
		}

		/// <summary>
		/// Plugged in or out: the driver's port (HARDWARE\DEVICEMAP\SERIALCOMM) and the device's instance
		/// under its USB ids with the Control key of a present device. Not seen where the registry may not
		/// be written (under Mono /etc/mono/registry, or MONO_REGISTRY_PATH, for a user other than root).
		/// </summary>
		private void Plug(bool present)
		{
			try
			{
				using (RegistryKey serialComm = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
				using (RegistryKey usb = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_04D8&PID_000A\MDS" + m_PortNo))
				{
					if (present)
					{
						serialComm.SetValue(@"\Device\thcdcacom" + m_PortNo, "COM" + m_PortNo);
						usb.SetValue("Class", "Ports");
						usb.SetValue("ClassGUID", "{4D36E978-E325-11CE-BFC1-08002BE10318}");
						usb.SetValue("PortName", "COM" + m_PortNo);
						usb.CreateSubKey("Control").Close();
					}
					else
					{
						serialComm.DeleteValue(@"\Device\thcdcacom" + m_PortNo, false);
						usb.DeleteSubKey("Control", false);
					}
					serialComm.Flush();
					usb.Flush();
				}
			}
			catch (SecurityException)
			{
			}
		}

		protected override object Request(CZCom_MessageType type, object data)
		{
			string command = Convert.ToString(data).Trim();
			string answer;
			lock (this)
			{
				answer = Answer(command);
			}
			return Encoding.ASCII.GetBytes(answer + "\n\r?\0");
		}

		private string Answer(string command)
		{
			if (command.Length == 0)
				return "MDS V" + (Setting("ApplicationVersion") ?? "2.31") + " Q -->";
			if (command == "q")
				return "Q" + (Setting("SerialNumber") ?? "0");
			if (command == "i0" || command == "i1")
			{
				m_Mode = command[1] - '0';
				return "IMode --> " + m_Mode;
			}
			int channel;
			if (command.Length < 2 || command[0] != 'L' || !Int32.TryParse(command.Substring(1, 1), out channel) || channel < 1 || channel > 8)
				return "";
			string[] parts = command.Substring(2).Split('F', 'D', 'O');
			int at = 2;
			for (int i = 1; i < parts.Length; i++)
			{
				at += parts[i - 1].Length;
				double value = Double.Parse(parts[i], CultureInfo.InvariantCulture);
				switch (command[at])
				{
					case 'F': m_Frequency[channel] = value; break;
					case 'D': m_Power[channel] = value; break;
					case 'O': m_On[channel] = value != 0; break;
				}
				at++;
			}
			return String.Format(CultureInfo.InvariantCulture, "l{0}F{1:F3}P{2:F2}S{3}", channel, m_Frequency[channel], m_Power[channel], m_On[channel] ? 1 : 0);
		}
	}
}
