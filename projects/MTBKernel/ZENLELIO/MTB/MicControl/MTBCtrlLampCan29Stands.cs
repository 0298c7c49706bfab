/*
 * Drives a stand's lamp over a CAN29 port. It sends set and read requests for position, on/off and
 * 3200K. It also turns the stand's reports and answers back into position, settled, busy, lock and
 * status updates. Set commands go out through the device's port to its node address; their answers
 * arrive later in AnalyseMessage, which releases the process ID and calls OnCompleted to clear
 * busy and set m_SettledEvent. Status, lock and unit handling are delegated to one
 * MTBCtrlComponentCan29Stands helper. InitFromHardware compares the configured maximum position
 * and motorization with the hardware and reports a changed configuration on any mismatch.
 */
namespace ZENLELIO.MTB.MicControl {
	using System;
    using ZENLELIO.MTB.Api;
    using System.Diagnostics;
    using ZENLELIO.MTB.ClientLayer;
	
	/// <summary>
	/// Lamp component of a Can29 stand.
	/// This class is derived from MTBCtrlCan29Lamp.
	/// </summary>
    public class MTBCtrlLampCan29Stands: MTBCtrlCan29Lamp {
        // Attributes

        MTBCtrlComponentCan29Stands m_BaseCan29StandsComponent;

        /// <summary>
        /// The constructor.
        /// </summary>
        public MTBCtrlLampCan29Stands( MTBCtrlDevice device)
            :
            base ( device) {

            // The helper is built with command number 162, the same number this lamp uses for its
            // position requests and messages.
            m_BaseCan29StandsComponent = new MTBCtrlComponentCan29Stands(this, 162);

            // Capability flags: no remote control, but 3200K and on/off switching are available.
            this.m_HasRemote = false;
            this.m_Has3200K = true;
            this.m_HasOnOff = true;
        }

        /// <summary>
        /// Finishes a pending command: it is the timeout callback of the ID reserved in
        /// SetPositionCmd and also runs after each class 9 answer. While CanProcIDs still reports a
        /// request for m_ID nothing changes; otherwise the component is marked not busy and
        /// m_SettledEvent is set.
        /// </summary>
        private void OnCompleted(){
            if (m_Device.CanProcIDs.RequestedForClient(m_ID)) return;
            m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
            m_SettledEvent.Set();
        }

