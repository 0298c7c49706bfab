// Stand-in for the simulated firmware (assembly MTBSimulation) of the CAN29 LED array controller
// (027 MTBCtrlDeviceLEDArray, MTBCtrlLEDArray): identity from <Simulation> as MTBSimCan29Device;
// the controller (command number 180) answers its status (no flag set) and the monitoring it was
// asked for, the arrays (group 0x60, first data byte the array's CAN ID) keep brightness and
// light on/off, acknowledge both (class 9) and report them to a monitoring controller (class 7).
using System.Collections.Generic;
using System.Text;
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimLEDArray : MTBSimCan29Device
	{
		private readonly Dictionary<int, byte[]> m_Arrays = new Dictionary<int, byte[]>();
		private CanReply m_Monitor;

		public MTBSimLEDArray(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			byte[] d = data as byte[];
			if ((cmdNr != 180 && cmdNr != 0x60) || d == null || d.Length == 0)
			{
				base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			lock (m_Arrays)
			{
				if (cmdNr == 180)
					Controller(sourceAddr, destAddr, cmdClass, subNr, pid, d, reply);
				else
					Array(sourceAddr, destAddr, cmdClass, subNr, pid, d, reply);
			}
		}

		private void Controller(short host, short node, short cmdClass, short subNr, short pid, byte[] d, CanReply reply)
		{
			if (cmdClass == 24 && subNr == 65)				// status, two 32-bit halves
				Answer(reply, host, node, 0x05, 180, subNr, pid, d[0], 0, 0, 0, 0);
			else if (cmdClass == 21 && subNr == 68)			// monitoring requesters, then end
			{
				Answer(reply, host, node, 0x05, 180, subNr, pid, 0, (byte)(m_Monitor != null ? 16 : 0));
				Answer(reply, host, node, 0x09, 180, subNr, pid, 0, 0);
			}
			else if (cmdClass == 27 && (subNr == 68 || subNr == 69))
				m_Monitor = subNr == 68 ? reply : null;
		}

		private void Array(short host, short node, short cmdClass, short subNr, short pid, byte[] d, CanReply reply)
		{
			byte id = d[0];
			if (!m_Arrays.ContainsKey(id))
				m_Arrays[id] = new byte[] { 0, 0, 1 };		// brightness (2 bytes), light (1 off, 2 on)
			byte[] state = m_Arrays[id];
			if (cmdClass == 24 && subNr == 2)				// brightness
				Answer(reply, host, node, 0x05, 0x60, subNr, pid, id, state[0], state[1]);
			else if (cmdClass == 24 && subNr == 3)			// light on/off
				Answer(reply, host, node, 0x05, 0x60, subNr, pid, id, state[2]);
			else if (cmdClass == 24 && subNr == 13 && d.Length > 1)	// information
				Answer(reply, host, node, 0x05, 0x60, subNr, pid, Encoding.ASCII.GetBytes((char)id + "" + (char)d[1] + "Simulated LED array\0"));
			else if (cmdClass == 25 && (subNr == 1 || subNr == 14) && d.Length >= 3)	// set brightness
			{
				state[0] = d[1];
				state[1] = d[2];
				Answer(m_Monitor, host, node, 7, 0x60, 1, 0, id, d[1], d[2]);
				Answer(reply, host, node, 9, 0x60, subNr, pid, id, d[1], d[2]);
			}
			else if (cmdClass == 25 && (subNr == 3 || subNr == 15) && d.Length >= 2)	// switch light
			{
				state[2] = d[1];
				Answer(m_Monitor, host, node, 7, 0x60, 3, 0, id, d[1]);
				Answer(reply, host, node, 9, 0x60, subNr, pid, id, d[1]);
			}
		}

		private static void Answer(CanReply reply, short host, short node, short cmdClass, short cmdNr, short subNr, short pid, params byte[] data)
		{
			if (reply != null)
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, host, node, cmdClass, cmdNr, subNr, pid, data);
		}
	}
}
