using System;
using System.Threading;
using BelbeNia;
using ZENLELIO.MTB.Api;
using System.Diagnostics;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlMicroscopeManagerPollux : MTBCtrlCan29MicroscopeManager
	{
		#region FIELDS

		private int[] m_ParfocalValues;
		private int[] m_ParcentralXValues;
		private int[] m_ParcentralYValues;

		#endregion FIELDS

		#region CTOR
		/// <summary>
		/// Reports a CAN error code of a command of this manager as an MTB error event.
		/// </summary>
		private void OnCan29Error(byte errorCode, object data)
		{
			OnMTBError(MTBExceptionCode.Can29Error, "CAN29 error 0x" + errorCode.ToString("X2"));
		}

		/// <summary>
		/// Instantiation of MTBKernelPollux.MTBCtrlMicroscopeManagerPollux
		/// and basic properties are set up.
		/// </summary>
		/// <param name="device">The device this instance will work for.</param>
		public MTBCtrlMicroscopeManagerPollux(MTBCtrlDevice device)
			: base(device)
		{
			m_AvailableCmdSetModes["EXECUTEVIRTUALKEY"] = MTBCmdSetModes.Synchronous;
			m_KeyCount = 2;
			m_HasLabeling = true;
			m_HasVirtualKeyExecution = true;
			m_HasParfocalCorrection = true;
			m_HasParfocalCorrectionSilentMode = true;
			m_HasParcentralCorrection = true;
			m_HasParcentralCorrectionSilentMode = true;

			m_ParfocalValues = new int[8];
			m_ParcentralXValues = new int[8];
			m_ParcentralYValues = new int[8];
		}

		#endregion CTOR

		#region PROPERTIES

		internal int[] ParfocalValues
		{
			get
			{
				return m_ParfocalValues;
			}
		}

		internal int[] ParcentralXValues
		{
			get
			{
				return m_ParcentralXValues;
			}
		}

		internal int[] ParcentralYValues
		{
			get
			{
				return m_ParcentralYValues;
			}
		}

		#endregion PROPERTIES

		#region PRIVATE METHODS

		private void OnExecuteVirtualKeyCompleted(object dummy)
		{
			OnExecuteVirtualKeyCompleted();
		}

		private void OnExecuteVirtualKeyCompleted()
		{
			// This is reached both from the reply path and from the PID timeout. While the ID is
			// still requested for this client, the reply has not been handled, so the busy state
			// is kept.
			if (((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestedForClient(m_ID))
			{
				return;
			}

			m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
			m_SettledEvent.Set();
		}

		#endregion PRIVATE METHODS

		#region CTRLAPI METHODS (implementation)

		/// <summary>
		/// Analyses messages, that are not processed in the base classes.
		/// </summary>
		/// <param name="msgType">Type of the message.</param>
		/// <param name="destAddr">Can destination address of the message.</param>
		/// <param name="sourceAddr">Can source address of the message.</param>
		/// <param name="cmdClass">Can command class.</param>
		/// <param name="cmdNr">Number of the command.</param>
		/// <param name="cmdSubNr">Sub nr of the command.</param>
		/// <param name="PID">Process ID of the message.</param>
		/// <param name="message">Message data with type object.</param>
		protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{
			byte[] data = null;

			if (message != System.DBNull.Value)
			{
				data = (byte[])message;
			}

			if (data == null || data.Length == 0)
			{
				return;
			}

			// Only descriptor events sent from this node's own CAN address are handled. Everything
			// else is ignored, by the values component further down too.
			if (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || sourceAddr != (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress)
			{
				return;
			}

			if (cmdNr != 21 && cmdNr != 160)
			{
				return;
			}

			switch (cmdClass)
			{
				case 7:
					switch (cmdSubNr)
					{
						case 4:
							if (cmdNr == 21)
							{
								object[] param = MTBTool.ConvertCan29Data(data, new System.Type[] { typeof(short), typeof(byte) });

								short manufacturer = (short)param[0];
								byte descriptorNumber = (byte)param[1];

								if (manufacturer == 0x1000)
								{
									switch (descriptorNumber)
									{
										case 0x40:
											{
												// The switch state is read from byte 4, after the
												// short manufacturer and the byte descriptor number.
												// Any non-zero value counts as On.
												MTBOnOff onOff = (data[4] == 0 ? MTBOnOff.Off : MTBOnOff.On);
												// The event is raised before the cached field is
												// updated, so a handler that reads the field still
												// sees the previous state.
												OnMTBParfocalCorrectionChangedEvent(onOff);
												m_ParfocalCorrectionOnOff = onOff;
											}
											break;
										case 0x41:
											{
												MTBOnOff onOff = (data[4] == 0 ? MTBOnOff.Off : MTBOnOff.On);
												OnMTBParfocalCorrectionSilentModeOnOffChangedEvent(onOff);
												m_ParfocalCorrectionSilentModeOnOff = onOff;
											}
											break;
										case 0x43:
											{
												MTBOnOff onOff = (data[4] == 0 ? MTBOnOff.Off : MTBOnOff.On);
												OnMTBParcentralCorrectionOnOffChangedEvent(onOff);
												m_ParcentralCorrectionOnOff = onOff;
											}
											break;
										case 0x44:
											{
												MTBOnOff onOff = (data[4] == 0 ? MTBOnOff.Off : MTBOnOff.On);
												OnMTBParcentralCorrectionSilentModeOnOffChangedEvent(onOff);
												m_ParcentralCorrectionSilentModeOnOff = onOff;
											}
											break;
										case 0x70:
										case 0x71:
										case 0x72:
										case 0x73:
										case 0x74:
										case 0x75:
										case 0x76:
											// Descriptors 0x70..0x76 fill slots 1..7; slot 0 is
											// never written here and stays 0. For example, 0x72 -
											// 0x70 + 1 = 3.
											m_ParfocalValues[descriptorNumber - 0x70 + 1] = MTBTool.ConvertCan29Long(data, 4);
											break;
										case 0x90:
										case 0x91:
										case 0x92:
										case 0x93:
										case 0x94:
										case 0x95:
										case 0x96:
											// Same mapping as the parfocal values: 0x90..0x96 fill
											// X slots 1..7, e.g. 0x96 gives slot 7.
											m_ParcentralXValues[descriptorNumber - 0x90 + 1] = MTBTool.ConvertCan29Long(data, 4);
											break;
										case 0xA0:
										case 0xA1:
										case 0xA2:
										case 0xA3:
										case 0xA4:
										case 0xA5:
										case 0xA6:
											// 0xA0..0xA6 fill Y slots 1..7; a descriptor outside
											// these ranges is ignored by the switch.
											m_ParcentralYValues[descriptorNumber - 0xA0 + 1] = MTBTool.ConvertCan29Long(data, 4);
											break;
									}
								}
							}
							break;
						case 0x54:
							// Byte 0 carries (keyIndex + 1) * 0x10, matching the message built in
							// ExecuteVirtualKeyCmd. Byte 1 must be zero.
							if (data[1] == 0)
							{
								switch (data[0])
								{
									case (1 * 0x10):
										OnMTBKeyFunctionsExecuteEvent(0);
										break;
									case (2 * 0x10):
										OnMTBKeyFunctionsExecuteEvent(1);
										break;
								}
							}
							break;
					}
					break;
				case 9:
					if (cmdSubNr == 0x54)
					{
						// The guard on length means a reply shorter than three bytes is taken as
						// success with no error code.
						if (data.Length >= 3 && data[2] != 0)
						{
							OnCan29Error(data[2], ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.GetTag(PID));
						}
						((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID(PID);
						// Completion runs on a pool thread so that busy updates and the settled
						// signal do not run on the thread that delivers CAN messages.
						ThreadPool.QueueUserWorkItem((a) => OnExecuteVirtualKeyCompleted());
					}
					break;
			}

			// The parfocal/parcentral values component sees the messages that passed the checks
			// above; it takes no others, as its own checks are the same.
			if (m_ParfocalParcentralValues != null)
			{
				((MTBParfocalParcentralValuesPollux)m_ParfocalParcentralValues).AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
			}
		}

		/// <summary>
		/// Create the ParfocalParcentralValues component and
		/// assign it to the property <see cref="MTBCtrlCan29MicroscopeManager.ParfocalParcentralValues"/>.
		/// </summary>
		protected override bool CreateParfocalParcentralValues()
		{
			if (m_ParfocalParcentralValues == null)
			{
				m_ParfocalParcentralValues = new MTBParfocalParcentralValuesPollux(this);
			}

			return true;
		}

		/// <summary>
		/// Create the MTBApi.MTBStatistics component and assign it to the
		/// m_Statistics member.
		/// </summary>
		protected override bool CreateStatistics()
		{
			// Statistics are not created on firmware older than 1.01.
			if (m_Device.ApplicationVersion < 1.01f)
			{
				return false;
			}

			m_Statistics = new MTBStatisticsPollux(this);

			return true;
		}

		/// <summary>
		/// Initializes the component after instantiation only once.
		/// </summary>
		public override void Init()
		{
			base.Init();

			m_KeyLabels = new System.Collections.ArrayList(2);
			m_KeyLabels.Add("Open/Close Door");
			m_KeyLabels.Add("Start/Stop Scan");
		}

		/// <summary>
		/// Initializes the object after getting connected to hardware.
		/// </summary>
		public override bool InitFromHardware()
		{
			if (!base.InitFromHardware())
			{
				return false;
			}

			// The loop starts at 1 so that array index i matches objective position i. Index 0
			// stays 0, and descriptor 0x70 + i - 1 is read into slot i, e.g. i = 1 reads 0x70.
			for (int i = 1; i < m_ParfocalValues.Length; i++)
			{
				m_ParfocalValues[i] = (int)((MTBCtrlCan29Device)m_Device).ReadDescriptor(true, (short)(0x1000), (byte)((ushort)(byte)(0x70 + i - 1)), typeof(int));
				m_ParcentralXValues[i] = (int)((MTBCtrlCan29Device)m_Device).ReadDescriptor(true, (short)(0x1000), (byte)((ushort)(byte)(0x90 + i - 1)), typeof(int));
				m_ParcentralYValues[i] = (int)((MTBCtrlCan29Device)m_Device).ReadDescriptor(true, (short)(0x1000), (byte)((ushort)(byte)(0xA0 + i - 1)), typeof(int));
			}

			// Older firmware has no silent-mode descriptor 0x41, so the feature is withdrawn after
			// the values have been read.
			if (m_Device.ApplicationVersion < 0.02f)
			{
				m_HasParfocalCorrectionSilentMode = false;
			}

			return true;
		}

		/// <summary>
		/// Performs all steps after instantiation which necessarily must be done after init.
		/// </summary>
		public override bool FinishInitialization()
		{
			if (!base.FinishInitialization())
			{
				return false;
			}

			// The objective position indexes the correction arrays directly. It must lie within
			// 0..7, or the lookup throws.
			int objPos = ((MTBCtrlChanger)(MTBCtrlObjectiveChangerPollux)m_Device.Root.GetComponentFullConfig("MTBObjectiveChanger")).Position;

			// A stored offset is pushed to the axes only when both the correction and its silent
			// mode are on.
			if (m_HasParfocalCorrection && ParfocalCorrection == MTBOnOff.On)
			{
				if (m_HasParfocalCorrectionSilentMode && ParfocalCorrectionSilentModeOnOff == MTBOnOff.On)
				{
					((MTBCtrlFocusPollux)m_Focus).SetNewCorrectionOffset(m_ParfocalValues[objPos], null);
				}
			}

			if (m_HasParcentralCorrection && ParcentralCorrectionOnOff == MTBOnOff.On)
			{
				if (m_HasParcentralCorrectionSilentMode && ParcentralCorrectionSilentModeOnOff == MTBOnOff.On)
				{
					MTBCtrlStage stage = (MTBCtrlStage)((MTBCtrlStagePollux)m_Device.Root.GetComponentFullConfig("MTBStage"));
					((MTBCtrlStageAxisPollux)stage.XAxis).SetNewCorrectionOffset(m_ParcentralXValues[objPos], null);
					((MTBCtrlStageAxisPollux)stage.YAxis).SetNewCorrectionOffset(m_ParcentralYValues[objPos], null);
				}
			}

			return true;
		}

		/// <summary>
		/// Set the specified front panel key label.
		/// </summary>
		/// <remarks>
		/// <note type="note">Cmd methods are called in the internal command thread.</note>
		/// </remarks>
		/// <param name="keyIndex">Index of front panel key for which label is given.</param>
		/// <param name="label">Text that shall be displayed near the key.</param>
		public override void SetKeyLabelCmd(int keyIndex, string label)
		{
			m_KeyLabels[keyIndex] = label;
		}

		/// <summary>
		/// Read label of a virtual key.
		/// </summary>
		protected override string ReadKeyLabel(int keyIndex)
		{
			return (string)m_KeyLabels[keyIndex];
		}


		/// <summary>
		/// Execute the function of specified virtual key.
		/// </summary>
		/// <remarks>
		/// <note type="note">Cmd methods are called in the internal command thread.</note>
		/// </remarks>
		/// <param name="keyIndex">Number of virtual key to be pressed, where 0 corresponds to predefined KEY1.</param>
		/// <param name="mode">Defines synchronous or asynchronous execution of the operator function of the key.</param>
		/// <param name="timeout">Timeout in milliseconds when synchronous execution is off.</param>
		/// <returns>True if operation was successful, false otherwise.</returns>
		public override bool ExecuteVirtualKeyCmd(int keyIndex, MTBCmdSetModes mode, int timeout)
		{
			if (IsBusyState == BusyState.Busy)
			{
				return false;
			}

			m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
			m_SettledEvent.Reset();
			m_SettledPosition = int.MinValue;

			// A timeout of zero or less falls back to m_SyncTimeout. The PID lives 100 ms longer
			// than that, so a synchronous wait times out before the PID does.
			int localTimeout = timeout > 0 ? timeout : m_SyncTimeout;
			short PID = ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestID(localTimeout + 100, new ProcessIDTimeoutFunc(OnExecuteVirtualKeyCompleted), m_ID, keyIndex);

			// Key 0 is sent as 0x10 and key 1 as 0x20. The second byte is always zero.
			byte[] message = { (byte)((keyIndex + 1) * 0x10), 0 };

			if (!SendMessage((short)25,
						(short)160,
						(short)0x54,
						PID, message))
			{
				((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID(PID);
				m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
				return false;
			}

			// On a failed synchronous wait the busy state is left to the PID timeout callback.
			if (!DoSynchronous(mode, timeout))
			{
				return false;
			}
			return true;
		}

		protected override void SetParfocalCorrectionOnOffCmd(MTBOnOff onOff)
		{
			((MTBCtrlCan29Device)m_Device).BeginWriteSession("MTBServer");
			((MTBCtrlCan29Device)m_Device).WriteDescriptor("MTBServer", true, 0x1000, (ushort)0x40, (byte)(onOff == MTBOnOff.On ? 1 : 0));
			((MTBCtrlCan29Device)m_Device).EndWriteSession("MTBServer");
		}

		protected override MTBOnOff ReadParfocalCorrectionOnOff()
		{
			return ((byte)((MTBCtrlCan29Device)m_Device).ReadDescriptor(true, (short)(0x1000), (byte)((ushort)0x40), typeof(byte)) == (byte)(1) ? MTBOnOff.On : MTBOnOff.Off);
		}

		protected override void SetParfocalCorrectionSilentModeOnOffCmd(MTBOnOff onOff)
		{
			// Writes are skipped silently on firmware older than 0.02, which lacks descriptor
			// 0x41.
			if (m_Device.ApplicationVersion < 0.02f)
			{
				return;
			}
			((MTBCtrlCan29Device)m_Device).BeginWriteSession("MTBServer");
			((MTBCtrlCan29Device)m_Device).WriteDescriptor("MTBServer", true, 0x1000, (ushort)0x41, (byte)(onOff == MTBOnOff.On ? 1 : 0));
			((MTBCtrlCan29Device)m_Device).EndWriteSession("MTBServer");
		}

		protected override MTBOnOff ReadParfocalCorrectionSilentModeOnOff()
		{
			// Older firmware reports Off instead of reading a descriptor it does not have.
			if (m_Device.ApplicationVersion < 0.02f)
			{
				return MTBOnOff.Off;
			}
			else
			{
				return ((byte)((MTBCtrlCan29Device)m_Device).ReadDescriptor(true, (short)(0x1000), (byte)((ushort)0x41), typeof(byte)) == (byte)(1) ? MTBOnOff.On : MTBOnOff.Off);
			}
		}

		protected override void SetParcentralCorrectionOnOffCmd(MTBOnOff onOff)
		{
			((MTBCtrlCan29Device)m_Device).BeginWriteSession("MTBServer");
			((MTBCtrlCan29Device)m_Device).WriteDescriptor("MTBServer", true, 0x1000, (ushort)0x43, (byte)(onOff == MTBOnOff.On ? 1 : 0));
			((MTBCtrlCan29Device)m_Device).EndWriteSession("MTBServer");
		}

		protected override MTBOnOff ReadParcentralCorrectionOnOff()
		{
			return ((byte)((MTBCtrlCan29Device)m_Device).ReadDescriptor(true, (short)(0x1000), (byte)((ushort)0x43), typeof(byte)) == (byte)(1) ? MTBOnOff.On : MTBOnOff.Off);
		}

		protected override void SetParcentralCorrectionSilentModeOnOffCmd(MTBOnOff onOff)
		{
			((MTBCtrlCan29Device)m_Device).BeginWriteSession("MTBServer");
			((MTBCtrlCan29Device)m_Device).WriteDescriptor("MTBServer", true, 0x1000, (ushort)0x44, (byte)(onOff == MTBOnOff.On ? 1 : 0));
			((MTBCtrlCan29Device)m_Device).EndWriteSession("MTBServer");
		}

		protected override MTBOnOff ReadParcentralCorrectionSilentModeOnOff()
		{
			return ((byte)((MTBCtrlCan29Device)m_Device).ReadDescriptor(true, (short)(0x1000), (byte)((ushort)0x44), typeof(byte)) == (byte)(1) ? MTBOnOff.On : MTBOnOff.Off);
		}

		/// <summary>
		/// Starts the monitoring of all component properties by using events.
		/// </summary>
		/// <param name="clientID">Unique identifier of a client.</param>
		/// <returns>True if operation was successful, false otherwise.</returns>
		public override bool StartMonitoring(string clientID)
		{
			if (!base.StartMonitoring(clientID))
			{
				return false;
			}

			// Byte 0 set to 1 subscribes this process ID to events; StopMonitoring sends 0 in the
			// same layout.
			byte[] message = { 1, 0, 0x10, (byte)((MTBCtrlCanPortDevice)m_Device).CanProcID };

			if (!SendMessage((short)25,
						(short)160,
						0x10, message))
			{
				return false;
			}

			MTBOnOff onOff = ReadParfocalCorrectionOnOff();
			OnMTBParfocalCorrectionChangedEvent(onOff);
			m_ParfocalCorrectionOnOff = onOff;

			onOff = ReadParfocalCorrectionSilentModeOnOff();
			OnMTBParfocalCorrectionSilentModeOnOffChangedEvent(onOff);
			m_ParfocalCorrectionSilentModeOnOff = onOff;

			onOff = ReadParcentralCorrectionOnOff();
			OnMTBParcentralCorrectionOnOffChangedEvent(onOff);
			m_ParcentralCorrectionOnOff = onOff;

			onOff = ReadParcentralCorrectionSilentModeOnOff();
			OnMTBParcentralCorrectionSilentModeOnOffChangedEvent(onOff);
			m_ParcentralCorrectionSilentModeOnOff = onOff;

			return true;
		}

		/// <summary>
		/// Stops the monitoring of all component properties by using events.
		/// </summary>
		/// <param name="clientID">Unique identifier of a client.</param>
		/// <returns>True if operation was successful, false otherwise.</returns>
		public override bool StopMonitoring(string clientID)
		{
			if (!base.StopMonitoring(clientID))
			{
				return false;
			}
			byte[] message = { 0, 0, 0x10, (byte)((MTBCtrlCanPortDevice)m_Device).CanProcID };

			if (!SendMessage((short)25,
						(short)160,
						0x10, message))
			{
				return false;
			}
			return true;
		}

		#endregion CTRLAPI METHODS (implementation)
	}
}
