/*
 * Drives a focus stabilizer over CAN29. Command methods send a payload that starts with the
 * component's CAN ID to the stabilizer command class, picking the Lk command variant while
 * m_IsLocked is set, and read methods decode the reply from byte 1 on. Incoming messages pass
 * through OnCanMessageReceived or OnCanMessageReceivedSync into AnalyseMessage, which filters
 * them, updates the cached fields, raises change events and completes pending StabilizeNow and
 * InitStabilizerPosition commands through m_SettledEvent. m_Status and m_Error are written by
 * ReadStatus, by busy-status events and by acknowledges, and ProcessStatus turns them into the
 * busy state and error events. Lock and Unlock use m_LockingChanging so that Locking events echoed
 * by the device do not call them again.
 */
using System;
using System.Diagnostics;
using ZENLELIO.MTB.Api;
using BelbeNia;
using System.Threading;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// This class implements the focus stabilizer control of the MTB Device Layer
	/// Derived from base class MTBCtrlFocusStabilizer
	/// </summary>
	public class MTBCtrlCan29FocusStabilizer : MTBCtrlFocusStabilizer
	{
		public MTBCtrlCan29FocusStabilizer(MTBCtrlDevice device) : base(device)
		{
		}

		/// <summary>
		/// Reply byte 1 holds the on/off value and byte 2 the reason. If the read fails, the result
		/// is 0 cast to MTBOnOff and reason stays MTBUndefined.
		/// </summary>
		protected override MTBOnOff ReadStabilizePeriodically(out MTBFocusStabilizerPeriodicallyOnOffChangedReason reason)
		{
			reason = MTBFocusStabilizerPeriodicallyOnOffChangedReason.MTBUndefined;
			object readMessage;
			if ( !this.SendReadMessage((short)CanAddresses.CZCFM ,
					(short)CommandClass.StabilizerCommand, (short)FcsCommandID.StabilizePeriodically, new byte[]{(byte)m_CanID}, out readMessage ))
			{
				return (MTBOnOff)0;
			}
			MTBOnOff onOff = (MTBOnOff)((byte[])readMessage)[1];
			reason = (MTBFocusStabilizerPeriodicallyOnOffChangedReason)((byte[])readMessage)[2];
			return onOff;
		}

		protected override bool StabilizePeriodicallyCmd(MTBOnOff onOff, uint period)
		{
			// The payload is the CAN ID, the on/off byte and the period, as joined by
			// MTBTool.ConvertCan29Data.
			byte[] sendData = MTBTool.ConvertCan29Data((byte)m_CanID, (byte)onOff, period);
			if (!this.SendMessage((short)CanAddresses.CZCFS,
							(short)CommandClass.StabilizerCommand,
							(short)(m_IsLocked ? FcsCommandID.StabilizePeriodicallyLk : FcsCommandID.StabilizePeriodically),
							sendData ))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The period is decoded as an unsigned value starting at reply byte 1. A failed read
		/// returns 0.
		/// </summary>
		protected override uint ReadPeriod()
		{
			object readMessage;
			if ( !this.SendReadMessage((short)CanAddresses.CZCFM ,
					(short)CommandClass.StabilizerCommand, (short)FcsCommandID.Period, new byte[]{(byte)m_CanID}, out readMessage ))
				return 0;
			return MTBTool.ConvertCan29ULong((byte[])readMessage, 1);
		}

		protected override bool SetPeriodCmd(uint period)
		{
			byte[] sendData = MTBTool.ConvertCan29Data((byte)m_CanID, period);
			if (!this.SendMessage((short)CanAddresses.CZCFS,
							(short)CommandClass.StabilizerCommand,
							(short)(m_IsLocked ? FcsCommandID.SetPeriodLk : FcsCommandID.SetPeriod),
							sendData ))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Busy is set and m_SettledEvent is reset before the send. The acknowledge handled in
		/// AnalyseMessage sets the event and clears busy, so resetting after the send could erase
		/// an acknowledge that had already arrived.
		/// </summary>
		protected override bool StabilizeNowCmd(MTBCmdSetModes mode, int timeout)
		{
			byte[] sendData = MTBTool.ConvertCan29Data((byte)m_CanID);
			m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
			m_SettledEvent.Reset();
			if (!this.SendMessage((short)CanAddresses.CZCFZ,
							(short)CommandClass.StabilizerCommand,
							(short)(m_IsLocked ? FcsCommandID.StabilizeNowLk : FcsCommandID.StabilizeNow),
							sendData ))
			{
				return false;
			}
			bool ok = DoSynchronous(mode, timeout);
			// Only in synchronous mode is m_Error, written by the acknowledge, checked. A nonzero
			// error then turns a successful DoSynchronous into false.
			if ((((int)mode) & (int)MTBCmdSetModes.Synchronous) == (int)MTBCmdSetModes.Synchronous && m_Error != 0)
			{
				return false;
			}
			return ok;
		}


		/// <summary>
		/// The payload is the ID, a count byte and the data. For three data bytes that is the ID,
		/// the count 3 and the three bytes. Null data sends the ID and a count of 0.
		/// </summary>
		protected override byte[] InitStabilizerPositionCmd(byte[] data, MTBCmdSetModes mode, int timeout)
		{
			byte[] noData = new byte[0];
			// The count must fit in one byte, so more than 255 bytes returns an empty array before
			// busy is set.
			if (data != null && data.Length > 255)
			{
				return noData;
			}
			m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
			byte[] sendData;
			if (data == null)
			{
				sendData = MTBTool.ConvertCan29Data((byte)m_CanID, (byte)0);
			}
			else
			{
				sendData = MTBTool.ConvertCan29Data((byte)m_CanID, (byte)data.Length, data);
			}
			m_CompletionData = noData;
			m_SettledEvent.Reset();
			if (!this.SendMessage((short)CanAddresses.CZCFZ,
							(short)CommandClass.StabilizerCommand,
							(short)(m_IsLocked ? FcsCommandID.InitStabilizerPositionLk : FcsCommandID.InitStabilizerPosition),
							sendData ))
			{
				return noData;
			}
			// The result of DoSynchronous is ignored here. m_CompletionData is cleared before the
			// send, so it holds only data from this command's acknowledge.
			this.DoSynchronous(mode, timeout);
			if ((((int)mode) & (int)MTBCmdSetModes.Synchronous) == (int)MTBCmdSetModes.Synchronous && m_Error != 0)
			{
				return noData;
			}
			// Holds what the acknowledge copied. It stays empty if no acknowledge arrived yet or
			// its count did not fit.
			return m_CompletionData;
		}


		/// <summary>
		/// Reply byte 1 is the data count and the data starts at byte 2. For example, a 6-byte
		/// reply with count 4 yields reply bytes 2 to 5.
		/// </summary>
		protected override byte[] ReadStabilizerData(MTBFocusStabilizerDataType type)
		{
			object recvData;
			if (!this.SendReadMessage((short)CanAddresses.CZCFM,
						(short)CommandClass.StabilizerCommand,
						(short)(type == MTBFocusStabilizerDataType.MTBInterfaceSpecificStabilizerData ? FcsCommandID.InterfaceSpecificStabilizerData : FcsCommandID.ManufacturerSpecificStabilizerData),
						new byte[]{(byte)m_CanID}, out recvData))
			{
				return null;
			}
			if (recvData == null || ((byte[])recvData).Length < 2)
			{
				return null;
			}
			int dataCount = ((byte[])recvData)[1];
			if (dataCount > ((byte[])recvData).Length - 2)
			{
				return null;
			}
			byte[] data = null;
			// For device application versions below 1.0061, a second read of StabilizerDataLeft
			// supplies the rest. Its bytes from offset 1 are appended. For example, count 4 plus a
			// 5-byte left reply gives 8 bytes. If the second reply is null, only the first part is
			// returned.
			if (dataCount > 0 && m_Device.ApplicationVersion < 1.0061)
			{
				object readLeftData;
				this.SendReadMessage((short)CanAddresses.CZCFM,
							(short)CommandClass.StabilizerCommand,
							(short)FcsCommandID.StabilizerDataLeft, new byte[]{(byte)m_CanID},
							out readLeftData);
				data = new byte[dataCount + (readLeftData != null ? ((byte[])readLeftData).Length - 1 : 0)]; 
				Array.Copy((byte[])recvData, 2, data, 0, dataCount);
				if (readLeftData != null)
				{
					Array.Copy((byte[])readLeftData, 1, data, dataCount, ((byte[])readLeftData).Length - 1);
				}
			}
			else
			{
				data = new byte[dataCount];
				Array.Copy((byte[])recvData, 2, data, 0, dataCount);
			}
			return data;
		}

		/// <summary>
		/// The deviation is a signed value from byte 1. A failed read returns int.MinValue.
		/// </summary>
		protected override int ReadDeviation()
		{
			object readMessage;
			if (!this.SendReadMessage((short)CanAddresses.CZCFM,
						(short)CommandClass.StabilizerCommand, (short)FcsCommandID.Deviation, new byte[]{(byte)m_CanID}, out readMessage))
				return int.MinValue;
			return MTBTool.ConvertCan29Long((byte[])readMessage, 1);
		}

		/// <summary>
		/// Reply byte 1 is the mode. A failed read returns 0 cast to MTBOnOff.
		/// </summary>
		protected override MTBOnOff ReadExclusiveMode()
		{
			object readMessage;
			if ( !this.SendReadMessage((short)CanAddresses.CZCFM ,
					(short)CommandClass.StabilizerCommand, (short)FcsCommandID.ExclusiveMode, new byte[]{(byte)m_CanID}, out readMessage ))
				return (MTBOnOff)0;
			MTBOnOff onOff = (MTBOnOff)((byte[])readMessage)[1];
			return onOff;
		}

		protected override bool SetExclusiveModeCmd(MTBOnOff onOff)
		{
			byte[] sendData = MTBTool.ConvertCan29Data((byte)m_CanID, (byte)onOff);
			if (!this.SendMessage((short)CanAddresses.CZCFS,
							(short)CommandClass.StabilizerCommand,
							(short)(m_IsLocked ? FcsCommandID.SetExclusiveModeLk : FcsCommandID.SetExclusiveMode),
							sendData ))
				{
					return false;
				}
			return true;
		}

		/// <summary>
		/// From MTBCtrlBase
		/// Start the CAN monitoring process.
		/// </summary>
		public override bool StartMonitoring(string clientID)
		{
			// The base class runs first. Then busy-status events are registered at CZCFS, and the
			// status and each value are read once. Each value raises its changed event before it
			// is cached, the same pairs AnalyseMessage uses for monitoring events.
			if (!base.StartMonitoring(clientID))
				return false;
			byte[] sendData = new byte[]{(byte)m_CanID, (byte)FcsStatID.CtrlBusyStatus};
			bool ok = this.SendMessage(
						(short)CanAddresses.CZCFS,
						(short)CommandClass.StabilizerCommand, (short)FcsCommandID.MonitoringRegistration,
						sendData);
			if (!ok)
				return false;

			// Read the complete current status
			if (!ReadStatus())
				return false;
			ProcessStatus();

			MTBOnOff onOff = ReadStabilizePeriodically(out this.m_Reason);
			// The event is raised with reason 0, while the reason just read is only stored in
			// m_Reason.
			this.OnMTBPeriodicallyOnOffChanged(onOff, 0);
			this.m_OnOff = onOff;

			uint period = this.ReadPeriod();
			this.OnMTBPeriodChanged(period);
			this.m_Period = period;

			int deviation = this.ReadDeviation();
			this.OnMTBDeviationChangedEvent(deviation);
			this.m_Deviation = deviation;

			onOff = ReadExclusiveMode();
			this.OnMTBExclusiveModeChanged(onOff);
			this.m_ExclusiveMode = onOff;
			
			return true;
		}

		/// <summary>
		/// From MTBCtrlBase
		/// </summary>
		public override bool StopMonitoring(string clientID)
		{
			// This mirrors StartMonitoring: after the base class succeeds, the busy-status
			// registration is withdrawn.
			if (!base.StopMonitoring(clientID))
				return false;
			byte[] sendData = new byte[]{(byte)m_CanID, (byte)FcsStatID.CtrlBusyStatus};
			return this.SendMessage(
						(short)CanAddresses.CZCFS,
						(short)CommandClass.StabilizerCommand, (short)FcsCommandID.MonitoringDeregistration,
						sendData);
		}


		/// <summary>
		/// From MTBCtrlBase
		/// </summary>
		public override bool Lock(string clientID)
		{
			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose) Trace.WriteLine("Lock ID " + clientID, "MTBCtrlCan29FocusStabilizer");
			// This flag stays set while the lock state changes, so that the Locking event echoed
			// back by the device does not call Lock or Unlock again. The early returns and the
			// throws below clear it again.
			m_LockingChanging = true; // suppress lock commands received through event

			// "MainCtrl" is the client ID that AnalyseMessage uses when the device reports a lock
			// change. That client skips the MTBClientMgr check and sends no lock request, since
			// the device already has that state.
			bool mainCtrl = (clientID == "MainCtrl");

			// Check if already locked
			if (IsLocked)
			{
				m_LockingChanging = false;
				// If already locked, MainCtrl gets true, the current locker gets false, and any
				// other client gets an AlreadyLocked exception.
				if (mainCtrl)
				{
					// Already locked, Ok
					return true;
				}
				if (m_LockerClientID == clientID)
				{
						// Already locked, cannot change the lock ID
					return false;
				}
				else
					throw new MTBException(MTBResource.Instance.GetResString("errAlreadyLocked"), MTBExceptionCode.AlreadyLocked);
			}

            // Clients other than MainCtrl must be known to MTBClientMgr.
            if (!mainCtrl && !MTBClientMgr.Contains(clientID))
			{
				m_LockingChanging = false;
				throw new MTBException(MTBResource.Instance.GetResString("errClientNotAvailable"), MTBExceptionCode.ClientNotAvailable, clientID);
			}

			if (!mainCtrl)
			{
				object readMessage;
				// The lock request goes to CZCFZ. The local state below is set whatever the reply.
				this.SendReadMessage((short)CanAddresses.CZCFZ, 
							(short)CommandClass.StabilizerCommand, (short)FcsCommandID.StabilizerLocking,
							new byte[]{(byte)m_CanID, (byte)CanFcsLocking.Lock}, out readMessage);
			}
			// The locker ID and IsLocked are stored before OnMTBLockingChanged is raised.
			m_LockerClientID = clientID;
			IsLocked = true; 
			OnMTBLockingChanged(true);
			m_LockingChanging = false;
			return true;
		}

		/// <summary>
		/// From MTBCtrlBase
		/// </summary>
		public override bool Unlock(string clientID)
		{
			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose) Trace.WriteLine("Unlock ID " + clientID, "MTBCtrlCan29FocusStabilizer");
			m_LockingChanging = true; // suppress lock commands received through event

			bool mainCtrl = (clientID == "MainCtrl");
			// A client other than MainCtrl may only unlock if IsLockedForClient accepts it.
			// MainCtrl always proceeds.
			if (!mainCtrl && !IsLockedForClient(clientID))
			{
				m_LockingChanging = false;
				return false;
			}
			if(!mainCtrl)
			{
				object readMessage;
				this.SendReadMessage((short)CanAddresses.CZCFZ, 
							(short)CommandClass.StabilizerCommand, (short)FcsCommandID.StabilizerLocking,
							new byte[]{(byte)m_CanID, (byte)CanFcsLocking.Unlock}, out readMessage);
			}
			// An empty locker ID means no client holds the lock.
			m_LockerClientID = "";
			IsLocked = false; 
			OnMTBLockingChanged(false);
			m_LockingChanging = false;
			return true;
		}

		// Private variables.
		private ushort m_Status = 0;
		/// <summary>
		/// Error word. Its low byte selects the message in ProcessStatus. It is written by
		/// ReadStatus, by CtrlBusyStatus events and by both acknowledges.
		/// </summary>
		private ushort m_Error = 0;
		/// <summary>
		/// Set for the duration of Lock and Unlock. While it is set, Locking events are ignored.
		/// </summary>
		private bool m_LockingChanging = false;
		/// <summary>
		/// Data from the last InitStabilizerPosition acknowledge. It is cleared to empty before
		/// each such command.
		/// </summary>
		private byte[] m_CompletionData;

		#region Handling of incoming can messages

		/// <summary>
		/// This function analyses messages from CAN-Server. called by OnCanMessageReceivedSync()
		/// The function is overwritten in the derived hw type specific driver.
		/// </summary>
		protected virtual void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			// A DBNull message leaves byteData null, so the filter below returns.
			byte[] byteData = null ;      // Byte

			// Check for DBNull
			if (message != System.DBNull.Value)
			{
				byteData = (byte[]) message;
			}

			// A message is accepted only if its first byte equals this component's CAN ID or 0.
			bool specPos = byteData != null && byteData.Length > 0 && ((byteData[0] == m_CanID) || (byteData[0] == 0));

			// It must also be a CAN29 message from the device's node address with cmdNr equal to
			// StabilizerCommand. In these messages cmdClass carries the event or acknowledge kind,
			// and cmdSubNr carries the item.
			if (!specPos || !(msgType == CZCom_MessageType.CZCom_MessageType_CAN29 && sourceAddr == (short) m_Device.CanNodeAddress && cmdNr == (short) CommandClass.StabilizerCommand))
				return;

			switch(cmdClass)
			{
				// Monitoring events
				case((short)FcsStatQueryID.MonitoringEvent):
					switch((FcsStatID)cmdSubNr)
					{
						case(FcsStatID.SettledStatus):
						{
							// Byte 1 is the on/off state and byte 2 the reason.
							MTBOnOff ready = (MTBOnOff)byteData[1];
							MTBFocusStabilizerPeriodicallyOnOffChangedReason reason = (MTBFocusStabilizerPeriodicallyOnOffChangedReason)byteData[2];
							OnMTBPeriodicallyOnOffChanged(ready, reason);
							this.m_Reason = reason;
							this.m_OnOff = ready;
							break;
						}
						case(FcsStatID.CompletionData):
						{
							// Byte 1 is the count. If the count exceeds the bytes after it, the
							// message is dropped. For example, a 5-byte message with count 3
							// yields bytes 2 to 4. Completion data is reported as
							// interface-specific and StabilizerData as manufacturer-specific.
							int dataCount = (int)byteData[1];
							if (dataCount > byteData.Length - 2)
								return;
							byte[] data = new byte[dataCount];
							Array.Copy((byte[])message, 2, data, 0, dataCount);
							OnMTBDataChanged(data, MTBFocusStabilizerDataType.MTBInterfaceSpecificStabilizerData);
							break;
						}
						case(FcsStatID.StabilizerData):
						{
							int dataCount = (int)byteData[1];
							if (dataCount > byteData.Length - 2)
								return;
							byte[] data = new byte[dataCount];
							Array.Copy((byte[])message, 2, data, 0, dataCount);
							OnMTBDataChanged(data, MTBFocusStabilizerDataType.MTBManufacturerSpecificStabilizerData);
							break;
						}
						case(FcsStatID.Period):
						{
							uint period = MTBTool.ConvertCan29ULong(byteData, 1);
							OnMTBPeriodChanged(period);
							this.m_Period = period;
							break;
						}
						case(FcsStatID.Deviation):
						{
							// Signed Long. Convert before calling the event because the event need the HWstep value!
							int dev = MTBTool.ConvertCan29Long(byteData, 1);
							// The signed value is decoded before the event is raised, then cached.
							OnMTBDeviationChangedEvent(dev);
							this.m_Deviation = dev;
							break;
						}
						case(FcsStatID.ExclusiveMode):
						{
							MTBOnOff onOff = (MTBOnOff)byteData[1];
							OnMTBExclusiveModeChanged(onOff);
							this.m_ExclusiveMode = onOff;
							break;
						}
						case(FcsStatID.CtrlBusyStatus):
						{
							// Ctrl error and busy state
							m_Status = MTBTool.ConvertCan29UShort(byteData, 1);
							// The status word is read at offset 1 and the error word at offset 3,
							// the same layout ReadStatus uses. ProcessStatus then updates busy and
							// raises any error.
							m_Error = MTBTool.ConvertCan29UShort(byteData, 3);
							ProcessStatus();
							break;
						}
						case(FcsStatID.Locking):
						{
							// Locking state
							if (m_LockingChanging) // avoid recursion
								break;
							// Byte 1 nonzero means locked. Lock or Unlock with MainCtrl runs only
							// when the local state differs.
							if (byteData[1] != 0)
							{
								// Locked
								if (!IsLocked)
									this.Lock("MainCtrl");
								// else, already locked
							}
							else
							{
								// Unlocked
								if (IsLocked)
									this.Unlock("MainCtrl");
							}
							break;
						}
						default:
							break;
					}
					break;
				// Command acknowledges
				case ((short)FcsStatQueryID.CommandAcknowledge):
					switch((FcsCommandID)cmdSubNr)
					{
						case(FcsCommandID.InitStabilizerPosition):
						case(FcsCommandID.InitStabilizerPositionLk):
						{
							// The error word follows the data at offset count plus 2. For example,
							// a 7-byte acknowledge with count 3 copies bytes 2 to 4 and reads the
							// error from 5 and 6, since 7 is at least 3 plus 4. A shorter
							// acknowledge gives error 0, and an oversized count leaves
							// m_CompletionData empty.
							int dataCount = (int)byteData[1];
							if (dataCount <= byteData.Length - 2)
							{
								m_CompletionData = new byte[dataCount];
								Array.Copy((byte[])message, 2, m_CompletionData, 0, dataCount);
							}
							ushort error = 0;
							if (byteData.Length >= dataCount + 4)
							{
								error = MTBTool.ConvertCan29UShort(byteData, dataCount + 2);
							}
							m_Error = error;
							if (error != 0)
								// Error, for instance focus locking error
								ProcessStatus();
							// The event is set only after m_Error and m_CompletionData are stored.
							// The command methods read both after DoSynchronous returns.
							m_SettledEvent.Set();
							m_Device.UpdateComponentIsBusy(this.m_ID, BusyState.NotBusy);
							break;
						}
						case(FcsCommandID.StabilizeNow):
						case(FcsCommandID.StabilizeNowLk):
						{
							// The error word sits at byte 1 when at least 3 bytes arrived;
							// otherwise the error is 0.
							ushort error = 0;
							if (byteData.Length >= 3)
							{
								error = MTBTool.ConvertCan29UShort(byteData, 1);
							}
							m_Error = error;
							if (error != 0)
								// Error, for instance focus locking error
								ProcessStatus();
							m_SettledEvent.Set();
							m_Device.UpdateComponentIsBusy(this.m_ID, BusyState.NotBusy);
							break;
						}
						default:
							break;
					}
					break;
				default:
					break;
			}
		}


		/// <summary>
		/// This event handler is called by MTBConnectionCenter.
		/// The function is overwritten in the derived hw type specific driver.
		/// </summary>
		protected virtual void OnCanMessageReceived (CZCom_MessageType msgType, short destAddr, short sourceAddr, 
						   short cmdClass, short cmdNr, short cmdSubNr, short PID, 
						   object message)
		{
			// Both entry points hand the message to the same AnalyseMessage.
			AnalyseMessage(msgType, destAddr, sourceAddr, 
						cmdClass, cmdNr, cmdSubNr, PID, 
						message);
		}


		/// <summary>
		/// This event handler is called by the Windows message loop.
		/// The function is overwritten in the derived hw type specific driver.
		/// </summary>
		protected virtual void OnCanMessageReceivedSync(CZCom_MessageType msgType, short destAddr, short sourceAddr, 
						   short cmdClass, short cmdNr, short cmdSubNr, short PID, 
						   object message)
		{
			// This does the same as OnCanMessageReceived, so either delivery path updates state
			// identically.
			AnalyseMessage(msgType, destAddr, sourceAddr, 
						cmdClass, cmdNr, cmdSubNr, PID, 
						message);
		}

