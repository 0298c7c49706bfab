// Stand-in for the simulated real-time device (assembly MTBRTSimulation): a CAN29 node reached over
// the LVDS link of the real-time controller (051). It is the CAN29 node of MTBSimulation on the
// simulated bus, with the port settings (bus number, format filter) the kernel gives it. It keeps
// the positions of its stand-alone relais (command 83): set with class 25 and answered with the
// completion (class 9), read with class 24.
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

		private Hashtable m_Relais = new Hashtable();

		public MTBRTSimCan29Device(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			byte[] bytes = data as byte[];
			if (cmdNr != 83 || subNr != 2 || bytes == null || bytes.Length == 0 || (cmdClass != 24 && cmdClass != 25))
			{
				base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			lock (m_Relais)
			{
				if (cmdClass == 25 && bytes.Length > 1)
					m_Relais[bytes[0]] = bytes[1];
				byte position = m_Relais.ContainsKey(bytes[0]) ? (byte)m_Relais[bytes[0]] : (byte)1;
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, (short)(cmdClass == 25 ? 9 : 5), cmdNr, subNr, pid, new byte[] { bytes[0], position });
			}
		}
	}
}
