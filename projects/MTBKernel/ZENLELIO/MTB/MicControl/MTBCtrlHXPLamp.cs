namespace ZENLELIO.MTB.MicControl
{
    using System;
    using System.Xml;
    using System.Reflection;
    using System.Threading;
    using System.Collections;

    using BelbeNia;

    using log4net;

    using ZENLELIO.MTB.Api;

    // Note: This driver uses the simulation component from the BaseCan29Lamp
    // driver. The drivers been merged and should inherit from MTBCtrlCan29Lamp.
    // The merge is not done at the moment in order to minimize the number of
    // changes needed for particular merge point.
	
	/// <summary>
	/// MTB control driver for HXP light source.
	/// </summary>
	public class MTBCtrlHXPLamp : MTBCtrlCan29Lamp
    {
		#region private constants
		// Logger
		private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		// Command number of the HXP light source
		private const short CmdNrHXP = 80;
		#endregion
		#region protected variables
		/// <summary>
		/// Changer-type component, unlike the servo component used by the other stand-alone
		/// drivers.
		/// </summary>
		protected MTBCtrlCan29StandAloneChangerComponent m_BaseCan29StandAloneComponent;
		#endregion
		#region constructors
		public MTBCtrlHXPLamp(MTBCtrlDevice device)
			: base(device)
		{
			// All traffic of this lamp uses CmdNrHXP (80) as command number instead of
			// StatusRqInfo: the message filter, the reads and the sends.
			this.m_BaseCan29StandAloneComponent = new MTBCtrlCan29StandAloneChangerComponent(this, CmdNrHXP);
			// Set in the constructor, before InitFromHardware can start monitoring.
			this.m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version1;
			// Fixed properties of this light source: epi tube path, HXP type, no 3200K, no on/off
			// and no remote. It counts as active from construction.
			this.m_LightPathLocation = MTBLightPathLocations.Reflected;
			this.m_LampType = MTBLampType.TypeLampHXP;
			this.m_Has3200K = false;
			this.m_HasOnOff = false;
			this.m_HasRemote = false;
			this.m_IsActive = true;
		}
		#endregion
		#region private methods
		/// <summary>
		/// Wraps the OnCompleted method so it can be called via ThreadPool.
		/// </summary>
		/// <param name="dummy">Ignored dummy argument.</param>
		private void OnCompleted(object dummy)
		{
			OnCompleted();
		}

		/// Move completed.
		private void OnCompleted()
		{
			// Fast exit if we already have been forwarded again
			if (((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestedForClient(m_ID))
			{
				return; // Yes, and don't touch the busy flag,since this has been changed by the new client!!!
			}
			// Waits up to 500 ms for the status clearing the motor-moving flag. A timeout is only
			// logged, and settled is still reported.
			if (!m_BaseCan29StandAloneComponent.StatusMotorMovingClearedEvent.WaitOne(500))
			{
				log.WarnFormat("Timeout on waiting for cleared motor move status for {0}", this.ID);		
			}
			// Settled, idle and the settled event are set in this order, so a released waiter sees
			// the final state.
			UpdateSettled(this.Position);
			m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
			m_SettledEvent.Set();
		}

		/// <summary>
		/// Processes a status word.
		/// </summary>
		/// <param name="status">The status.</param>
		/// <param name="alsoSettled">if set to <c>true</c> settled is also updated.</param>
		/// <remarks>excludes additional method to be used by inherited class</remarks>
		protected virtual void ProcessStatus(ushort status, bool alsoSettled)
		{
			// Unlike the servo component, the changer component also needs the current position to
			// process a status.
			this.m_BaseCan29StandAloneComponent.ProcessStatus(status, alsoSettled, this.Position);
		}
        #endregion
        #region protected methods
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr,
            short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            byte[] data = null;
            if (message != System.DBNull.Value)
            {
                data = (byte[])message;
            }
            // A DBNull or empty payload has no CAN ID byte and is dropped before data[0] is read.
            if (data == null || data.Length == 0)
            {
                return;
            }

            // Check that we have received the expected message
            if (data[0] != m_CanID || msgType != CZCom_MessageType.CZCom_MessageType_CAN29 ||
                sourceAddr != (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress ||
                cmdNr != CmdNrHXP)
            {
                return;
            }
            // Class messages push a status word or a position, a ushort starting at byte 1.
            // ClassRQ answers a position request, plain or locked.
            switch (cmdClass)
            {
                case (short)MTBCan29ServoCommands.Class:
                    switch (cmdSubNr)
                    {
                        case (short)MTBCan29ServoCommands.SubSTATUS:
                            ushort status = data.ConvertCan29UShort(1);
                            ProcessStatus(status, true);
                            break;
                        case (short)MTBCan29ServoCommands.SubPOS:
                            UpdatePosition((int)data.ConvertCan29UShort(1));
                            break;
                    }
                    break;
                // The ID is released before OnCompleted is queued, so only a newer request from
                // this client makes it exit early. The thread pool keeps its 500 ms wait off the
                // message path.
                case (short)MTBCan29ServoCommands.ClassRQ:
                    if (cmdSubNr == (short)MTBCan29ServoCommands.SubPOS ||
                        cmdSubNr == (short)MTBCan29ServoCommands.SubLRQ + (short)MTBCan29ServoCommands.SubPOS)
                    {
                        // Byte 4, when present, is an error code from the node.
                        if (data.Length >= 5)
                        {
                            if (data[4] != 0)
                            {
                                m_BaseCan29StandAloneComponent.OnCan29Error(data[4], ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.GetTag(PID));
                            }
                        }
                        ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID(PID);
						// Notify status MotorMoving change to false! Just for settled!
						ThreadPool.QueueUserWorkItem(new WaitCallback(OnCompleted));
                    }
                    break;
            }
            // The trigger receives every message that passed the filter.
            if (m_Trigger != null)
            {
                ((MTBCan29ServoLampTrigger)m_Trigger).AnalyseMessage(msgType,
                    destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
            }
        }
		#endregion
        #region public methods
        #region public XmlConfigElementControl implementation

		/// <summary>
		/// We intercept this here because we have to initialize some simulation values from
		/// the controlware.
		/// </summary>
		/// <param name="node"></param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if(log.IsDebugEnabled)
			{
				log.Debug("InitFromXML");
			}
			// Must run first; the max position passed on comes from the configuration the base
			// reads.
			base.InitFromXML (node, toCompare);
			// Only the max position goes to this simulation component, clamped from above to
			// 32767; for example, 40000 becomes 32767.
			try
			{
				// 23.09.13 MTBSIM
				// Because we initialize the component before this gets inited, the parameters
				// here have to be final.
				this.InitSimulationComponent(node, new Object[] {
					m_Device.SimulationDevice, 
					this.CanID.ToString(),
					((int)m_Motorization).ToString(),
					(short) (( m_MaxPositionADValue > short.MaxValue ) ? short.MaxValue : m_MaxPositionADValue)
				});
			}
			catch(Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, "HXPLamp \"" + Name  + '\"');
			}
		}
		#endregion

		#region Init
		/// <summary>
		/// Performs initialization from the hardware.
		/// </summary>
		/// <returns>true, on successful; false, otherwise</returns>
		public override bool InitFromHardware()
		{
			if (!base.InitFromHardware())
			{
				return false;
			}
			UInt16 status = 0;
			int monitorStat = 0;
			try
			{
				Object responseObject;
				// The node's maximum position is read first; a differing hardware value replaces
				// the configured one.
				bool ok = ((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)(CZCan29Addr.CANADDR_MSC), (short)CZCan29Addr.CANADDR_MC_PD, CmdNrHXP,
						(short)MTBCan29ServoCommands.SubMAX_POS, new byte[1] { (byte)m_CanID }, out responseObject, ((MTBCtrlCanPortDevice)m_Device).CanProcID);
				if (ok)
				{
                    int maxPos = ((byte[])responseObject).ConvertCan29UShort(1);
                    // All position scales are rescaled to the new AD maximum.
                    if (maxPos != m_MaxPositionADValue)
                    {
                        TraceConfigChanged("MaxPosition", maxPos.ToString(), m_MaxPositionADValue.ToString());
                        m_MaxPositionADValue = maxPos;
                        foreach (DictionaryEntry entry in (SortedList)m_PositionScales)
                        {
                            ((MTBScale)entry.Value).ChangeMaxADValue(maxPos);
                        }
                    }
					ok = m_BaseCan29StandAloneComponent.ReadMonitoringStatus(out monitorStat);
				}
				if (ok)
				{
					// StartMonitoring reads the status itself, so the cached Status is reused
					// instead of reading again.
					if (monitorStat == 1)
					{
						this.StartMonitoring("MainCtrl");
						status = m_BaseCan29StandAloneComponent.Status;
					}
					else
					{
						ok = m_BaseCan29StandAloneComponent.ReadStatus(out status);
					}
				}
				if (ok)
				{
					// Motorization is bits 1-2 of the status word; for example, 0x0006 gives 3.
					// Less than configured fails init.
					int motorization = (status >> 1) & 0x3;
					if (motorization < (int)m_Motorization)
					{
						this.ConfigurationHasChanged = true;
						TraceConfigChanged("Motorization", motorization.ToString(), m_Motorization.ToString());
						return false;
					}
					// Init updates status only, not settled.
					ProcessStatus(status, false);
				}
				else
				{
					// Reached when any of the three reads fails.
					ConfigurationHasChanged = true;
					TraceConfigChanged("Communication error", "", "");
					return false;
				}
			}
			catch (Exception ex)
			{
				// Exceptions also flag a configuration change.
				ConfigurationHasChanged = true;
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
					MTBExceptionCode.ControlWareMissMatch, ex);
			}
			return true;
		}
		#endregion

		#region IMTBLamp Members

		#region IMTBMotor Members
		/// <summary>
		/// Positioning command. Is called from SetPosition or can be used to move to the
		/// final position on ongoing scan.
		/// </summary>
		/// <param name="position">Position to be set.</param>
		/// <param name="mode">Mode of set position.</param>
		/// <param name="timeout">Timeout</param>
		/// <returns>true, when move is completed or at least have been started; false, otherwise</returns>
		public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			if (!base.SetPositionCmd(position, mode, timeout))
			{
				return false;
			}

			// Check limits
			if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
			{
				return false;
			}

			// Remember target position
			m_TargetPosition = position;
			// The ID times out after timeout, or m_SyncTimeout, plus 100 ms, and then calls
			// OnCompleted.
			OnTargetPositionChanged(position);
			// Enable process Id release Timer
			short processId = ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestID(((timeout > 0) ? timeout : m_SyncTimeout) + 100,
				new ProcessIDTimeoutFunc(OnCompleted), m_ID, position);
			
			// Reset before sending, so only a status after this move ends OnCompleted's wait.
			m_BaseCan29StandAloneComponent.StatusMotorMovingClearedEvent.Reset();
			// Send SET_POSITION to servo with CID and position value
			bool ok = ((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29,
				(short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)CZCan29Addr.CANADDR_MSC, (short)MTBCan29ServoCommands.MoveRqCmd,
				CmdNrHXP, (short)(m_IsLocked ? (int)MTBCan29ServoCommands.SubLRQ + (int)MTBCan29ServoCommands.SubPOS : (int)MTBCan29ServoCommands.SubPOS),
				processId, MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID, (ushort)position }));

			// On a failed send the process ID is released at once.
			if (!ok)
			{
				((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID(processId);
				return false;
			}

			if (!DoSynchronous(mode, timeout))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reads the position. Normally used if the component is not motorized, since in
		/// this case the position can not be asynchronously changed.
		/// </summary>
		/// <returns>position read, or position at which component is currently set to; -1, when error occured</returns>
		public override int ReadPosition()
		{
			// Without a motor the cached position is returned without bus traffic.
			if (m_Motorization == MTBMotorization.None)
			{
				return m_Position;
			}
			
			Object response;
			if (((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress,
				(short)CZCan29Addr.CANADDR_MSC, (short)CZCan29Addr.CANADDR_MC_PD, CmdNrHXP,
				(short)MTBCan29ServoCommands.SubPOS, new byte[1] { (byte)m_CanID }, out response, ((MTBCtrlCanPortDevice)m_Device).CanProcID))
			{
				int position = ((byte[])response).ConvertCan29UShort(1);
				return position;
			}
			return -1;      // Don't overwrite position in MTBCtrlCan29SvoLamp in case of comm error
		}
		#endregion

        #region IMTBContinual Members

        /// <summary>
        /// Starts monitoring. Used to initialize status and position values and start events.
        /// </summary>
        /// <param name="clientID">Unique clientID.</param>
        /// <returns>true, if monitoring could be started; false, otherwise</returns>
        /// <remarks>clientID will not be stored!</remarks>
        public override bool StartMonitoring(String clientID)
        {
            if (!base.StartMonitoring(clientID))
            {
                return false;
            }

            // Position and status are read only once the component is monitoring, and the trigger
            // starts last.
            if (!m_BaseCan29StandAloneComponent.StartMonitoring(clientID))
            {
                return false;
            }

            // Get status
            int position = ReadPosition();
            if (position != -1)
            {
                UpdatePosition(position);
            }
            UInt16 status;
            if (!m_BaseCan29StandAloneComponent.ReadStatus(out status))
            {
                return false;
            }
            // Unlike at init, settled is updated too.
            ProcessStatus(status, true);

            if (m_Trigger != null)
            {
                ((MTBCan29ServoLampTrigger)m_Trigger).StartMonitoring();
            }

            return true;
        }

        /// <summary>
        /// Stops monitoring.
        /// </summary>
        /// <param name="clientID">The client ID.</param>
        /// <returns>
        /// 	<c>true</c> if [is stop monitoring] [the specified client ID]; otherwise, <c>false</c>.
        /// </returns>
        public override bool StopMonitoring(String clientID)
        {
            if (!base.StopMonitoring(clientID))
            {
                return false;
            }

            if (!m_BaseCan29StandAloneComponent.StopMonitoring(clientID))
            {
                return false;
            }

            return true;
        }
		#endregion

		#region Lock/Unlock
		/// <summary>
		/// Locks the specified client ID.
		/// </summary>
		/// <param name="clientID">The client ID.</param>
		public override Boolean Lock(String clientID)
		{
			// Only the component handles locking.
			return m_BaseCan29StandAloneComponent.Lock(clientID);
		}

		/// <summary>
		/// Unlock specified client ID.
		/// </summary>
		/// <param name="clientID">The client ID.</param>
		public override Boolean Unlock(String clientID)
		{
			return m_BaseCan29StandAloneComponent.Unlock(clientID);
		}
		#endregion
		#endregion
		#endregion
	}
}
