// Stand-in for the simulated firmware (assembly MTBSimulation) of a CAN29 incubation controller
// (035 MTBCtrlDevicePeCon, MTBCtrlDeviceIbidi): identity from <Simulation> as MTBSimCan29Device;
// the channels (command number 0xB0, first data byte the channel's CAN ID) keep the set value,
// the on/off state and the monitoring the kernel asks for. The value is reached at once; monitored
// channels report target, value and on/off (class 7), switching is acknowledged (class 9).
using System.Collections.Generic;
using System.Text;
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimPeCon : MTBSimCan29Device
	{
		private readonly Dictionary<int, short[]> m_Channels = new Dictionary<int, short[]>();
		private readonly Dictionary<int, CanReply> m_Monitors = new Dictionary<int, CanReply>();

		public MTBSimPeCon(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			byte[] d = data as byte[];
			if (cmdNr != 0xB0 || d == null || d.Length == 0)
			{
				base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			lock (m_Channels)
			{
				byte id = d[0];
				if (!m_Channels.ContainsKey(id))
					m_Channels[id] = new short[3];		// value, set value, on/off
				short[] channel = m_Channels[id];
				CanReply monitor = m_Monitors.ContainsKey(id) ? m_Monitors[id] : null;
				switch (cmdClass)
				{
					case 21:	// monitoring requesters, then end of answer
						Answer(reply, sourceAddr, destAddr, 0x05, subNr, pid, id, (byte)(monitor != null ? 16 : 0));
						Answer(reply, sourceAddr, destAddr, 0x09, subNr, pid, id, 0);
						break;
					case 24:	// reads: value, set value, on/off, name, status
						if (subNr == 1 || subNr == 2)
							Answer(reply, sourceAddr, destAddr, 0x05, subNr, pid, id, (byte)(channel[subNr - 1] >> 8), (byte)channel[subNr - 1]);
						else if (subNr == 3)
							Answer(reply, sourceAddr, destAddr, 0x05, subNr, pid, id, (byte)channel[2]);
						else if (subNr == 5)
							Answer(reply, sourceAddr, destAddr, 0x05, subNr, pid, Encoding.ASCII.GetBytes((char)id + "Channel " + id));
						else if (subNr == 16)
							Answer(reply, sourceAddr, destAddr, 0x05, subNr, pid, id, 0, 0, 0, 0);
						break;
					case 27:	// monitoring on (1) / off (2), or set value (2, 130)
						if (d.Length == 2)
						{
							if (subNr == 1) m_Monitors[id] = reply; else m_Monitors.Remove(id);
						}
						else if (d.Length >= 3)
						{
							channel[0] = channel[1] = (short)((d[1] << 8) | d[2]);
							Answer(monitor, sourceAddr, destAddr, 7, 2, 0, id, d[1], d[2]);
							Answer(monitor, sourceAddr, destAddr, 7, 1, 0, id, d[1], d[2]);
						}
						break;
					case 25:	// switch on/off (3, 131), lock (66), unlock (67)
						if ((subNr == 3 || subNr == 131) && d.Length > 1)
						{
							channel[2] = d[1];
							Answer(monitor, sourceAddr, destAddr, 7, 3, 0, id, d[1]);
							Answer(reply, sourceAddr, destAddr, 9, subNr, pid, id, d[1]);
						}
						else if (subNr == 66 || subNr == 67)
							Answer(reply, sourceAddr, destAddr, 0x05, subNr, pid, id);
						break;
				}
			}
		}

		private static void Answer(CanReply reply, short host, short node, short cmdClass, short subNr, short pid, params byte[] data)
		{
			if (reply != null)
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, host, node, cmdClass, 0xB0, subNr, pid, data);
		}
	}
}
