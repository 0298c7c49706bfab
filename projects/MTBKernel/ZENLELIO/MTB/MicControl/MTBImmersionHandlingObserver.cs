/*
 * Drives an immersion unit over CAN29. The command methods mark the component busy, reset
 * m_CompletionEvent, request a process ID and send a set message. AnalyseMessage later matches the
 * device's reply, reports any error, releases the ID and calls OnImmersionCompleted. That returns
 * the working state to Idle, clears busy and sets the event, so a synchronous caller blocked in
 * WaitOne returns true. The same handler also updates the cached availability and primed flags
 * from readable messages.
 */
using System.Reflection;
using System.Threading;
using log4net;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl 
{
	public class MTBImmersionHandlingObserver : MTBImmersionHandling
	{
		#region Logger
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		#endregion

		// the event is set when a running immersion command has completed.
		private ManualResetEvent m_CompletionEvent;

		public MTBImmersionHandlingObserver(MTBCtrlMicroscopeManager microscopeManager)
			: base (microscopeManager)
		{
			// Starts unsignalled, so a wait before any reply blocks until OnImmersionCompleted
			// sets it or the timeout expires.
			m_CompletionEvent = new ManualResetEvent(false);
			// Creation, priming and renewal are offered; removal and auto immersion are not.
			m_HasImmersionCreation = true;
			m_HasImmersionRemoval = false;
			m_HasAutoImmersion = false;

			m_HasImmersionPriming = true;
			m_HasImmersionRenewal = true;
		}

		public override bool InitFromHardware()
		{
			if (!base.InitFromHardware()) return false;

			// Checked only after base initialisation succeeds: the bubble elimination move is
			// offered only when the configured stage component is an MTBCtrlStageCan29Stands.
			m_HasBubbleEliminationMove = m_OwnerMicroscopeManager.Device.Root.GetComponentFullConfig("MTBStage") is MTBCtrlStageCan29Stands;
			return true;
		}

		/// <summary>
		/// Drops a message that has no payload (DBNull or empty), is not CAN29, does not come from
		/// this device's CAN node address, or has a cmdNr other than 0x15 or 0xa0. Class 0x07
		/// messages refresh the cached flags from byte 1. Class 0x09 messages answer set commands
		/// sent with a process ID.
		/// </summary>
		public void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			byte[] writeData = null;
			if (message != System.DBNull.Value)
			{
				writeData = (byte[])message;
			}
			if ((writeData == null) || (writeData.Length == 0))
			{
				return;
			}
			if ((msgType != CZCom_MessageType.CZCom_MessageType_CAN29) || (sourceAddr != m_OwnerMicroscopeManager.Device.CanNodeAddress))
			{
				return;
			}
			switch (cmdNr)
			{
				case 0x15: // MTBModuleImmersion
				case 0xa0: // MTBModuleIntReflector
					break;

				default:
					return;
			}

			bool ok;
			bool err;
			switch (cmdClass)
			{
				case 0x07: // MTBModuleImmersion
					switch (cmdSubNr)
					{
						case 0x04:
							return;

						case 0x71: // MTBModuleImmersion readable
							ok = (writeData[1] != 0);
							UpdateImmersionAvailable(ok);
							break;

						case 0x72: // MTBModuleImmersion readable
							ok = (writeData[1] != 0);
							UpdateImmersionPrimed(ok);
							break;
					}
					return;

				case 0x09: // MTBModuleIntReflector
					switch (cmdSubNr)
					{
						case 0x71:
							// An error counts only when the reply is exactly 5 bytes and byte 4 is
							// nonzero, so a 4-byte reply is treated as success.
							err = ((writeData.Length == 5) && (writeData[4] != 0));
							if (err)
							{
								(m_OwnerMicroscopeManager as MTBCtrlMicroscopeManagerAquila).OnCan29Error(writeData[3], m_OwnerMicroscopeManager.Device.CanProcIDs.GetTag(PID));
							}
							// The ID is released whether or not an error occurred. A successful
							// reply also marks immersion available through
							// OnImmersionCompleted(bool).
							m_OwnerMicroscopeManager.Device.CanProcIDs.ReleaseID(PID);

							OnImmersionCompleted(err);
							break;

						case 0x72:
							bool okay = true;
 
							// Same error test as subcommand 0x71, but here the code is read as a
							// ushort starting at byte 3.
							err = (writeData.Length == 5) && (writeData[4] != 0);
							if (err)
							{
								ushort errCode = MTBTool.ConvertCan29UShort(writeData, 3);
								// For code 0x11 no error is reported and completion is not
								// signalled. Working state, busy state and the event stay as they
								// were, so a synchronous waiter runs until its timeout.
								if (errCode == 0x11)
								{
									okay = false;
								}
								else
								{
									(m_OwnerMicroscopeManager as MTBCtrlMicroscopeManagerAquila).OnCan29Error(writeData[3], m_OwnerMicroscopeManager.Device.CanProcIDs.GetTag(PID));
								}
							}
							m_OwnerMicroscopeManager.Device.CanProcIDs.ReleaseID(PID);

							if (okay)
							{
								OnImmersionCompleted();
							}
							break;
					}
					return;
			}
		}

		private void OnImmersionCompleted()
		{
			// The state is updated before the event is set, so a woken waiter sees Idle and
			// not-busy.
			UpdateImmersionWorkingState(MTBImmersionWorkingState.Idle);
			m_OwnerMicroscopeManager.Device.UpdateComponentIsBusy(m_OwnerMicroscopeManager.ID, BusyState.NotBusy);
			m_CompletionEvent.Set();
		}

		private void OnImmersionCompleted(bool error)
		{
			if (!error)
			{
				UpdateImmersionAvailable(true);
			}
			OnImmersionCompleted();
		}

		/// <summary>
		/// Returns false if the component is already busy. The event is reset before sending so a
		/// signal left from an earlier command cannot satisfy this wait.
		/// </summary>
		protected bool CreateImmersionCmd(MTBCmdSetModes mode, byte count) // count: unspecified(0), fast(1)
		{
			if (m_OwnerMicroscopeManager.IsBusyState == BusyState.Busy)
			{
				return false;
			}
			m_OwnerMicroscopeManager.Device.UpdateComponentIsBusy(m_OwnerMicroscopeManager.ID, BusyState.Busy);
			m_CompletionEvent.Reset();

			short canPID = m_OwnerMicroscopeManager.Device.CanProcIDs.RequestID(10000, OnImmersionCompleted, m_OwnerMicroscopeManager.ID, null);
			byte[] writeData;
			// With count 0 the payload is the single byte 0x00; with count 1 (renewal) it is
			// {0x00, 0x01}.
			if (count > 0)
			{
				writeData = new byte[2] { 0x00, count };
			}
			else
			{
				writeData = new byte[1] { 0x00 };
			}
 
			// If the send fails, the working state, process ID and busy flag are rolled back so
			// later commands are not refused.
			if (!m_OwnerMicroscopeManager.SendMessage(COMMAND_CLASS.CMD_CLASS_SET, 0xa0, 0x71, canPID, writeData))
			{
				UpdateImmersionWorkingState(MTBImmersionWorkingState.Idle);
				m_OwnerMicroscopeManager.Device.CanProcIDs.ReleaseID(canPID);
				m_OwnerMicroscopeManager.Device.UpdateComponentIsBusy(m_OwnerMicroscopeManager.ID, BusyState.NotBusy);
				return false;
			}
			if ((mode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
			{
				// Waits up to 10000 ms, the same timeout given to RequestID, only when the
				// Synchronous flag is set; otherwise the call returns true right after sending.
				if (!m_CompletionEvent.WaitOne(10000, false))
				{
					log.ErrorFormat("Timeout on creating immersion for {0}", m_OwnerMicroscopeManager.ID);
					return false;
				}
			}

			return true;
		}

		protected override bool CreateImmersionCmd(MTBCmdSetModes mode)
		{
			if (m_OwnerMicroscopeManager.IsBusyState == BusyState.Busy)
			{
				return false;
			}
			// The working state is set here, before delegating, so creation and renewal share one
			// send path but report different states.
			UpdateImmersionWorkingState(MTBImmersionWorkingState.Creating);
			return CreateImmersionCmd(mode, 0);
		}

		protected override bool ReadImmersionAvailable()
		{
			object objVal;
			byte[] writeData = new byte[1] { 0x00 };
			// A failed read returns false, so a communication failure looks the same as "not
			// available".
			if (!m_OwnerMicroscopeManager.SendReadMessage(COMMAND_CLASS.CMD_CLASS_REQ, 0xa0, 0x71, writeData, out objVal))
			{
				return false;
			}
			var val = (objVal as byte[]);
			return val[1] != 0;
		}

		protected override bool ReadImmersionPrimed()
		{
			object objVal;
			byte[] writeData = new byte[1] { 0x00 };
			if (!m_OwnerMicroscopeManager.SendReadMessage(COMMAND_CLASS.CMD_CLASS_REQ, 0xa0, 0x72, writeData, out objVal))
			{
				return false;
			}
			var val = (objVal as byte[]);
			return val[1] != 0;
		}

		protected override bool PrimeImmersionCmd(MTBCmdSetModes mode)
		{
			if (m_OwnerMicroscopeManager.IsBusyState == BusyState.Busy)
			{
				return false;
			}
			UpdateImmersionWorkingState(MTBImmersionWorkingState.Priming);
			m_OwnerMicroscopeManager.Device.UpdateComponentIsBusy(m_OwnerMicroscopeManager.ID, BusyState.Busy);
			m_CompletionEvent.Reset();

			// Priming gets 60000 ms both for the process ID and for the synchronous wait. Payload
			// byte 1 = 0x01 starts priming.
			short canPID = m_OwnerMicroscopeManager.Device.CanProcIDs.RequestID(60000, OnImmersionCompleted, m_OwnerMicroscopeManager.ID, null);
			byte[] writeData = new byte[2] { 0x00, 0x01 };
			if (!m_OwnerMicroscopeManager.SendMessage(COMMAND_CLASS.CMD_CLASS_SET, 0xa0, 0x72, canPID, writeData))
			{
				UpdateImmersionWorkingState(MTBImmersionWorkingState.Idle);
				m_OwnerMicroscopeManager.Device.CanProcIDs.ReleaseID(canPID);
				m_OwnerMicroscopeManager.Device.UpdateComponentIsBusy(m_OwnerMicroscopeManager.ID, BusyState.NotBusy);
				return false;
			}
			const int timeout = 60000;
			if ((mode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
			{
				if (!m_CompletionEvent.WaitOne(timeout, false))
				{
					log.ErrorFormat("Timeout on priming immersion for {0}", m_OwnerMicroscopeManager.ID);
					return false;
				}
			}

			return true;
		}

		protected override bool StopPrimeImmersionCmd()
		{
			// Only valid while priming is in progress.
			if (m_ImmersionWorkingState != MTBImmersionWorkingState.Priming)
			{
				return false;
			}
			const int timeout = 60000;

			short canPID = m_OwnerMicroscopeManager.Device.CanProcIDs.RequestID(timeout, OnImmersionCompleted, m_OwnerMicroscopeManager.ID, null);
			// Same subcommand as priming with byte 1 = 0x00. It waits for completion whatever the
			// mode, and it leaves the busy flag and the event to the reply handler.
			byte[] writeData = new byte[2] { 0x00, 0x00 };
			if (!m_OwnerMicroscopeManager.SendMessage(COMMAND_CLASS.CMD_CLASS_SET, 0xa0, 0x72, canPID, writeData))
			{
				m_OwnerMicroscopeManager.Device.CanProcIDs.ReleaseID(canPID);
				return false;
			}

			if (!m_CompletionEvent.WaitOne(timeout, false))
			{
				log.ErrorFormat("Timeout on stopping creating immersion for {0}", m_OwnerMicroscopeManager.ID);
				return false;
			}

			return true;
		}

		protected override bool RenewImmersionCmd(MTBCmdSetModes mode)
		{
			if (m_OwnerMicroscopeManager.IsBusyState == BusyState.Busy)
			{
				return false;
			}
			UpdateImmersionWorkingState(MTBImmersionWorkingState.Renewal);
			// Renewal reuses the creation command with count 1.
			return CreateImmersionCmd(mode, 1);
		}

		protected override MTBImmersionWorkingState ReadImmersionWorkingState()
		{
			// Returns the cached state without querying the hardware.
			return m_ImmersionWorkingState;
		}
	}
}
