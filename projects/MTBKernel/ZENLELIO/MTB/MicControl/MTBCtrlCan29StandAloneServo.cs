using System;
using System.Xml;
using System.Reflection;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using BelbeNia;

using log4net;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	// Note: This driver uses the simulation component from the BaseCan29FilterPlate
	// driver. The drivers been merged and should inherit from MTBCtrlCan29Servo.
	// The merge is not done at the moment in order to minimize the number of
	// changes needed for particular merge point.

	/// <summary>
	/// MTB control driver for stand alone Can29 Servos.
	/// </summary>
	public class MTBCtrlCan29StandAloneServo : MTBCtrlCan29Servo
    {
		#region private constants
		// Logger
		private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		#endregion
		#region protected variables
        /// <summary>
        /// Servo component owning status decoding, the motor-moving event, monitoring and locking.
        /// </summary>
        protected MTBCtrlCan29StandAloneServoComponent m_BaseCan29StandAloneComponent;
		#endregion
		#region constructors
		public MTBCtrlCan29StandAloneServo(MTBCtrlDevice device)
			: base(device)
		{
			// Bound to StatusRqInfo, the command number used by the filter, the reads and all
			// moves.
			this.m_BaseCan29StandAloneComponent = new MTBCtrlCan29StandAloneServoComponent(this, (short)MTBCan29ServoCommands.StatusRqInfo);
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
			this.m_BaseCan29StandAloneComponent.ProcessStatus(status, alsoSettled);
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
                cmdNr != (short)MTBCan29ServoCommands.StatusRqInfo)
            {
                return;
            }
            // Class messages push a status word or a position, a ushort from byte 1. ClassRQ
            // answers a position or speed request, each in plain and locked form.
            switch (cmdClass)
            {
                case (short)MTBCan29ServoCommands.Class:
                    switch (cmdSubNr)
                    {
                        case (short)MTBCan29ServoCommands.SubSTATUS:
                            UInt16 status = data.ConvertCan29UShort(1);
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
                    switch (cmdSubNr)
                    {
                        case (short)MTBCan29ServoCommands.SubPOS:
                        case (short)MTBCan29ServoCommands.SubLRQ + (short)MTBCan29ServoCommands.SubPOS:
                            {
                                // Byte 4, when present, is an error code from the node, reported
                                // with the tag stored for the process ID.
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
                        // A speed reply with a non-zero upper nibble in byte 3 ends the move at
                        // once, idle and settled. Otherwise OnMoveSpeedSettled decides. A reply of
                        // 3 bytes or fewer takes the second path.
                        case (short)MTBCan29ServoCommands.SubSPEED:
                        case (short)MTBCan29ServoCommands.SubLRQ + (short)MTBCan29ServoCommands.SubSPEED:
                            if (data.Length > 3 && (data[3] & 0xf0) > 0)
                            {
                                m_SettledEvent.Set();
                                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                            }
                            else
                            {
                                OnMoveSpeedSettled();
                            }
                            break;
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
			// Must run first; the clamped values below come from the configuration the base reads.
			base.InitFromXML (node, toCompare);
			// Values are narrowed to short. Min and typical deviation are clamped to 0..32767, the
			// max values only from above. For example, a max of 40000 becomes 32767 and a min of
			// -5 becomes 0.
			try
			{
				// 23.09.13 MTBSIM
				// Because we initialize the component before this gets inited, the parameters
				// here have to be final.
				this.InitSimulationComponent(node, new Object[] {
					m_Device.SimulationDevice, 
					this.CanID.ToString(),
					((int)m_Motorization).ToString(),
					(short) ((m_MinPositionADValue < 0) ? 0 : (( m_MinPositionADValue > short.MaxValue ) ? short.MaxValue : m_MinPositionADValue)), // minpos
					(short) (( m_MaxPositionADValue > short.MaxValue ) ? short.MaxValue : m_MaxPositionADValue), // maxpos
					(short) (( m_TypADDeviation < 0 ) ? 0 : ((m_TypADDeviation > short.MaxValue) ? short.MaxValue : m_TypADDeviation)), // TypeAD
					(short) ((m_MaxADDeviation > short.MaxValue) ? short.MaxValue : m_MaxADDeviation), // MaxAD
				});
			}
			catch(Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, ex, "Can29StandAloneServo \"" + Name  + '\"');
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
				// the configured one and rescales all position scales.
				bool ok = ((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)(CZCan29Addr.CANADDR_MSC), 
						(short)CZCan29Addr.CANADDR_MC_PD, (short)MTBCan29ServoCommands.StatusRqInfo,
						(short)MTBCan29ServoCommands.SubMAX_POS, new byte[1] { (byte)m_CanID }, out responseObject, ((MTBCtrlCanPortDevice)m_Device).CanProcID);
				if (ok)
				{
                    int maxPos = ((byte[])responseObject).ConvertCan29UShort(1);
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
					// Virtual, so derived drivers can apply their own motorization rule. Init
					// passes alsoSettled false, so only status is updated, not settled.
					if (!CheckMotorization(status))  return false;
					ProcessStatus(status, false);
				}
				else
				{
					ConfigurationHasChanged = true;
					TraceConfigChanged("Communication error", "", "");
					return false;
				}
			}
			catch (Exception ex)
			{
				// Exceptions also flag a configuration change before being rethrown as a
				// control-ware mismatch.
				ConfigurationHasChanged = true;
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
					MTBExceptionCode.ControlWareMissMatch, ex);
			}
			return true;
		}
		#endregion

		#region IMTBMotor Members
		/// <summary>
		/// Checks the motorization level that is defined in the software and stored in 
		/// the hardware with the one that exists.
		/// If both are inequal a configuration update is needed and an event is send.
		/// </summary>
		/// <param name="stat">The status.</param>
		/// <returns>
		/// 	<c>true</c> if motorization is valid; otherwise, <c>false</c>.
		/// </returns>
		protected virtual bool CheckMotorization(UInt16 stat)
		{
			// Motorization is bits 1-2 of the status word: 0x0006 gives 3, 0x0002 gives 1. A lower
			// value than configured fails the check and flags a configuration change.
			int motzn = (stat >> 1) & 0x3;
			if (motzn < (int)m_Motorization)
			{
				this.ConfigurationHasChanged = true;
				TraceConfigChanged("Motorization", motzn.ToString(), m_Motorization.ToString());
				return false;
			}
			return true;
		}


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
			// The ID lives for the timeout, or m_SyncTimeout when timeout is 0 or less, plus 100
			// ms; for example, 2000 gives 2100 ms. OnCompleted is its timeout callback, so settled
			// is reported even without a reply.
			OnTargetPositionChanged(position);
			// Enable process Id release Timer
			short processId = ((MTBCtrlCanPortDevice)m_Device).CanProcIDs.RequestID(((timeout > 0) ? timeout : m_SyncTimeout) + 100,
				new ProcessIDTimeoutFunc(OnCompleted), m_ID, position);

			// Reset before sending, so only a status arriving after this move ends OnCompleted's
			// wait.
			m_BaseCan29StandAloneComponent.StatusMotorMovingClearedEvent.Reset();
			// Send SET_POSITION to servo with CID and position value
			bool ok = ((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29,
				(short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)CZCan29Addr.CANADDR_MSC, (short)MTBCan29ServoCommands.MoveRqCmd,
				(short)MTBCan29ServoCommands.StatusRqInfo, (short)(m_IsLocked ? (int)MTBCan29ServoCommands.SubLRQ + (int)MTBCan29ServoCommands.SubPOS : (int)MTBCan29ServoCommands.SubPOS),
				processId, MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID, (ushort)position }));

			// The locked sub-command is used while locked. The position is sent as ushort after
			// the limit check. On a failed send the process ID is released at once.
			if (!ok)
			{
				((MTBCtrlCanPortDevice)m_Device).CanProcIDs.ReleaseID(processId);
				return false;
			}
			
			if(!DoSynchronous(mode, timeout))
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Reads the position. Normally used if the component is not motorized, since in
		/// this case the position can not be asynchronously changed.
		/// </summary>
		/// <returns>position read, or position at which component is currently set to; -1, when error occurred</returns>
		public override int ReadPosition()
		{
			// Without a motor the cached position is returned without bus traffic.
			if (m_Motorization == MTBMotorization.None)
			{
				return m_Position;
			}
			
			Object response;
			if (((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress,
				(short)CZCan29Addr.CANADDR_MSC, (short)CZCan29Addr.CANADDR_MC_PD, (short)MTBCan29ServoCommands.StatusRqInfo,
				(short)MTBCan29ServoCommands.SubPOS, new byte[1] { (byte)m_CanID }, out response, ((MTBCtrlCanPortDevice)m_Device).CanProcID))
			{
				int position = ((byte[])response).ConvertCan29UShort(1);
				return position;
			}
			return -1;      // Don't overwrite position in MTBCtrlCan29SvoLamp in case of comm error
		}
		#endregion

		#region IMTBContinual Members

		#region MoveCmd
		/// <summary>
		/// Shared by MoveCmd and StopCmd. withCompletion picks MoveRqCmd, which the node answers
		/// with a ClassRQ speed reply, or MoveCmd.
		/// </summary>
		private bool MoveCmd(int speed, bool withCompletion)
		{
			if (!base.MoveCmd(speed))
			{
				return false;
			}

			// The target is the limit being moved towards: max for positive speed, min for
			// negative. A stop leaves int.MinValue, which is never a valid position.
			m_TargetPosition = (speed > 0) ? m_MaxPositionADValue : ((speed < 0) ? m_MinPositionADValue : int.MinValue);
            m_Speed = speed;
			// A stop does not set the busy flag. Moving is OR-ed in so other busy bits stay set.
			if (speed != 0)
			{
				// Set axis busy
				m_Device.UpdateComponentIsBusy(m_ID, m_IsBusy | BusyState.Busy);
			}
			
			// Speed goes out as a signed 16-bit value, so it has to lie within -32768..32767. This
			// send uses the device's shared process ID, not a requested one.
			return ((IPort)((MTBCtrlCanPortDevice)m_Device).CanPort).SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29,
				(short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, (short)CZCan29Addr.CANADDR_MSC,
				(short)(withCompletion ? MTBCan29ServoCommands.MoveRqCmd : MTBCan29ServoCommands.MoveCmd),
				(short)MTBCan29ServoCommands.StatusRqInfo,
				(short)(m_IsLocked ? (int)MTBCan29ServoCommands.SubLRQ + (int)MTBCan29ServoCommands.SubSPEED : (int)MTBCan29ServoCommands.SubSPEED),
				((MTBCtrlCanPortDevice)m_Device).CanProcID, MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID, (Int16)speed }));
		}

		/// <summary>
		/// Starts movement with specified speed. This method has to be overloaded if the speed has signed values
		/// and overloads affectations.
		/// </summary>
		/// <param name="speed">Speed to be set.</param>
		/// <returns>true, when scan has been started; false, otherwise</returns>
		public override bool MoveCmd(int speed)
		{
			return MoveCmd(speed, true);
		}

		/// <summary>
		/// Stops movement.
		/// </summary>
		public override bool StopCmd()
		{
			// A stop is sent as a speed of 0 without the request form.
			return MoveCmd(0, false);
		}
		#endregion
		
		/// <summary>
		/// Starts monitoring. Used to initialize status and position values and start events.
		/// </summary>
		/// <param name="clientID">Unique clientID.</param>
		/// <returns>true, if monitoring could be started; false, otherwise</returns>
		/// <remarks>clientID will not be stored!</remarks>
		public override bool StartMonitoring(String clientID)
		{
			// Note: Base method has to create the trigger sub-component
			if (!base.StartMonitoring(clientID))
			{
				return false;
			}

			// Position and status are read only once the component is monitoring, and the trigger
			// starts last, with settled updated too.
			if (!m_BaseCan29StandAloneComponent.StartMonitoring(clientID))
			{
				return false;
			}

			// Get status
			UpdatePosition(base.ReadPosition());
			UInt16 status;
			if (!m_BaseCan29StandAloneComponent.ReadStatus(out status))
			{
				return false;
			}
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
			// Only the component handles locking; the base Lock is not called.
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

		#region protected overrides
		/// <summary>
		/// Creates the trigger sub-component if the hardware supports it.
		/// </summary>
		/// <returns></returns>
		protected override bool CreateTrigger()
		{
			UInt16 status;
			bool ret = false;
			if (m_BaseCan29StandAloneComponent.ReadStatus(out status))
			{
				// A set bit 12 (0x1000) in the status word creates the trigger. An unreadable
				// status gives no trigger and false.
				ret = ((status & 0x1000) == 0x1000);
				if (ret)
				{
					m_Trigger = new MTBCan29ServoLampTrigger(this, (short)MTBCan29ServoCommands.StatusRqInfo);
				}
			}
			return ret;
		}
		#endregion
	}
}
