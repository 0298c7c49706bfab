using System;
using System.Threading;
using System.Xml;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>Number of shutters and filter wheels a MAC filter module can hold.</summary>
	internal enum MTBCtrlMacDevices
	{
		FilterwheelCount = 2,
		ShutterCount = 3
	}

	/// <summary>Whole-byte answers of the MAC status request ('?').</summary>
	internal enum MTBMacRetStatus : byte
	{
		BUSY = 0x01
	}

	/// <summary>
	/// Filter wheel 1 or 2 (the CAN ID) of a MAC filter module. Wheel 1 answers at the module
	/// address, wheel 2 at the module address plus 10, as the module reads their status.
	/// </summary>
	internal class MTBCtrlFilterChangerMac : MTBCtrlChangerMac
	{
		private const byte CmdSetPosition = 0x57;		// 'W'
		private const byte CmdReadPosition = 0x77;		// 'w'

		private int m_FilterwheelIndex;

		public MTBCtrlFilterChangerMac(MTBCtrlDevice device)
			: base(device)
		{
			// Position updates come from the module's monitoring.
			m_UseMonitoringThreads = false;
			m_FilterwheelIndex = -1;
		}

		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			base.InitFromXML(node, toCompare);
			m_FilterwheelIndex = m_CanID;
		}

		public int FilterwheelIndex
		{
			get { return m_FilterwheelIndex; }
		}

		private byte WheelAddress
		{
			get { return (byte)(m_FilterwheelIndex == 2 ? m_ModuleAddress + 10 : m_ModuleAddress); }
		}

		public override bool InitFromHardware()
		{
			if (!base.InitFromHardware())
				return false;

			m_Position = DoReadPosition();
			return true;
		}

		protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			if (!base.SetPositionCmd(position, mode, timeout))
				return false;

			lock (m_Module.FilterwheelSyncObject)
			{
				if (!((MTBCtrlDeviceMac)m_Device).LowLevelSendCommand(WheelAddress, CmdSetPosition, new byte[] { (byte)position }))
					return false;

				m_TargetPosition = position;
				OnTargetPositionChanged((short)position);
			}

			if ((mode & MTBCmdSetModes.Synchronous) == 0)
			{
				ThreadPool.QueueUserWorkItem(delegate { FinishMove(timeout); });
				return true;
			}
			return FinishMove(timeout);
		}

		public override int ReadPosition()
		{
			if (!m_Module.IsFilterwheelMonitoring())
				return DoReadPosition();

			return m_Position;
		}

		public int DoReadPosition()
		{
			byte[] answer;
			if (((MTBCtrlDeviceMac)m_Device).LowLevelSendReadCommand(WheelAddress, CmdReadPosition, 1, out answer))
				return answer[0];

			return m_Position;
		}

		/// <summary>Called by the module with each monitored status byte and position.</summary>
		public void DoPositionChangedMonitoring(byte status, int position)
		{
			if (status == (byte)MTBMacRetStatus.BUSY)
			{
				UpdatePosition(position);
				return;
			}
			UpdateSettled(position);
			if (m_IsBusy != BusyState.NotBusy)
			{
				m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
				m_SettledEvent.Set();
			}
		}

		public override bool StartMonitoring(string clientID)
		{
			if (!base.StartMonitoring(clientID))
				return false;

			return m_Module.StartFilterwheelMonitoring(m_FilterwheelIndex);
		}

		public override bool StopMonitoring(string clientID)
		{
			if (!base.StopMonitoring(clientID))
				return false;

			return m_Module.StopFilterwheelMonitoring(m_FilterwheelIndex);
		}

		/// <summary>Waits until the wheel no longer reports busy, then settles at its position.</summary>
		private bool FinishMove(int timeout)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(timeout > 0 ? timeout : 10000);
			byte status;
			do
			{
				if (!((MTBCtrlDeviceMac)m_Device).LowLevelReadStatus(WheelAddress, out status))
					return false;
				if (status != (byte)MTBMacRetStatus.BUSY)
				{
					DoPositionChangedMonitoring(status, DoReadPosition());
					return true;
				}
				Thread.Sleep(20);
			}
			while (DateTime.UtcNow < end);
			return false;
		}
	}
}
