using System;
using System.Threading;
using BelbeNia;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Changer Controller for CAN29 devices which are stand alone.
	/// If a CAN node has multiple instances of the same component you
	/// have to use <code>MTBCtrl29ChangerModule</code>.
	/// </summary>
	public class MTBCtrlCan29StandAloneChanger : MTBCtrlCan29Changer
	{
		#region Members

		protected MTBCtrlCan29StandAloneChangerComponent m_BaseCan29StandAloneComponent;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="device"></param>
		public MTBCtrlCan29StandAloneChanger(MTBCtrlDevice device)
			: base(device)
		{
			// The component is given the same command number that AnalyseMessage accepts, so its
			// status, lock and monitoring traffic uses the channel this controller listens on.
			m_BaseCan29StandAloneComponent = new MTBCtrlCan29StandAloneChangerComponent(this, (short)CmdG29ChangerStandAlone.Settings);
		}

		#endregion


		#region Trace, MicController und Event

		/// <summary>
		/// Positionierung mit Timeout aufgetreten
		/// </summary>
		private void OnSetPositionCompletedWithTimeout()
		{
			log.WarnFormat("Timeout on setting position for {0}", ID);
			OnSetPositionCompleted(false);
		}

		/// <summary>
		/// Positionierung beendet.
		/// </summary>
		/// <param name="successObj"></param>
		private void OnSetPositionCompleted(object successObj)
		{
			// The value arrives boxed from the thread pool. Null counts as failure.
			bool success = (successObj != null) ? (bool)successObj : false;
			OnSetPositionCompleted(success);
		}

		/// <summary>
		/// Positionierung beendet.
		/// </summary>
		/// <param name="success"></param>
		protected virtual void OnSetPositionCompleted(bool success)
		{
			// Returns without settling while CanProcIDs still reports a request for this
			// component, for example a newer move sent before this reply arrived. Otherwise that
			// move would be reported settled too early.
			if (m_Device.CanProcIDs.RequestedForClient(m_ID))
				return;

			// The position reply can arrive before the status that shows the motor stopped.
			// ProcessStatus sets this event on that change. A timeout is only logged, and settling
			// goes ahead.
			if (!m_BaseCan29StandAloneComponent.StatusMotorMovingClearedEvent.WaitOne(500, false))
			{
				log.WarnFormat("Timeout on waiting for cleared motor move status for {0}", ID);
			}

			UpdateSettled(Position);

			m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);

			m_SettledEvent.Set();
		}

		#endregion

		#region Basisklassenfunktionen

		/// <summary>
		/// ProcessStatus
		/// </summary>
		/// <param name="status"></param>
		/// <param name="alsoSettled"></param>
		protected virtual void ProcessStatus(UInt16 status, bool alsoSettled)
		{
			m_BaseCan29StandAloneComponent.ProcessStatus(status, alsoSettled, Position);
		}


        /// <summary>
        /// Positionswert konvertieren.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="toMTB"></param>
        /// <returns></returns>
        protected virtual int ConvertPosition(int position, bool toMTB)
        {
            return position;
        }

		#endregion

		#region CAN29 communication

		/// <summary>
		/// Auswertung der Nachrichten
		/// </summary>
		/// <param name="msgType"></param>
		/// <param name="destAddr"></param>
		/// <param name="sourceAddr"></param>
		/// <param name="cmdClass"></param>
		/// <param name="cmdNr"></param>
		/// <param name="cmdSubNr"></param>
		/// <param name="PID"></param>
		/// <param name="message"></param>
		protected override void AnalyseMessage(
			CZCom_MessageType msgType,
			short destAddr,
			short sourceAddr,
			short cmdClass,
			short cmdNr,
			short cmdSubNr,
			short PID,
			object message)
		{
			// check on msg origin / destination:
			byte[] msgData = null;
			// A message without payload arrives as DBNull.
			if (message != (object)DBNull.Value)
			{
				msgData = (byte[])message;
			}

			if (msgData == null || msgData.Length == 0)
				return;

			// Byte 0 carries the CanID of the addressed component. Messages for other components
			// on the same node are ignored.
			if (msgData[0] != m_CanID)
				return;

			if ((msgType != CZCom_MessageType.CZCom_MessageType_CAN29) ||
				(sourceAddr != (short)m_Device.CanNodeAddress) ||
				(cmdNr != (short)CmdG29ChangerStandAlone.Settings))
				return;

			// G29ChangerStandAlone:
			switch (cmdClass)
			{
				case (short)CmdClass.MiscC:                       // 7
					{
						switch (cmdSubNr)
						{
						// Stati
						case (short)CmdSubG29MiscC.Status:
							{
								UInt16 status = MTBTool.ConvertCan29UShort(msgData, 1);
								ProcessStatus(status, true);
								break;
							}
						// Position
						case (short)CmdSubG29MiscC.Position:
							{
								int position = MTBTool.ConvertCan29Short(msgData, 1);
                                position = ConvertPosition(position, true);
								UpdatePosition(position);
								break;
							}
							default:
								break;
						}
						break;
					}
				case (short)CmdClass.DriveC:                      // 9
					{
						if ((cmdSubNr == (short)CmdSubG29DriveC.MotPositionE) ||
							(cmdSubNr == (short)CmdSubG29DriveC.XyPositioning))
						{
							bool success = true;
							// The error byte is at index 4. Replies shorter than 5 bytes count as
							// success.
							if (msgData.Length >= 5 && msgData[4] != 0)
							{
								m_BaseCan29StandAloneComponent.OnCan29Error(msgData[4], m_Device.CanProcIDs.GetTag(PID));
								success = false;
							}

                            int position = MTBTool.ConvertCan29Short(msgData, 1);
							if (success)
							{
                                // A reported position of 0 is not applied. Valid positions run
                                // from 1 to MaxPosition.
                                if (position != 0)
                                {
                                    position = ConvertPosition(position, true);
                                    UpdatePosition(position);
                                }
							}

							// The ID must be released before completion is queued. Otherwise the
							// RequestedForClient check in OnSetPositionCompleted would still see
							// this request and skip settling.
							m_Device.CanProcIDs.ReleaseID(PID);

							// Completion runs on the thread pool, so the 500 ms wait for the
							// status change does not hold up this message handler.
							ThreadPool.QueueUserWorkItem(OnSetPositionCompleted, success);
						}

						break;
					}
			}

			// The trigger sees every message that passed the filters above, including ones not
			// handled here. Messages dropped by the early returns never reach it.
			if (m_Trigger != null)
			{
				((MTBCan29ChangerTrigger)m_Trigger).AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
			}
		}

		#endregion

		#region MTBCtrlChangerStandAlone overwrites

		/// <summary>
		/// Initialisiert den Controller vom HW.
		/// Prueft u.a. Aenderungen, welche am HW vorgenommen wurden. 
		/// </summary>
		/// <returns>True wenn alles in Ordnung</returns>
		public override bool InitFromHardware()
		{
			if (!base.InitFromHardware())
				return false;

			try
			{
				object data;
				UInt16 status = 0;
				int monitoringStatus = 0;

				// test if max position has changed
				byte[] cmd = new byte[] { (byte)CanID };
				bool result = m_Device.CanPort.SendReadCan29Msg(
					(short)m_Device.CanNodeAddress,
					(short)CmdBasic.GENERIC_AID,
					(short)ECanCmdClasses.CMDC_MISCC,
					(short)CmdG29ChangerStandAlone.Settings,
					(short)CmdSubG29ParSet.MotMaxPosition,
					cmd,
					out data,
					m_Device.CanProcID);

				// test if max position has changed
				if (result)
				{
					short maxPos = MTBTool.ConvertCan29Short((byte[])data, 1);
					// A different maximum on the hardware aborts the start-up and marks the
					// configuration as changed.
					if (maxPos != m_MaxPosition)
					{
						ConfigurationHasChanged = true;
						TraceConfigChanged("MaxPosition", maxPos.ToString(), m_MaxPosition.ToString());
						return false;
					}

					result = m_BaseCan29StandAloneComponent.ReadMonitoringStatus(out monitoringStatus);
				}

				if (result)
				{
					// Hardware monitoring is already on, so local monitoring is started as
					// "MainCtrl", which sends no bus command.
					if (monitoringStatus == 1)
					{
						// if monitoring is on we have to start our monitoring
						StartMonitoring("MainCtrl");

						// monitoring controller does not send the status, so
						// take the actual status
						status = m_BaseCan29StandAloneComponent.Status;
					}
					else
					{
						// read the actual status
						result = m_BaseCan29StandAloneComponent.ReadStatus(out status);
					}
				}

				// test if motorization has changed
				if (result)
				{
					int motorization;
					// Motorization is bits 1 and 2 of the status. For example, status 0x0006 gives
					// (6>>1)&3 = 3. Fewer than configured aborts; more is accepted.
					if ((motorization = ((status >> 1) & 0x03)) < (int)m_Motorization)
					{
						ConfigurationHasChanged = true;
						TraceConfigChanged("Motorization", motorization.ToString(), m_Motorization.ToString());
						return false;
					}

					// now we are save to process the status
					m_BaseCan29StandAloneComponent.ProcessStatus(status, false, m_Position);
				}

				// stop reading values on error
				if (!result)
				{
					ConfigurationHasChanged = true;
					TraceConfigChanged("Communication error", "", "");
					return false;
				}
			}
			catch (Exception ex)
			{
				// Any exception marks the configuration as changed before it is wrapped.
				ConfigurationHasChanged = true;
				throw new MTBException(
					MTBResource.Instance.GetResString("errInitFromHW"),
					MTBError_Base.FACILITY_MC_CTRL | MTBError_Base.E_FAIL,
					ex);
			}

			return true;
		}

		/// <summary>
		/// Sets the position of a changer / module.
		/// </summary>
		/// <param name="position"> Defines the position. </param>
		/// <param name="mode"> Needed setting modes. </param>
		/// <param name="timeout"> Defines a timeout, which could be needed when a positioner moves till to its mechanical end stop. </param>
		/// <returns> </returns>
		/// <exception cref="ZENLELIO.MTB.Api.MTBException">When the method has been called on an invalid device or the device is not ready.</exception>
		protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			if (!base.SetPositionCmd(position, mode, timeout))
				return false;

			int currentPosition;
			if (IsMonitoring)
			{
				currentPosition = m_Position;
			}
			else
			{
				currentPosition = ReadPosition();
			}

			int pos = position;
			if ((mode & MTBCmdSetModes.Relative) != 0)
			{
				// While a target is pending, relative steps add to that target rather than to the
				// possibly still moving current position, so chained relative commands accumulate.
				if (m_TargetPosition != int.MinValue)
					pos = m_TargetPosition + position;
				else if (currentPosition < 0)
					return false;
				else
					pos = currentPosition + position;

				// C# keeps the sign of the left operand in %, so one addition brings the result
				// into 1..MaxPosition. With max 6: 5+3 gives 8%6=2; 1-1 gives 0, which becomes 6;
				// 2-5 gives -3, which becomes 3.
				pos = pos % m_MaxPosition;
				if (pos <= 0)
				{
					pos += m_MaxPosition;
				}
			}

			if (pos <= 0 || pos > MaxPosition)
				return false;

			// Skipped only when no move is pending. With a pending target, commanding the current
			// position is still sent so it replaces that target.
			if (m_TargetPosition == int.MinValue && pos == currentPosition)
			{
				// no movement needed
				return false;
			}

			int previousTarget = m_TargetPosition;
			m_TargetPosition = pos;
			OnTargetPositionChanged((Int16)pos);

			// Timeout plus a 100 ms margin. If no reply releases the ID in time,
			// OnSetPositionCompletedWithTimeout runs.
			short procID = m_Device.CanProcIDs.RequestID(
				(timeout > 0 ? timeout : m_SyncTimeout) + 100,
				OnSetPositionCompletedWithTimeout,
				m_ID,
				pos);

			// Reset before sending, so a set left over from an earlier stop cannot satisfy the
			// wait in OnSetPositionCompleted.
			m_BaseCan29StandAloneComponent.StatusMotorMovingClearedEvent.Reset();

            // Conversion comes after the range check and the target update, so m_TargetPosition
            // stays in MTB units.
            pos = ConvertPosition(pos, false);

			byte[] msgData = MTBTool.ConvertCan29Data((byte)m_CanID, (Int16)pos);
			// While locked, the XyPositioning subcommand is used. AnalyseMessage handles replies
			// to both subcommands.
			if (!m_Device.CanPort.SendMessage(
				CZCom_MessageType.CZCom_MessageType_CAN29,
				(short)m_Device.CanNodeAddress,
				(short)CmdBasic.GENERIC_AID,
				(short)ECanCmdClasses.CMDC_DRIVEC,
				(short)CmdG29ChangerStandAlone.Settings,
				(short)(m_IsLocked ? CmdSubG29DriveC.XyPositioning : CmdSubG29DriveC.MotPositionE),
				procID,
				msgData))
			{
				// Releases the ID so no timeout callback fires for a command that was never sent.
				m_Device.CanProcIDs.ReleaseID(procID);
				m_TargetPosition = previousTarget;
				return false;
			}

			if (!DoSynchronous(mode, timeout))
				return false;

			return true;
		}

		/// <summary>
		/// Laesst die aktuelle Position vom angehaengten HW-Geraet ermitteln.
		/// </summary>
		/// <returns> Die aktuelle Position wird zurueckgeliefert. -1 wenn es Probleme beim Lesen gab. </returns>
		public override int ReadPosition()
		{
			// Returns -1 when the read fails. Without motorization, the cached position is
			// returned and nothing is sent on the bus.
			int pos = -1;

			// not motorized - no position available
			if (m_Motorization == MTBMotorization.None)
				return m_Position;

			object data;
			byte[] msgData = new byte[] { (byte)m_CanID };
			if (!m_Device.CanPort.SendReadCan29Msg(
				(short)m_Device.CanNodeAddress,
				(short)CmdBasic.GENERIC_AID,
				(short)ECanCmdClasses.CMDC_MISCC,
				(short)CmdG29ChangerStandAlone.Settings,
				(short)CmdSubG29MiscC.Position,
				msgData,
				out data,
				m_Device.CanProcID))
			{
				return -1;
			}

			pos = MTBTool.ConvertCan29Short((byte[])data, 1);
            pos = ConvertPosition(pos, true);
			return pos;
		}

		/// <summary>
		/// Schaltet das anzeigen der aktuellen Position ein. 
		/// Die aktuelle Position kann dann mit dem Event OnPositionChanged erfasst werden.
		/// </summary>
		/// <param name="clientID"> Client ID des anfordernden Clients. </param>
		/// <returns> True wenn das anfordern der Positionsmeldungen geklappt hat. </returns>
		public override bool StartMonitoring(string clientID)
		{
			if (!base.StartMonitoring(clientID))
				return false;

			if (!m_BaseCan29StandAloneComponent.StartMonitoring(clientID))
				return false;

			// update our position
			int position = ReadPosition();
			if (position != -1)
				UpdatePosition(position);

			// update status
			UInt16 status;
			if (!m_BaseCan29StandAloneComponent.ReadStatus(out status))
				return false;

			m_BaseCan29StandAloneComponent.ProcessStatus(status, true, m_Position);

			if (m_Trigger != null)
				m_Trigger.StartMonitoring();

			return true;
		}

		/// <summary>
		/// Schaltet die Positionsanzeige aus.
		/// </summary>
		/// <param name="clientID"> Client ID des anfordernden Clients. </param>
		/// <returns> True bei Erfolg. </returns>
		public override bool StopMonitoring(string clientID)
		{
			if (!base.StopMonitoring(clientID))
				return false;

			if (!m_BaseCan29StandAloneComponent.StopMonitoring(clientID))
				return false;

			return true;
		}

		/// <summary>
		/// Locks the Hardware. Set only parameters are allowed to be performed.
		/// </summary>
		/// <param name="clientID"> The client ID. </param>
		/// <returns> True when successful. </returns>
		public override bool Lock(string clientID)
		{
            return m_BaseCan29StandAloneComponent.Lock(clientID);
		}

		/// <summary>
		/// Unlocks the Hardware. Set only parameters are allowed to be performed.
		/// </summary>
		/// <param name="clientID"> The client ID. </param>
		/// <returns> True when sucessful, false if the client ID is not set as locker ! </returns>
		public override bool Unlock(string clientID)
		{
            return m_BaseCan29StandAloneComponent.Unlock(clientID);
		}

		/// <summary>
		/// Erstellt den MTB Trigger falls das Zusatzmodul vorhanden ist.
		/// </summary>
		protected override bool CreateTrigger()
		{
			UInt16 status;
			bool success = false;
			if (m_BaseCan29StandAloneComponent.ReadStatus(out status))
			{
				// Every bit of HasAddFuncModule must be set. A failed status read also means no
				// trigger.
				success = ((status & (UInt16)CmdParG29ChangerStandAlone.HasAddFuncModule) == (UInt16)CmdParG29ChangerStandAlone.HasAddFuncModule);
				if (success)
				{
					m_Trigger = new MTBCan29ChangerTrigger(this, (short)CmdG29ChangerStandAlone.Settings);
				}
			}

			return success;
		}

		/// <summary>
		/// Logger
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion
	}
}
