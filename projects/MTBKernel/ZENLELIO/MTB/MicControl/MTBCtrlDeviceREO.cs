/*
 * Drives a device over CAN29 messages: it sends commands directly or through a background queue,
 * reads node and running states, and switches monitoring bits on and off. Asynchronous sends go
 * into a synchronized queue that a worker thread, started by the constructor, drains. Before each
 * command is sent, the worker, like a synchronous caller, polls every 10 ms until the device's
 * running state matches one of the command's start conditions. That state is read from the device
 * unless some component is monitoring, in which case AnalyseMessage keeps it cached from incoming
 * error-state messages. The subclasses at the end only name concrete devices, and one sets an
 * application name.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Collections;
using System.Threading;
using BelbeNia;
using ZENLELIO.MTB.ClientLayer;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Simulation;

#endregion

namespace ZENLELIO.MTB.MicControl
{
	#region MTBCtrlDeviceREO
	public class MTBCtrlDeviceREO : MTBCtrlCan29Device, IDeviceREO
	{
		#region private data
		/// <summary>
		/// -1 marks the node states as not yet read, so NodeStates fetches them on first access.
		/// </summary>
		private int m_NodeStates = -1;
		/// <summary>
		/// Cached running state, written by AnalyseMessage from Error/GetState messages;
		/// StartConditionsMet uses it instead of a device read while a component is monitoring.
		/// </summary>
		private int m_RunningState;

		private Queue m_MessageQueueAsync;
		/// <summary>
		/// Synchronized wrapper over m_MessageQueueAsync; SendMsg and the worker thread both go
		/// through this wrapper so that enqueue and dequeue can run on different threads.
		/// </summary>
		private Queue m_MessageQueue;
		private Thread m_MessageThread;
		/// <summary>
		/// Manual-reset event: SendMsg sets it after each enqueue, and the worker resets it before
		/// draining the queue.
		/// </summary>
		private ManualResetEvent m_MessageAvailableEvent;
		/// <summary>
		/// Set by AnalyseMessage when a reply matches m_LastSentCommand.
		/// </summary>
		private ManualResetEvent m_CompletionEvent;
		/// <summary>
		/// Command whose reply AnalyseMessage waits for; matched on command number and sub-number,
		/// then cleared.
		/// </summary>
		private MsgParams m_LastSentCommand;
		#endregion

		/// <summary>
		/// Bit mask of monitoring flags currently switched on at the device; changed only after a
		/// configuration message has been sent successfully.
		/// </summary>
		protected byte m_MonitoringByte;

		#region constructor
		public MTBCtrlDeviceREO(MTBCtrlRoot root) : base(root)
		{
			m_ApplicationNameDefine = string.Empty;
			// Must exist before the thread starts, because DoMessageQueue waits on it at once.
			m_MessageAvailableEvent = new ManualResetEvent(false);

			m_MessageQueueAsync = new Queue();
			m_MessageQueue = Queue.Synchronized(m_MessageQueueAsync);

			m_MessageThread = new Thread(new ThreadStart(DoMessageQueue));
			m_MessageThread.Name = "REO Message Thread";
			// A background thread does not keep the process alive; Dispose still aborts it
			// explicitly.
			m_MessageThread.IsBackground = true;
			m_MessageThread.Start();

			m_CompletionEvent = new ManualResetEvent(false);
			// Starts with no monitoring bit set.
			m_MonitoringByte = (byte)0x00;
		}
		#endregion

		#region IDeviceREO
		public int RunningState
		{
			get { return m_RunningState; }
			set { m_RunningState = value; }
		}

		/// <summary>
		/// Read lazily; if the read fails the field stays -1, so -1 is returned and the next access
		/// tries again.
		/// </summary>
		public int NodeStates
		{
			get
			{
				if(m_NodeStates == -1)
					ReadNodeStates();

				return m_NodeStates;
			}
		}

		/// <summary>
		/// The node states are determined by autoactivation
		/// </summary>
		private bool ReadNodeStates()
		{
			object answer;

			// Asks the device for its activation node states with no payload; only the first byte
			// of the answer is kept.
			if (m_CanPort.SendReadCan29Msg(
				(short)m_CanNodeAddress, 
				(short)CanAddress.Host, 
				(short)CmdClass.Activation,
				(short)Activation.NodeStates,
				(short)CmdSubNr.GetState,
				null,
				out answer,
				m_CanProcID,
				0) == false)
				return false;

			byte[] data = (byte[])answer;
			m_NodeStates = data[0];

			return true;
		}

		/// <summary>
		/// Returns 0xFF when there is no port and 0 when the read fails, so a caller cannot tell a
		/// failed read from a state of 0.
		/// </summary>
		public byte ReadRunningState(short cmdNr)
		{
			if (m_CanPort == null)
				return 0xFF;

			object answer;

			if (m_CanPort.SendReadCan29Msg(
				(short)m_CanNodeAddress,
				(short)CanAddress.Host,
				(short)CmdClass.Activation,
				cmdNr,
				(short)CmdSubNr.GetState,
				null,
				out answer,
				m_CanProcID,
				0) == false)
				return 0;

			byte[] data = (byte[])answer;

			return data[0];
		}

		/// <summary>
		/// Locks the component table's SyncRoot so the scan does not race with changes made through
		/// that same lock.
		/// </summary>
		private bool ComponentIsMonitoring()
		{
			lock(m_Components.SyncRoot)
			{
				foreach(DictionaryEntry dictionaryEntry in m_Components)
				{
					if(((MTBCtrlComponent)dictionaryEntry.Value).IsMonitoring == true)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// With no conditions, or a negative first condition, nothing is checked and the result is
		/// true.
		/// </summary>
		public bool StartConditionsMet(short cmdNr, params int[] startConditions)
		{
			if(startConditions != null && startConditions.Length > 0 && startConditions[0] >= 0)
			{
				int val;
				if(ComponentIsMonitoring() == false)
					val = ReadRunningState(cmdNr);
				else
					val = m_RunningState;
				// Only the low five bits count: a state of 0x23 becomes 0x03 and matches a start
				// condition of 3.
				val &= 0x1F;

				bool startConditionMet = false;
				for(int i = 0; i < startConditions.Length; i++)
				{
					if(val == startConditions[i])
					{
						startConditionMet = true;
						break;
					}
				}
				if(startConditionMet == false)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Worker loop run on the thread started in the constructor; it never returns on its own.
		/// </summary>
		public void DoMessageQueue()
		{
			while(true)
			{
				try
				{
					m_MessageAvailableEvent.WaitOne();
					// Resetting after the wait is harmless: anything enqueued in between is still
					// picked up by the drain loop that follows.
					m_MessageAvailableEvent.Reset();
					while(m_MessageQueue.Count > 0)
					{
						MsgParams msgParams = (MsgParams)m_MessageQueue.Dequeue();
						// Blocks this worker, and so every later queued message, until the device
						// reaches an allowed state.
						while(StartConditionsMet(msgParams.CmdNr, msgParams.StartConditions) == false)
						{
							Thread.Sleep(10);
						}

						if (m_CanPort != null)
						{
							// Classes 27 and 28 are sent without waiting for an answer, so no
							// completion callback runs for them.
							if (msgParams.CmdClass == 27 ||
								msgParams.CmdClass == 28)
							{
								m_CanPort.SendMessage(
									CZCom_MessageType.CZCom_MessageType_CAN29,
									(short)m_CanNodeAddress,
									(short)CanAddress.Host,
									msgParams.CmdClass,
									msgParams.CmdNr,
									msgParams.CmdSubNr,
									m_CanProcID,
									msgParams.Data);
							}
							else
							{
								object answer;
								// Waits up to 60000 ms for the reply; the answer is passed on even
								// if the read fails.
								m_CanPort.SendReadCan29Msg(
									(short)m_CanNodeAddress,
									(short)CanAddress.Host,
									msgParams.CmdClass,
									msgParams.CmdNr,
									msgParams.CmdSubNr,
									msgParams.Data,
									out answer,
									m_CanProcID,
									60000);

								if (msgParams.CompletionFunc != null)
								{
									// The callback gets a copy of the queued parameters carrying
									// the answer, not the queued object itself.
									MsgParams completionMsgParams = new MsgParams(msgParams);
									completionMsgParams.Answer = answer;
									msgParams.CompletionFunc(completionMsgParams);
								}
							}
						}
					}
				}
				catch(Exception ex)
				{
					if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
						Trace.WriteLine("DoMessageQueue: Exception: " + ex.Message, "MTBCtrlDeviceREO");
				}
			}
		}

		public bool SendMsg(MTBCmdSetModes mode, short cmdClass, short cmdNr, short cmdSubNr, object data, CompletionFuncDelegate completionFunc, params int[] startConditions)
		{
			// Without the Synchronous flag the call returns as soon as the message is queued,
			// without waiting for it to be processed.
			if ((mode & MTBCmdSetModes.Synchronous) == 0)
			{
				// A Set command is sent at once; if that fails, false is returned and nothing is
				// queued, otherwise it is also queued like any other message.
				if (cmdSubNr == (short)CmdSubNr.Set)
				{
					bool sent = m_CanPort.SendMessage(
						CZCom_MessageType.CZCom_MessageType_CAN29,
						(short)m_CanNodeAddress,
						(short)CanAddress.Host,
						cmdClass,
						cmdNr,
						cmdSubNr,
						m_CanProcID,
						data);
					if (sent == false)
						return false;
				}

				m_MessageQueue.Enqueue(new MsgParams(cmdClass, cmdNr, cmdSubNr, data, startConditions, completionFunc));
				m_MessageAvailableEvent.Set();
			}
			else
			{
				// Synchronous mode polls the start conditions on the caller's thread, blocking it
				// until they hold.
				while(StartConditionsMet(cmdNr, startConditions) == false)
				{
					Thread.Sleep(10);
				}

				// Only Get-class commands wait for an answer, up to 60000 ms; the callback then
				// runs on the caller's thread.
				if (cmdClass == (short)CmdClass.Get)
				{
					object answer;
					bool read = m_CanPort.SendReadCan29Msg(
						(short)m_CanNodeAddress,
						(short)CanAddress.Host,
						cmdClass,
						cmdNr,
						cmdSubNr,
						data,
						out answer,
						m_CanProcID,
						60000);
					if (read == false)
						return false;

					if (completionFunc != null)
					{
						MsgParams completionMsgParams = new MsgParams(cmdClass, cmdNr, cmdSubNr, data, startConditions, completionFunc);
						completionMsgParams.Answer = answer;
						completionFunc(completionMsgParams);
					}
				}
				else
				{
					bool sent = m_CanPort.SendMessage(
						CZCom_MessageType.CZCom_MessageType_CAN29,
						(short)m_CanNodeAddress,
						(short)CanAddress.Host,
						cmdClass,
						cmdNr,
						cmdSubNr,
						m_CanProcID,
						data);
					if (sent == false)
						return false;
				}
			}

			return true;
		}

		protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			// The base class handles the message first; this override only adds the state and
			// completion tracking below.
			base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);

			byte[] data = null;
			// A DBNull message leaves data null; the Error branch reads data[0] and relies on such
			// messages carrying a payload.
			if (message != DBNull.Value)
				data = (byte[])message;

			// Only CAN29 messages from this device's node and process ID are examined.
			if (msgType == CZCom_MessageType.CZCom_MessageType_CAN29 && sourceAddr == (short)m_CanNodeAddress && PID == m_CanProcID)
			{
				switch(cmdClass)
				{
				case (short)CmdClass.Error:
					if(cmdSubNr == (short)CmdSubNr.GetState)
						m_RunningState = data[0];
					break;
				case (short)CmdClass.SetCommandSet:
				case (short)CmdClass.ExecuteCommandSet:
					// A reply to a command-set message completes the pending command only if both
					// its command and sub-number match.
					if(m_LastSentCommand != null)
					{
						if(cmdNr == m_LastSentCommand.CmdNr &&
							cmdSubNr == m_LastSentCommand.CmdSubNr)
						{
							m_LastSentCommand = null;
							m_CompletionEvent.Set();
						}
					}
					break;
				default:
					break;
				}
			}
		}

		public bool StartMonitoring(short cmdNr, byte monitoringByte)
		{
			// Adds the requested bits to those already on: with 0x01 active and 0x04 requested,
			// 0x05 is sent, followed by 0x01, the host address and the process ID.
			byte[] monitConfigData = {(byte)(m_MonitoringByte | monitoringByte), 0x01, (byte)CanAddress.Host, (byte)m_CanProcID};
			byte newMonitoringByte = (byte)(m_MonitoringByte | monitoringByte);
			bool success = m_CanPort.SendMessage(
				CZCom_MessageType.CZCom_MessageType_CAN29, 
				(short)m_CanNodeAddress, 
				(short)CanAddress.Host,
				(short)CmdClass.MonitoringConfig,
				cmdNr,
				(short)MonitoringConfig.Configuration,
				m_CanProcID,
				monitConfigData);

			// The cached mask changes only after a successful send, so a failed send leaves it as
			// it was.
			if(success)
				m_MonitoringByte = newMonitoringByte;
			
			return success;
		}

		public bool StopMonitoring(short cmdNr, byte monitoringByte)
		{
			// Clears only the requested bits: 0x05 with 0x04 removed sends 0x01, so other
			// monitoring stays on.
			byte[] monitConfigData = {(byte)(m_MonitoringByte & ~monitoringByte), 0x01, (byte)CanAddress.Host, (byte)m_CanProcID};
			byte newMonitoringByte = (byte)(m_MonitoringByte & ~monitoringByte);
			bool success = m_CanPort.SendMessage(
				CZCom_MessageType.CZCom_MessageType_CAN29, 
				(short)m_CanNodeAddress, 
				(short)CanAddress.Host,
				(short)CmdClass.MonitoringConfig,
				cmdNr,
				(short)MonitoringConfig.Configuration,
				m_CanProcID,
				monitConfigData);

			if(success)
				m_MonitoringByte = newMonitoringByte;

			return success;
		}

		/// <summary>
		/// True only when every bit of monitoringByte is set; a mask of 0 always passes the bit
		/// test.
		/// </summary>
		public bool ReadMonitoringIsOn(short cmdNr, byte monitoringByte, bool useMultipleClientMonitoring)
		{
			object message;

			if (useMultipleClientMonitoring)
			{
				// Each client's reply arrives as its own byte array; one reply that has all
				// requested bits and a third byte of 16 is enough.
				if (base.SendReadMultipleCan29Msg(
					(short)m_CanNodeAddress,
					(short)CanAddress.Host,
					(short)CmdClass.Monitoring,
					cmdNr,
					(short)CmdSubNr.GetMultiple,
					null,
					out message,
					m_CanProcID,
					0) == false)
					return false;

				object[] dataArray = (object[])message;

				foreach (byte[] data in dataArray)
				{
					if ((data[0] & monitoringByte) == monitoringByte && data[2] == 16)
						return true;
				}
			}
			else
			{
				if (m_CanPort.SendReadCan29Msg(
					(short)m_CanNodeAddress,
					(short)CanAddress.Host,
					(short)CmdClass.Activation,
					cmdNr,
					(short)CmdSubNr.GetMultiple,
					null,
					out message,
					m_CanProcID,
					0) == false)
					return false;

				byte[] data = (byte[])message;

				// With mask 0x06, a first byte of 0x07 gives true and 0x05 gives false.
				return (data[0] & monitoringByte) == monitoringByte;
			}

			return false;
		}
		#endregion

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
			{
				Trace.WriteLine("Dispose", "MTBCtrlDeviceREO");
				Trace.Indent();
			}

			// The base class is disposed before the worker thread is stopped.
			base.Dispose(disposing);

			// Aborting raises a ThreadAbortException in the worker; the catch there does not stop
			// it, since the runtime raises it again after the catch block.
			m_MessageThread.Abort();
			// Waits at most five seconds for the worker to end before the events it uses are
			// closed.
			m_MessageThread.Join(5000);

			m_CompletionEvent.Close();
			m_MessageAvailableEvent.Close();

			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
			{
				Trace.Unindent();
			}
		}
		#endregion
	}
	#endregion

	/// <summary>
	/// Concrete class of <see cref="MTBCtrlDeviceREO"/> representing the CAN component 
	/// <em>Electronic Module (Stand Control)</em> (see also <see cref="T:ZENLELIO.MTB.Api.ElectronicModule"/>).
	/// </summary>
	public class MTBCtrlElectronicModuleDeviceREO : MTBCtrlDeviceREO
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="root">Kernel object.</param>
		public MTBCtrlElectronicModuleDeviceREO(MTBCtrlRoot root) : base(root)
		{
		}
	}

	/// <summary>
	/// Concrete class of <see cref="MTBCtrlDeviceREO"/> representing the CAN component 
	/// <em>Objective Changer</em> (see also <see cref="T:ZENLELIO.MTB.Api.ObjectiveChangerDevice"/>).
	/// </summary>
	public class MTBCtrlObjectiveChangerDeviceREO : MTBCtrlDeviceREO
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="root">Kernel object.</param>
		public MTBCtrlObjectiveChangerDeviceREO(MTBCtrlRoot root) : base(root)
		{
		}
	}

	/// <summary>
	/// Concrete class of <see cref="MTBCtrlDeviceREO"/> representing the CAN component 
	/// <em>FocusModule</em> (see also <see cref="T:ZENLELIO.MTB.Api.FocusModule"/>).
	/// </summary>
	public class MTBCtrlFocusDeviceREO : MTBCtrlDeviceREO
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="root">Kernel object.</param>
		public MTBCtrlFocusDeviceREO(MTBCtrlRoot root) : base(root)
		{
		}
	}

	/// <summary>
	/// Concrete class of <see cref="MTBCtrlDeviceREO"/> representing the CAN component 
	/// <em>OpticsModule</em> (see also <see cref="T:ZENLELIO.MTB.Api.OpticsModule"/>).
	/// </summary>
	public class MTBCtrlOpticsDeviceREO : MTBCtrlDeviceREO
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="root">Kernel object.</param>
		public MTBCtrlOpticsDeviceREO(MTBCtrlRoot root) : base(root)
		{
		}
	}

	/// <summary>
	/// Concrete class of <see cref="MTBCtrlDeviceREO"/> representing the CAN component 
	/// <em>Sycop</em> (see also <see cref="T:ZENLELIO.MTB.Api.sycop"/>).
	/// </summary>
	public class MTBCtrlSyCopDeviceREO : MTBCtrlDeviceREO
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="root">Kernel object.</param>
		public MTBCtrlSyCopDeviceREO(MTBCtrlRoot root) : base(root)
		{
			// Runs after the base constructor has set this name to an empty string, so this value
			// replaces it.
			m_ApplicationNameDefine = "Sycop";
		}
	}

	/// <summary>
	/// Concrete class of <see cref="MTBCtrlDeviceREO"/> representing the CAN component 
	/// <em>Photo intermediate tube</em> (see also <see cref="T:ZENLELIO.MTB.Api.PhotoIntermediateTubeDevice"/>).
	/// </summary>
	public class MTBCtrlPhotoIntermediateTubeDeviceREO : MTBCtrlDeviceREO
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="root">Kernel object.</param>
		public MTBCtrlPhotoIntermediateTubeDeviceREO(MTBCtrlRoot root) : base(root)
		{
		}
	}
	
	/// <summary>
	/// Concrete class of <see cref="MTBCtrlDeviceREO"/> representing the CAN component 
	/// <em>Analyzer intermediate tube</em> (see also <see cref="T:ZENLELIO.MTB.Api.AnalyzerIntermediateTubeDevice"/>).
	/// </summary>
	public class MTBCtrlAnalyzerIntermediateTubeDeviceREO : MTBCtrlDeviceREO
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="root">Kernel object.</param>
		public MTBCtrlAnalyzerIntermediateTubeDeviceREO(MTBCtrlRoot root) : base(root)
		{
		}
	}
	
	/// <summary>
	/// Concrete class of <see cref="MTBCtrlDeviceREO"/> representing the CAN component 
	/// <em>CLX 000 LED</em> (see also <see cref="T:ZENLELIO.MTB.Api.CLX000LEDDevice"/>).
	/// </summary>
	public class MTBCtrlCLX000LEDDeviceREO : MTBCtrlDeviceREO
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="root">Kernel object.</param>
		public MTBCtrlCLX000LEDDeviceREO(MTBCtrlRoot root) : base(root)
		{
		}
	}
}
