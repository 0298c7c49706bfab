// Stand-in for the simulated device firmware (assembly MTBSimulation): the components of a
// simulated stand-alone CAN29 node. Each keeps the state the commands set (position, lock,
// monitoring), answers reads from it, and when it moves reports the new position, the status
// (while monitored) and the completion the kernel waits for. Values go big-endian on the bus.
using System;
using System.Threading;
using System.Xml;
using BelbeNia;
using ZENLELIO.MTB.Api;
using CZCOMServerLib;

namespace ZENLELIO.MTB.Simulation
{
	/// <summary>
	/// Frames that are empty, or whose first data byte is not the component's CAN id, are dropped
	/// before Handle, and each subclass then dispatches on command number, class and sub-number.
	/// Send sizes each value by its C# type: one byte for a byte, two for a short or ushort, four
	/// for anything else, most significant byte first. The C# type of each argument therefore fixes
	/// the reply layout. Value reads such a field back with its first byte sign-extended, so FF FE
	/// gives −2. A move sends a status to the monitor at once. Move then sleeps on a pool thread
	/// for 100 ms plus 20 ms per step, at most 600 ms (1 to 4 takes 160 ms), sets the position and
	/// runs the callback that reports and completes.
	/// </summary>
	public abstract class MTBSimCan29Component : IMTBSimComponent
	{
		protected byte m_CanID;
		protected int m_Motorization;
		protected int m_Position;
		protected bool m_Locked;
		protected bool m_Moving;
		/// <summary>Where monitoring events go; null while not monitored.</summary>
		protected CanReply m_Monitor;

		protected MTBSimCan29Component(IMTBSimDevice device, string canId, string motorization)
		{
			m_CanID = Byte.Parse(canId);
			m_Motorization = Int32.Parse(motorization);
		}

		/// <summary>The <Simulation> node of the component: start position.</summary>
		public virtual void InitFromXML(XmlNode node)
		{
			if (node["Position"] != null)
				m_Position = Int32.Parse(node["Position"].InnerText);
		}

		public virtual void Receive(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (data == null || data.Length == 0 || data[0] != m_CanID)
				return;
			Handle(node, host, cmdClass, cmdNr, subNr, pid, data, reply);
		}

		protected abstract void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply);

		protected void Send(CanReply reply, short node, short host, object cmdClass, short cmdNr, int subNr, short pid, params object[] values)
		{
			if (reply == null)
				return;
			byte[] data = new byte[0];
			foreach (object value in values)
			{
				int size = (value is byte) ? 1 : (value is short || value is ushort) ? 2 : 4;
				long v = Convert.ToInt64(value);
				byte[] next = new byte[data.Length + size];
				data.CopyTo(next, 0);
				for (int i = 0; i < size; i++)
					next[data.Length + i] = (byte)(v >> (8 * (size - 1 - i)));
				data = next;
			}
			reply(CZCom_MessageType.CZCom_MessageType_CAN29, host, node, Convert.ToInt16(cmdClass), cmdNr, (short)subNr, pid, data);
		}

		protected static int Value(byte[] data, int offset, int size)
		{
			int v = (sbyte)data[offset];
			for (int i = 1; i < size; i++)
				v = (v << 8) | data[offset + i];
			return v;
		}