        /// <summary>
        /// Handles incoming CAN messages for this lamp. The first data byte names the addressed CAN
        /// ID and multi-byte values start at offset 1.
        /// </summary>
        protected override void AnalyseMessage(BelbeNia.CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message) {

            // process MC command messages

            byte[] data = null;
            // A DBNull message carries no data and is treated like an empty payload, which is
            // ignored.
            if (message != System.DBNull.Value) {
                data = (byte[])message;
            }

            if (data == null || data.Length == 0) {
                return;
            }

            // only node-specific, requested messages are processed
            if (((data[0] != m_CanID) && (data[0] != 0) && (data[0] != 1)) ||
                (msgType != BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29) ||
                (sourceAddr != m_Device.CanNodeAddress) ||
                ((cmdNr != 162) && (cmdNr != 160)))
                return;

            // Reaching here means the message is CAN29 and comes from this device's node. It names
            // this lamp's CAN ID or ID 0 or 1. It uses command 160, as sent by the lamp switch
            // commands, or 162, as sent by the position commands.
            switch (cmdClass) {
                // Class 7 messages are reports from the stand: sub 1 busy or lock events, sub 2 a
                // new position, sub 3 a settled value, sub 4 a new status.
                case 7:
                    switch (cmdSubNr) {
                        case 1:
                            switch(cmdNr) {
                                case 162:
                                    // The Busy flag is ORed into the current busy state rather
                                    // than replacing it.
                                    m_Device.UpdateComponentIsBusy(m_ID, m_IsBusy | BusyState.Busy);
                                    return;
                                case 160:
                                    // Lock renewal receives the CAN ID byte and two values read
                                    // with ConvertCan29Long at offsets 1 and 5.
                                    m_BaseCan29StandsComponent.RenewLock(data[0], MTBTool.ConvertCan29Long(data, 1), MTBTool.ConvertCan29Long(data, 5));
                                    return;
                                case 161:
                                    return;
                            }
                            break;
                        case 2:
                            // The new position is the short at offset 1.
                            UpdatePosition(MTBTool.ConvertCan29Short(data, 1));
                            return;
                        case 3:
                            int value = MTBTool.ConvertCan29Short(data, 1);
                            UpdateSettled(value);
                            // After the settled value is stored, the component is marked not busy
                            // only if the Busy flag is no longer set in m_IsBusy.
                            if ((m_IsBusy & BusyState.Busy) != 0) {
                                return;
                            }
                            m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                            return;
                        case 4:
                            // the status has changed
                            value = MTBTool.ConvertCan29Long(data, 1);
                            // Status reports are processed with false, as in InitFromHardware;
                            // StartMonitoring passes true.
                            m_BaseCan29StandsComponent.ProcessStatus(value, false);
                            return;
                    }
                    break;

                case 8:
                    return;

                // Sub 1 and 17 match the unlocked and locked position commands; 149 and 150 match
                // the unlocked and locked lamp commands sent by this class.
                case 9:
                    // answer of the position and lamp commands
                    switch (cmdSubNr) {
                        case 1:
                        case 17:
                        case 149:
                        case 150:

                            // A nonzero fifth byte is an error code, reported with the tag stored
                            // for this process ID; for position commands that tag is the requested
                            // position.
                            if ((data.Length >= 5) && (data[4] != 0)) {
                                m_BaseCan29StandsComponent.OnCan29Error(data[4], m_Device.CanProcIDs.GetTag(PID));
                            }

                            // The ID is released before OnCompleted runs its CanProcIDs check.
                            m_Device.CanProcIDs.ReleaseID(PID);
                            OnCompleted();
                            return;
                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Initializes the lamp from a MTBCtrlXMLConfiguration-file.
        /// </summary>
        /// <param name="node">Pointer to the MTBCtrlXMLConfiguration - entry that describes this
        /// lamp.</param>
        public override void InitFromXML( System.Xml.XmlNode node, MTBCtrlIdent toCompare){

            // Trace output is indented for the duration of the initialisation and unindented at
            // its end.
            Trace.WriteLineIf(MTBConnectionCenter.MTBTraceSwitch.TraceVerbose, "InitFromXML", "MTBCtrlLampCan29Stands");
            Trace.Indent();
            base.InitFromXML (node, toCompare);

            try {
                // The simulation component receives the CAN ID, the motorization as a number, and
                // the AD position limits and deviations, each narrowed to short.
                this.InitSimulationComponent(
                                                node, 
                                                this.Device.SimulationDevice, 
                                                this.CanID.ToString(), 
                                                ((short)this.Motorization).ToString(),
                                                (short)this.m_MinPositionADValue, 
                                                (short)this.m_MaxPositionADValue, 
                                                (short)this.m_TypADDeviation, 
                                                (short)this.m_MaxADDeviation);
            } catch (Exception e) {
                // Any failure here is rethrown as a configuration-file error naming this lamp,
                // with the original exception kept as inner exception.
                throw new MTBException(
                    MTBResource.Instance.GetResString("errConfigFile"),
                    MTBExceptionCode.ErrConfigFile, 
                    e,
                    "LampCan29Stands \"" + this.Name + "\"");
            }
            Trace.Unindent();
        }

        /// <summary>
        /// Initializes the lamp from hardware.
        /// </summary>
        /// <returns>True if succeeded, otherwise false.</returns>
        public override bool InitFromHardware(){

            // Each mismatch with the configuration sets ConfigurationHasChanged, traces the
            // hardware and configured values and returns false.
            if (!base.InitFromHardware())
                return false;

            object Response;
            int iVal = 0;
            // Read requests carry only the CAN ID byte.
            byte[] nullData = new byte[] {(byte)m_CanID};

            try {

                // Sub 5 of command 162 returns the maximum AD position as a short at offset 1,
                // which must equal the configured value.
                bool bRet = ((BelbeNia.IPort)m_Device.CanPort).SendReadCan29Msg((short)m_Device.CanNodeAddress,
                                                        16,
                                                        24,
                                                        162,
                                                        5,
                                                        nullData,
                                                        out Response,
                                                        m_Device.CanProcID);
                if (bRet == true) {
                    iVal = MTBTool.ConvertCan29Short((byte[])Response, 1);
                    if ((m_MaxPositionADValue != iVal)) {
                        this.ConfigurationHasChanged = true;
                        TraceConfigChanged("MaxPosition", iVal.ToString(), m_MaxPositionADValue.ToString());
                        return false;
                    }

                    // iVal now holds the monitoring state; a failed read skips the following
                    // checks, leaving InitUnits to decide the result.
                    bRet = m_BaseCan29StandsComponent.ReadMonitoringStatus(out iVal);
                }

                if (bRet == true) {
                    // With monitoring active, StartMonitoring reads and processes the status
                    // itself, so the helper's Status is reused instead of a second read.
                    if ( (iVal == 1)) {
                        StartMonitoring("MainCtrl");
                        iVal = this.m_BaseCan29StandsComponent.Status;
                    } else {
                        bRet = m_BaseCan29StandsComponent.ReadStatus(out iVal);
                    }
                }
                
                if (bRet == true) {
                    // Bits 2 and 3 of the status hold the motorization: for status 13 (binary
                    // 1101), 13 >> 2 is 3 and 3 & 3 gives 3.
                    int motorization = (iVal >> 2) & 3;
                    if (motorization != (int) this.Motorization) {
                        this.ConfigurationHasChanged = true;
                        TraceConfigChanged("Motorization", motorization.ToString(), this.Motorization.ToString());
                        return false;
                    }
                    m_BaseCan29StandsComponent.ProcessStatus(iVal, false);
                }

                // Unit setup runs even when earlier reads failed, and its result alone decides
                // whether a communication error is reported.
                bRet = m_BaseCan29StandsComponent.InitUnits();

                if (bRet == false) {
                    this.ConfigurationHasChanged = true;
                    TraceConfigChanged("Communication error", "", "");
                    return false;
                }
            } catch (Exception e) {
                // Exceptions also mark the configuration as changed before being rethrown as a
                // control-ware mismatch.
                ConfigurationHasChanged = true;
                throw new MTBException(
                    MTBResource.Instance.GetResString("errInitFromHW"),
                    MTBExceptionCode.ControlWareMissMatch, e);
            }

            return true;
        }

        /// <summary>
        /// Sets a new position..
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="mode">Specifies if the command shall be synchronous or asynchronous.</param>
        /// <param name="timeout">Specifies the timeout in ms if the client pend for cyclic
        /// feedback messages..</param>
        public override bool SetPositionCmd( int position, MTBCmdSetModes mode, int timeout) {

            // The base check runs first. The position must then lie in the inclusive AD range:
            // with limits 0 and 1000, 1000 is sent and 1001 returns false without bus traffic.
            if (base.SetPositionCmd(position, mode, timeout) == false) {
                return false;
            }

            // check the new position (encoder value) first
            if ((position < m_MinPositionADValue) || (position > m_MaxPositionADValue)) {
                return false;
            }

            // The target is stored and announced before sending, so it stays set even if the send
            // fails.
            m_TargetPosition = position;
            this.OnTargetPositionChanged(position);

            bool bRet;
            // A process ID is reserved with the sync timeout and OnCompleted as timeout callback.
            // The position is stored as its tag for error reports.
            short NextID = m_Device.CanProcIDs.RequestID(m_SyncTimeout, new ProcessIDTimeoutFunc(OnCompleted), m_ID, position);
            // Payload: the CAN ID byte followed by the position as a short.
            byte[] Data = MTBTool.ConvertCan29Data(new object[] {(byte)m_CanID, (short)position});
            

            // send the SET_POSITION command
            if (this.m_IsLocked == false) {
                // Sub 1 is used when unlocked and 17 when locked; the class 9 answer with the same
                // sub number releases the ID.
                bRet = ((BelbeNia.IPort)m_Device.CanPort).SendMessage (BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29,
                                                (short)m_Device.CanNodeAddress,
                                                16,
                                                25,
                                                162,          
                                                1,          
                                                NextID,
                                                Data);

            } else {
                bRet = ((BelbeNia.IPort)m_Device.CanPort).SendMessage (BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29,
                                                (short)m_Device.CanNodeAddress,
                                                16,
                                                25,
                                                162,
                                                17,
                                                NextID,
                                                Data);
            }

            if (bRet == false) {
                // A failed send gets no answer, so the reserved ID is released here.
                m_Device.CanProcIDs.ReleaseID(NextID);
                return false;
            }
            bRet = DoSynchronous(mode, timeout);
            return bRet;
        }

        /// <summary>
        /// Executes the command of reading the current shutter position.
        /// </summary>
        public override int ReadPosition() {
            int iVal = 0;
            // Without motorization the cached position is returned with no bus traffic.
            if (this.m_Motorization == MTBMotorization.None) {
                return m_Position;
            }

            object Response;
            byte[] nullData = new byte[] {(byte)m_CanID};

            bool bRet = ((BelbeNia.IPort)m_Device.CanPort).SendReadCan29Msg((short)m_Device.CanNodeAddress,
                                                    16,
                                                    24,
                                                    162,
                                                    1,
                                                    nullData,
                                                    out Response,
                                                    m_Device.CanProcID);
            // -1 marks a failed read; otherwise the position is the short at offset 1.
            if (bRet == false)
                return -1;

            iVal = MTBTool.ConvertCan29Short((byte[])Response, 1);

            return iVal;
        }

        //*****************************************************************************
        protected override bool Set3200KCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout) {

            byte[] Data;
            bool bRet;

            // The settled event is reset and busy set before sending, so a later wait cannot see a
            // signal left from an earlier command.
            m_SettledEvent.Reset();

            // set the busy status
			m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

            // Byte 2 requests 3200K and byte 1 the lamp without it; both read back as On in
            // ReadOnOff. Unlike SetPositionCmd, no process ID is reserved; the device's CanProcID
            // is sent.
            Data = new byte[] {(byte)m_CanID, (byte)((onOff == MTBOnOff.On) ? 2 : 1)};
            // send the Lamp set command
            bRet = ((BelbeNia.IPort)m_Device.CanPort).SendMessage (BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29,
                                            (short)m_Device.CanNodeAddress,
                                            16,
                                            25,
                                            160,
                                            (byte)((m_IsLocked == true) ? 150 : 149),
                                            m_Device.CanProcID,
                                            Data);

            if (bRet == false) {
				// A failed send undoes the busy state set above.
				m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
				return false;
			}
            bRet = DoSynchronous(mode, timeout);
            return bRet;
        }

        /// <summary>
        /// Sets the lamps on/off.
        /// </summary>
        /// <param name="onOff">Determines if the lamp shall be switched on or off.</param>
        /// <param name="mode">Determines if the command is syncronous or asyncronous.</param>
        /// <param name="timeout">Specifies the timeout in ms if the client pend for cyclic
        /// feedback messages.</param>
        protected override bool SetOnOffCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout) {

            byte[] Data;
            bool bRet;

            m_SettledEvent.Reset();

            // set the busy status
			m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);

            // 1 switches on and 0 off, in the same state byte that Read3200K and ReadOnOff read.
            Data = new byte[] {(byte)m_CanID, (byte)((onOff == MTBOnOff.On) ? 1 : 0)};
            // send the Lamp set command
            bRet = ((BelbeNia.IPort)m_Device.CanPort).SendMessage (BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29,
                                            (short)m_Device.CanNodeAddress,
                                            16,
                                            25,
                                            160,
                                            (byte)((m_IsLocked == true) ? 150 : 149),
                                            m_Device.CanProcID,
                                            Data);

            if (bRet == false) {
				m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
				return false;
			}
            bRet = DoSynchronous(mode, timeout);
            return bRet;
        }

