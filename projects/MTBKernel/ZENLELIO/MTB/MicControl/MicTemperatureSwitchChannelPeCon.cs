/*
 * Drives several incubation parts on a CAN29 bus: a circulator channel, fans, a temperature
 * switch, and two device types that differ only in their application name. Each component sends
 * read and set requests tagged with its CAN ID and receives replies and unsolicited updates
 * through AnalyseMessage. AnalyseMessage drops frames that are not CAN29, come from another node,
 * carry another ID in their first byte, or have another command number. Fans and the switch share
 * monitoring and locking through an MTBCtrlComponentPeCon helper. Set commands are finished by a
 * class 9 frame, which marks the component settled and not busy.
 */
using System;
using BelbeNia;
using System.Threading;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlIncubationCirculatorChannelPeCon : MTBCtrlIncubationTemperatureChannelPeCon, IMTBIncubationCirculatorChannel
    {
        public MTBCtrlIncubationCirculatorChannelPeCon(MTBCtrlDevice device)
            : base(device)
        {
        }

        private string m_Status;
        private string m_Error;
       
        /// <summary>
        /// Asks the device for its status text with a class 24 read, command 0xb1, sub 0xa. On a
        /// failed read it returns an empty string instead of throwing. The reply's first byte is
        /// the CAN ID, so the text is converted from offset 1.
        /// </summary>
        private string ReadStatus()
        {
            object msgAnswer;
            byte[] args = { (byte)m_CanID };
            if (!this.SendReadMessage((short)24, (short)0xb1, (short)0xa, args, out msgAnswer) == true)
            {
                return string.Empty;
            }
            return MTBTool.ConvertCan29String((byte[])msgAnswer, 1);
        }

        /// <summary>
        /// Same request as ReadStatus but with sub 0xb, which returns the error text.
        /// </summary>
        private string ReadError()
        {
            object msgAnswer;
            byte[] args = { (byte)m_CanID };
            if (!this.SendReadMessage((short)24, (short)0xb1, (short)0xb, args, out msgAnswer) == true)
            {
                return string.Empty;
            }
            return MTBTool.ConvertCan29String((byte[])msgAnswer, 1);
        }
        /// <summary>
        /// Compares against m_Status before the caller stores the new value, so callers must call
        /// this first and assign afterwards, or no change would ever be seen. Each subscriber is
        /// dispatched separately through AsyncHelper.FireAndForget. A subscriber whose dispatch
        /// throws is removed from the event and the exception is traced, while the loop keeps going
        /// over the already captured invocation list.
        /// </summary>
        private void OnStatusChanged(string status)
        {
            if (status == m_Status)
                return;

            if (MTBStatusChangedEvent != null)
            {
                foreach (MTBIncubationCirculatorStatusChangedHandler statusChangedEvent in MTBStatusChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, statusChangedEvent, new object[] { status });
                    }
                    catch (Exception exc)
                    {
                        MTBStatusChangedEvent -= statusChangedEvent;
                        AsyncHelper.TraceEventException(exc, MTBStatusChangedEvent);

                    }
                }
            }
        }
        /// <summary>
        /// Error counterpart of OnStatusChanged, with the same rule: compare first, then the caller
        /// stores the new value.
        /// </summary>
        private void OnErrorChanged(string error)
        {
            if (error == m_Error)
                return;

            if (MTBErrorChangedEvent != null)
            {
                foreach (MTBIncubationCirculatorErrorChangedHandler errorChangedEvent in MTBErrorChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, errorChangedEvent, new object[] { error });
                    }
                    catch (Exception exc)
                    {
                        MTBErrorChangedEvent -= errorChangedEvent;
                        AsyncHelper.TraceEventException(exc, MTBErrorChangedEvent);

                    }
                }
            }
        }
        /// <summary>
        /// Unlike the fan and switch handlers, this passes every frame to the base first, so
        /// temperature handling still runs before this class filters for its own status and error
        /// frames.
        /// </summary>
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            byte[] tmpMsg = null;
            // A message of DBNull means the frame carries no payload, so tmpMsg stays null and the
            // frame ends after the base call.
            if (message != System.DBNull.Value)
                tmpMsg = (byte[])message;

            base.AnalyseMessage(msgType, destAddr, sourceAddr, cmdClass, cmdNr, cmdSubNr, PID, message);

            if (tmpMsg == null || tmpMsg.Length == 0)
                return;

            // Accepts a first byte equal to this channel's CAN ID, and also 0.
            if ((tmpMsg[0] != m_CanID && tmpMsg[0] != 0) || msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || sourceAddr != ((MTBCtrlCanPortDevice)m_Device).CanNodeAddress || cmdNr != 0xb1)
                return;

            switch (cmdClass)
            {
                case 7: // Status
                    // Sub 0xa carries the status text and sub 0xb the error text, both starting
                    // after the ID byte.
                    if (cmdSubNr == 0xa)
                    {
                        string status = MTBTool.ConvertCan29String(tmpMsg, 1);
                        OnStatusChanged(status);
                        m_Status = status;
                    }
                    if (cmdSubNr == 0xb)
                    {
                        string error = MTBTool.ConvertCan29String(tmpMsg, 1);
                        OnErrorChanged(error);
                        m_Error = error;
                    }
                    break;
            }     
        }
        /// <summary>
        /// The initial status and error are written straight into the fields without raising change
        /// events, so later frames or reads only notify on real differences from these values.
        /// </summary>
        public override bool InitFromHardware()
        {
            if (base.InitFromHardware() == false)
            {
                return false;
            }
            m_SensorNotAvailableValue = 4096;
            m_Status = ReadStatus();
            m_Error = ReadError();
            return true;
        }

        /// <summary>
        /// When monitoring, the cached value kept current by AnalyseMessage is returned with no bus
        /// traffic. Otherwise each get reads the device and raises MTBStatusChangedEvent if the
        /// text differs. A failed read yields an empty string, which counts as a change.
        /// </summary>
        public string Status
        {
            get
            {
                if ((m_Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

                if (!IsMonitoring)
                {
                    string status = ReadStatus();
                    OnStatusChanged(status);
                    m_Status = status;
                }

                return m_Status;
            }
        }
        public string Error
        {
            get
            {
                // Same pattern as Status: access check first, then a fresh read only when not
                // monitoring.
                if ((m_Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

                if (!IsMonitoring)
                {
                    string error = ReadError();
                    OnErrorChanged(error);
                    m_Error = error;
                }

                return m_Error;
            }
        }
        public event MTBIncubationCirculatorStatusChangedHandler MTBStatusChangedEvent;
        public event MTBIncubationCirculatorErrorChangedHandler MTBErrorChangedEvent; 
 

    }

    /// <summary>
    /// Fan whose position is addressed by the sub number in m_SubID. It defaults to 0x24 here, and
    /// subclasses overwrite it after this constructor runs. SETPOSITION is registered as
    /// synchronous only.
    /// </summary>
    public class MTBCtrlIncubationFanPeCon : MTBCtrlCan29IncubationFan
    {
        protected MTBCtrlComponentPeCon m_BasePeConComponent;
        protected short m_SubID;

        public MTBCtrlIncubationFanPeCon(MTBCtrlDevice device)
            : base(device)
        {
            m_BasePeConComponent = new MTBCtrlComponentPeCon(this);
            m_SubID = 0x24;
            m_AvailableCmdSetModes["SETPOSITION"] = MTBCmdSetModes.Synchronous;
        }
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            byte[] tmpMsg = null;
            if (message != System.DBNull.Value)
                tmpMsg = (byte[])message;

            if (tmpMsg == null || tmpMsg.Length == 0)
                return;

            // Only command 0xb0 frames are handled here, and the base AnalyseMessage is not
            // called.
            if ((tmpMsg[0] != m_CanID && tmpMsg[0] != 0) || msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || sourceAddr != ((MTBCtrlCanPortDevice)m_Device).CanNodeAddress || cmdNr != 0xb0)
                return;

            switch (cmdClass)
            {
                // Class 7 reports the current position in byte 1. Only frames for this fan's
                // m_SubID are used.
                case 0x07:
                    if (cmdSubNr == m_SubID)
                    {
                        byte position = tmpMsg[1];
                        UpdatePosition(position);
                    }
                    return;
                // Class 9 ends a set command. The settled value is recorded, the component is
                // marked not busy, and m_SettledEvent is signalled so a synchronous wait can
                // return.
                case 0x09:
                    if (cmdSubNr != m_SubID)
                        return;
                    UpdateSettled((int)tmpMsg[1]);
                    m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                    m_SettledEvent.Set();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// If the controller reports main-control monitoring as active, monitoring is resumed under
        /// the "MainCtrl" client. A failed bus read marks the configuration as changed and returns
        /// false. Any exception is wrapped as ControlWareMissMatch.
        /// </summary>
        public override bool InitFromHardware()
        {
            if (base.InitFromHardware() == false)
            {
                return false;
            }

            try
            {
                int monitoringStatus = 0;
                bool canOK = m_BasePeConComponent.ReadMonitoringStatus(out monitoringStatus);
                if (canOK && monitoringStatus == (int)MTBMonitoring.MainCtrlActiv)
                {
                    StartMonitoring("MainCtrl");
                }
                if (canOK == false)
                {
                    ConfigurationHasChanged = true;
                    TraceConfigChanged("Communication error", "", "");
                    return false;
                }
            }
            catch (Exception exc)
            {
                ConfigurationHasChanged = true;
                throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.ControlWareMissMatch, exc);
            }
            return true;
        }
        /// <summary>
        /// The range is checked against the AD limits m_MinPositionADValue..m_MaxPositionADValue,
        /// after the base check. The target is stored and announced before the class 0x19 set frame
        /// is sent, so listeners see the new target even if sending fails. The frame carries the
        /// CAN ID and the position as one byte.
        /// </summary>
        public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            if (!base.SetPositionCmd(position, mode, timeout))
            {
                return false;
            }

            if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
            {
                return false;
            }

            m_TargetPosition = position;
            OnTargetPositionChanged(position);

            byte[] args = MTBTool.ConvertCan29Data((byte)m_CanID, (byte)position);
            bool retval = this.SendMessage((short)0x19, (short)0xb0, m_SubID, args);
            if (retval == false)
            {
                return false;
            }
            retval = DoSynchronous(mode, timeout);
            if (retval == false)
            {
                return false;
            }

            return retval;
        }

        /// <summary>
        /// Without motorization the cached m_Position is returned and nothing is sent. A failed
        /// read returns -1. Otherwise the position is byte 1 of the reply.
        /// </summary>
        public override int ReadPosition()
        {
            if (m_Motorization == MTBMotorization.None)
            {
                return m_Position;
            }

            object msgAnswer;
            byte[] args = { (byte)m_CanID };

            if (this.SendReadMessage(0x18, 0xb0, m_SubID, args, out msgAnswer) == false)
            {
                return -1;
            }

            return ((byte[])msgAnswer)[1];
        }

        /// <summary>
        /// Base monitoring is started first, then the PeCon controller's. The position is then read
        /// once so the cached value is current before updates arrive.
        /// </summary>
        public override bool StartMonitoring(string clientID)
        {
            if (base.StartMonitoring(clientID) == false)
            {
                return false;
            }
            if (m_BasePeConComponent.StartMonitoring(clientID) == false)
            {
                return false;
            }
            UpdatePosition(ReadPosition());
            return true;
        }

        public override bool StopMonitoring(string clientID)
        {
            if (base.StopMonitoring(clientID) == false)
            {
                return false;
            }
            if (m_BasePeConComponent.StopMonitoring(clientID) == false)
            {
                return false;
            }    
            return true;
        }   
    }
    /// <summary>
    /// Uses sub 0x24, the same value the base constructor sets.
    /// </summary>
    public class MTBCtrlIncubationCO2FanPeCon : MTBCtrlIncubationFanPeCon
    {
        public MTBCtrlIncubationCO2FanPeCon(MTBCtrlDevice device)
            : base(device)
        {
            m_SubID = 0x24;
        }
    }
    /// <summary>
    /// Sub 0x23 addresses the air heater fan instead of the base default.
    /// </summary>
    public class MTBCtrlIncubationAirHeaterFanPeCon : MTBCtrlIncubationFanPeCon
    {
        public MTBCtrlIncubationAirHeaterFanPeCon(MTBCtrlDevice device)
            : base(device)
        {
            m_SubID = 0x23;
        }
    }
    /// <summary>
    /// Differs from MTBCtrlDeviceIbidi only in the application name it sets.
    /// </summary>
    public class MTBCtrlDevicePeCon : MTBCtrlCan29Device
    {
        public MTBCtrlDevicePeCon(MTBCtrlRoot root) : base(root)
        {
            m_ApplicationNameDefine = "Pe";
        }
    }
    public class MTBCtrlDeviceIbidi : MTBCtrlCan29Device
    {
        public MTBCtrlDeviceIbidi(MTBCtrlRoot root)
            : base(root)
        {
            m_ApplicationNameDefine = "ibidi";
        }
    }
    /// <summary>
    /// Changer with 1-based positions, always addressed at MTBCtrlIncubationChannel.MainAdd. It
    /// accepts both 0xb0 and 0xb1 frames and routes locking through the PeCon component.
    /// </summary>
    public class MTBCtrlTemperatureSwitchPeCon : MTBCtrlCan29Changer, IMTBIncubationTemperatureSwitch
    {
        private MTBCtrlComponentPeCon m_BasePeConComponent;
        public MTBCtrlTemperatureSwitchPeCon(MTBCtrlDevice device)
            : base(device)
        {
            m_BasePeConComponent = new MTBCtrlComponentPeCon(this);
        }
        protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
        {
            byte[] tmpMsg = null;
            if (message != System.DBNull.Value)
                tmpMsg = (byte[])message;

            if (tmpMsg == null || tmpMsg.Length == 0)
                return;

            if ((tmpMsg[0] != m_CanID && tmpMsg[0] != 0) || msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || sourceAddr != ((MTBCtrlCanPortDevice)m_Device).CanNodeAddress || (cmdNr != 0xb0 && cmdNr != 0xb1))
                return;

            switch (cmdClass)
            {
                // An unsolicited position report also counts as settled when no target is pending,
                // which m_TargetPosition signals with Int32.MinValue. While a move is pending,
                // only the class 9 reply settles it.
                case 7:  // Position
                    {
                        if (cmdSubNr == (short)MTBCtrlIncubationChannel.MainAdd)
                        {
                            UpdatePosition(tmpMsg[1]);
                            if (m_TargetPosition == Int32.MinValue)
                            {
                                UpdateSettled(tmpMsg[1]);
                            }
                        }
                        break;
                    }
                case 9:  // SetPosition
                    {
                        if (cmdSubNr == (short)MTBCtrlIncubationChannel.MainAdd)
                        {
                            UpdatePosition(tmpMsg[1]);
                            UpdateSettled(tmpMsg[1]);
                            m_SettledEvent.Set();
                            m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
                        }
                        break;
                    }
                default:
                    break;
            }
        }
        /// <summary>
        /// When monitoring is active, the status comes from the component after StartMonitoring has
        /// run. Otherwise it is read directly. The status is processed only if every bus step
        /// succeeded. A failure marks the configuration changed and returns false.
        /// </summary>
        public override bool InitFromHardware()
        {
            if (base.InitFromHardware() == false)
            {
                return false;
            }

            try
            {
                int monitoringStatus = 0;
                bool canOK = m_BasePeConComponent.ReadMonitoringStatus(out monitoringStatus);

                if (canOK == true)
                {
                    if (monitoringStatus == (int)MTBMonitoring.MainCtrlActiv)
                    {
                        StartMonitoring("MainCtrl");
                        monitoringStatus = m_BasePeConComponent.Status;
                    }
                    else
                    {
                        canOK = m_BasePeConComponent.ReadStatus(out monitoringStatus);
                    }
                }

                if (canOK == true)
                {
                    m_BasePeConComponent.ProcessStatus(monitoringStatus);
                }

                if (canOK == false)
                {
                    ConfigurationHasChanged = true;
                    TraceConfigChanged("Communication error", "", "");
                    return false;
                }
            }
            catch (Exception exc)
            {
                ConfigurationHasChanged = true;
                throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"), MTBExceptionCode.ControlWareMissMatch, exc);
            }

            return true;
        }

        protected override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
        {
            if (!base.SetPositionCmd(position, mode, timeout))
            {
                return false;
            }

            int posCurrent;
            if (IsMonitoring == true)
                posCurrent = m_Position;
            else
                posCurrent = ReadPosition();

            // Relative moves start from the pending target if there is one, otherwise from the
            // current position, and wrap into 1..m_MaxPosition. C#'s remainder keeps the sign of
            // the left operand, hence the fix-up. With max 6: 5+3 gives 8%6 = 2, 2-5 gives -3,
            // which becomes 3, and 6+0 gives 0, which becomes 6.
            int targetPos = position;
            if ((mode & MTBCmdSetModes.Relative) != 0)
            {
                if (m_TargetPosition != Int32.MinValue)
                    targetPos = m_TargetPosition + position;
                else
                    targetPos = posCurrent + position;

                targetPos = targetPos % m_MaxPosition;
                if (targetPos <= 0)
                    targetPos += m_MaxPosition;
            }

            if (targetPos <= 0 || targetPos > MaxPosition)
            {
                return false;
            }
            // A move to the current position sends nothing and returns false.
            if (targetPos == posCurrent)
            {
                return false;
            }	


            m_TargetPosition = targetPos;
            OnTargetPositionChanged((short)targetPos);

            byte[] args = MTBTool.ConvertCan29Data((byte)m_CanID, (byte)targetPos);

            if (SendMessage((short)0x19, (short)0xb0, (short)MTBCtrlIncubationChannel.MainAdd, args) == false)
                return false;

            if (DoSynchronous(mode, timeout) == false)
                return false;

            return true;
        }

        /// <summary>
        /// Reads at MainAdd with a class 0x18 read. It returns -1 on a failed read and the cached
        /// m_Position when not motorized.
        /// </summary>
        public override int ReadPosition()
        {
            if (m_Motorization == MTBMotorization.None)
            {
                return m_Position;
            }

            object msgAnswer;
            byte[] args = { (byte)m_CanID };

            if (this.SendReadMessage(0x18, 0xb0, (short)MTBCtrlIncubationChannel.MainAdd, args, out msgAnswer) == false)
            {
                return -1;
            }

            return ((byte[])msgAnswer)[1];
        }  
     
        /// <summary>
        /// After both monitoring layers start, the position and the controller status are refreshed
        /// so the component begins from current values. A failed status read makes the whole call
        /// return false, even though monitoring is already running.
        /// </summary>
        public override bool StartMonitoring(string clientID)
        {
            if (base.StartMonitoring(clientID) == false)
            {
                return false;
            }

            if (m_BasePeConComponent.StartMonitoring(clientID) == false)
            {
                return false;
            }

            UpdatePosition(ReadPosition());

            int status;
            if (m_BasePeConComponent.ReadStatus(out status) == false)
            {
                return false;
            }

            m_BasePeConComponent.ProcessStatus(status); 

            return true;
        }

        public override bool StopMonitoring(string clientID)
        {
            if (base.StopMonitoring(clientID) == false)
            {
                return false;
            }

            if (m_BasePeConComponent.StopMonitoring(clientID) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Locking is handled only by the PeCon component. The base Lock is not called.
        /// </summary>
        public override bool Lock(string clientID)
        {
            return m_BasePeConComponent.Lock(clientID);
        }
        public override bool Unlock(string clientID)
        {
            return m_BasePeConComponent.Unlock(clientID);
        }

    }
}
