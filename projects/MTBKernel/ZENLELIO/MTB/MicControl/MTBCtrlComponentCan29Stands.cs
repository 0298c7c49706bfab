/*
 * Helper that a Can29 stand component creates and keeps, given itself and its command number, to
 * do the CAN work that is shared between component types. Each message goes through the owning
 * component's Device.CanPort to its CanNodeAddress and carries the component's CanID. ReadStatus
 * fetches and caches the status word, and ProcessStatus spreads that word into the component's
 * settled, lamp, axis-limit, load/work, oil-stop, closed-loop and lock state. Lock and Unlock
 * change both the hardware lock and the local lock; a pseudo client "MainCtrl" only mirrors a lock
 * that the hardware reports. m_LockingChanging is the state shared between the lock methods and
 * ProcessStatus.
 */
#region Using directives
using System;
using System.Diagnostics;
using System.Threading;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;
#endregion


namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// This class handles MTB (MTB302 & Serie480/500 and compatible) functionality of a Can29 component.
	/// </summary>
	public class MTBCtrlComponentCan29Stands
	{
		#region Members
		/// <summary>
		/// Owning component whose CanID, Device, lock fields and events every method here reads or
		/// updates.
		/// </summary>
		private MTBCtrlComponent m_MTBCtrlComponent;
		/// <summary>
		/// Command number used for the monitoring, status and unit reads; the lock messages use
		/// API.CmdCan29Lock instead.
		/// </summary>
		private short m_CmdNr;

		/// <summary>
		/// Last status word stored by ReadStatus; it stays 0 until a read succeeds, and
		/// ReadMonitoringStatus never touches it.
		/// </summary>
		private int m_Status;
		/// <summary>
		/// True while Lock or Unlock is running, so that ProcessStatus does not mirror the hardware
		/// lock bit during a lock change.
		/// </summary>
		private bool m_LockingChanging;
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the MTBCtrlComponentCan29Stands class
		/// </summary>
		/// <param name="mtbComponent">Component this helper works for</param>
		/// <param name="cmdNr">Specifies the component's command number</param>
		public MTBCtrlComponentCan29Stands(MTBCtrlComponent mtbComponent, short cmdNr)
		{
			m_MTBCtrlComponent = mtbComponent;
			m_CmdNr = cmdNr;

			m_Status = 0;
			m_LockingChanging = false;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Status from last successfull ReadStatus
		/// </summary>
		public int Status
		{
			// Returns only the cached value; it changes only when ReadStatus is called, as the
			// changer's StartMonitoring does before its InitFromHardware reads this.
			get { return m_Status; }
		}
		#endregion

		#region Public functions
		#region Start/Stop/Monitoring
		/// <summary>
		/// Sends two CAN29 messages, one with subcommand API.StatusMonitoringCan and one with 65,
		/// each carrying the CanID followed by 1; the value returned is the result of the second
		/// send.
		/// </summary>
		public bool StartMonitoring(string clientID)
		{
			bool ret;
			byte[] passMask1 = {(byte)m_MTBCtrlComponent.CanID, (byte)0x01};
			ret = m_MTBCtrlComponent.Device.CanPort.SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_MTBCtrlComponent.Device.CanNodeAddress, API.DLLIdMC, (short)27, m_CmdNr, API.StatusMonitoringCan, m_MTBCtrlComponent.Device.CanProcID, passMask1);
			ret = m_MTBCtrlComponent.Device.CanPort.SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_MTBCtrlComponent.Device.CanNodeAddress, API.DLLIdMC, (short)27, m_CmdNr, (short)65, m_MTBCtrlComponent.Device.CanProcID, passMask1);

			return ret;
		}

		/// <summary>
		/// Same pair of messages as StartMonitoring, with 0 in the second byte in place of 1.
		/// </summary>
		public bool StopMonitoring(string clientID)
		{
			bool ret;
			byte[] passMask = { (byte)m_MTBCtrlComponent.CanID, (byte)0x00 };
			ret = m_MTBCtrlComponent.Device.CanPort.SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_MTBCtrlComponent.Device.CanNodeAddress, API.DLLIdMC, (short)27, m_CmdNr, API.StatusMonitoringCan, m_MTBCtrlComponent.Device.CanProcID, passMask);
			ret = m_MTBCtrlComponent.Device.CanPort.SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_MTBCtrlComponent.Device.CanNodeAddress, API.DLLIdMC, (short)27, m_CmdNr, (short)65, m_MTBCtrlComponent.Device.CanProcID, passMask);
			return ret;
		}
		#endregion

		#region Lock/Unlock
		/// <summary>
		/// If already locked, "MainCtrl" gets true, the client holding the lock gets false, and any
		/// other client gets an AlreadyLocked exception. Otherwise a real client must be registered
		/// in MTBClientMgr and causes a LockMTBCan message, while "MainCtrl" only records the lock
		/// locally.
		/// </summary>
		public bool Lock(string clientID)
		{
			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
			{
				Trace.WriteLine("Lock ID " + clientID, "MTBCtrlComponentCan29Stands");
			}

			bool boSendCommand = (clientID == "MainCtrl");
			if (m_MTBCtrlComponent.IsLocked)
			{
				if (boSendCommand)
					return true;
				else if (m_MTBCtrlComponent.LockerClientID == clientID)
					return false;
				else
					throw new MTBException(MTBResource.Instance.GetResString("errAlreadyLocked"), MTBExceptionCode.AlreadyLocked);
			}

			if (!boSendCommand && !m_MTBCtrlComponent.MTBClientMgr.Contains(clientID))
				throw new MTBException(MTBResource.Instance.GetResString("errClientNotAvailable"), MTBExceptionCode.ClientNotAvailable, clientID);

			// Set before the hardware message and cleared only after the local fields and the
			// event are updated.
			m_LockingChanging = true;

			if (!boSendCommand)
			{
				// The lock mask picks a bank of 64 IDs with shifter and sets bit CanID minus 64
				// times shifter. Example: CanID 70 gives shifter 1 and bit 6, so the mask is 0x40,
				// sent as shifter 1, high int 0, low int 64. CanID 5 gives shifter 0 and mask
				// 0x20.
				byte shifter = (m_MTBCtrlComponent.CanID > 63) ? (byte)1: (byte)0;
				ulong mask = (((ulong)1) << (int)(m_MTBCtrlComponent.CanID - (shifter << 6)));
				byte[] passMask = MTBTool.ConvertCan29Data(new object[] { shifter, (int)(mask >> 32), (int)mask });
				object dataRcv;
				// The reply and the send result are not checked; the local lock below is set in
				// either case.
				m_MTBCtrlComponent.Device.CanPort.SendReadCan29Msg((short)m_MTBCtrlComponent.Device.CanNodeAddress, API.DLLIdMC, (short)25, API.CmdCan29Lock, API.LockMTBCan, passMask, out dataRcv, m_MTBCtrlComponent.Device.CanProcID, 0);
			}

			// The owner's fields are set before OnMTBLockingChanged, so handlers of the event
			// already see the new locker and lock state.
			m_MTBCtrlComponent.LockerClientID = clientID;
			m_MTBCtrlComponent.IsLocked = true;
			m_MTBCtrlComponent.OnMTBLockingChanged(true);
			m_LockingChanging = false;
			return true;
		}

		/// <summary>
		/// A real client that does not hold the lock gets false and nothing is sent. "MainCtrl"
		/// always clears the local lock without a message, whoever holds it.
		/// </summary>
		public bool Unlock(string clientID)
		{
			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
			{
				Trace.WriteLine("Unlock ID " + clientID, "MTBCtrlComponentCan29Stands");
			}

			bool boSendCommand = (clientID == "MainCtrl");
			if (!boSendCommand && !m_MTBCtrlComponent.IsLockedForClient(clientID))
				return false;

			m_LockingChanging = true;

			if (!boSendCommand)
			{
				// Same bank and bit mask as in Lock.
				byte shifter = (m_MTBCtrlComponent.CanID > 63) ? (byte)1 : (byte)0;
				ulong mask = (((ulong)1) << (int)(m_MTBCtrlComponent.CanID - (shifter << 6)));
				byte[] passMask = MTBTool.ConvertCan29Data(new object[] { shifter, (int)(mask >> 32), (int)mask });
				object dataRcv;
				m_MTBCtrlComponent.Device.CanPort.SendReadCan29Msg((short)m_MTBCtrlComponent.Device.CanNodeAddress, API.DLLIdMC, (short)25, API.CmdCan29Lock, API.UnlockMTBCan, passMask, out dataRcv, m_MTBCtrlComponent.Device.CanProcID, 0);
			}

			// The locker ID becomes empty before the event is raised with false.
			m_MTBCtrlComponent.LockerClientID = String.Empty;
			m_MTBCtrlComponent.IsLocked = false;
			m_MTBCtrlComponent.OnMTBLockingChanged(false);
			m_LockingChanging = false;
			return true;
		}
		#endregion

		#region RenewLock
		/// <summary>
		/// The changer's AnalyseMessage calls this when a Lock message comes in. It answers with
		/// RenewLockMTBCan only when a real client holds the lock, not "MainCtrl", and the received
		/// shifter and mask name this component's CanID.
		/// </summary>
		public void RenewLock(byte shifter, int highMask, int loMask)
		{
			if (!m_MTBCtrlComponent.IsLocked)
				return;
			if (m_MTBCtrlComponent.IsLockedForClient("MainCtrl"))
				return;

			// loMask is cast through uint so that a negative low int does not sign-extend into the
			// high 32 bits. Example: loMask int.MinValue gives 0x80000000, not 0xFFFFFFFF80000000.
			ulong maskFull = ((ulong)highMask) << 32;
			maskFull |=     ((uint)loMask);
			byte shiftExpected = (m_MTBCtrlComponent.CanID > 63) ? (byte)1 : (byte)0;
			// Both the bank byte and the full 64-bit mask must match; any other ID, or a message
			// that sets several bits, is ignored.
			ulong maskExpected = (((ulong)1) << (int)(m_MTBCtrlComponent.CanID - (shifter << 6)));
			if (shifter != shiftExpected || maskFull != maskExpected)
				return;

			byte[] passMask = MTBTool.ConvertCan29Data(new object[] { shifter, (int)(maskExpected >> 32), (int)maskExpected });
			m_MTBCtrlComponent.Device.CanPort.SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29, (short)m_MTBCtrlComponent.Device.CanNodeAddress, API.DLLIdMC, (short)25, API.CmdCan29Lock, API.RenewLockMTBCan, m_MTBCtrlComponent.Device.CanProcID, passMask);
		}
		#endregion 

		#region Read Status
		/// <summary>
		/// Decodes a 32-bit value starting at reply byte 1 and caches it. On a failed read, status
		/// is 0 and m_Status keeps its old value.
		/// </summary>
		public bool ReadStatus(out int status)
		{
			status = 0;

			object statusRcv;
			byte[] statusCom = { (byte)m_MTBCtrlComponent.CanID };
			if (!m_MTBCtrlComponent.Device.CanPort.SendReadCan29Msg((short)m_MTBCtrlComponent.Device.CanNodeAddress, API.DLLIdMC, (short)24, m_CmdNr, API.StatusCan, statusCom, out statusRcv, m_MTBCtrlComponent.Device.CanProcID, 0))
				return false;

			status = MTBTool.ConvertCan29Long((byte[])statusRcv, 1);
			m_Status = status;
			return true;
		}

		/// <summary>
		/// Returns reply byte 1 without caching it; the changer's InitFromHardware compares it with
		/// API.MonitoringAllowed to decide whether to start monitoring.
		/// </summary>
		public bool ReadMonitoringStatus(out int status)
		{
			status = 0;

			object statusRcv;
			byte[] statusCom = { (byte)m_MTBCtrlComponent.CanID };
			if(!m_MTBCtrlComponent.Device.CanPort.SendReadCan29Msg((short)m_MTBCtrlComponent.Device.CanNodeAddress, API.DLLIdMC, (short)24, m_CmdNr, API.StatusMonitoringCan, statusCom, out statusRcv, m_MTBCtrlComponent.Device.CanProcID, 0))
				return false;

			status = ((byte[])statusRcv)[1];
			return true;
		}
		#endregion

		#region InitUnits
		/// <summary>
		/// Has effect only for MTBCtrlContinual components; any other component returns true at
		/// once. It reads the AD deviations, then the list of unit names, then for each unit its
		/// native/unit sample pairs, which it checks against an existing scale or turns into a new
		/// one.
		/// </summary>
		public bool InitUnits()
		{
			if (!(m_MTBCtrlComponent is MTBCtrlContinual))
				return true;

			object dataRcv;
			MTBCtrlContinual axisComponent = (MTBCtrlContinual)m_MTBCtrlComponent;

			// MTBCtrlAxis replies hold 32-bit native values and the others hold 16-bit ones. This
			// moves the second deviation from offset 3 to offset 5 and moves the float of each
			// sample the same way.
			bool bIs32 = ((object) axisComponent) is MTBCtrlAxis;

			byte[] passMask = { (byte)m_MTBCtrlComponent.CanID };
			// A failed read marks the configuration as changed and records a communication error.
			if (!m_MTBCtrlComponent.Device.CanPort.SendReadCan29Msg((short)m_MTBCtrlComponent.Device.CanNodeAddress, API.DLLIdMC, (short)24, m_CmdNr, API.AdDevMQCan, passMask, out dataRcv, m_MTBCtrlComponent.Device.CanProcID, 0))
			{
				((MTBCtrlIdent)m_MTBCtrlComponent).ConfigurationHasChanged = true;
				((MTBCtrlIdent)m_MTBCtrlComponent).TraceConfigChanged("Communication error", "", "");
				return false;
			}

			byte[] sendData = (byte[]) dataRcv;
			if (bIs32)
			{
				axisComponent.TypADDeviation = MTBTool.ConvertCan29Long(sendData, 1);
				axisComponent.MaxADDeviation = MTBTool.ConvertCan29Long(sendData, 5);
			}
			else
			{
				axisComponent.TypADDeviation = MTBTool.ConvertCan29Short(sendData, 1);
				axisComponent.MaxADDeviation = MTBTool.ConvertCan29Short(sendData, 3);
			}


			if (!((MTBCtrlCan29Device)m_MTBCtrlComponent.Device).SendReadMultipleCan29Msg((short)m_MTBCtrlComponent.Device.CanNodeAddress, API.DLLIdMC, (short)21, m_CmdNr, API.AdMQCan, passMask, out dataRcv, m_MTBCtrlComponent.Device.CanProcID, 0))
			{
				((MTBCtrlIdent)m_MTBCtrlComponent).ConfigurationHasChanged = true;
				((MTBCtrlIdent)m_MTBCtrlComponent).TraceConfigChanged("Communication error", "", "");
				return false;
			}

			object[] positionUnits = (object[]) dataRcv;
			// A unit list with one entry returns true and reads no samples.
			if (positionUnits.Length == 1)
				return true;

			for (int i = 0; i < positionUnits.Length; i++)
			{
				sendData = (byte[])positionUnits[i];
				string unitName = MTBTool.ConvertCan29String(sendData,1);
				// The "native" unit needs no scale and is skipped.
				if (unitName == "native")
					continue;

				passMask = MTBTool.ConvertCan29Data(new object[] { (byte)m_MTBCtrlComponent.CanID, unitName });
				if (!((MTBCtrlCan29Device)m_MTBCtrlComponent.Device).SendReadMultipleCan29Msg((short)m_MTBCtrlComponent.Device.CanNodeAddress, API.DLLIdMC, (short)21, m_CmdNr, API.AdMQUnitSamplesCan, passMask, out dataRcv, m_MTBCtrlComponent.Device.CanProcID, 0))
				{
					return false;
				}

				object[] valueUnits = (object[]) dataRcv;
				double[] valuesNative = new double[valueUnits.Length];
				double[] valuesUnit = new double[valueUnits.Length];
				for (int j = 0; j < valueUnits.Length; j++)
				{
					sendData = (byte[])valueUnits[j];
					if (bIs32)
					{
						valuesNative[j] = MTBTool.ConvertCan29Long(sendData, 1);
						// Unit values are rounded to six decimals before the exact comparison
						// below.
						valuesUnit[j] = Math.Round((double)MTBTool.ConvertCan29Float(sendData, 5),6);
					}
					else
					{
						valuesNative[j] = MTBTool.ConvertCan29Short(sendData, 1);
						valuesUnit[j] = Math.Round((double)MTBTool.ConvertCan29Float(sendData, 3), 6);
					}
				}

				// Sorts the native values ascending and moves each unit value with its native
				// value, so the pairs stay aligned. Example: natives [300, 100] with units [3.0,
				// 1.0] become [100, 300] and [1.0, 3.0].
				Array.Sort(valuesNative, valuesUnit);


				// Each sample must give exactly the same value as the configured scale. The first
				// mismatch marks the configuration as changed and returns false, and later units
				// are not checked.
				if (axisComponent.PositionScales.Contains(unitName))
				{
					for (int j = 0; j < valuesNative.Length; j++)
					{
						if (axisComponent.PositionScales[unitName].GetScaledValue((int) valuesNative[j]) != valuesUnit[j])
						{
							((MTBCtrlIdent)m_MTBCtrlComponent).ConfigurationHasChanged = true;
							((MTBCtrlIdent)m_MTBCtrlComponent).TraceConfigChanged("Samples for Unit " + unitName, valuesUnit[j].ToString(), axisComponent.PositionScales[unitName].GetScaledValue((int)valuesNative[j]).ToString());
							return false;
						}
					}
				}
				else
				{
					MTBScale newScale = new MTBScale(unitName);
					// Exactly two samples define a two-point scale; any other count builds a table
					// with native values in row 0 and unit values in row 1.
					if (valuesNative.Length == 2)
					{
						newScale.SetScale((int)valuesNative[0], (int)valuesNative[1], valuesUnit[0], valuesUnit[1]);
					}
					else
					{
						double[,] tableEntry = new double[2,valueUnits.Length];
						for (int j = 0; j < valuesNative.Length; j++)
						{
							tableEntry[0, j] = valuesNative[j];
							tableEntry[1, j] = valuesUnit[j];
						}
						newScale.SetScaleTable(tableEntry);
					}
					axisComponent.PositionScales.Add(unitName, newScale);
				}
			}
			return true;
		}
		#endregion

		#region ProcessStatus
		/// <summary>
		/// Evaluate status info and process settlement
		/// </summary>
		/// <param name="status">status of component's command channel</param>
		/// <param name="alsoSettled">true, if also the state "settled" should be considered</param>
		public void ProcessStatus(int status, bool alsoSettled)
		{
			#region MTBCtrlComponent
			#region MTBCtrlChanger
			// The type checks below are independent, so each block whose type matches the
			// component runs.
			if (m_MTBCtrlComponent is MTBCtrlChanger)
			{
				MTBCtrlChanger changerComponent = (MTBCtrlChanger)m_MTBCtrlComponent;
				// The settled bit is used only when alsoSettled is true. The changer's
				// StartMonitoring passes true, while AnalyseMessage and InitFromHardware pass
				// false.
				if (alsoSettled && ((status >> API.StatusSettledDeviceBit) & 1) == 1)
				{
					changerComponent.SettledEvent.Set();//Do/Check it already in ProcessStatus because with CAN we don't want to process the states seperately (and set busy states)
					changerComponent.UpdateSettled(changerComponent.Position);
				}
			}

			#endregion
			#region MTBCtrlContinual
			if (m_MTBCtrlComponent is MTBCtrlContinual)
			{
				MTBCtrlContinual axisComponent = (MTBCtrlContinual)m_MTBCtrlComponent;
				if (alsoSettled && ((status >> API.StatusSettledDeviceBit) & 1) == 1)
				{
					axisComponent.SettledEvent.Set();//Do/Check it already in ProcessStatus because with CAN we don't want to process the states seperately (and set busy states)
					axisComponent.UpdateSettled(axisComponent.Position);
				}
			}
			#endregion
			#region MTBCtrlLamp
			if (m_MTBCtrlComponent is MTBCtrlLamp)
			{
				MTBCtrlLamp lampComponent = (MTBCtrlLamp)m_MTBCtrlComponent;
				bool lampOn = ((status >> API.StatusOnOffDeviceBit) & 1) == 1;
				// Both the on/off bit and the 3200K bit are applied on every call, and each event
				// is raised before its property is stored.
				lampComponent.OnOnOffChanged(lampOn ? MTBOnOff.On : MTBOnOff.Off);
				lampComponent.OnOff = lampOn ? MTBOnOff.On : MTBOnOff.Off;
				lampOn = ((status >> API.StatusOn3200KDeviceBit) & 1) == 1;
				lampComponent.On3200KChanged(lampOn ? MTBOnOff.On : MTBOnOff.Off);
				lampComponent._3200K = lampOn ? MTBOnOff.On : MTBOnOff.Off;
			}
			#endregion
			#region MTBCtrlAxis
			if (m_MTBCtrlComponent is MTBCtrlAxis)
			{
				// This cast needs the axis to be an MTBCtrlAxisCan29Stands; any other MTBCtrlAxis
				// would throw InvalidCastException here.
				MTBCtrlAxisCan29Stands axisComponent = (MTBCtrlAxisCan29Stands)m_MTBCtrlComponent;
				// The minimum bit wins when both limit bits are set. Events are raised only when
				// the limit changes, and leaving a limit reports false with the limit that was
				// left.
				if (((status >> API.StatusOnSWLimitMinDeviceBit) & 1) == 1)
				{
					if (axisComponent.IsOnSWLimit != MTBLimits.Lower)
						axisComponent.OnSWLimitReached(true, MTBLimits.Lower);
					axisComponent.IsOnSWLimit = MTBLimits.Lower;
				}
				else if (((status >> API.StatusOnSWLimitMaxDeviceBit) & 1) == 1)
				{
					if (axisComponent.IsOnSWLimit != MTBLimits.Upper)
						axisComponent.OnSWLimitReached(true, MTBLimits.Upper);
					axisComponent.IsOnSWLimit = MTBLimits.Upper;
				}
				else
				{
					if (axisComponent.IsOnSWLimit != MTBLimits.None)
						axisComponent.OnSWLimitReached(false, axisComponent.IsOnSWLimit);
					axisComponent.IsOnSWLimit = MTBLimits.None;
				}

				// Unlike the limits, the load/work event is raised on every call, even when
				// nothing has changed.
				if (((status >> API.StatusOnLoadPositionDeviceBit) & 1) == 1)
				{
					axisComponent.OnLoadWorkChanged(MTBLoadWorkPosition.LOAD);
					axisComponent.LoadWorkType = MTBLoadWorkPosition.LOAD;
				}
				else if (((status >> API.StatusOnWorkPositionDeviceBit) & 1) == 1)
				{
					axisComponent.OnLoadWorkChanged(MTBLoadWorkPosition.WORK);
					axisComponent.LoadWorkType = MTBLoadWorkPosition.WORK;
				}
				else
				{
					axisComponent.OnLoadWorkChanged(MTBLoadWorkPosition.None);
					axisComponent.LoadWorkType = MTBLoadWorkPosition.None;
				}

				if (((status >> API.StatusOnHWLimitMinDeviceBit) & 1) == 1)
				{
					if (axisComponent.IsOnHWLimit != MTBLimits.Lower)
						axisComponent.OnHWLimitReached(true, MTBLimits.Lower);
					axisComponent.IsOnHWLimit = MTBLimits.Lower;
				}
				else if (((status >> API.StatusOnHWLimitMaxDeviceBit) & 1) == 1)
				{
					if (axisComponent.IsOnHWLimit != MTBLimits.Upper)
						axisComponent.OnHWLimitReached(true, MTBLimits.Upper);
					axisComponent.IsOnHWLimit = MTBLimits.Upper;
				}
				else
				{
					if (axisComponent.IsOnHWLimit != MTBLimits.None)
						axisComponent.OnHWLimitReached(false, axisComponent.IsOnHWLimit);
					axisComponent.IsOnHWLimit = MTBLimits.None;
				}

				bool oilStopActive = ((status >> API.StatusOilStopActiveDeviceBit) & 1) == 1;
				axisComponent.SetOilStopActive(oilStopActive);

				if (m_MTBCtrlComponent is MTBCtrlFocusCan29Stands)
				{
					// Closed loop is taken from the status only for focus components.
					axisComponent.ClosedLoop = (((status >> API.StatusClosedLoopAvailableDeviceBit) & 1) == 1) ? MTBOnOff.On : MTBOnOff.Off;
				}
			}
			#endregion
			#endregion
			// Mirrors the hardware lock bit through "MainCtrl". A set bit locks locally if not
			// already locked, and a clear bit unlocks even a lock held by a real client.
			if (!m_LockingChanging)
			{
				if (((status >> API.StatusLockedDeviceBit) & 1) == 1)
				{
					if (!m_MTBCtrlComponent.IsLocked)
						this.Lock("MainCtrl");
				}
				else if (m_MTBCtrlComponent.IsLocked)
					this.Unlock("MainCtrl");
			}
		}
		#endregion

		/// <summary>
		/// Maps a CAN29 error code to a resource message and an exception code and raises
		/// OnMTBError. For the two known codes, data, which is the process ID tag from the changer,
		/// is formatted into the message; any other code is shown as two hex digits, for example 31
		/// becomes "1F". Any exception thrown here is discarded.
		/// </summary>
		public void OnCan29Error(byte errorCode, object data)
		{
			try
			{
				string strResour, errMsg;
				MTBExceptionCode errCode;
				switch (errorCode)
				{
					case API.ErrorCodePositioningAbort:
						strResour = MTBResource.Instance.GetResString("errPositioningCommandAborted");
						errMsg = String.Format(strResour, data);                        
						errCode = MTBExceptionCode.PositioningCommandAborted;
						break;
					case API.ErrorCodeCommandNotLocked:
						strResour = MTBResource.Instance.GetResString("errCommandNotAllowed");
						errMsg = String.Format(strResour, data);                        
						errCode = MTBExceptionCode.RemoteCommandNoCommandsAllowed;
						break;
					default:
						strResour = MTBResource.Instance.GetResString("errCan29");
						errMsg = String.Format(strResour, errorCode.ToString("X2"));
						errCode = MTBExceptionCode.CommunicationError;
						break;
				}
				m_MTBCtrlComponent.OnMTBError(errCode, errMsg.ToString());
			}
			catch {}
		}
		#endregion
      } // class end
} // namespace end