        /// <summary>
        /// Reads 3200K state.
        /// </summary>
        protected override MTBOnOff Read3200K () {

            object oRes;
            byte[] nullData = new byte[] {(byte)m_CanID};

            // Sub 149 of command 160 returns the lamp state byte at index 1, which is 2 only with
            // 3200K on; a failed read gives Off.
            bool bRet = ((BelbeNia.IPort)m_Device.CanPort).SendReadCan29Msg((short)m_Device.CanNodeAddress,
                                                    16,
                                                    24,
                                                    160,
                                                    149,
                                                    nullData,
                                                    out oRes,
                                                    m_Device.CanProcID);

            if (bRet == false)
				return MTBOnOff.Off;

            return (((byte[])oRes)[1] == 2) ? MTBOnOff.On : MTBOnOff.Off;
        }

        /// <summary>
        /// Reads on/off state.
        /// </summary>
        protected override MTBOnOff ReadOnOff () {

            object oRes;
			byte[] nullData = new byte[] {(byte)m_CanID};

            bool bRet = ((BelbeNia.IPort)m_Device.CanPort).SendReadCan29Msg((short)m_Device.CanNodeAddress,
                                                    16,
                                                    24,
                                                    160,
                                                    149,
                                                    nullData,
                                                    out oRes,
                                                    m_Device.CanProcID);

            if (bRet == false)
				return MTBOnOff.Off;

            // Any nonzero state counts as on. State 2 gives On here and in Read3200K; state 1
            // gives On here but Off there; state 0 gives Off in both.
            return (((byte[])oRes)[1] != 0) ? MTBOnOff.On : MTBOnOff.Off;
        }

        public override bool StartMonitoring(string clientID) {
            // After the base succeeds, position and status are read once; the status is processed
            // with true, unlike the false used for status messages.
            if (!base.StartMonitoring(clientID)) {
                return false;
            }
            UpdatePosition(ReadPosition());
            int status;
            // Only a failed status read makes this return false once the base has succeeded.
            if (!m_BaseCan29StandsComponent.ReadStatus(out status)) {
                return false;
            }
            m_BaseCan29StandsComponent.ProcessStatus(status, true);
            return true;
        }

        public override bool Lock(string clientID) {
            // m_IsLocked selects the locked sub numbers 17 and 150 in the set commands; lock
            // renewals arriving in AnalyseMessage also go to the helper.
            return m_BaseCan29StandsComponent.Lock(clientID);
        }

        public override bool Unlock(string clientID) {
            return m_BaseCan29StandsComponent.Unlock(clientID);
        }
	} // class MTBCtrlLampCan29Stands
} // namespace ZENLELIO.MTB.MicControl