#endregion

		#region Init functions

		/// <summary>
		/// Read monitoring status.
		/// </summary>
		public bool ReadMonitoringStatus(out int status)
		{
			status = 0;
			object recvData;
			// Asks the device for the monitoring registrations of this CAN ID. The reply is an
			// array of byte arrays. True with status 0 means the read worked but no CtrlBusyStatus
			// registration was found.
			if (!((MTBCtrlCan29Device)m_Device).SendReadMultipleCan29Msg((short)m_Device.CanNodeAddress,
						(short)CanAddresses.PC, (short)CommandClass.MonitoringCommand, (short)CommandClass.StabilizerCommand, (short)FcsCommandID.MonitoringRegistration,
						new byte[]{(byte)m_CanID},
						out recvData, m_Device.CanProcID, 0))
				return false;
			foreach (byte[] msg in(Array)recvData)
			{
				if (msg[1] == (byte)FcsStatID.CtrlBusyStatus)
				{
					status = 1;
					break;
				}
			}
			return true;
		}

		/// <summary>
		/// Read the status.
		/// </summary>
		public bool ReadStatus()
		{
			// Read the complete current status
			object readMessage;
			if (!this.SendReadMessage((short)CanAddresses.CZCFM,
								(short)CommandClass.StabilizerCommand, (short)FcsStatID.CtrlBusyStatus, new byte[]{(byte)m_CanID}, out readMessage))
				return false;
			// This uses the same offsets as the CtrlBusyStatus event. ProcessStatus is not called
			// here, so callers run it.
			m_Status = MTBTool.ConvertCan29UShort((byte[])readMessage, 1);
			m_Error  = MTBTool.ConvertCan29UShort((byte[])readMessage, 3);
			return true;
		}

		/// <summary>
		/// Process status data. Called by OnMessageReceived.
		/// </summary>
		public void ProcessStatus()
		{
			// The component counts as busy while either the STATEBUSY or the INITACTIVE bit is
			// set.
			bool busy = ((m_Status & (ushort)CanFcsStatusBits.STATEBUSY) == (ushort)CanFcsStatusBits.STATEBUSY);
			bool initActive = ((m_Status & (ushort)CanFcsStatusBits.INITACTIVE) == (ushort)CanFcsStatusBits.INITACTIVE);
			m_Device.UpdateComponentIsBusy(this.m_ID, (busy || initActive) ? BusyState.Busy : BusyState.NotBusy);
			if (m_Error != 0)
			{
				string sMsg; MTBExceptionCode ex;
				// Only the low byte picks the message, so m_Error 0x1234 selects on 0x34. Unlisted
				// codes use the generic message. The code is also formatted into the text.
				switch(m_Error & 0xff)
				{
					default:
						sMsg = MTBResource.Instance.GetResString("errFocusStabilizer");
						ex = MTBExceptionCode.FocusStabilizerCommandFailed;
						break;
					case (ushort)CanFcsError.InitializeError:
						sMsg = MTBResource.Instance.GetResString("errFocusStabilizerPositionInit");
						ex = MTBExceptionCode.FocusStabilizerInitError;
						break;
					case (ushort)CanFcsError.FocusLocked:
						sMsg = MTBResource.Instance.GetResString("errFocusStabilizerFocusLocked");
						ex = MTBExceptionCode.FocusStabilizerFocusLocked;
						break;
					case (ushort)CanFcsError.FocusLockingError:
						sMsg = MTBResource.Instance.GetResString("errFocusStabilizerFocusLockingFailed");
						ex = MTBExceptionCode.FocusStabilizerFocusLockingError;
						break;
					case (ushort)CanFcsError.FocusOnLimit:
						sMsg = MTBResource.Instance.GetResString("errFocusStabilizerFocusOnLimit");
						ex = MTBExceptionCode.FocusStabilizerFocusOnLimit;
						break;
					case (ushort)CanFcsError.CameraError:
						sMsg = MTBResource.Instance.GetResString("errFocusStabilizerCamera");
						ex = MTBExceptionCode.FocusStabilizerCameraError;
						break;
					case (ushort)CanFcsError.MaximumOffsetDifference:
						sMsg = MTBResource.Instance.GetResString("errFocusStabilizerMaximum");
						ex = MTBExceptionCode.FocusStabilizerMaximumOffsetDifference;
						break;
				}
				sMsg = string.Format(sMsg, (m_Error & 0xff));
				OnMTBError(ex, sMsg);
			}
		}

		#endregion

		/// <summary>
		/// Initialize all properties from hardware (only for internal use).
		/// Base class method is overwritten.
		/// Used for reinitialization in case of error such as HW not present at start of MTB application.
		/// </summary>
		public override bool InitFromHardware()
		{
			// If the device already has a monitoring registration, StartMonitoring runs as
			// MainCtrl and its result is not used. Otherwise the status is read once.
			// ProcessStatus then runs in both cases, so the first path processes the status twice.
			if (!base.InitFromHardware())
			{
				return false;
			}

			try
			{
				int monState = 0;
				bool bOK = this.ReadMonitoringStatus(out monState);
				if (bOK)
				{
					if (0 != monState)
					{
						// Set the client as the MainCtrl
						this.StartMonitoring("MainCtrl");
					}
					else
					{
						// Read the complete current status.
						// The monitoring command won't read the status if the monitoring state is false.
						// ReadStatus reads the status ones.
						bOK = this.ReadStatus();
					}
				}
				if (bOK)
				{
					this.ProcessStatus();
				}
				if (!bOK)
				{
					// A failed read marks the configuration as changed, traces it, and returns
					// false.
					ConfigurationHasChanged = true;
					TraceConfigChanged("Communication error", "", "");
					return false;
				}
			}
			catch(Exception e)
			{
				// Any exception is wrapped as ControlWareMissMatch after the configuration is
				// marked changed.
				ConfigurationHasChanged = true;
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.ControlWareMissMatch, e);
			}
			return true;
		}
	}
}
