/*
 * Wraps a component so it can send CAN29 messages through its device's CAN port: it subscribes to
 * and unsubscribes from monitoring, sets the lock state, and reads the positioning and monitoring
 * states. Lock and Unlock keep the component's LockerClientID, IsLocked and OnMTBLockingChanged in
 * step, and the "MainCtrl" client never causes a hardware message. ReadStatus and ProcessStatus
 * both write the cached status that Status exposes. ProcessStatus compares each status with the
 * one it handled before to catch the 1024 bit clearing, and then signals
 * StatusMotorMovingClearedEvent. OnCan29Error maps CAN29 event codes to component errors.
 */
using System;
using System.Threading;
using System.Reflection;
using log4net;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl {
public class MTBCtrlCan29StandAloneServoComponent {	// to get use of same CAN29 functionality like in continual servos
	#region  ---members---

	private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	private MTBCtrlComponent m_MTBCtrlComponent;
	private short m_CmdNr;										// command number at axis for start/stop monitoring
	private UInt16 m_Status;
	/// <summary>
	/// Status from the previous ProcessStatus call, used only for edge detection; it starts at 0,
	/// so the first call can never report a clearing.
	/// </summary>
	private UInt16 m_ProcessedStatus;
	protected bool m_UseMultipleClientMonitoring;				// use multiple client monitoring mode

	/// <summary>
	/// Set by ProcessStatus when the 1024 bit clears; an AutoResetEvent releases one waiter and
	/// then resets itself. If the setter replaces it, later signals go to the new instance.
	/// </summary>
	private System.Threading.AutoResetEvent m_StatusMotorMovingClearedEvent;
	#endregion

	#region  ---constructor---
	public MTBCtrlCan29StandAloneServoComponent(MTBCtrlComponent mtbComponent, short cmdNr) {
		m_MTBCtrlComponent = mtbComponent;
		m_CmdNr = cmdNr;
		m_Status = 0;
		m_ProcessedStatus = 0;
		m_UseMultipleClientMonitoring = false;
		m_StatusMotorMovingClearedEvent = new System.Threading.AutoResetEvent(false);
	}
	#endregion

	#region  ---properties---
	public System.Threading.AutoResetEvent StatusMotorMovingClearedEvent {
		get {
			return m_StatusMotorMovingClearedEvent;
		}
		set {
			m_StatusMotorMovingClearedEvent = value;
		}
	}
	public UInt16 Status {
		get {
			return m_Status;
		}
	}
	public bool UseMultipleClientMonitoring {
		get {
			return m_UseMultipleClientMonitoring;
		}
		set {
			m_UseMultipleClientMonitoring = value;
		}
	}
	/// <summary>
	/// The cast throws InvalidCastException if the component's device is not an
	/// MTBCtrlCanPortDevice.
	/// </summary>
	private MTBCtrlCanPortDevice Device {
		get {
			return (MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device;
		}
	}
	#endregion

	#region  ---public functions---
	// start monitoring
	public bool StartMonitoring(string clientID) {
		byte[] data = null;

		// The main controller needs no subscription, so this reports success without sending
		// anything.
		if (clientID == "MainCtrl") {
			return true;
		}
		// Payload: CAN id, the positioning state in byte 1, 0, the monitoring interval, the
		// positioning state in byte 4, and the process id.
		data = new byte[6];				
		data[0] = (byte)m_MTBCtrlComponent.CanID;
		data[1] = 18;					// <18> positioning state on release of break
		data[2] = 0;
		data[3] = m_MTBCtrlComponent.MonitoringInterval;
		data[4] = 16;					// <16> positioning state on arrival in position
		data[5] = (byte)Device.CanProcID;
		// The result is only whether SendMessage succeeded; no reply is read.
		return Device.CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)Device.CanNodeAddress, 
											(short)CZCOMServerLib.CZCOM_NodeType.CZCOM_NODE_ECU, (short)CZCOMServerLib.CZCOM_CMDID.CZCAN_CMD_EXT, this.m_CmdNr, 
											(short)CZCOMServerLib.CAN29_CMD.CAN29_CMD_MONITORING_SUBSCRIPTION, Device.CanProcID, data);
	}									
	
	// stop monitoring
	public bool StopMonitoring(string clientID) {
		byte[] data = null;

		if (clientID == "MainCtrl") {
			return true;
		}
		data = new byte[6];				
		data[0] = (byte)this.m_MTBCtrlComponent.CanID;
		// Byte 1 is 0 here instead of 18; otherwise the message matches the subscription sent by
		// StartMonitoring.
		data[1] = 0;					
		data[2] = 0;
		data[3] = this.m_MTBCtrlComponent.MonitoringInterval;
		data[4] = 16;					// <16> positioning state on arrival in position
		data[5] = (byte)Device.CanProcID;
		return Device.CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)Device.CanNodeAddress, 
											(short)CZCOMServerLib.CZCOM_NodeType.CZCOM_NODE_ECU, (short)CZCOMServerLib.CZCOM_CMDID.CZCAN_CMD_EXT, this.m_CmdNr, 
											(short)CZCOMServerLib.CAN29_CMD.CAN29_CMD_MONITORING_SUBSCRIPTION, Device.CanProcID, data);
	}									

	// lock axis
	public bool Lock(string clientID) {
		byte[] data;
		object messageTrans = null;

		if (log.IsDebugEnabled) {
			log.Debug("Lock ID " + clientID);
		}

		bool mainCtrlClient = (clientID == "MainCtrl");
				
		// When already locked, "MainCtrl" gets true, the current locker gets false with no state
		// change or event, and any other client gets an exception.
		if (m_MTBCtrlComponent.IsLocked) {
			if (mainCtrlClient) {
				return true;
			} else if (m_MTBCtrlComponent.LockerClientID == clientID) {
				return false;
			} else {
				throw new MTBException(MTBResource.Instance.GetResString("errAlreadyLocked"), MTBCtrlError.MTB0401_MIC_COMPONENT_ALREADY_LOCKED);
			}
		} else {
			// Unknown clients are rejected before any message is sent; "MainCtrl" is exempt from
			// this check.
			if (!mainCtrlClient && !m_MTBCtrlComponent.MTBClientMgr.Contains(clientID)) {
				throw new MTBException(MTBResource.Instance.GetResString("errClientNotAvailable"), MTBCtrlError.MTB0402_MIC_CLIENT_NOT_AVAILABLE, new object[] {clientID});
			}
			// hardware lock at axis
			if ((m_MTBCtrlComponent.Accessibility & (MTBCtrlAccessibility.ReadWrite | MTBCtrlAccessibility.HardwareControl)) != 0 && !mainCtrlClient) {
				// lock axis
				data = new byte[2];
				data[0] = (byte)this.m_MTBCtrlComponent.CanID;
				data[1] = 0x01;						
				// lock axis with lock state command (97)	
				Device.CanPort.SendReadCan29Msg((short)Device.CanNodeAddress, 
												  (short)CZCOMServerLib.CZCOM_NodeType.CZCOM_NODE_ECU, 
												  25, 
												  this.m_CmdNr, 
												  (short)CZCOMServerLib.CAN29_CMD.CAN29_CMD_SET_LOCKSTATE, 
												  data,  
												  out messageTrans, Device.CanProcID, 0);
			}
		}
		// Reached on every successful new lock, so "MainCtrl" can itself become the recorded
		// locker.
		m_MTBCtrlComponent.LockerClientID = clientID;
		m_MTBCtrlComponent.IsLocked = true;
		m_MTBCtrlComponent.OnMTBLockingChanged(true);
		return true;
	}

	// unlock axis
	public bool Unlock(string clientID) {
		byte[] data;
		object messageTrans = null;

		if (log.IsDebugEnabled) {
			log.Debug("Unlock ID " + clientID);
		}

		bool mainCtrlClient = (clientID == "MainCtrl");

		// "MainCtrl" may unlock no matter who holds the lock; other clients only if
		// IsLockedForClient confirms them.
		if (!mainCtrlClient && !m_MTBCtrlComponent.IsLockedForClient(clientID)) {
			return false;
		}
		// hardware unlock at axis
		if ((m_MTBCtrlComponent.Accessibility & (MTBCtrlAccessibility.ReadWrite | MTBCtrlAccessibility.HardwareControl)) != 0 && !mainCtrlClient) {
			// unlock axis
			data = new byte[2];
			data[0] = (byte)m_MTBCtrlComponent.CanID;
			data[1] = 0x00;						
			// unlock axis with lock state command (97)	
			Device.CanPort.SendReadCan29Msg((short)Device.CanNodeAddress, 
											(short)CZCOMServerLib.CZCOM_NodeType.CZCOM_NODE_ECU, 
											25, 
											this.m_CmdNr,
											(short)CZCOMServerLib.CAN29_CMD.CAN29_CMD_SET_LOCKSTATE, 
											data,  
											out messageTrans, Device.CanProcID, 0);
		}
		// The locker is cleared to an empty string rather than null.
		m_MTBCtrlComponent.LockerClientID = "";
		m_MTBCtrlComponent.IsLocked = false;
		m_MTBCtrlComponent.OnMTBLockingChanged(false);
		return true;
	}

	// read status
	public bool ReadStatus(out UInt16 status) {
		object messageTrans;
		byte[] data;

		// On a failed send, status stays 0 and the cached m_Status is left unchanged.
		status = 0;
		data = new byte[1];
		data[0] = (byte)this.m_MTBCtrlComponent.CanID;

		if (!Device.CanPort.SendReadCan29Msg((short)Device.CanNodeAddress, 
												(short)CZCOMServerLib.CZCOM_NodeType.CZCOM_NODE_ECU, 
												(short)CZCOMServerLib.CZCOM_CMDID.CZCAN_CMD_READ, 
												this.m_CmdNr, 
												(short)CZCOMServerLib.CAN29_CMD.CAN29_GET_POSITIONINGSTATE, 
												data, 
												out messageTrans,Device.CanProcID, 0)) {
			return false;
		}
		// The 16-bit value is decoded from the reply starting at index 1 and is also cached for
		// the Status property.
		status = MTBTool.ConvertCan29UShort((byte[])messageTrans, 1);
		m_Status = status;
		return true;
	}
    
	// read monitoring status
	public bool ReadMonitoringStatus(out int status) {
		object messageTrans;
		byte[] data;

		status = 0;
		data = new byte[1];
		data[0] = (byte)this.m_MTBCtrlComponent.CanID;

		// In multiple mode the reply is an array of byte arrays, and status becomes 1 if any entry
		// has 16 at index 4. For example, entries with 0 and 16 there give 1, and none with 16
		// gives 0.
		if (m_UseMultipleClientMonitoring) {
			if (!((MTBCtrlCan29Device)this.m_MTBCtrlComponent.Device).SendReadMultipleCan29Msg((short)Device.CanNodeAddress, 
											(short)CZCOMServerLib.CZCOM_NodeType.CZCOM_NODE_ECU, 
											(short)CZCOMServerLib.CZCOM_CMDID.CZCAN_DDIT, 
											this.m_CmdNr, 
											(short)CZCOMServerLib.CAN29_CMD.CAN29_CMD_MONITORING_SUBSCRIPTION, 
											data, 
											out messageTrans,Device.CanProcID, 0)) {
				return false;
			}
			if (messageTrans == null) {
				return false;
			}
			foreach (object transResult in (object[])messageTrans) {
				if (((byte[])transResult)[4] == 16) {
					status = 1;
					break;
				}
			}
		} else {
			if (!Device.CanPort.SendReadCan29Msg((short)Device.CanNodeAddress, 
											(short)CZCOMServerLib.CZCOM_NodeType.CZCOM_NODE_ECU, 
											(short)CZCOMServerLib.CZCOM_CMDID.CZCAN_CMD_READ, 
											this.m_CmdNr, 
											(short)CZCOMServerLib.CAN29_CMD.CAN29_CMD_MONITORING_SUBSCRIPTION, 
											data,  
											out messageTrans,Device.CanProcID, 0)) {
				return false;
			}
			if (messageTrans == null) {
				return false;
			}
			// The single-reply path returns the raw byte at index 1, not a 0/1 flag like the
			// multiple path.
			status = ((byte[])messageTrans)[1];
		}
		return true;
	}
    
	// process status in case of a processed monitoring event from axis
	public void ProcessStatus(UInt16 status, bool alsoSettled) {
		this.m_Status = status;
		// Fires only on a falling edge of the 1024 bit: a previous 0x0400 and a new 0x0000 trigger
		// it, while two set values or two clear values do not. The cast throws if the component is
		// not an MTBCtrlContinual.
		if (((status & 1024) == 0) && (this.m_ProcessedStatus & 1024) > 0) {
			this.m_MTBCtrlComponent.UpdateSettled(((MTBCtrlContinual)m_MTBCtrlComponent).Position);
			this.m_StatusMotorMovingClearedEvent.Set();
			// NotBusy is reported only when the component's busy flags lack Busy.
			if ((this.m_MTBCtrlComponent.IsBusyState & BusyState.Busy) == 0) {
				this.m_MTBCtrlComponent.Device.UpdateComponentIsBusy(m_MTBCtrlComponent.ID, BusyState.NotBusy);
			}
		}
		// Stored after the check so the next call compares against this status.
		this.m_ProcessedStatus = status;
	}

	// can29 error occurred
	public void OnCan29Error(byte errorCode, object data) {
		string errorMsg;
		MTBExceptionCode mtbExceptionCode = MTBCtrlError.MTB1041_MIC_AXIS_CAN_ERROR_DEFAULT;

		try {
			// Codes outside the listed events fall to default, which formats the code as two hex
			// digits; 42 becomes "2A".
			switch ((CZCOMServerLib.CAN29_EVENT)errorCode) {
				case CZCOMServerLib.CAN29_EVENT.CAN29_EVENT_NO_INDEX_FOUND: {
					errorMsg = string.Format(MTBResource.Instance.GetResString("errNoIndexFound"), data);
					mtbExceptionCode = MTBCtrlError.MTB1073_MIC_AXIS_CAN_NO_INDEX_FOUND;
					break;
				}
				case CZCOMServerLib.CAN29_EVENT.CAN29_EVENT_POSITIONINGCOMMAND_NOT_EXECUTABLE: {
					errorMsg = string.Format(MTBResource.Instance.GetResString("errPositioningCommandAborted"), data);
					mtbExceptionCode = MTBCtrlError.MTB1046_MIC_AXIS_CAN_POSITIONING_COMMAND_ABORTED;
					break;
				}
				case CZCOMServerLib.CAN29_EVENT.CAN29_EVENT_COMMAND_NOT_EXECUTED: {
					errorMsg = string.Format(MTBResource.Instance.GetResString("errCommandNotAllowed"), data);
					mtbExceptionCode = MTBCtrlError.MTB1044_MIC_AXIS_CAN_COMMAND_NOT_ALLOWED;
					break;
				}
				case CZCOMServerLib.CAN29_EVENT.CAN29_EVENT_DEVICE_NOT_INIT: {
					errorMsg = string.Format(MTBResource.Instance.GetResString("errDeviceNotInitialized"), data);
					mtbExceptionCode = MTBCtrlError.MTB1042_MIC_AXIS_CAN_DEVICE_NOT_INITIALIZED;
					break;
				}
				default: {
					errorMsg = string.Format(MTBResource.Instance.GetResString("errCan29"), errorCode.ToString("X2"));
					mtbExceptionCode = MTBCtrlError.MTB1041_MIC_AXIS_CAN_ERROR_DEFAULT;
					break;
				}
			}
			m_MTBCtrlComponent.OnMTBError(mtbExceptionCode, errorMsg.ToString());
		}
		catch {
			;
		}
	}
	
	#endregion
} // class
} // namespace
