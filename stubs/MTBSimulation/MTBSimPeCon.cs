// Stand-in for the simulated firmware (assembly MTBSimulation) of a CAN29 incubation controller
// (035 MTBCtrlDevicePeCon, MTBCtrlDeviceIbidi): identity from <Simulation> as MTBSimCan29Device
// (the units the editor's PeCon pages address on nodes of their own from its <Unit> nodes).
// A unit of a node is addressed by the first data byte (command numbers 0xB0 and 0xB1 alike) and
// keeps its set value, which it reaches at once (the value read: sub 1, the humidity sensor's 33,
// the calibration sensor's 32), and the byte each other set writes under its sub number (on/off 3,
// 131 when locked; humidity on/off 34; temperature switch 0x22; fans 0x23, 0x24; the editor's
// parameter set 6 and fan level 35), read back under the same sub number (0 until written).
// Monitored units report set value, value and written bytes (class 7); byte sets are acknowledged
// (class 9) with the unit and the byte.
using System.Collections.Generic;
using System.Text;
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimPeCon : MTBSimCan29Device
	{
		private class Unit
		{
			public short Value;
			public readonly Dictionary<short, byte> Bytes = new Dictionary<short, byte>();
			public CanReply Monitor;
		}

		private readonly Dictionary<int, Unit> m_Units = new Dictionary<int, Unit>();

		public MTBSimPeCon(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			byte[] d = data as byte[];
			if ((cmdNr != 0xB0 && cmdNr != 0xB1) || d == null || d.Length == 0)
			{
				base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			lock (m_Units)
			{
				byte id = d[0];
				Unit unit;
				if (!m_Units.TryGetValue((destAddr << 8) | id, out unit))
					m_Units[(destAddr << 8) | id] = unit = new Unit();
				switch (cmdClass)
				{
					case 21:	// monitoring requesters, then end of answer
						Answer(reply, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, id, (byte)(unit.Monitor != null ? 16 : 0));
						Answer(reply, sourceAddr, destAddr, 0x09, cmdNr, subNr, pid, id, 0);
						break;
					case 24:	// reads: value, set value, name, status, else the byte of the sub number
						byte b;
						if (subNr == 1 || subNr == 2 || subNr == 32 || subNr == 33)
							Answer(reply, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, id, (byte)(unit.Value >> 8), (byte)unit.Value);
						else if (subNr == 5)
							Answer(reply, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, Encoding.ASCII.GetBytes((char)id + "Channel " + id));
						else if (subNr == 16)
							Answer(reply, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, id, 0, 0, 0, 0);
						else
							Answer(reply, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, id, unit.Bytes.TryGetValue(subNr, out b) ? b : (byte)0);
						break;
					case 27:	// monitoring on (1) / off (2), or set value (2, 130)
						if (d.Length == 2)
							unit.Monitor = subNr == 1 ? reply : null;
						else if (d.Length >= 3)
						{
							unit.Value = (short)((d[1] << 8) | d[2]);
							Answer(unit.Monitor, sourceAddr, destAddr, 7, cmdNr, 2, 0, id, d[1], d[2]);
							Answer(unit.Monitor, sourceAddr, destAddr, 7, cmdNr, 1, 0, id, d[1], d[2]);
						}
						break;
					case 25:	// lock (66), unlock (67), else a byte under its sub number
						if (subNr == 66 || subNr == 67)
							Answer(reply, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, id);
						else if (d.Length > 1)
						{
							short sub = subNr == 131 ? (short)3 : subNr;
							unit.Bytes[sub] = d[1];
							Answer(unit.Monitor, sourceAddr, destAddr, 7, cmdNr, sub, 0, id, d[1]);
							Answer(reply, sourceAddr, destAddr, 9, cmdNr, subNr, pid, id, d[1]);
						}
						break;
				}
			}
		}

		private static void Answer(CanReply reply, short host, short node, short cmdClass, short cmdNr, short subNr, short pid, params byte[] data)
		{
			if (reply != null)
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, host, node, cmdClass, cmdNr, subNr, pid, data);
		}
	}
}
