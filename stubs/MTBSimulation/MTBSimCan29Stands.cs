// Stand-in for the simulated device firmware (assembly MTBSimulation): the components of a
// simulated CAN29 stand (the Can29Stands family of 023). All sit on the stand's node and are told
// apart by command number and CAN ID; the numbers are those of projects/MTBKernel/ZENLELIO/MTB/MicControl/MTBCan29StandsConstants.cs
// (the changers of the AxioImager D1 and Vario A2 of 013: command number 161).
// The stand monitors always (it reports monitoring on): reads are answered with class 0x05, moves
// report position and settle on the bus (class 0x07) and end with the completion the kernel waits for.
using System;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	/// <summary>Changer of a CAN29 stand (command number 0x40).</summary>
	public class MTBSimCan29StandsChanger : MTBSimCan29Component
	{
		private short m_MaxPosition;

		public MTBSimCan29StandsChanger(IMTBSimDevice device, string canId, string motorization, short maxPos)
			: base(device, canId, motorization)
		{
			m_MaxPosition = maxPos;
			m_Position = 1;
		}

		/// <summary>Bits 2-3: motorization; bit 4: settled.</summary>
		private int Status
		{
			get { return ((m_Motorization & 3) << 2) | (m_Moving ? 0 : 0x10); }
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdNr != 0x40)
				return;
			if (cmdClass == 0x18)
			{
				switch (subNr)
				{
					case 0x01: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, (short)m_Position); break;
					case 0x08: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, m_MaxPosition); break;
					case 0x11: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, Status); break;
					case 0x1F: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, (byte)1); break;
				}
			}
			else if (cmdClass == 0x19 && (subNr == 0x01 || subNr == 0x02) && data.Length >= 3)
			{
				Move(Value(data, 1, 2), delegate
				{
					Send(reply, node, host, 0x07, cmdNr, 0x02, 0, m_CanID, (short)m_Position);
					Send(reply, node, host, 0x07, cmdNr, 0x03, 0, m_CanID, (short)m_Position);
					Send(reply, node, host, 0x09, cmdNr, 0x05, pid, m_CanID, (byte)0, (byte)0, (byte)0, (byte)0);
				});
			}
		}
	}

	/// <summary>Axis (focus or stage axis) of a CAN29 stand (command number 0x5F).</summary>
	public class MTBSimCan29StandsAxis : MTBSimCan29Component
	{
		private int m_Min;
		private int m_Max;
		private int m_TypDeviation;
		private int m_MaxDeviation;

		public MTBSimCan29StandsAxis(IMTBSimDevice device, string canId, string motorization, int minAD, int maxAD, int typADDeviation, int maxADDeviation)
			: base(device, canId, motorization)
		{
			m_Min = minAD;
			m_Max = maxAD;
			m_TypDeviation = typADDeviation;
			m_MaxDeviation = maxADDeviation;
		}

		/// <summary>Bits 2-3: motorization; bit 4: settled.</summary>
		private int Status
		{
			get { return ((m_Motorization & 3) << 2) | (m_Moving ? 0 : 0x10); }
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdNr != 0x5F)
				return;
			if (cmdClass == 0x18)
			{
				switch (subNr)
				{
					case 0x02: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, m_Position); break;
					case 0x08: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, m_Max); break;
					case 0x09: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, m_Min); break;
					case 0x11: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, Status); break;
					case 0x1F: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, (byte)1); break;
					case 0x30: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, m_TypDeviation, m_MaxDeviation); break;
				}
			}
			else if (cmdClass == 0x15 && subNr == 0x31)
			{
				// the units besides the native one: none (the end of the list alone)
				Send(reply, node, host, 0x09, cmdNr, subNr, pid, m_CanID);
			}
			else if (cmdClass == 0x19 && (subNr == 0x02 || subNr == 0x03) && data.Length >= 6)
			{
				int target = Math.Max(m_Min, Math.Min(m_Max, Value(data, 2, 4)));
				Move(target, delegate
				{
					Send(reply, node, host, 0x07, cmdNr, 0x02, 0, m_CanID, m_Position);
					Send(reply, node, host, 0x07, cmdNr, 0x04, 0, m_CanID, m_Position);
					Send(reply, node, host, 0x09, cmdNr, subNr, pid, m_CanID, m_Position, (byte)0, (byte)0);
				});
			}
		}
	}

	/// <summary>Lamp of a CAN29 stand: level on command number 162, mode (0 off, 1 on, 2 3200K) on 160.</summary>
	public class MTBSimCan29StandsLamp : MTBSimCan29Component
	{
		private short m_Max;
		private short m_TypDeviation;
		private short m_MaxDeviation;
		private byte m_Mode;

		public MTBSimCan29StandsLamp(IMTBSimDevice device, string canId, string motorization, short minAD, short maxAD, short typADDeviation, short maxADDeviation)
			: base(device, canId, motorization)
		{
			m_Max = maxAD;
			m_TypDeviation = typADDeviation;
			m_MaxDeviation = maxADDeviation;
			m_Position = minAD;
		}

		/// <summary>Bit 0: on; bit 1: 3200K; bits 2-3: motorization; bit 4: settled.</summary>
		private int Status
		{
			get { return (m_Mode != 0 ? 1 : 0) | (m_Mode == 2 ? 2 : 0) | ((m_Motorization & 3) << 2) | (m_Moving ? 0 : 0x10); }
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdClass == 0x18 && cmdNr == 160 && subNr == 149)
				Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, m_Mode);
			else if (cmdClass == 0x19 && cmdNr == 160 && (subNr == 149 || subNr == 150) && data.Length >= 2)
			{
				m_Mode = data[1];
				Send(reply, node, host, 0x07, 162, 0x04, 0, m_CanID, Status);
				Send(reply, node, host, 0x09, cmdNr, subNr, pid, m_CanID, m_Mode, (byte)0, (byte)0);
			}
			else if (cmdNr != 162)
				return;
			else if (cmdClass == 0x18)
			{
				switch (subNr)
				{
					case 0x01: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, (short)m_Position); break;
					case 0x05: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, m_Max); break;
					case 0x11: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, Status); break;
					case 0x1F: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, (byte)1); break;
					case 0x30: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, m_TypDeviation, m_MaxDeviation); break;
				}
			}
			else if (cmdClass == 0x15 && subNr == 0x31)
			{
				// the units besides the native one: none (the end of the list alone)
				Send(reply, node, host, 0x09, cmdNr, subNr, pid, m_CanID);
			}
			else if (cmdClass == 0x19 && (subNr == 0x01 || subNr == 0x11) && data.Length >= 3)
			{
				Move(Value(data, 1, 2), delegate
				{
					Send(reply, node, host, 0x07, cmdNr, 0x02, 0, m_CanID, (short)m_Position);
					Send(reply, node, host, 0x07, cmdNr, 0x03, 0, m_CanID, (short)m_Position);
					Send(reply, node, host, 0x09, cmdNr, subNr, pid, m_CanID, (short)m_Position, (byte)0, (byte)0);
				});
			}
		}
	}

	/// <summary>
	/// Changer of an AxioImager D1 or Vario A2 (013, command number 161): position (sub 1), number
	/// of positions (sub 5), status (sub 7: bit 1 motorized, bit 2 coded, bit 10 moving); a move
	/// (class 0x19, sub 1) reports position (0x07/2) and settled position (0x07/3) and ends with the
	/// completion (0x09/1) that releases the kernel's wait.
	/// </summary>
	public class MTBSimAxioImagerD1Changer : MTBSimCan29Component
	{
		private short m_MaxPosition;

		public MTBSimAxioImagerD1Changer(IMTBSimDevice device, string canId, string motorization, short maxPos)
			: base(device, canId, motorization)
		{
			m_MaxPosition = maxPos;
			m_Position = 1;
		}

		private short Status
		{
			get { return (short)((m_Motorization == (int)MTBMotorization.Motorized ? 2 : m_Motorization == (int)MTBMotorization.Coded ? 4 : 0) | (m_Moving ? 0x400 : 0)); }
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdNr != 161)
				return;
			if (cmdClass == 0x18)
			{
				switch (subNr)
				{
					case 1: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, (short)m_Position); break;
					case 5: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, m_MaxPosition); break;
					case 7: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, Status); break;
				}
			}
			else if (cmdClass == 0x19 && subNr == 1 && data.Length >= 3)
			{
				Move(Value(data, 1, 2), delegate
				{
					Send(reply, node, host, 0x07, cmdNr, 0x02, 0, m_CanID, (short)m_Position);
					Send(reply, node, host, 0x07, cmdNr, 0x03, 0, m_CanID, (short)m_Position);
					Send(reply, node, host, 0x09, cmdNr, 0x01, pid, m_CanID, (short)m_Position);
				});
			}
		}
	}

	/// <summary>
	/// Servo or lamp of an AxioImager D1 (013, command number 0xA2): position (sub 1), maximum
	/// (sub 5), typical and maximal deviation (sub 6), status (sub 7: bits 1-2 motorization, bit 6
	/// lamp on, bit 7 3200K, bit 10 moving), lamp mode (sub 0x95: 0 off, 1 on, 2 on at 3200K; a set
	/// reports the status (0x07/4) before its completion), the units besides the native one (class
	/// 21, sub 8: none, the end of the list alone); a move (class 0x19, sub 1) ends as the changer's does.
	/// </summary>
	public class MTBSimAxioImagerD1Servo : MTBSimCan29Component
	{
		private short m_Max;
		private short m_TypDeviation;
		private short m_MaxDeviation;
		private byte m_OnOff;

		public MTBSimAxioImagerD1Servo(IMTBSimDevice device, string canId, string motorization, short minAD, short maxAD, short typADDeviation, short maxADDeviation)
			: base(device, canId, motorization)
		{
			m_Max = maxAD;
			m_TypDeviation = typADDeviation;
			m_MaxDeviation = maxADDeviation;
			m_Position = minAD;
		}

		private short Status
		{
			get { return (short)(((m_Motorization & 3) << 1) | (m_OnOff != 0 ? 0x40 : 0) | (m_OnOff == 2 ? 0x80 : 0) | (m_Moving ? 0x400 : 0)); }
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdNr != 0xA2)
				return;
			if (cmdClass == 0x18)
			{
				switch (subNr)
				{
					case 1: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, (short)m_Position); break;
					case 5: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, m_Max); break;
					case 6: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, m_TypDeviation, m_MaxDeviation); break;
					case 7: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, Status); break;
					case 0x95: Send(reply, node, host, 0x05, cmdNr, subNr, pid, m_CanID, m_OnOff); break;
				}
			}
			else if (cmdClass == 0x15 && subNr == 8)
				Send(reply, node, host, 0x09, cmdNr, subNr, pid, m_CanID);
			else if (cmdClass == 0x19 && subNr == 0x95 && data.Length >= 2)
			{
				m_OnOff = data[1];
				Send(reply, node, host, 0x07, cmdNr, 4, 0, m_CanID, Status);
				Send(reply, node, host, 0x09, cmdNr, subNr, pid, m_CanID, m_OnOff);
			}
			else if (cmdClass == 0x19 && subNr == 1 && data.Length >= 3)
			{
				Move(Value(data, 1, 2), delegate
				{
					Send(reply, node, host, 0x07, cmdNr, 0x02, 0, m_CanID, (short)m_Position);
					Send(reply, node, host, 0x07, cmdNr, 0x03, 0, m_CanID, (short)m_Position);
					Send(reply, node, host, 0x09, cmdNr, 0x01, pid, m_CanID, (short)m_Position);
				});
			}
		}
	}
}
