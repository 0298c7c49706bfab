// Stand-in for the simulated real-time device (assembly MTBRTSimulation): a CAN29 node reached over
// the LVDS link of the real-time controller (051). It is the CAN29 node of MTBSimulation on the
// simulated bus, with the port settings (bus number, format filter) the kernel gives it. It keeps
// the values its stand-alone parts are written with (class 0x19: command, sub command and the part's
// CAN id in the first data byte), answers a write with its completion (class 9, the data echoed)
// and a read (class 0x18) with class 5 and the value kept. Values never written: the relais
// (command 83) is at position 1, the DAC (0x30) at 0, the transimpedance (86, sub 4) at 1, a motor
// (the LSM changer's command) at step 0, initialised and at rest (status 0x0200). The inputs are
// those of the <Simulation> node: ADC<id> the ADC input (86, sub 2 and 32) in millivolts, one step a
// millivolt (chosen here); PortExpander<id> the port expander's input bits (84).
using System;
using System.Collections;
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBRTSimCan29Device : MTBSimCan29Device
	{
		public class Port
		{
			public int BusNumber;
			public CZCom_FormatFilter FormatFilter;
		}

		public readonly Port SimPort = new Port();

		private Hashtable m_Values = new Hashtable();

		public MTBRTSimCan29Device(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			byte[] bytes = data as byte[];
			if (cmdNr == 2 || bytes == null || bytes.Length == 0 || (cmdClass != 0x18 && cmdClass != 0x19))
			{
				base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			string key = cmdNr + "/" + subNr + "/" + bytes[0];
			byte[] answer;
			lock (m_Values)
			{
				if (cmdClass == 0x19)
				{
					if (bytes.Length > 1 && cmdNr != 84)
						m_Values[key] = bytes;
					answer = bytes;
				}
				else
					answer = (byte[])m_Values[key] ?? Initial(cmdNr, subNr, bytes[0]);
			}
			reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, (short)(cmdClass == 0x19 ? 9 : 5), cmdNr, subNr, pid, answer);
		}

		private byte[] Initial(short cmdNr, short subNr, byte id)
		{
			switch (cmdNr)
			{
				case 83:
					return new byte[] { id, 1 };
				case 84:
					byte[] state = BitConverter.GetBytes(Convert.ToUInt32(Setting("PortExpander" + id) ?? "0", 16));
					return new byte[] { id, state[0], state[1], state[2], state[3] };
				case 86:
					ushort input = ushort.Parse(Setting("ADC" + id) ?? "0");
					return subNr == 4 ? new byte[] { id, 1 } : new byte[] { id, (byte)(input >> 8), (byte)input };
				case 0x30:
					return new byte[] { id, 0, 0 };
				default:
					return subNr == 2 ? new byte[] { id, 0x02, 0x00 } : subNr == 4 ? new byte[] { id, 0 } : new byte[] { id, 0, 0 };
			}
		}
	}
}
