// Stand-in for the simulated device firmware (assembly MTBSimulation): the master control of a
// CAN29 stand (node 0x19). It answers the connection check, the identity and the descriptor
// entries (MTBSimCan29Device: at node 0x19 only), the number of positions of a wheel (<Wheel
// Nr="..">positions</Wheel>), the default function of a key of its key pads (0xa0/130, 006
// PropCfgButtons_*: key n of <Key Nr="n">function</Key>) and grants admin rights when the login's
// password equals <AdminPassword>; all from its <Simulation> node. Values go big-endian on the
// bus. Its BIOS node (21) takes the file download (MTBSimCan29Device.FileRequest), into the folder
// MTBSimPhoenix<port number>. Its stage axes are nodes of their own (38 and 39, 006 PhxNode, where
// <Axis Nr=".."/> names them): they answer the connection check and the descriptor entries as
// node 0x19 does (one table) and keep their handwheel step (0x5f/80, 006
// PropCfgStage_WheelResolution; 0 until set). Another node of the stand that its <Unit CanNode="..">
// names (the BIOS node, an interface) answers the connection check and its identity from there.
// The stand's parts, for the motorization query (0xa0/254: the Motorization attribute of the part
// with that Nr, 0 where none),
// are its wheels and <Servo Nr=".." Motorization=".." TypDeviation=".." MaxDeviation="..">positions
// </Servo> (0xa2: 5 positions, 6 deviations) and <Axis Nr=".." Motorization=".." TypDeviation=".."
// MaxDeviation=".."/> (0xa3/6 deviations).
// A virtual key pressed (25/160/0x54: key, 0) is acknowledged (class 9: key, 0, error 0) and
// reported (class 7: key, 0).
// The stand's changer nodes (006 PhxNode, AquNode: e.g. 1 reflector, 2 nosepiece, 68 combi wheel)
// answer the number of positions of a wheel (0x18/80/8: wheel, then the count) from <Changer
// Node=".." Nr="..">positions</Changer>, as the configuration writers ask it.
// Its immersion module (0xa0, 009 MTBImmersionHandlingObserver: sub 0x71 the immersion, 0x72 its
// priming) is made (0x19/0x71, a renewal too) or primed (0x19/0x72: byte 1, 1 starts and 0 stops
// the priming), each reported (class 7: 0, state) and done at once (class 9: 0, 0, 0, error code 0,
// error 0); read (0x18) as 0, state. Neither at power-up.
using System;
using System.Collections;
using System.Text;
using System.Xml;
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimPhoenix : MTBSimCan29Device
	{
		/// <summary>The handwheel step of each stage axis node.</summary>
		private Hashtable m_HandwheelStep = new Hashtable();
		/// <summary>The immersion: there (0x71) and primed (0x72), 0 or 1.</summary>
		private byte[] m_Immersion = new byte[2];

		public MTBSimPhoenix(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		/// <summary>The part's number followed by the values, each of the given size.</summary>
		private static byte[] Values(byte nr, int size, params int[] values)
		{
			byte[] answer = new byte[1 + size * values.Length];
			answer[0] = nr;
			for (int v = 0; v < values.Length; v++)
				for (int i = 0; i < size; i++)
					answer[1 + v * size + i] = (byte)(values[v] >> (8 * (size - 1 - i)));
			return answer;
		}

		public override void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
		{
			if (destAddr == 21 && FileRequest(sourceAddr, destAddr, cmdClass, cmdNr, subNr, pid, data as byte[], reply))
				return;
			byte[] d = data as byte[];
			byte[] answer = null;
			if ((destAddr == 38 || destAddr == 39) && m_Settings.SelectSingleNode("Axis[@Nr='" + destAddr + "']") != null)
			{
				if (cmdNr == 0x5f && subNr == 80 && (cmdClass == 0x18 || cmdClass == 0x19) && d != null && d.Length >= 1)
				{
					if (cmdClass == 0x19 && d.Length >= 3)
						m_HandwheelStep[destAddr] = (d[1] << 8) | d[2];
					int step = m_HandwheelStep.ContainsKey(destAddr) ? (int)m_HandwheelStep[destAddr] : 0;
					reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, new byte[] { d[0], (byte)(step >> 8), (byte)step });
				}
				else
					base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			if (destAddr != 0x19 && cmdClass == 0x18 && cmdNr == 80 && subNr == 8 && d != null && d.Length >= 1)
			{
				AnswerPositions(destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, d, reply);
				return;
			}
			if (destAddr != 0x19)
			{
				if (cmdClass == 0x18 && (cmdNr == 1 || cmdNr == 2) && m_Settings.SelectSingleNode("Unit[@CanNode='" + destAddr + "']") != null)
					base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
				return;
			}
			if (cmdClass == 0x18 && cmdNr == 160 && subNr == 130 && d != null && d.Length >= 3)
			{
				XmlNode key = m_Settings.SelectSingleNode("Key[@Nr='" + d[2] + "']");
				if (key != null)
				{
					answer = new byte[key.InnerText.Length + 2];
					answer[0] = d[2];
					Encoding.ASCII.GetBytes(key.InnerText).CopyTo(answer, 1);
				}
			}
			else if (cmdClass == 0x18 && cmdNr == 161 && subNr == 5)
			{
				XmlNode wheel = m_Settings.SelectSingleNode("Wheel[@Nr='" + d[0] + "']");
				if (wheel != null)
				{
					short n = Int16.Parse(wheel.InnerText);
					answer = new byte[] { d[0], (byte)(n >> 8), (byte)n };
				}
			}
			else if (cmdClass == 0x18 && cmdNr == 160 && subNr == 254)
			{
				XmlNode part = m_Settings.SelectSingleNode("*[@Nr='" + d[0] + "' and @Motorization]");
				answer = new byte[] { d[0], part == null ? (byte)0 : Byte.Parse(part.Attributes["Motorization"].Value) };
			}
			else if (cmdClass == 0x18 && (cmdNr == 162 || cmdNr == 163) && (subNr == 5 || subNr == 6))
			{
				XmlNode part = m_Settings.SelectSingleNode((cmdNr == 162 ? "Servo" : "Axis") + "[@Nr='" + d[0] + "']");
				int size = cmdNr == 162 ? 2 : 4;
				if (part != null && subNr == 5)
					answer = Values(d[0], size, Int32.Parse(part.InnerText));
				else if (part != null)
					answer = Values(d[0], size, Int32.Parse(part.Attributes["TypDeviation"].Value), Int32.Parse(part.Attributes["MaxDeviation"].Value));
			}
			else if (cmdClass == 25 && cmdNr == 160 && subNr == 128)
			{
				string password = Encoding.ASCII.GetString(d, 2, d.Length - 2).TrimEnd('\0');
				answer = new byte[] { d[1], (byte)(password == Setting("AdminPassword") ? 1 : 0) };
			}
			else if (cmdClass == 25 && cmdNr == 160 && subNr == 0x54 && d != null && d.Length >= 2)
			{
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 9, cmdNr, subNr, pid, new byte[] { d[0], d[1], 0 });
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 7, cmdNr, subNr, pid, new byte[] { d[0], d[1] });
				return;
			}
			else if ((cmdClass == 0x18 || cmdClass == 0x19) && cmdNr == 160 && (subNr == 0x71 || subNr == 0x72) && d != null && d.Length >= 1)
			{
				if (cmdClass == 0x18)
					answer = new byte[] { d[0], m_Immersion[subNr - 0x71] };
				else
				{
					m_Immersion[subNr - 0x71] = subNr == 0x71 ? (byte)1 : d.Length >= 2 ? d[1] : (byte)0;
					reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 7, cmdNr, subNr, pid, new byte[] { d[0], m_Immersion[subNr - 0x71] });
					reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 9, cmdNr, subNr, pid, new byte[] { d[0], 0, 0, 0, 0 });
					return;
				}
			}
			if (answer != null)
				reply(CZCom_MessageType.CZCom_MessageType_CAN29, sourceAddr, destAddr, 0x05, cmdNr, subNr, pid, answer);
			else
				base.Receive(msgType, destAddr, sourceAddr, cmdClass, cmdNr, subNr, pid, data, reply);
		}
	}
}
