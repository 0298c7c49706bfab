/*
 * Drives a fluorescence lamp over CAN29. Commands and reads go out through the base SendMessage
 * and SendReadMessage. Events from the device node are decoded by AnalyseMessage into the cached
 * status, active level and level positions. While monitoring is on, the set commands check these
 * cached fields to see whether the lamp is already in place; while it is off, they read the
 * hardware instead. ProcessStatusByte turns the status word into warming-up, busy and settled
 * transitions, and CheckStartConditions refreshes every cached value.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Xml;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// CAN29 implementation of the MTB component FluorescenceLamp. It implements the
	/// interface <see cref="IMTBCtrlFluorescenceLamp"/>.
	/// </summary>
	public class MTBCtrlCan29FluorescenceLamp : MTBCtrlFluorescenceLamp
	{
		public MTBCtrlCan29FluorescenceLamp(MTBCtrlDevice device) : base(device)
		{
		}

		#region Internal fields

		/// <summary>
		/// Holds the last status word. Status events write it, and so does ReadWarmingUp when not
		/// monitoring; bit 0x4000 is read as warming up.
		/// </summary>
		int m_Status;
		/// <summary>
		/// Names the CAN node in the StartMonitoring and StopMonitoring messages. InitFromHardware
		/// sets it to 0x10 when the probe to node 0x19 gets no answer.
		/// </summary>
		short m_MonitoringCanAddress;
		/// <summary>
		/// m_MotorIsRunning and m_MotorWasRunning hold the current and previous busy state, so
		/// ProcessStatusByte acts only when the motor starts or stops.
		/// </summary>
		bool m_MotorIsRunning;
		bool m_MotorWasRunning;
		/// <summary>
		/// Set when a motor start is seen. The next level-position event or motor stop reports the
		/// active level once and clears it.
		/// </summary>
		bool m_CheckActiveLevel;
		/// <summary>
		/// The timeout given to the event adapter probe in InitFromHardware. It stays 0 unless the
		/// XML supplies EventAdapterCheckTimeout.
		/// </summary>
		short m_EventAdapterCheckTimeout;

		#endregion

		#region Internal functions

		/// <summary>
		/// Only CAN29 messages from this device's node are used, and only with command 0x51 or
		/// 0xA0, class 0x07 and a first data byte from 0 to 3. Subcommand 1 carries the status word
		/// from byte 1 on. Subcommand 2 carries a level position for index 1 or 2; other indexes
		/// are ignored.
		/// </summary>
		protected virtual void AnalyseMessage(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
           	byte[] eventData = null;
			// A DBNull message leaves eventData null, so the filter below drops it.
			if (message != System.DBNull.Value)
			{
				eventData = (byte[])message;
			}

			if ((eventData != null) && (eventData[0] >= 0) && (eventData[0] <= 3) &&
				(msgType == BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29) &&
				(sourceAddr == m_Device.CanNodeAddress))
			{
				if ((cmdNr == 0x51) || (cmdNr == 0xA0))
				{
					switch (cmdClass)
					{
						case 0x07:
							switch (cmdSubNr)
							{
                                case 0x01:          // status
                                    // Status events keep m_Status current, and ReadWarmingUp
                                    // relies on that while monitoring.
                                    m_Status = MTBTool.ConvertCan29Short(eventData, 1);
                                    ProcessStatusByte(m_Status, false);
									break;
                                case 0x02:          // positions
                                    switch (eventData[0])
                                    {
                                        case 1:
                                        case 2:
                                            int newPosition = MTBTool.ConvertCan29Short(eventData, 1);
                                            UpdatePosition(newPosition);
									        base.OnFluorescenceLampLevelPositionChanged(newPosition, eventData[0]);
                                            // Index 1 maps to slot 0 and index 2 to slot 1,
                                            // matching the level numbers used by
                                            // ReadLevelPosition.
                                            m_LevelPositions[eventData[0] - 1] = newPosition;
                                            // After a motor start, the first position event
                                            // decides the active level. For example, if index 2
                                            // reports, m_ActualLevel becomes 2.
                                            if (m_CheckActiveLevel)
                                            {
                                                m_CheckActiveLevel = false;
                                                base.OnFluorescenceLampLevelChanged(eventData[0]);
                                                m_ActualLevel = eventData[0];
                                            }
									        break;
                                    }
                                    break;
							}
							break;
					}
				}
			}
        }

        /// <summary>
        /// The asynchronous and synchronous receive paths both hand messages to the same decoder.
        /// </summary>
        protected virtual void OnCanMessageReceived(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
        }

        protected virtual void OnCanMessageReceivedSync(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);
        }

        /// <summary>
        /// Returns the cached warming-up flag. It re-reads the hardware only when monitoring is off
        /// and the lamp is still marked as warming up; while monitoring, status events update the
        /// flag. Once the flag is false, this method does not read it again.
        /// </summary>
        private bool UpdateIsWarmingUp()
        {
			if (!base.IsMonitoring)
			{
                if (m_IsWarmingUp)
                {
                    bool isWarmingUp = ReadWarmingUp();
                    base.OnFluorescenceLampWarmingUpChanged(isWarmingUp);
                    m_IsWarmingUp = isWarmingUp;
                }
			}
            return m_IsWarmingUp;
        }


        /// <summary>
        /// Reads the status word through subcommand 1 with one zero byte and takes the value from
        /// the reply starting at byte 1. On failure, status stays -1 and the method returns false.
        /// </summary>
        public bool ReadStatus(out int status)
        {
			status = -1;
			object bytes = null;
            byte[] messageBytes = new byte[1];
			if (!base.SendReadMessage(0x18, 0x51, 1, (object) messageBytes, out bytes))
			{
				return false;
			}
			status = MTBTool.ConvertCan29Short((byte[])bytes, 1);
			return true;
        }

        /// <summary>
        /// Applies one status word. The end of warming up queues CheckStartConditions. The first
        /// sight of bit 0x0400 marks the motor busy. Bit 0x0800, or forceSettled, ends the move:
        /// the level is re-read if a start was seen, then the position settles, m_SettledEvent is
        /// set and busy is cleared. For example, 0x0C00 after an idle motor marks it busy and
        /// settles it in the same call.
        /// </summary>
        private void ProcessStatusByte(int status, bool forceSettled)
        {
            
            // Check warming up
            if (m_IsWarmingUp)
            {
                bool warmingUp = ((status & 0x4000) == 0x4000);
                base.OnFluorescenceLampWarmingUpChanged(warmingUp);
                m_IsWarmingUp = warmingUp;

                if (!warmingUp)
                {
                    // CheckStartConditions sends several reads and then calls back into this
                    // method, so it runs on a thread pool worker rather than on the current
                    // caller.
                    ThreadPool.QueueUserWorkItem(this.CheckStartConditions);
                }
            }

            //check motor busy
            if ((status & 0x0400) == 0x0400)
            {
                m_MotorWasRunning = m_MotorIsRunning;
                m_MotorIsRunning = true;

                if (!m_MotorWasRunning && m_MotorIsRunning)
                {
                    // Busy is ORed into the existing busy flags rather than replacing them.
                    m_Device.UpdateComponentIsBusy(m_ID, m_IsBusy | BusyState.Busy);
                    m_CheckActiveLevel = true;
                }
            }
            if (((status & 0x0800) == 0x0800) || forceSettled)
            {
                m_MotorWasRunning = m_MotorIsRunning;
                m_MotorIsRunning = false;
                // forceSettled lets CheckStartConditions complete a settle even when no
                // run-to-stop transition was seen.
                if ((m_MotorWasRunning && !m_MotorIsRunning) || forceSettled)
                {
                    if (m_CheckActiveLevel || forceSettled)
                    {
                        m_CheckActiveLevel = false;
                        int newLevel = ReadLevel();
                        base.OnFluorescenceLampLevelChanged(newLevel);
                        m_ActualLevel = newLevel;
                    }
                    this.UpdateSettled(m_Position);
                    m_SettledEvent.Set();
                    m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                }
            }
        }

        /// <summary>
        /// Reads subcommand 0x1F for this component's CAN id and returns byte 1 of the reply. On
        /// failure, status stays 0.
        /// </summary>
        public bool ReadMonitoringStatus(out int status)
        {
            status = 0;
            object bytes = null;
            byte[] messageBytes = new byte[] { (byte) m_CanID };
            if (!base.SendReadMessage(0x18, 0x51, 0x1F, (object) messageBytes, out bytes))
            {
                return false;
            }

            status = ((byte[])bytes)[1];
            return true;
        }
		#endregion

        /// <summary>
        /// Override.
        /// </summary>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
			{
				Trace.WriteLine("InitFromXML", "MTBCtrlCan29FluorescenceLamp");
				Trace.Indent();
			}

            base.InitFromXML(node, toCompare);

            // Base settings are read first. The optional EventAdapterCheckTimeout element is then
            // parsed as a short, and any parse error is rethrown as a config-file MTBException
            // that names this lamp.
            try
            {
                //Read timeout for event adapter check
                XmlNode child = node["EventAdapterCheckTimeout"];
                if (child != null)
                {
                    m_EventAdapterCheckTimeout = short.Parse(child.InnerXml);
                }
            }
            catch (Exception e)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, e, new object[] { "Can29FluorescenceLamp \"" + Name + "\"" });
            }
			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
			{
				Trace.Unindent();
			}
        }

        /// <summary>
        /// The base hardware init must succeed first. A probe read to node 0x19 with
        /// m_EventAdapterCheckTimeout picks the monitoring node, and the status word then seeds the
        /// busy and warming-up state. A failed status read marks the configuration as changed and
        /// returns false; any exception is wrapped as ControlWareMissMatch.
        /// </summary>
        public override bool InitFromHardware()
        {
			if (!base.InitFromHardware())
			{
				return false;
			}
			try
			{
				object value10;
                byte[] data;
                bool okOnMessage = ((BelbeNia.IPort)m_Device.CanPort).SendReadCan29Msg(0x19, 0x10, 0x18, 160, 0x30, (object) (data = new byte[1]), out value10, m_Device.CanProcID, m_EventAdapterCheckTimeout);
                if (!okOnMessage)
                {
                    m_MonitoringCanAddress = 0x10; //FluoArc with integrated event adapter
                    if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
                    {
                        Trace.WriteLine("Event adapter could not be found, so assuming FluoArc is working standalone.", "MTBCtrlCan29FluorescenceLamp");
                    }
                }

				int status = 0;
                bool ok = this.ReadStatus(out status);
				if (ok)
				{
					this.ProcessStatusByte(status, false);
				}
				else
				{
					ConfigurationHasChanged = true;
					base.TraceConfigChanged("Communication error", "", "");
					return false;
				}

            }
			catch (Exception exception)
			{
				ConfigurationHasChanged = true;
				throw new MTBException(
					MTBResource.Instance.GetResString("errInitFromHW"),
					MTBExceptionCode.ControlWareMissMatch, 
					exception);
			}
            // Runs after the status was processed, so a lamp that is still warming up gets its
            // flag refreshed from the hardware.
            UpdateIsWarmingUp();

            return true;
        }

        /// <summary>
        /// After the base registration, the lamp is told to report to m_MonitoringCanAddress.
        /// CheckStartConditions then seeds the cached values that later set commands compare
        /// against.
        /// </summary>
        public override bool StartMonitoring(string clientID)
        {
            if (!base.StartMonitoring(clientID))
            {
                return false;
            }

            // Only for node 0x19, three messages with index 0, 1 and 2 and this device's node
            // address are sent there first. Any failed send returns false before monitoring is
            // enabled.
            if (m_MonitoringCanAddress == 0x19)
            {
                byte[] data;
                bool okMessage;
                
                for (byte i = 0; i < 3; i++)
                {
                    data = MTBTool.ConvertCan29Data(new object[] { (byte)0, (byte)m_Device.CanNodeAddress, i });
                    okMessage = ((BelbeNia.IPort)m_Device.CanPort).SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29, 0x19, 0x10, 0x19, 160, 0x30, m_Device.CanProcID, data);
                    if (!okMessage)
                    {
                        return false;
                    }
                }
            }

            // This is the enable message; StopMonitoring sends the same layout with 0 in place of
            // 0x12.
            byte[] monitoringData = MTBTool.ConvertCan29Data(new object[] {(byte)0, (byte)0x12, (short)100, (byte)m_MonitoringCanAddress, (byte)m_Device.CanProcID});
            bool ok = base.SendMessage(0x1b, 0x51, 0x1F, (object)monitoringData);
            if (!ok)
            {
                return false;
            }

            CheckStartConditions(null);

            return true;
        }

        /// <summary>
        /// Refreshes the position, the active level, both level positions and the status, in that
        /// order. The status is processed with forceSettled, so the settled event is set and busy
        /// is cleared even without a motor stop. A failed status read returns without settling. The
        /// object parameter fits the thread pool callback queued by ProcessStatusByte.
        /// </summary>
        protected void CheckStartConditions(object stateCondition)
        {
            UpdatePosition(ReadPosition());

            int newLevel = ReadLevel();
            base.OnFluorescenceLampLevelChanged(newLevel);
            m_ActualLevel = newLevel;

            for (int level = 1; level <= 2; level++)
            {
                int newPosition = ReadLevelPosition(level);
                base.OnFluorescenceLampLevelPositionChanged(newPosition, level);
                m_LevelPositions[level - 1] = newPosition;
            }

            int status;
            if (!ReadStatus(out status))
            {
                return;
            }
            ProcessStatusByte(status, true);
        }

        /// <summary>
        /// Deregisters in the base first, then sends the monitoring message with enable byte 0 to
        /// the same node.
        /// </summary>
        public override bool StopMonitoring(string clientID)
        {
            if (!base.StopMonitoring(clientID))
            {
                return false;
            }

            byte[] monitoringData = MTBTool.ConvertCan29Data(new object[] { (byte)0, (byte)0, (short)100, (byte)m_MonitoringCanAddress, (byte) m_Device.CanProcID });
            bool ok = base.SendMessage(0x1b, 0x51, 0x1F, (object)monitoringData);
            if (!ok)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Subcommand 0x61 with value 1 locks the device side. If that send fails, Unlock releases
        /// the base lock again. While locked, the set commands use subcommand 0x12 instead of 2.
        /// </summary>
        public override bool Lock(string clientID)
        {
            if (!base.Lock(clientID))
            {
                return false;
            }

            byte[] data;
            bool ok;

            data = MTBTool.ConvertCan29Data(new object[] { byte.MinValue, (byte) 1 });
            ok = base.SendMessage(0x1b, 0x51, 0x61, (object)data);
            if (!ok)
            {
                this.Unlock(clientID);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends 0x61 with value 0 after the base unlock; if this send fails, the base stays
        /// unlocked.
        /// </summary>
        public override bool Unlock(string clientID)
        {
            if (!base.Unlock(clientID))
            {
                return false;
            }

            byte[] data;
            bool ok;

            data = MTBTool.ConvertCan29Data(new object[] { byte.MinValue, byte.MinValue });
            ok = base.SendMessage(0x1b, 0x51, 0x61, (object)data);
            if (!ok)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false without sending if the base rejects the request, the position lies outside
        /// m_MinPositionADValue..m_MaxPositionADValue, the lamp is warming up, or it is already at
        /// that position. For example, with monitoring on and m_Position at 300, a request for 300
        /// returns false and sends nothing.
        /// </summary>
        public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            if (!base.SetPositionCmd(position, mode, timeout))
            {
                return false; //abort
            }

			if ((position < m_MinPositionADValue) || (position > m_MaxPositionADValue))
			{
				return false;
			}

            // is warming up?
            if (this.UpdateIsWarmingUp())
            {
                return false;
            }

            // already on position?
            if (IsMonitoring)
            {
                if (position == m_Position)
                {
                    return false;
                }
            }
            else
            {
                if (position == ReadPosition())
                {
                    return false;
                }
            }

			// The target is recorded and announced before the send, so it stays set even if the
			// send fails.
			m_TargetPosition = position;
			this.OnTargetPositionChanged(position);

            byte[] data;
            bool ok;

            data = MTBTool.ConvertCan29Data(new object[] {(byte)m_CanID, (short)position});

            ok = base.SendMessage(0x19, 0x51, (short)(m_IsLocked ? 0x12 : 2), (object)data);

            if (!ok)
            {
                return false;
            }
            // DoSynchronous uses mode to decide whether to wait up to timeout for the settle.
            ok = this.DoSynchronous(mode, timeout);
			if (!ok)
			{
				return false;
			}

            return true;
        }

        /// <summary>
        /// Without motorization, the cached position is returned with no bus traffic. Otherwise
        /// subcommand 2 is read for m_CanID, giving -1 on failure.
        /// </summary>
        public override int ReadPosition()
        {
            short posIn = 0;

            //return the cached position if it has no motorization
            if (m_Motorization == MTBMotorization.None)
            {
                return m_Position;
            }
            object bytes = null;
            byte[] messageBytes = new byte[] { (byte)m_CanID };
            bool ok = base.SendReadMessage(0x18, 0x51, 2, (object)messageBytes, out bytes);
            if (!ok)
            {
                return -1;
            }

            posIn = MTBTool.ConvertCan29Short((byte[])bytes, 1);

            return posIn;
        }


        /// <summary>
        /// Warming up is checked before the base checks. When both level positions are equal,
        /// switching needs no motor move: there is no busy state and no wait, and the new level is
        /// reported at once. For example, positions 500 and 500 report right after sending, while
        /// 500 and 700 mark busy, reset m_SettledEvent and wait in DoSynchronous for
        /// ProcessStatusByte to settle.
        /// </summary>
        protected override bool SetLevelCmd(int level, MTBCmdSetModes mode, int timeout)
        {
			if (this.UpdateIsWarmingUp())
			{
				return false;
			}

			if (!base.SetLevelCmd(level, mode, timeout))
			{
				return false; //abort
			}


            int positionLevel1, positionLevel2;

			// already on level?
            if (IsMonitoring)
            {
                if (level == m_ActualLevel)
                {
                    return false;
                }
                positionLevel1 = m_LevelPositions[0];
                positionLevel2 = m_LevelPositions[1];
            }
            else
            {
                if (level == ReadLevel())
                {
                    return false;
                }
                positionLevel1 = ReadLevelPosition(1);
                positionLevel2 = ReadLevelPosition(2);
            }

            if (positionLevel1 != positionLevel2)
            {
                m_SettledEvent.Reset();
                m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
            }

            byte[] data;
            bool ok;

            // Index 3 selects the active level; ReadLevel reads the same index.
            data = MTBTool.ConvertCan29Data(new object[] { (byte)3, (short)level });
            ok = base.SendMessage(0x19, 0x51, (short)(m_IsLocked ? 0x12 : 2), (object)data);
            if (!ok)
            {
                return false;
            }

            if (positionLevel1 != positionLevel2)
            {
                ok = this.DoSynchronous(mode, timeout);
                if (!ok)
                {
                    return false;
                }
            }
            else
            {
                base.OnFluorescenceLampLevelChanged(level);
                m_ActualLevel = level;
            }
            return true;
        }

        /// <summary>
        /// Reads index 3 through subcommand 2 and returns -1 on failure.
        /// </summary>
        protected override int ReadLevel()
        {
            short posIn = 0;

            object bytes = null;
            byte[] messageBytes = new byte[] {3};
            bool ok = base.SendReadMessage(0x18, 0x51, 2, (object) messageBytes, out bytes);
            if (!ok)
            {
                return -1;
            }

            posIn = MTBTool.ConvertCan29Short((byte[])bytes, 1);

            return posIn;
        }

        /// <summary>
        /// Level is 1 or 2 and is stored as m_LevelPositions[level - 1]. Changing the active
        /// level's position moves the motor, so busy is set and a wait is allowed. For an inactive
        /// level the Synchronous flag is cleared and the cache and event are updated here. For
        /// example, with level 1 active, setting level 2 to 800 returns without waiting and stores
        /// 800 in slot 1.
        /// </summary>
        protected override bool SetLevelPositionCmd(int position, int level, MTBCmdSetModes mode, int timeout)
        {
			if (this.UpdateIsWarmingUp())
			{
				return false;
			}

			if (!base.SetLevelPositionCmd(position, level, mode, timeout))
			{
				return false; //abort
			}


			if ((position < m_MinPositionADValue) || (position > m_MaxPositionADValue))
			{
				return false;
			}

			// already on level and position?
            if (IsMonitoring)
            {
                if (position == m_LevelPositions[level - 1])
                {
                    return false;
                }
            }
            else
            {
                if (position == ReadLevelPosition(level))
                {
                    return false;
                }
            }

			if (level == m_ActualLevel)
            {
                m_SettledEvent.Reset();
				m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
			}
            else
            {
                mode &= ~MTBCmdSetModes.Synchronous;
            }

            byte[] data;
            bool ok;
			
            data = MTBTool.ConvertCan29Data(new object[] {(byte)level, (short)position});
            ok = base.SendMessage(0x19, 0x51, (short)(m_IsLocked ? 0x12 : 2), (object)data);
            if (!ok)
            {
                return false;
            }

			ok = this.DoSynchronous(mode, timeout);
			if (!ok)
			{
				return false;
			}

			// The active level's cache is left to the position events sent by the device.
			if (level != m_ActualLevel)
			{
				base.OnFluorescenceLampLevelPositionChanged(position, level);
                m_LevelPositions[level - 1] = position;
			}

            // Returns true once the command was sent and completed.
            return true;
        }

        /// <summary>
        /// The base check runs first, and a -1 from it rejects the level with no bus traffic.
        /// Otherwise the level number is sent as the index for subcommand 2.
        /// </summary>
        protected override int ReadLevelPosition(int level)
        {
            short posIn = 0;
            int position = base.ReadLevelPosition(level);
            if (position == -1)
            {
                return -1;
            }

            object bytes = null;
            byte[] messageBytes = new byte[] { (byte)level };
            bool ok = base.SendReadMessage(0x18, 0x51, 2, (object)messageBytes, out bytes);
            if (!ok)
            {
                return -1;
            }

            posIn = MTBTool.ConvertCan29Short((byte[])bytes, 1);
            
            return (int)posIn;
        }

        /// <summary>
        /// Reads subcommand 0x41 and returns -1 on failure.
        /// </summary>
        protected override int ReadLampHours()
        {
            object value38;
            bool ok = base.SendReadMessage(0x18, 0x51, 0x41, (object) (new byte[1]), out value38);
            if (!ok)
            {
                return -1;
            }
            return MTBTool.ConvertCan29Short((byte[])value38, 1);
        }

        /// <summary>
        /// When not monitoring, the status is read fresh. A failed read leaves m_Status at -1,
        /// which has bit 0x4000 set and so reads as warming up. While monitoring, the value from
        /// the last status event is used.
        /// </summary>
        protected override bool ReadWarmingUp()
        {
            if (!base.IsMonitoring)
            {
                ReadStatus(out m_Status);
            }
            return ((m_Status & 0x4000) == 0x4000);
        }
	}
}
