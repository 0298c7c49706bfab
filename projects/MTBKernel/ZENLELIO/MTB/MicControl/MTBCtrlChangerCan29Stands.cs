#region Using directives
using System;
using System.Diagnostics;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;
#endregion

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// This class handles the Can29 changer for MTB (MTB 302 and compatible) functionality.
	/// </summary>
	public class MTBCtrlChangerCan29Stands : MTBCtrlCan29Changer
	{
		#region Members
		/// <summary>
		/// Shared CAN29 stand logic for lock, status and monitoring.
		/// </summary>
		private MTBCtrlComponentCan29Stands m_BaseCan29StandsComponent;
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the MTBCtrlChangerCan29Stands class
		/// </summary>
		/// <param name="device">Device the changer belongs to</param>
		public MTBCtrlChangerCan29Stands(MTBCtrlDevice device)
			: base(device)
		{
			m_BaseCan29StandsComponent = new MTBCtrlComponentCan29Stands(this, API.CmdCan29ChangerPosition);
		}
		#endregion

		#region Public functions
		#region OnCompleted
		/// <summary>
		/// Sets the SettledEvent and updates device's "busy" property
		/// </summary>
		private void OnCompleted()
		{
			// don't signalize it, if command called by system, e.g. for initialisation
			if (m_Device.CanProcIDs.RequestedForClient(m_ID))
				return;

			// Clear busy before signaling, so that waiters released by the event see the component
			// as idle.
			m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
			m_SettledEvent.Set();
		}
		#endregion

		#region AnalyseMessage
		/// <summary>
		/// Implements ICtrlComponent.AnalyseMessage: it will be called when a device message comes in; analysis of these messages is done in this function
		/// </summary>
		/// <param name="msgType">Message type</param>
		/// <param name="destAddr">Destination address</param>
		/// <param name="sourceAddr">Source address</param>
		/// <param name="PID">Process identifier</param>
		/// <param name="cmdClass">Command class</param>
		/// <param name="cmdNr">Command number</param>
		/// <param name="cmdSubNr">Command sub number</param>
		/// <param name="message">Message's object</param>
		protected override void AnalyseMessage(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			byte[] data = null;
			// A message without payload arrives as DBNull.
			if (message != DBNull.Value)
				data = (byte[])message;
			if (data == null || data.Length == 0)
				return;
			// Accept only writes from this device's node that address this CAN ID or a broadcast
			// ID, and only for the position or lock commands.
			if (((data[0] != m_CanID)
						   && (data[0] != API.AllComponents) && (data[0] != API.AllFocusDrives))
				     || (msgType != BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29)
					 || sourceAddr != m_Device.CanNodeAddress
					 || ((cmdNr != API.CmdCan29ChangerPosition) && (cmdNr != API.CmdCan29Lock)))
				return;

			// process Lock in spite of wrong CAN ID
			if (data[0] == API.AllFocusDrives && (m_CanID != API.AllFocusDrives) && (cmdNr != API.CmdCan29Lock))
				return;

			switch (cmdClass)
			{
				case API.CmdClassChangerPar:
					switch (cmdSubNr)
					{
						case API.ParCmdShortCan:
							switch (cmdNr)
							{
								case API.CmdCan29ChangerPosition:
									// A position command seen on the bus means another party is
									// moving the changer, so busy is extended by Locking.
									m_Device.UpdateComponentIsBusy(m_ID, m_IsBusy | BusyState.Busy);
									break;
								case API.CmdCan29Lock:
									// Bytes 1..4 hold the high mask word and bytes 5..8 the low
									// word.
									m_BaseCan29StandsComponent.RenewLock(data[0], MTBTool.ConvertCan29Long(data, 1), MTBTool.ConvertCan29Long(data, 5));
									break;
							}
							break;
						case API.ActPosCan:
							UpdatePosition(MTBTool.ConvertCan29Short(data, 1));
							break;
						case API.SettledCan:
							int position = MTBTool.ConvertCan29Short(data, 1);
							UpdateSettled(position);
							// Busy is cleared only when this side has no positioning of its own
							// outstanding. Otherwise OnCompleted clears it.
							if (((ushort) m_IsBusy & ((ushort) BusyState.Busy)) == 0)
								m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
							break;
						case API.StatusShortCan:
							int status = MTBTool.ConvertCan29Long(data, 1);
							m_BaseCan29StandsComponent.ProcessStatus(status, false);
							break;
					}
					break;
				case API.CmdClassMonitoring:
					switch (cmdSubNr)
					{
						case API.MessageShortCan:
						case API.MessageAbortCan:
							// Byte 4 carries the message type. Anything other than normal is
							// reported as an error, together with the tag stored for the process
							// ID.
							if (data.Length >= 5 && data[4] != API.MessageTypeNormal)
							{
								m_BaseCan29StandsComponent.OnCan29Error(data[4], m_Device.CanProcIDs.GetTag(PID));
							}
							// Free the process ID before OnCompleted, which looks up whether IDs
							// are still requested for this component.
							m_Device.CanProcIDs.ReleaseID(PID);
							OnCompleted();
							break;
					}
					break;
			}
		}
		#endregion

		#region InitFromHardware
		/// <summary>
		/// Will automatically get/update the changer's settings from given MTB device
		/// </summary>
		/// <returns>True if for all relevant parameters configuration and hardware coincide</returns>
		public override bool InitFromHardware()
		{
			// The order is: max position, then monitoring status, then either start monitoring or
			// read status, then check motorization. Any mismatch or failed read marks the
			// configuration as changed and returns false.
			if (!base.InitFromHardware())
				return false;

			try
			{
				object statusRcv;
				int status = 0;
				byte[] statusCom = { (byte)m_CanID };
				bool ret = m_Device.CanPort.SendReadCan29Msg((short)m_Device.CanNodeAddress, API.DLLIdMC, (short)24, API.CmdCan29ChangerPosition, API.MaxPosCan, statusCom, out statusRcv, m_Device.CanProcID, 0);
				if (ret)
				{
					status = MTBTool.ConvertCan29Short((byte[])statusRcv, 1);
					if (status != m_MaxPosition)
					{
						ConfigurationHasChanged = true;
						TraceConfigChanged("MaxPosition", status.ToString(), m_MaxPosition.ToString());
						return false;
					}

					ret = m_BaseCan29StandsComponent.ReadMonitoringStatus(out status);
				}
				if (ret)
				{
					if (status == API.MonitoringAllowed)
					{
						StartMonitoring("MainCtrl");
						// Monitoring start has just read the status, so the cached value is used.
						status = m_BaseCan29StandsComponent.Status;
					}
					else
						ret = m_BaseCan29StandsComponent.ReadStatus(out status);
				}
				if (ret)
				{
					// Motorization is a bit field inside the status word, extracted by shifting
					// and masking.
					int motorization = (status >> API.StatusMotorizationDeviceBit) & API.MotorizationDeviceBitMask;
					if (motorization != (int)m_Motorization)
					{
						ConfigurationHasChanged = true;
						TraceConfigChanged("Motorization", motorization.ToString(), m_Motorization.ToString());
						return false;
					}
					m_BaseCan29StandsComponent.ProcessStatus(status, false);
				}
				if (!ret)
				{
					ConfigurationHasChanged = true;
					TraceConfigChanged("Communication error", "", "");
					return false;
				}
			}
			catch (Exception ex)
			{
				ConfigurationHasChanged = true;
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.ControlWareMissMatch, ex);
			}
			return true;
		}
		#endregion
		#endregion

		#region Protected functions
		#region SetPositionCmd
		/// <summary>
		/// Sends a set position command to component's controller.
		/// Implements MTBCtrlOptical.SetPosition.
		/// </summary>
		/// <param name="position">New position (GoTo or Step).</param>
		/// <param name="mode">"Goto" or "Step" .</param>
		/// <param name="timeout">Maximal time (in ms) this function should wait for positioning end. If only request is desired, use '0'.</param>
		/// <returns>True if command could be sent to component controller, false if not successful, or component is not ready for a new command, eg. it is busy with last position command</returns>
		protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			if (!base.SetPositionCmd(position, mode, timeout))
				return false;

			// determine target position
			int curPos;
			// While monitoring, the cached position is current, which avoids a bus read.
			if (IsMonitoring)
				curPos = m_Position;
			else
				curPos = ReadPosition();
			int absTargetPos = position;
			if ((mode & MTBCmdSetModes.Step) != 0)
			{
				// Steps add to a still-pending target, so quick repeated steps accumulate.
				if (m_TargetPosition != int.MinValue)
					absTargetPos = m_TargetPosition + position;
				else
					absTargetPos = curPos + position;

				// mod maximum and add only if still not obtained
				absTargetPos %= m_MaxPosition;
				if (absTargetPos <= 0)
					absTargetPos += m_MaxPosition;
			}
			if (absTargetPos <= 0 || absTargetPos > this.MaxPosition)
				return false;
			// Moving to the current position with no move pending is refused.
			if (m_TargetPosition == int.MinValue && absTargetPos == curPos)
			{
				return false;
			}

			m_TargetPosition = absTargetPos;
			OnTargetPositionChanged((short)absTargetPos);

			// use position command, since module might recognize the posChange
			short procID = m_Device.CanProcIDs.RequestID(m_SyncTimeout, new ProcessIDTimeoutFunc(OnCompleted), m_ID, absTargetPos);
			byte[] passMask = MTBTool.ConvertCan29Data(new object[]{(byte) m_CanID, (short) absTargetPos});
			// A different subcommand is used while the component is locked.
			bool ret = m_Device.CanPort.SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_Device.CanNodeAddress, API.DLLIdMC, (short)25, API.CmdCan29ChangerPosition, m_IsLocked ? API.SetPositionLockedCan : API.SetPositionCan, procID, passMask);
			if (!ret)
			{
				// The process ID would otherwise stay reserved until its timeout.
				m_Device.CanProcIDs.ReleaseID(procID);
				return false;
			}

			ret = base.DoSynchronous(mode, timeout);
			if (!ret)
				return false;

			return true;
		}
		#endregion
		#region ReadPosition
		/// <summary>
		/// Reads the current changer position immediately out of the component.
		/// Implements MTBCtrlOptical.ReadPosition.
		/// </summary>
		public override int ReadPosition()
		{
			// Returns -1 when the read fails. Unmotorized changers cannot report a position, so
			// the cached one is returned.
			short position = -1;
			if (m_Motorization == MTBMotorization.None)
				return m_Position;		
			object posRcv;
			byte[] posCom = { (byte)m_CanID };

			bool ret = m_Device.CanPort.SendReadCan29Msg((short)m_Device.CanNodeAddress, API.DLLIdMC, (short)24, API.CmdCan29ChangerPosition, (short)1, posCom, out posRcv, m_Device.CanProcID, 0);
			if (!ret)
				return -1;

			position = MTBTool.ConvertCan29Short((byte[])posRcv, 1);
			return (int)position;
		}
		#endregion
		#region StartMonitoring
		public override bool StartMonitoring(string clientID)
		{
			if (!base.StartMonitoring(clientID))
				return false;

			// Refresh position and status immediately, because monitoring only reports changes
			// from now on. Settled is honored here.
			UpdatePosition(ReadPosition());
			int status;
			if (!m_BaseCan29StandsComponent.ReadStatus(out status))
				return false;
			m_BaseCan29StandsComponent.ProcessStatus(status, true);

			return true;
		}
		#endregion
		#region Lock / Unlock
		/// <summary>
		/// Locking is delegated so that the lock bit mask and the status mirroring share one state.
		/// </summary>
		public override bool Lock(string clientID)
		{
			return m_BaseCan29StandsComponent.Lock(clientID);
		}

		public override bool Unlock(string clientID)
		{
			return m_BaseCan29StandsComponent.Unlock(clientID);
		}
		#endregion
		#endregion
	} // class end
} // namespace end