		/// <summary>
		/// Moves to the target: busy for a time that grows with the distance, then done. No lock is
		/// held while a message goes out: the kernel handles a monitoring message or a late reply at
		/// once and may ask the node again from there (020 ProcessStatus reads the position back).
		/// </summary>
		protected void Move(int target, ThreadStart done)
		{
			m_Moving = true;
			int duration = Math.Min(100 + 20 * Math.Abs(target - m_Position), 600);
			ThreadPool.QueueUserWorkItem(delegate
			{
				Thread.Sleep(duration);
				m_Position = target;
				m_Moving = false;
				done();
			});
		}
	}

	/// <summary>Stand-alone changer or shutter (protocol of 020), built by MTBCtrlChanger.</summary>
	public class MTBSimCan29Changer : MTBSimCan29Component
	{
		protected short m_MaxPosition;

		public MTBSimCan29Changer(IMTBSimDevice device, string canId, string motorization, short maxPos)
			: base(device, canId, motorization)
		{
			m_MaxPosition = maxPos;
			m_Position = 1;
		}

		protected ushort Status
		{
			get { return (ushort)(((m_Motorization & 3) << 1) | (m_Moving ? (int)DriveStatus.MOVING : 0)); }
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdNr != (short)CmdG29ChangerStandAlone.Settings)
				return;
			if (cmdClass == (short)ECanCmdClasses.CMDC_MISCC)
			{
				if (subNr == (short)CmdSubG29MiscC.Position)
					Send(reply, node, host, CmdClass.MiscC, cmdNr, subNr, pid, m_CanID, (short)m_Position);
				else if (subNr == (short)CmdSubG29MiscC.Status)
					Send(reply, node, host, CmdClass.MiscC, cmdNr, subNr, pid, m_CanID, Status);
				else if (subNr == (short)CmdSubG29ParSet.MotMaxPosition)
					Send(reply, node, host, CmdClass.MiscC, cmdNr, subNr, pid, m_CanID, m_MaxPosition);
				else if (subNr == (short)CmdSubG29DriveC.Monitoring)
					Send(reply, node, host, CmdClass.MiscC, cmdNr, subNr, pid, m_CanID, (byte)(m_Monitor != null ? DriveMonitoring.ON : DriveMonitoring.OFF));
			}
			else if (cmdClass == 27 && data.Length > 1)
			{
				// monitoring subscription; sub-command 69 ends the single-requester form
				m_Monitor = (subNr == 69 || data[1] == (byte)DriveMonitoring.OFF) ? null : reply;
			}
			else if (cmdClass == (short)ECanCmdClasses.CMDC_DRIVEC && data.Length > 1)
			{
				if (subNr == (short)CmdSubG29DriveC.LockUnlock)
				{
					m_Locked = (data[1] == (byte)DriveLock.ON);
					Send(reply, node, host, CmdClass.DriveC, cmdNr, subNr, pid, m_CanID, data[1]);
				}
				else if ((subNr == (short)CmdSubG29DriveC.MotPositionE || subNr == (short)CmdSubG29DriveC.XyPositioning) && data.Length >= 3)
				{
					int target = Value(data, 1, 2);
					byte error = 0;
					if (m_Locked && subNr == (short)CmdSubG29DriveC.MotPositionE)
						error = (byte)CmdEC.COMMAND_IS_NOT_ALLOWED;
					else if (target < 1 || target > m_MaxPosition)
						error = 0x01;
					if (error != 0)
					{
						Send(reply, node, host, CmdClass.DriveC, cmdNr, subNr, pid, m_CanID, (short)m_Position, (byte)0, error);
						return;
					}
					Move(target, delegate
					{
						Send(m_Monitor, node, host, CmdClass.MiscC, cmdNr, (short)CmdSubG29MiscC.Position, 0, m_CanID, (short)m_Position);
						Send(m_Monitor, node, host, CmdClass.MiscC, cmdNr, (short)CmdSubG29MiscC.Status, 0, m_CanID, Status);
						Send(reply, node, host, CmdClass.DriveC, cmdNr, subNr, pid, m_CanID, (short)m_Position, (byte)0, (byte)0);
					});
					Send(m_Monitor, node, host, CmdClass.MiscC, cmdNr, (short)CmdSubG29MiscC.Status, 0, m_CanID, Status);
				}
			}
		}
	}

	/// <summary>Stand-alone axis (protocol of 019: command number 0x5F), focus or stage axis; it moves to a
	/// target, or continually (the joystick) at a speed until stopped.</summary>
	public class MTBSimCan29Axis : MTBSimCan29Component
	{
		private int m_Min;
		private int m_Max;
		private int m_UpperSWLimit;
		private int m_LowerSWLimit;

		public MTBSimCan29Axis(IMTBSimDevice device, string canId, string motorization, int minAD, int maxAD, int typADDeviation, int maxADDeviation)
			: base(device, canId, motorization)
		{
			m_Min = minAD;
			m_Max = maxAD;
			m_LowerSWLimit = minAD;
			m_UpperSWLimit = maxAD;
		}

		/// <summary>Bit 2: moving (not settled).</summary>
		private int Status
		{
			get { return m_Moving ? 0x04 : 0; }
		}

		private Timer m_Drive;

		/// <summary>Moves at the speed, a tenth of it every 100 ms, within the software limits; 0 stops.</summary>
		private void Drive(int speed)
		{
			lock (this)
			{
				if (m_Drive != null)
					m_Drive.Dispose();
				m_Drive = null;
				m_Moving = speed != 0;
				if (speed != 0)
					m_Drive = new Timer(delegate { lock (this) m_Position = Math.Max(m_LowerSWLimit, Math.Min(m_UpperSWLimit, m_Position + speed / 10)); }, null, 100, 100);
			}
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdNr != 0x5F)
				return;
			if (cmdClass == 0x18)
			{
				switch (subNr)
				{
					case 0x01: Send(reply, node, host, 0x07, cmdNr, subNr, pid, m_CanID, Status); break;
					case 0x02: Send(reply, node, host, 0x07, cmdNr, subNr, pid, m_CanID, m_Position); break;
					case 0x08: Send(reply, node, host, 0x07, cmdNr, subNr, pid, m_CanID, m_UpperSWLimit); break;
					case 0x09: Send(reply, node, host, 0x07, cmdNr, subNr, pid, m_CanID, m_LowerSWLimit); break;
					case 24: Send(reply, node, host, 0x07, cmdNr, subNr, pid, m_CanID, m_Max); break;
					case 25: Send(reply, node, host, 0x07, cmdNr, subNr, pid, m_CanID, m_Min); break;
					case 0x1F: Send(reply, node, host, 0x07, cmdNr, subNr, pid, m_CanID, (byte)(m_Monitor != null ? 1 : 0)); break;
				}
			}
			else if (cmdClass == 0x1B && subNr == 0x1F && data.Length > 1)
			{
				m_Monitor = (data[1] == 0) ? null : reply;
			}
			else if ((cmdClass == 0x19 || cmdClass == 0x1B) && (subNr == 0x04 || subNr == 0x14) && data.Length >= 6)
			{
				// continual move (019 MoveCmd): 8 and a speed, AD steps per second (chosen here),
				// runs to the software limits; 0 stops
				Drive(data[1] == 8 ? Value(data, 2, 4) : 0);
			}
			else if (cmdClass == 0x19 && data.Length > 1)
			{
				if (subNr == 0x61)
				{
					m_Locked = (data[1] != 0);
					Send(reply, node, host, 0x09, cmdNr, subNr, pid, m_CanID, data[1]);
				}
				else if ((subNr == 0x08 || subNr == 0x09) && data.Length >= 5)
				{
					if (subNr == 0x08)
						m_UpperSWLimit = Value(data, 1, 4);
					else
						m_LowerSWLimit = Value(data, 1, 4);
					Send(reply, node, host, 0x09, cmdNr, subNr, pid, m_CanID, Value(data, 1, 4));
				}
				else if ((subNr == 0x02 || subNr == 0x12) && data.Length >= 6)
				{
					byte mode = data[1];
					int target = Math.Max(m_LowerSWLimit, Math.Min(m_UpperSWLimit, Value(data, 2, 4)));
					Move(target, delegate
					{
						Send(m_Monitor, node, host, 0x07, cmdNr, 0x02, 0, m_CanID, m_Position);
						Send(m_Monitor, node, host, 0x07, cmdNr, 0x01, 0, m_CanID, Status);
						Send(reply, node, host, 0x09, cmdNr, subNr, pid, m_CanID, mode, m_Position, (short)0);
					});
					Send(m_Monitor, node, host, 0x07, cmdNr, 0x01, 0, m_CanID, Status);
				}
			}
		}
	}

	/// <summary>Stand-alone servo or lamp (protocol of 021: command number StatusRqInfo).</summary>
	public class MTBSimCan29Servo : MTBSimCan29Component
	{
		private short m_Min;
		private short m_Max;

		public MTBSimCan29Servo(IMTBSimDevice device, string canId, string motorization, short minAD, short maxAD, short typADDeviation, short maxADDeviation)
			: base(device, canId, motorization)
		{
			m_Min = minAD;
			m_Max = maxAD;
			m_Position = minAD;
		}

		/// <summary>Bits 1-2: motorization; bit 1024: moving.</summary>
		private ushort Status
		{
			get { return (ushort)(((m_Motorization & 3) << 1) | (m_Moving ? 1024 : 0)); }
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			if (cmdNr != (short)MTBCan29ServoCommands.StatusRqInfo)
				return;
			short cls = (short)MTBCan29ServoCommands.Class;
			if (cmdClass == (short)CZCan29Addr.CANADDR_MC_PD || cmdClass == (short)CZCOM_CMDID.CZCAN_CMD_READ)
			{
				if (subNr == (short)MTBCan29ServoCommands.SubPOS)
					Send(reply, node, host, cls, cmdNr, subNr, pid, m_CanID, (ushort)m_Position);
				else if (subNr == (short)MTBCan29ServoCommands.SubMAX_POS)
					Send(reply, node, host, cls, cmdNr, subNr, pid, m_CanID, (ushort)m_Max);
				else if (subNr == (short)MTBCan29ServoCommands.SubSTATUS || subNr == (short)CAN29_CMD.CAN29_GET_POSITIONINGSTATE)
					Send(reply, node, host, cls, cmdNr, subNr, pid, m_CanID, Status);
				else if (subNr == (short)CAN29_CMD.CAN29_CMD_MONITORING_SUBSCRIPTION)
					Send(reply, node, host, cls, cmdNr, subNr, pid, m_CanID, (byte)(m_Monitor != null ? 1 : 0));
			}
			else if (subNr == (short)CAN29_CMD.CAN29_CMD_MONITORING_SUBSCRIPTION && data.Length > 1)
			{
				m_Monitor = (data[1] == 0) ? null : reply;
			}
			else if (subNr == (short)CAN29_CMD.CAN29_CMD_SET_LOCKSTATE && data.Length > 1)
			{
				m_Locked = (data[1] != 0);
				Send(reply, node, host, cls, cmdNr, subNr, pid, m_CanID, data[1]);
			}
			else if (cmdClass == (short)MTBCan29ServoCommands.MoveRqCmd && data.Length >= 3)
			{
				int target = (ushort)Value(data, 1, 2);
				byte error = 0;
				if (m_Locked && subNr == (short)MTBCan29ServoCommands.SubPOS)
					error = (byte)CAN29_EVENT.CAN29_EVENT_COMMAND_NOT_EXECUTED;
				else if (target < m_Min || target > m_Max)
					error = (byte)CAN29_EVENT.CAN29_EVENT_POSITIONINGCOMMAND_NOT_EXECUTABLE;
				if (error != 0)
				{
					Send(reply, node, host, MTBCan29ServoCommands.ClassRQ, cmdNr, subNr, pid, m_CanID, (ushort)m_Position, (byte)0, error);
					return;
				}
				Move(target, delegate
				{
					Send(m_Monitor, node, host, cls, cmdNr, (short)MTBCan29ServoCommands.SubPOS, 0, m_CanID, (ushort)m_Position);
					Send(m_Monitor, node, host, cls, cmdNr, (short)MTBCan29ServoCommands.SubSTATUS, 0, m_CanID, Status);
					Send(reply, node, host, MTBCan29ServoCommands.ClassRQ, cmdNr, subNr, pid, m_CanID, (ushort)m_Position, (byte)0, (byte)0);
				});
				Send(m_Monitor, node, host, cls, cmdNr, (short)MTBCan29ServoCommands.SubSTATUS, 0, m_CanID, Status);
			}
		}
	}

	/// <summary>
	/// HXP lamp (021 MTBCtrlHXPLamp): a changer on command number 80 (status, monitoring, lock as
	/// the changer) whose position and maximum are read as the servo's (class 0x0C) and which moves
	/// as the servo (class 0x0B, answered on class 0x08), from 0 to its maximum.
	/// </summary>
	public class MTBSimCan29HXPLamp : MTBSimCan29MultipleClientChanger
	{
		public MTBSimCan29HXPLamp(IMTBSimDevice device, string canId, string motorization, short maxPos)
			: base(device, canId, motorization, maxPos)
		{
		}

		protected override void Handle(short node, short host, short cmdClass, short cmdNr, short subNr, short pid, byte[] data, CanReply reply)
		{
			short cls = (short)MTBCan29ServoCommands.Class;
			if (cmdNr != (short)CmdG29ChangerStandAlone.Settings)
				return;
			if (cmdClass == (short)CZCan29Addr.CANADDR_MC_PD && subNr == (short)MTBCan29ServoCommands.SubPOS)
				Send(reply, node, host, cls, cmdNr, subNr, pid, m_CanID, (ushort)m_Position);
			else if (cmdClass == (short)CZCan29Addr.CANADDR_MC_PD && subNr == (short)MTBCan29ServoCommands.SubMAX_POS)
				Send(reply, node, host, cls, cmdNr, subNr, pid, m_CanID, (ushort)m_MaxPosition);
			else if (cmdClass == (short)MTBCan29ServoCommands.MoveRqCmd && data.Length >= 3)
			{
				int target = (ushort)Value(data, 1, 2);
				if (target > m_MaxPosition || (m_Locked && subNr == (short)MTBCan29ServoCommands.SubPOS))
				{
					Send(reply, node, host, MTBCan29ServoCommands.ClassRQ, cmdNr, subNr, pid, m_CanID, (ushort)m_Position, (byte)0, (byte)CAN29_EVENT.CAN29_EVENT_POSITIONINGCOMMAND_NOT_EXECUTABLE);
					return;
				}
				Move(target, delegate
				{
					Send(m_Monitor, node, host, cls, cmdNr, (short)MTBCan29ServoCommands.SubPOS, 0, m_CanID, (ushort)m_Position);
					Send(m_Monitor, node, host, cls, cmdNr, (short)MTBCan29ServoCommands.SubSTATUS, 0, m_CanID, Status);
					Send(reply, node, host, MTBCan29ServoCommands.ClassRQ, cmdNr, subNr, pid, m_CanID, (ushort)m_Position, (byte)0, (byte)0);
				});
				Send(m_Monitor, node, host, cls, cmdNr, (short)MTBCan29ServoCommands.SubSTATUS, 0, m_CanID, Status);
			}
			else
				base.Handle(node, host, cmdClass, cmdNr, subNr, pid, data, reply);
		}
	}
}
