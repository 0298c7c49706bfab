// Stand-in for the simulated device firmware (assembly MTBSimulation): the disk/illumination
// units of 012 on USB-HID. A request is {command, parameter}; the answer echoes the command.
// 0x00 version (from <Simulation><ApplicationVersion> "a.bc"), 0x19 serial number, 0x18/0x27
// read/set the front buttons (1 on, 2 off), 0x11+n read and 0x20+n set the position of channel
// n, 0x1F all status bytes: byte 3+n is the position of channel n, byte 9 the buttons.
using System;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimAurox : MTBSimBase
	{
		private byte[] m_Positions = { 1, 1, 1, 1, 1, 1 };
		private byte m_Buttons = 1;

		public MTBSimAurox(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			byte[] request = data as byte[];
			if (msgType != CZCom_MessageType.CZCom_MessageType_HID || request == null || request.Length < 2)
				return;
			byte cmd = request[0];
			byte[] answer;
			lock (this)
			{
				if (cmd == 0x00)
				{
					string version = (Setting("ApplicationVersion") ?? "1.00").Replace(".", "");
					answer = new byte[] { cmd, (byte)(version[0] - '0'), (byte)(version[1] - '0'), (byte)(version[2] - '0') };
				}
				else if (cmd == 0x19)
					answer = new byte[] { cmd, 0x01, 0, 0, 0 };
				else if (cmd == 0x18)
					answer = new byte[] { cmd, m_Buttons };
				else if (cmd == 0x27)
				{
					m_Buttons = request[1];
					answer = new byte[] { cmd };
				}
				else if (cmd == 0x1F)
				{
					answer = new byte[11];
					answer[0] = cmd;
					m_Positions.CopyTo(answer, 4);
					answer[10] = m_Buttons;
				}
				else if (cmd >= 0x11 && cmd < 0x11 + m_Positions.Length)
					answer = new byte[] { cmd, m_Positions[cmd - 0x11] };
				else if (cmd >= 0x20 && cmd < 0x20 + m_Positions.Length)
				{
					m_Positions[cmd - 0x20] = request[1];
					answer = new byte[] { cmd };
				}
				else
					return;
			}
			reply(msgType, sourceAddr, destAddr, 0, 0, 0, pid, answer);
		}
	}
}
