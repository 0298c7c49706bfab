// Stand-in for the simulated firmware of a MAC5000 controller (029 MTBCtrlDeviceMac) on a serial
// port: it answers "VER" and the low level frames (address, command, length, data, ':') the
// kernel sends. Each module address keeps what the commands set: axes (addresses 1 and 2,
// identification "EMOT") their target, position and speeds, the filter module (other addresses,
// "EFILS") its shutter bits and filter wheel positions. Moves complete at once.
using System;
using System.Collections.Generic;
using BelbeNia;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimDeviceMac : MTBSimBase
	{
		private readonly Dictionary<int, int> m_Values = new Dictionary<int, int>();
		private readonly Dictionary<int, bool> m_DateNext = new Dictionary<int, bool>();
		private static readonly byte[] s_ShutterOpen = { 74, 76, 79 };
		private static readonly byte[] s_ShutterClose = { 75, 77, 80 };

		public MTBSimDeviceMac(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
			: base(portType, portNo, portBaud, rtscts, portAddr, dataBits, parity, stopBits)
		{
		}

		public void Init()
		{
			lock (m_Values)
			{
				m_Values.Clear();
			}
		}

		protected override object Request(CZCom_MessageType type, object data)
		{
			if (type == CZCom_MessageType.CZCom_MessageType_MAC_HIGH)
				return ((string)data).Trim() == "VER" ? "MAC5000 Version 1.72" : null;
			byte[] frame = data as byte[];
			if (type != CZCom_MessageType.CZCom_MessageType_MAC_LOW || frame == null || frame.Length < 3)
				return null;
			lock (m_Values)
			{
				return Handle(frame[0], frame[1], frame);
			}
		}

		private byte[] Handle(int addr, byte cmd, byte[] frame)
		{
			int shutter = Array.IndexOf(s_ShutterOpen, cmd);
			if (shutter >= 0 && addr > 2)
				return Set(addr, 0x73, Get(addr, 0x73) | (1 << (shutter + 2)));
			shutter = Array.IndexOf(s_ShutterClose, cmd);
			if (shutter >= 0 && addr > 2)
				return Set(addr, 0x73, Get(addr, 0x73) & ~(1 << (shutter + 2)));
			switch (cmd)
			{
				case 0x3F:	// status: never busy, moves complete at once
					return new byte[] { 0 };
				case 105:	// identification and switches, then date and version
					bool date = m_DateNext.ContainsKey(addr) && m_DateNext[addr];
					m_DateNext[addr] = !date;
					if (date)
						return new byte[] { (byte)'0', 1, 1, 20, 17, 0 };
					byte[] ident = System.Text.Encoding.ASCII.GetBytes(addr <= 2 ? "EMOT " : "EFILS");
					return new byte[] { ident[0], ident[1], ident[2], ident[3], ident[4], 0 };
				case 84:	// target position (3 bytes)
					return Set(addr, 84, Int24(frame, 3));
				case 0x47:	// start motor
					return Set(addr, 97, Get(addr, 84));
				case 0x48:	// stop motor
					return null;
				case 97:	// position (3 bytes)
					return Bytes(Get(addr, 97), 3);
				case 108:	// position (3 bytes) and status
					byte[] status = Bytes(Get(addr, 97), 4);
					status[3] = 0;
					return status;
				case 81: case 82: case 83:	// acceleration, start speed, speed
					return Set(addr, cmd + 32, Int24(frame, 3) & (frame[2] == 1 ? 0xFF : 0xFFFF));
				case 113:
					return Bytes(Get(addr, 113), 1);
				case 114:
					return Bytes(Get(addr, cmd), 2);
				case 115:	// axes: speed; filter module: shutter status
					return Bytes(Get(addr, cmd), addr <= 2 ? 2 : 1);
				case 0x57:	// filter wheel position
					return Set(addr, 0x77, frame[3]);
				case 0x77:
					return Bytes(Math.Max(1, Get(addr, 0x77)), 1);
			}
			return null;
		}

		private int Get(int addr, int key)
		{
			int value;
			return m_Values.TryGetValue(addr * 256 + key, out value) ? value : 0;
		}

		private byte[] Set(int addr, int key, int value)
		{
			m_Values[addr * 256 + key] = value;
			return null;
		}

		private static int Int24(byte[] frame, int offset)
		{
			int value = 0;
			for (int i = Math.Min(frame.Length - 2, offset + 2); i >= offset; i--)
				value = (value << 8) | frame[i];
			return (value << 8) >> 8;
		}

		private static byte[] Bytes(int value, int count)
		{
			byte[] bytes = new byte[count];
			for (int i = 0; i < count; i++)
				bytes[i] = (byte)(value >> (8 * i));
			return bytes;
		}
	}
}
