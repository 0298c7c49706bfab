/*
 * Drives a CAN29 lamp unit over the owning device's CanPort, with the same target CAN node and
 * processor ID on every call. Commands are sent from the Set and Read methods, and unsolicited
 * replies come back through AnalyseMessage. AnalyseMessage updates position, busy state and the
 * settle event, and passes status words to the shared AxioImagerD1 component. A set command resets
 * m_SettledEvent, marks the unit busy and sends the request, then hands off to DoSynchronous. A
 * class-9 reply later sets the event and clears busy. InitFromHardware checks the hardware's max
 * position and motorization against the configured values and fails on any mismatch.
 */
using System;
using System.Reflection;
using System.Xml;
using BelbeNia;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{	
	public class MTBCtrlLampAxioImagerD1 : MTBCtrlCan29Lamp
	{
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Shared helper built with this lamp and 0xA2. It reads and processes status words, reads
		/// the monitoring status and runs InitUnits.
		/// </summary>
		private MTBCtrlComponentAxioImagerD1 m_BaseAxioImagerD1Component;		

		public MTBCtrlLampAxioImagerD1(MTBCtrlDevice device) : base(device)
		{
			m_BaseAxioImagerD1Component = new MTBCtrlComponentAxioImagerD1(this, 0xA2);
			// This lamp has no remote control but supports both 3200K switching and on/off.
			m_HasRemote = false;
			m_Has3200K = true;
			m_HasOnOff = true;
		}
		protected override void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message)
		{													
			//convert message to data array
			byte[] data = null;			
			// A message without payload arrives as DBNull, so data stays null and the method
			// returns.
			if (message != DBNull.Value)
			{
				data = (byte[])message;
			}

			if (data == null || data.Length == 0)
				return;

			//Filter message from other lamps
			if ((data[0] != m_CanID && data[0] != 0) || msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || sourceAddr != (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress	|| cmdNr != 0xA2)
				return;
			// Only payloads whose first byte is this CanID or 0 reach this point. They must also
			// be CAN29, sent from this device's node, and carry cmdNr 0xA2.
			switch (cmdClass)
			{
				case 7:
					switch (cmdSubNr)
					{
						// Busy is OR'd into the current m_IsBusy, so other flags already set are
						// kept.
						case 1: //busy
							//Update BusyState							
							m_Device.UpdateComponentIsBusy(m_ID, m_IsBusy | BusyState.Busy);							
							break;
                        case 2: //position request
							//Update Position
							UpdatePosition(MTBTool.ConvertCan29Short(data, 1));
							break;
						case 3: //failure
							// The error code at payload offset 1 goes to UpdateSettled. Busy is
							// cleared to NotBusy only when the Busy bit is not currently set.
							var error = MTBTool.ConvertCan29Short(data, 1);
							UpdateSettled(error);
							//Update BusyState
							if ((m_IsBusy & BusyState.Busy) != BusyState.Busy)
								m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
							break;
						case 4: //Status
							int status = 0;
							// A payload longer than 3 bytes carries a 32-bit status from offset 1;
							// shorter ones carry a 16-bit status. For example, 5 bytes are read as
							// a long and 3 bytes as a short.
							if (data.Length > 3)
							{
								status = MTBTool.ConvertCan29Long(data, 1);
							}
							else
							{
								status = MTBTool.ConvertCan29Short(data, 1);
							}

							m_BaseAxioImagerD1Component.ProcessStatus(status, false);
							break;						
					}
					break;
				case 9:
					// Subcommand 1 or 0x95 completes the wait started by Set3200KCmd or
					// SetOnOffCmd, which reset this event before sending.
					if (cmdSubNr == 1 || cmdSubNr == 0x95) //Lamp3200ON or OFF reached
					{
						//Signal settled
						m_SettledEvent.Set();
						//Update BusyState
						m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
					}
                    break;
				// Class 8 replies, like any class not listed here, are ignored.
				case 8:
					break;
			}
		}
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");
			// Runs before the simulation setup, which reads CanID, m_Motorization and the four AD
			// values.
			base.InitFromXML(node, toCompare);
			try
			{
				//Simulation
				InitSimulationComponent(node, new object[]{m_Device.SimulationDevice, CanID.ToString(),((int)m_Motorization).ToString(), (short)m_MinPositionADValue, (short)m_MaxPositionADValue, (short)m_TypADDeviation, (short)m_MaxADDeviation}
			);
			}
			catch (System.Exception ex)
			{
				// Any failure is rethrown as a config-file error that names this lamp.
				throw new MTBException(MTBResource.Instance.GetResString(MTBResourceErrors.ERR_CONFIGFILE_KEY), MTBResourceErrors.ERR_CONFIGFILE, ex, new object[] { "LampAxioImagerD1 \"" + Name + "\"" });
			}
		}
		public override bool InitFromHardware()
		{
			if (!base.InitFromHardware())
				return false;
			//Send Init to read current parameters
			//Read MaxPosition, Motorization and status from hardware					
			try
			{
				int value = 0;
				//Send Read Max Position Command
				byte[] can29Data = { (byte)m_CanID };
				object outData;
				// Subcommand 0x05 reads the hardware max position, a short at reply offset 1.
				var result = ((MTBCtrlCanPortDevice)m_Device).CanPort.SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, 0x10, 0x18, 0xa2, 0x05, can29Data, out outData, ((MTBCtrlCanPortDevice)m_Device).CanProcID, 0);
				if (result)
				{
					value = MTBTool.ConvertCan29Short((byte[])outData, 1);
					// A mismatch marks the configuration as changed and aborts initialisation. If
					// the read itself fails, the status steps below are skipped, but InitUnits
					// still runs and alone decides the outcome.
					if (value != m_MaxPositionADValue)
					{
						ConfigurationHasChanged = true;
						TraceConfigChanged("MaxPosition", value.ToString(), m_MaxPositionADValue.ToString());
						return false;
					}
				}

				//Read MonitoringStatus
				if (result)
				{
					result = m_BaseAxioImagerD1Component.ReadMonitoringStatus(out value);
				}
				if (result)
				{
					// When monitoring status is 1, monitoring is started and the component's
					// cached Status is used. Otherwise the status is read directly.
					if (value == 1)
					{
						//Start Monitoring
						StartMonitoring("MainCtrl");
						//read current status
						value = m_BaseAxioImagerD1Component.Status;
					}
					else
					{						
						result = m_BaseAxioImagerD1Component.ReadStatus(out value);
					}
				}
				if (result)
				{
					//Check Motorization
					int tmp;
					// Motorization sits in bits 1-2 and busy in bit 10. For status 0x404,
					// (0x404>>1)&3 = 2 gives the motorization, and bit 0x400 is set, so the unit
					// is Busy.
					if ((tmp = ((value >> 1) & 0x3)) != (int)m_Motorization)
					{
						ConfigurationHasChanged = true;
						TraceConfigChanged("Motorization", tmp.ToString(), m_Motorization.ToString());
						return false;
					}
					
					//IsBusy
					tmp = (value >> 10) & 0x1;
					m_Device.UpdateComponentIsBusy(m_ID, (tmp == 0x1) ? BusyState.Busy : BusyState.NotBusy);
					m_BaseAxioImagerD1Component.ProcessStatus(value, false);
				}
				//InitAdapter
				result = m_BaseAxioImagerD1Component.InitUnits();
				if (!result)
				{
					ConfigurationHasChanged = true;
					TraceConfigChanged("Communication error", "", "");
					return false;
				}				
			}
			catch (Exception ex)
			{
				// Any exception marks the configuration as changed and is rethrown as an
				// init-from-hardware error.
				ConfigurationHasChanged = true;
				throw new MTBException(MTBResource.Instance.GetResString(MTBResourceErrors.ERR_INITFROMHW_KEY), MTBResourceErrors.ERR_INITFROMHW, ex);
			}
			return true;
		}
		public override bool SetPositionCmd(int position, MTBCmdSetModes mode, int timeout)
		{
			if (!base.SetPositionCmd(position, mode, timeout))
				return false;

			//Check if target position in software limits
			if (position < m_MinPositionADValue || position > m_MaxPositionADValue)
			{
				// Limits are inclusive. An out-of-range position is rejected before the target is
				// touched.
				return false;
			}
			// The target is stored and announced before sending, so it stays set even if the send
			// below fails.
			m_TargetPosition = position;

			//Set TargetPosition;
			OnTargetPositionChanged(position);
			// The payload is the CanID byte followed by the position as a short.
			byte[] can29Data = MTBTool.ConvertCan29Data(new object[] { (byte)m_CanID, (short)position });

			if (!((MTBCtrlCanPortDevice)m_Device).CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, 0x10, 0x19, 0xa2, 0x01, ((MTBCtrlCanPortDevice)m_Device).CanProcID, can29Data))
				return false;
			return DoSynchronous(mode, timeout);
		}	
		public override int ReadPosition()
		{
			//No motorized unit
			if (m_Motorization == MTBMotorization.None)
				return m_Position;
			//Motorized
			object outData;
			// A lamp without motorization returns the cached m_Position without any bus traffic. A
			// failed read returns -1.
			byte[] can29Data = new byte[1] {(byte)m_CanID};
			if (!((MTBCtrlCanPortDevice)m_Device).CanPort.SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, 0x10, 0x18, 0xa2, 0x01, can29Data, out outData, ((MTBCtrlCanPortDevice)m_Device).CanProcID, 0))
				return -1;
			return  MTBTool.ConvertCan29Short((byte[])outData, 1);					
		}		
		protected override bool Set3200KCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
		{
			// The event is reset before sending so that an earlier settle cannot satisfy this
			// wait. Busy is set first and cleared again if the send fails.
			m_SettledEvent.Reset();
			//Update BusyState
			m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);			
			// Payload byte 2 means On and 1 means Off. SetOnOffCmd uses the same subcommand 0x95
			// with 1 for On and 0 for Off.
			byte[] can29Data = new byte[2] { (byte)m_CanID, (byte)((onOff == MTBOnOff.On) ? 2 : 1)};
			if (!((MTBCtrlCanPortDevice)m_Device).CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, 0x10, 0x19, 0xa2, 0x95, ((MTBCtrlCanPortDevice)m_Device).CanProcID, can29Data))
			{
				//Update BusyState
				m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
				return false;
			}
			return DoSynchronous(mode, timeout);
		}
		protected override bool SetOnOffCmd(MTBOnOff onOff, MTBCmdSetModes mode, int timeout)
		{
			m_SettledEvent.Reset();
			//Update BusyState
			m_Device.UpdateComponentIsBusy(m_ID, BusyState.Busy);
			byte[] can29Data = new byte[2] { (byte)m_CanID, (byte)((onOff == MTBOnOff.On) ? 1 : 0) };
			if (!((MTBCtrlCanPortDevice)m_Device).CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, 0x10, 0x19, 0xa2, 0x95, ((MTBCtrlCanPortDevice)m_Device).CanProcID, can29Data))
			{
				//Update BusyState
				m_Device.UpdateComponentIsBusy(m_ID, BusyState.NotBusy);
				return false;
			}
			return DoSynchronous(mode, timeout);
		}
		protected override MTBOnOff Read3200K()
		{
			object outData;
			byte[] can29Data = new byte[1] { (byte)m_CanID};
			if (!((MTBCtrlCanPortDevice)m_Device).CanPort.SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, 0x10, 0x18, 0xa2, 0x95, can29Data, out outData, ((MTBCtrlCanPortDevice)m_Device).CanProcID, 0))
				return MTBOnOff.Off;

			// Only reply byte 1 equal to 2 counts as On. A failed read reports Off.
			if (((byte[])outData)[1] != 0x02)
				return MTBOnOff.Off;
			else
				return MTBOnOff.On;
		}
		protected override MTBOnOff ReadOnOff()
		{
			object outData;
			byte[] can29Data = new byte[1] { (byte)m_CanID };
			if (!((MTBCtrlCanPortDevice)m_Device).CanPort.SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress, 0x10, 0x18, 0xa2, 0x95, can29Data, out outData, ((MTBCtrlCanPortDevice)m_Device).CanProcID, 0))
				return MTBOnOff.Off;

			// Any nonzero reply byte 1 counts as On. A failed read reports Off.
			if (((byte[])outData)[1] == 0)
				return MTBOnOff.Off;
			else
				return MTBOnOff.On;
		}
		public override bool StartMonitoring(string clientID)
		{
			if (!base.StartMonitoring(clientID))
				return false;
			// Refreshes the position, then the status, passing true to ProcessStatus where the
			// other calls pass false.
			UpdatePosition(ReadPosition());
			int value;
			if (!m_BaseAxioImagerD1Component.ReadStatus(out value))
				return false;
			m_BaseAxioImagerD1Component.ProcessStatus(value, true);
			return true;
		}
    }
}
