using System;
using System.Diagnostics;
using BelbeNia;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;
using System.Xml;

namespace ZENLELIO.MTB.MicControl {
    /// <summary>
    /// Class that represents a servo in a CAN29 stand.
    /// </summary>
    public class MTBCtrlServoCan29Stands : MTBCtrlCan29Servo {
        private MTBCtrlComponentCan29Stands m_BaseCan29StandsComponent;
        /// <summary>
        /// Constructor for an instance of <see cref="MTBCtrlServoCan29Stands"/>
        /// </summary>
        /// <param name="device">Parent device object</param>
        public MTBCtrlServoCan29Stands(MTBCtrlDevice device) : base(device) {
            // Status, lock and error handling is delegated to this helper, which is bound to
            // command number 0xa2, the same number this servo sends and accepts.
            m_BaseCan29StandsComponent = new MTBCtrlComponentCan29Stands(this, 0xa2);
        }

        /// <summary>
        /// Executed when a process ended.
        /// </summary>
        private void OnCompleted() {
            // While the process ID is still requested for a client, the servo stays busy and the
            // settled event is not raised.
            if (m_Device.CanProcIDs.RequestedForClient(m_ID))
                return;
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
            m_SettledEvent.Set();
        }

        /// <summary>
        /// Analyse a received CAN29 message
        /// </summary>
        /// <param name="msgType">Message type of CAN29 message</param>
        /// <param name="destAddr">Destination address of message</param>
        /// <param name="sourceAddr">Source address of message</param>
        /// <param name="cmdClass">Command class of message</param>
        /// <param name="cmdNr">Command number of message</param>
        /// <param name="cmdSubNr">Command sub number of message</param>
        /// <param name="PID">Process ID of message</param>
        /// <param name="message">Content of the message</param>
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message) {
            // DBNull means no payload; it and an empty array are dropped before byte 0 is read.
            byte[] receivedMsg = null;
            //Get received message
            if (message != DBNull.Value)
                receivedMsg = (byte[])message;
            //Check plausibility of received message
            if (receivedMsg == null || receivedMsg.Length == 0)
                return;
            //Only accept broadcast or it's own motorized servo messages
            if ((receivedMsg[0] != m_CanID && receivedMsg[0] != 0 && receivedMsg[0] != 1) || (msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || sourceAddr != (short)m_Device.CanNodeAddress || (cmdNr != 0xa2 && cmdNr != 0xa0)))
                return;
            //analyse received messages
            switch (cmdClass) {
                case 7:
                    switch (cmdSubNr) {
                        case 1:
                            switch (cmdNr) {
                                // Command 0xa1 is already rejected by the filter above, so this
                                // case is never reached.
                                case 0xa1: //MTB_CtrlMsg_StepSizeResponse
                                    break;
                                case 0xa2: //MTB_CtrlMsg_StepResponse
                                    // The step was accepted, so ProcessBusy is added to the
                                    // current busy flags rather than replacing them.
                                    m_Device.UpdateComponentIsBusy(m_ID, m_IsBusy | BusyState.Busy);
                                    break;
                                case 0xa0: //MTB_CtrlMsg_Lock_Response
                                    // Payload layout: byte 0 is the ID, then two 4-byte values
                                    // starting at offsets 1 and 5; a message needs 9 bytes.
                                    m_BaseCan29StandsComponent.RenewLock(receivedMsg[0], MTBTool.ConvertCan29Long(receivedMsg, 1), MTBTool.ConvertCan29Long(receivedMsg, 5));
                                    break;
                            } //switch cmdNr
                            break;
                        case 2:
                            //MTB_CtrlMsg_Message_PositionValue
                            UpdatePosition(MTBTool.ConvertCan29Short(receivedMsg, 1));
                            break;
                        case 3:
                            //MTB_CtrlMsg_Message_PositionSettle
                            short totalPos = MTBTool.ConvertCan29Short(receivedMsg, 1);
                            // A settle message only clears busy when no command is pending, so a
                            // running command keeps the component marked busy.
                            UpdateSettled(totalPos);
                            if (!m_IsBusy.HasFlag(BusyState.Busy))
                                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                            break;
                        case 4:
                            // The status word starts at byte 1; the helper interprets it, and
                            // false means it is not a monitoring start.
                            int status = MTBTool.ConvertCan29Long(receivedMsg, 1);
                            m_BaseCan29StandsComponent.ProcessStatus(status, false);
                            break;
                    } //switch cmdSubNr
                    break;
                case 9:
                    switch (cmdSubNr)	// Acknowledge messages only or Acknowledge data messages
                    {
                        case 1:
                        case 0x11: {
                                // 20090206: neuer Code fuer fehlerhafte Responses
                                if (receivedMsg.Length >= 5 && receivedMsg[4] != 0) {
                                    m_BaseCan29StandsComponent.OnCan29Error(receivedMsg[4], m_Device.CanProcIDs.GetTag(PID));
                                }
                                // The ID is released before OnCompleted so that RequestedForClient
                                // no longer holds completion back.
                                m_Device.CanProcIDs.ReleaseID(PID);
                                OnCompleted();
                                break;
                            }
                        case 3:
                        case 19:
                            // Accepted messages only or Accepted data messages
                            if (receivedMsg.Length > 3 && (receivedMsg[3] & 0xF0) > 0) {
                                //A Move command was busy but refused
                                m_SettledEvent.Set();
                                m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                            } else {
                                OnMoveSpeedSettled();
                            }
                            break;
                        case 2:
                        case 0x12:
                            //Rejected or Rejected Data messages are not handled (no timout here)
                            break;
                    } //switch cmdSubNr
                    break;
                case 8: //SIM_MsgClass_MoveResponse
                    break;
            }
        }
        /// <summary>
        /// Initializes servo from configuration book
        /// </summary>
        /// <param name="node">Client configuration node</param>
        /// <param name="toCompare">Origin configuration</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare) {
            if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose) {
                Trace.WriteLine("InitFromXML", "MTBCtrlServoCan29Stands");
                Trace.Indent();
            }
            base.InitFromXML(node, toCompare);
            try {
                // Numeric settings are cast to short for the simulation, so values outside the
                // short range are truncated.
                InitSimulationComponent(node, m_Device.SimulationDevice, CanID.ToString(), ((int)m_Motorization).ToString(),
                (short)m_MinPositionADValue, (short)m_MaxPositionADValue, (short)m_TypADDeviation, (short)m_MaxADDeviation);

            } catch (Exception Exc) {
                // Any failure while setting up simulation is rethrown as a configuration file
                // error naming this servo.
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile,
                Exc, "ServoCan29Stands \"" + Name + "\"");
            }
            if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose) {
                Trace.Unindent();
            }
        }

        /// <summary>
        /// Initializes configuration data from connected hardware.
        /// </summary>
        /// <returns>Are all settings successfully read?</returns>
        public override bool InitFromHardware() {
            if (!base.InitFromHardware())
                return false;
            try {
                int intVal = 0;
				// Sub-message: only the servo CAN ID; sub number 5 below reads the maximum
				// position.
				byte[] subMsg = new byte[] { (byte)m_CanID };
                bool okay = ((IPort)m_Device.CanPort).SendReadCan29Msg((short)m_Device.CanNodeAddress,
                                16, 24, 0xa2, 5, subMsg, out object msg, m_Device.CanProcID,
                                0);

				if (okay) {
					intVal = MTBTool.ConvertCan29Short((byte[])msg, 1);
					if (intVal != m_MaxPositionADValue) {
						TraceConfigChanged("MaxPosition", intVal.ToString(), m_MaxPositionADValue.ToString());
						m_MaxPositionADValue = intVal;
						// When the hardware maximum differs from the configuration, every position
						// scale is rescaled so that conversions match the new range.
						foreach (System.Collections.DictionaryEntry de in (System.Collections.SortedList)m_PositionScales) {
							((MTBScale)de.Value).ChangeMaxADValue(intVal);
						}
					}
					okay = m_BaseCan29StandsComponent.ReadMonitoringStatus(out intVal);
				}
				if (okay) {
					// A monitoring value of 1 means monitoring is already active, so monitoring is
					// started locally and the status comes from the helper's cached Status instead
					// of a second read.
					if (intVal == 1) {
						StartMonitoring("MainCtrl");
						intVal = m_BaseCan29StandsComponent.Status;
					} else {
						okay = m_BaseCan29StandsComponent.ReadStatus(out intVal);
					}
				}
				if (okay) {
					// Bits 2 and 3 of the status hold the motorization. For example, status 0x0C
					// gives 3. A mismatch marks the configuration as changed and aborts.
					int nMotorization = (intVal >> 2) & 3;
					if (nMotorization != (int)m_Motorization) {
						// A false result with this flag set tells the caller that the stored
						// configuration no longer matches the hardware.
						ConfigurationHasChanged = true;
						TraceConfigChanged("Motorization", nMotorization.ToString(), m_Motorization.ToString());
						return false;
					}
					m_BaseCan29StandsComponent.ProcessStatus(intVal, false);
					okay = m_BaseCan29StandsComponent.InitUnits();
				}
				if (!okay) {
					ConfigurationHasChanged = true;
					TraceConfigChanged("Communication error", "", "");
					return false;
				}
            } catch (Exception Exc) {
                ConfigurationHasChanged = true;
                MTBException mtbExc = new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
                    MTBExceptionCode.ControlWareMissMatch, Exc);
                throw mtbExc;
            }
            return true;
        }

        /// <summary>
        /// Checks Initialization of servo and moves it for given steps without waiting properly for move completion.
        /// </summary>
        /// <param name="position">New position in steps</param>
        /// <param name="mode">Sync mode (wait for end of operation or not)</param>
        /// <param name="timeout">Timeout in wait for command completion</param>
        /// <returns>wait operation completed in time?</returns>
        public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout) {
            if (!base.SetPositionCmd(position, mode, timeout))
                return false;

            //Limit position to possible AD-Values
            if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
                return false;

            m_TargetPosition = position;
            OnTargetPositionChanged(position);
            short nPID;
            // The process ID ties the acknowledge to this move; on timeout OnCompleted is called
            // as if the move had finished.
            nPID = m_Device.CanProcIDs.RequestID(m_SyncTimeout, new ProcessIDTimeoutFunc(OnCompleted), m_ID, position);

            byte[] btData = MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID, (short)position });
            bool okay = ((IPort)m_Device.CanPort).SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29,
                (short)m_Device.CanNodeAddress, 16, 0x19, 0xa2,
                (short)(m_IsLocked ? 17 : 1), nPID, btData);
            if (!okay) {
                // Frees the ID on a failed send so that it does not wait for a timeout that no
                // acknowledge will end.
                m_Device.CanProcIDs.ReleaseID(nPID);
                return false;
            }
            okay = DoSynchronous(mode, timeout);
            if (!okay)
                return false;

            return true;
        }

        /// <summary>
        /// Reads current position of instance from hardware via CAN
        /// </summary>
        /// <returns>Current position (-1 if response timeout)</returns>
        public override int ReadPosition() {
            short Pos = 0;
            // In simulation the cached position is returned and the bus is not queried.
            if (m_Motorization == MTBMotorization.Simulation) {
                return m_Position;
            }
            bool okay = ((IPort)m_Device.CanPort).SendReadCan29Msg((short)m_Device.CanNodeAddress,
                16, 24, 0xa2, 1, new byte[] { (byte)m_CanID },
                out object msg, m_Device.CanProcID, 0);
            if (!okay)
                return -1;
            // Position is a signed 16-bit value at offset 1 of the reply.
            Pos = MTBTool.ConvertCan29Short((byte[])msg, 1);
            return Pos;
        }

        /// <summary>
        /// Sets new current component speed via CAN.
        /// </summary>
        /// <param name="speed">New Speed in steps/second</param>
        /// <param name="withCompletion">Answer requested</param>
        /// <returns>Telegram sent?</returns>
        private bool MoveCmd(int speed, bool withCompletion) {
            if (!base.MoveCmd(speed))
                return false;

            // A continuous move aims at the end of the range in its direction, and zero speed
            // counts as positive. For example, speed -50 targets m_MinPositionADValue.
            m_TargetPosition = speed >= 0 ? m_MaxPositionADValue : m_MinPositionADValue;
            m_Speed = speed;
            // Speed zero is a stop, so it does not mark the servo as process busy.
            if (speed != 0)
                m_Device.UpdateComponentIsBusy(m_ID, m_IsBusy | BusyState.Busy);

            byte[] btData = MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID, (short)speed });
            bool okay = ((IPort)m_Device.CanPort).SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29,
                (short)m_Device.CanNodeAddress, 16, (short)(withCompletion ? 0x19 : 0x1b), 0xa2,
                (short)(m_IsLocked ? 19 : 3), m_Device.CanProcID, btData);
            return okay;
        }

        /// <summary>
        /// Checks Initialization of continual drive and sets its speed.
        /// <remarks>
        /// Completion response is requested.
        /// </remarks>
        /// </summary>
        /// <param name="speed">New Speed in steps / second</param>
        /// <returns>command sent?</returns>
        public override bool MoveCmd(int speed) {
            return MoveCmd(speed, true);
        }

        /// <summary>
        /// Stops current movement of continual drive without waiting for response
        /// </summary>
        /// <returns>command sent?</returns>
        public override bool StopCmd() {
            // Speed zero with no completion request, so a stop sends without waiting for an
            // answer.
            return MoveCmd(0, false);
        }

        /// <summary>
        /// Sends monitoring command and executes base.StartMonitoring status
        /// </summary>
        /// <param name="clientID">Socket server port number ID</param>
        /// <returns>Mode changeable?</returns>
        public override bool StartMonitoring(string clientID) {
            if (!base.StartMonitoring(clientID))
                return false;
            // The position is read synchronously before the status read. On timeout, -1 is passed
            // to UpdatePosition.
            UpdatePosition(ReadPosition());
            // Get Error messages from limits
            if (!(m_BaseCan29StandsComponent.ReadStatus(out int status))) {
                return false;
            }
            // True marks this status as the start of monitoring, so limit errors are reported.
            m_BaseCan29StandsComponent.ProcessStatus(status, true);
            return true;
        }

        /// <summary>
        /// Locks the servo to client with ID.
        /// </summary>
        /// <param name="clientID">Client name.</param>
        /// <returns>Whether telegram has been sent.</returns>
        public override bool Lock(string clientID) {
            return m_BaseCan29StandsComponent.Lock(clientID);
        }

        public override bool Unlock(string clientID) {
            return m_BaseCan29StandsComponent.Unlock(clientID);
        }
    }
}
