/*
 * Wraps the CAN link of an MTBCtrlComponent so that a changer can start and stop monitoring, read
 * its device, monitoring, shutter and port expander status, and hold lock state on the component.
 * Each request casts the component's Device to MTBCtrlCanPortDevice and calls SendReadCan29Msg. A
 * failed send or a null answer gives false. When the answer is long enough, an error word at a
 * fixed offset is checked, and a nonzero value is passed to OnCan29Error before false is returned.
 * Successful status reads update cached fields that the properties expose. The client ID
 * "MainCtrl" skips the monitoring messages and bypasses the lock ownership rules.
 */
using System;
using BelbeNia;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Summary description for BaseChangerComponentKoppelmodul.
	/// </summary>
	public class MTBRTCtrlChangerComponentKoppelmodul  
	{
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	
		#region Private Vars

		/// <summary>
		/// Owner of the lock state that Lock and Unlock change. Its Device must be an
		/// MTBCtrlCanPortDevice, or every CAN method fails its cast with InvalidCastException.
		/// </summary>
		private MTBCtrlComponent m_MTBCtrlComponent;

		/// <summary>
		/// Command number used only by ReadDeviceStatus. Every other request uses m_CmdMonitorNr.
		/// </summary>
		private short	m_CmdNr;
		private short	m_CmdMonitorNr;

		/// <summary>
		/// The cached statuses stay 0 until a read succeeds and keep their old value when a read
		/// reports an error.
		/// </summary>
		private ushort	m_DeviceStatus;
		private byte	m_MonitorStatus;
		private uint	m_ShutterStatus;
		
		#endregion

		public MTBRTCtrlChangerComponentKoppelmodul(MTBCtrlComponent mtbComponent, short cmdNr, short cmdNrMonitor)
		{
			m_MTBCtrlComponent = mtbComponent;

			m_CmdNr = cmdNr;
			m_CmdMonitorNr = cmdNrMonitor;

			m_DeviceStatus = 0;
			m_MonitorStatus = 0;
			m_ShutterStatus = 0;
		}


		#region Public Prop

		// current device status
		public ushort DeviceStatus
		{
			get { return m_DeviceStatus; }
		}

		// current Monitoring status
		public byte MonitorStatus
		{
			get { return m_MonitorStatus; }
		}

		// current shutter status
		public uint ShutterStatus
		{
			get { return m_ShutterStatus; }
		}
		
		#endregion

		#region Public Methodes

		public bool StartMonitoring(string clientID)
		{
			object answerData;
			byte[] data = null;
			ushort canCmdAnswer = 0;
			
			// The main controller needs no CAN message here, so it always succeeds.
			if(clientID == "MainCtrl") return true;

			// The start and stop payloads differ only in their second byte. The last byte is the
			// device's current CanProcID.
			data = new byte[] {0x01, 0x02, 0x00, 0x64, 0x10, (byte) ((MTBCtrlCanPortDevice) m_MTBCtrlComponent.Device).CanProcID};
			
			if(!((BelbeNia.IPort) ((MTBCtrlCanPortDevice) m_MTBCtrlComponent.Device).
				CanPort).SendReadCan29Msg((short)((MTBCtrlCanPortDevice) m_MTBCtrlComponent.Device).CanNodeAddress, 0x10, 0x19, m_CmdMonitorNr, 0x1F,  data, out answerData, ((MTBCtrlCanPortDevice) m_MTBCtrlComponent.Device).CanProcID, 0))
			{
				return false;
			}			

			if(answerData == null) return false;

			// The error word sits at offset 5. Answers shorter than 7 bytes skip this check and
			// count as success.
			if(((byte[]) answerData).Length >= 7) 
			{
				canCmdAnswer = MTBTool.ConvertCan29UShort( (byte[]) answerData, 5);
				if(canCmdAnswer != 0) 
				{
					this.OnCan29Error(canCmdAnswer, "");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Mirrors StartMonitoring exactly except for the second payload byte.
		/// </summary>
		public bool StopMonitoring(string clientID)
		{
			object answerData;
			byte[] data = null;
			ushort canCmdAnswer = 0;
			
			if(clientID == "MainCtrl") return true;

			data = new byte[] {0x01, 0x00, 0x00, 0x64, 0x10, (byte) ((MTBCtrlCanPortDevice) m_MTBCtrlComponent.Device).CanProcID};
			
			if(!((BelbeNia.IPort) ((MTBCtrlCanPortDevice) m_MTBCtrlComponent.Device).
				CanPort).SendReadCan29Msg((short)((MTBCtrlCanPortDevice) m_MTBCtrlComponent.Device).CanNodeAddress, 0x10, 0x19, m_CmdMonitorNr, 0x1F,  data, out answerData, ((MTBCtrlCanPortDevice) m_MTBCtrlComponent.Device).CanProcID, 0))
			{
				return false;
			}			

			if(answerData == null) return false;

			if(((byte[]) answerData).Length >= 7) 
			{
				canCmdAnswer = MTBTool.ConvertCan29UShort( (byte[]) answerData, 5);
				if(canCmdAnswer != 0) 
				{
					this.OnCan29Error(canCmdAnswer, "");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// If the component is already locked, "MainCtrl" gets true, the current owner gets false,
		/// and any other client gets an AlreadyLocked exception. If it is unlocked, a client other
		/// than "MainCtrl" must be registered in MTBClientMgr, or a ClientNotAvailable exception is
		/// thrown. The owner ID is stored before IsLocked is set and the change event is raised.
		/// </summary>
		public bool Lock(string clientID) 
		{
			if (log.IsDebugEnabled) { log.Debug("Lock ID " + clientID + " - MTBRTCtrlChangerComponentKoppelmodul"); }
		
			bool forMaincontroller = (clientID == "MainCtrl");

			if(m_MTBCtrlComponent.IsLocked)
			{
				// kann auch der Main Controller sein
				if(forMaincontroller) return true;

				// bereits vorhanden
				if(m_MTBCtrlComponent.LockerClientID == clientID) return false;
				// sonst exception
				throw new MTBException(MTBResource.Instance.GetResString("errAlreadyLocked"), MTBExceptionCode.AlreadyLocked);
			}

			// Client anmelden
			if(!forMaincontroller && !m_MTBCtrlComponent.MTBClientMgr.Contains(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errClientNotAvailable"), 
					MTBExceptionCode.ClientNotAvailable, new object[] {clientID});
			}

			// Laser reserieren
			m_MTBCtrlComponent.LockerClientID = clientID;
			m_MTBCtrlComponent.IsLocked = true;
			m_MTBCtrlComponent.OnMTBLockingChanged(true);

			return true;
		}

		/// <summary>
		/// "MainCtrl" can clear any lock, and it raises the change event even when nothing was
		/// locked. Other clients can unlock only their own lock. Any other case returns false
		/// without an exception.
		/// </summary>
		public bool Unlock(string clientID) 
		{
			if (log.IsDebugEnabled) { log.Debug("Unlock ID " + clientID + " - MTBRTCtrlChangerComponentKoppelmodul"); }

			// kann auch der Main Controller sein
			if(clientID == "MainCtrl" || m_MTBCtrlComponent.IsLockedForClient(clientID))
			{
				m_MTBCtrlComponent.LockerClientID = "";
				m_MTBCtrlComponent.IsLocked = false;
				m_MTBCtrlComponent.OnMTBLockingChanged(false);
				return true;
			}
			
			return false;
		}
		
		public bool ReadDeviceStatus(out ushort status)
		{
			object answerData;
			ushort canCmdAnswer = 0;
			status = 0;
			// The payload is the component's own CAN ID.
			byte[] data = new byte[] {(byte) m_MTBCtrlComponent.CanID};

			MTBCtrlCanPortDevice mtbCanDevice = (MTBCtrlCanPortDevice) m_MTBCtrlComponent.Device;

			if(!((BelbeNia.IPort) mtbCanDevice.CanPort).SendReadCan29Msg((short)mtbCanDevice.CanNodeAddress, 
											          0x10, 
											          0x18,
											          m_CmdNr, 0x1,  
											          data, 
											          out answerData, 
											          mtbCanDevice.CanProcID, 0))
			{
				return false;
			}			

			if(answerData == null) return false;
			
			
			// The out value is set before the error check. On a CAN error the caller still
			// receives it, but m_DeviceStatus is not updated.
			status = MTBTool.ConvertCan29UShort( (byte[]) answerData, 1);

			// The status word is at offset 1 and the error word at offset 3, checked only when the
			// answer has at least 5 bytes.
			if(((byte[]) answerData).Length >= 5) 
			{
				canCmdAnswer = MTBTool.ConvertCan29UShort( (byte[]) answerData, 3);
				if(canCmdAnswer != 0) 
				{
					this.OnCan29Error(canCmdAnswer, "");
					return false;
				}
			}

			m_DeviceStatus = status;
			return true;
		}

		public bool ReadMonitoringStatus(out byte status)
		{
			object answerData;
			ushort canCmdAnswer = 0;
			status = 0;
			byte[] data = new byte[] {0x01};

			MTBCtrlCanPortDevice mtbCanDevice = (MTBCtrlCanPortDevice) m_MTBCtrlComponent.Device;

			if(!((BelbeNia.IPort) ((MTBCtrlCanPortDevice) m_MTBCtrlComponent.Device).
				CanPort).SendReadCan29Msg(
												(short)mtbCanDevice.CanNodeAddress, 
												0x10, 
												0x18,
												m_CmdMonitorNr, 0x1F,
												data, 
												out answerData, 
												mtbCanDevice.CanProcID, 0)
												)
			{
				return false;
			}			

			if(answerData == null) return false;
			
			
			// The monitoring status is the single byte at index 1. Its error word is at offset 6,
			// checked only when there are at least 8 bytes.
			status = ((byte[]) answerData)[1];

			if(((byte[]) answerData).Length >= 8) 
			{
				canCmdAnswer = MTBTool.ConvertCan29UShort( (byte[]) answerData, 6);
				if(canCmdAnswer != 0) 
				{
					this.OnCan29Error(canCmdAnswer, "");
					return false;
				}
			}

			m_MonitorStatus = status;

			return true;
		}

		public bool ReadShutterStatus(out uint status)
		{
			object answerData;
			ushort canCmdAnswer = 0;
			status = 0;
			byte[] data = new byte[] {0x01};

			MTBCtrlCanPortDevice mtbCanDevice = (MTBCtrlCanPortDevice) m_MTBCtrlComponent.Device;

			if(!((BelbeNia.IPort) ((MTBCtrlCanPortDevice) m_MTBCtrlComponent.Device).
				CanPort).SendReadCan29Msg(
												(short)mtbCanDevice.CanNodeAddress, 
												0x10,
												0x18,
												m_CmdMonitorNr, 0x02,
												data, 
												out answerData, 
												mtbCanDevice.CanProcID, 0)
												)
			{
				return false;
			}			

			if(answerData == null) return false;
			
			
			// The 32-bit shutter status starts at offset 1, so the error word follows at offset 5.
			status = MTBTool.ConvertCan29ULong( (byte[]) answerData, 1);

			if(((byte[]) answerData).Length >= 7) 
			{
				canCmdAnswer = MTBTool.ConvertCan29UShort( (byte[]) answerData, 5);
				if(canCmdAnswer != 0) 
				{
					this.OnCan29Error(canCmdAnswer, "");
					return false;
				}
			}

			m_ShutterStatus = status;
			return true;
		}

		/// <summary>
		/// Same request shape as ReadShutterStatus but with payload 0x10. The result is returned
		/// only and not cached.
		/// </summary>
		public bool ReadPortExpanderStatus(out uint status)
		{
			object answerData;
			ushort canCmdAnswer = 0;
			status = 0;
			byte[] data = new byte[] {0x10};

			MTBCtrlCanPortDevice mtbCanDevice = (MTBCtrlCanPortDevice) m_MTBCtrlComponent.Device;

			if(!((BelbeNia.IPort) ((MTBCtrlCanPortDevice) m_MTBCtrlComponent.Device).
				CanPort).SendReadCan29Msg(
												(short)mtbCanDevice.CanNodeAddress, 
												0x10,
												0x18,
												m_CmdMonitorNr, 0x02,
												data, 
												out answerData, 
												mtbCanDevice.CanProcID, 0)
												)
			{
				return false;
			}			

			if(answerData == null) return false;
			
			
			status = MTBTool.ConvertCan29ULong( (byte[]) answerData, 1);

			if(((byte[]) answerData).Length >= 7) 
			{
				canCmdAnswer = MTBTool.ConvertCan29UShort( (byte[]) answerData, 5);
				if(canCmdAnswer != 0) 
				{
					this.OnCan29Error(canCmdAnswer, "");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Codes 13 and 18 get dedicated resource messages formatted with data. Any other code is
		/// shown in hex with at least two digits, so 42 becomes "2A" and 300 becomes "12C". All
		/// exceptions, including any thrown by OnMTBError, are swallowed, so callers still reach
		/// their own return false.
		/// </summary>
		public void OnCan29Error(ushort errorCode, object data)
		{
			try
			{
				string errorMsg;
				MTBExceptionCode exceptionCode;

				switch(errorCode)
				{
					case 13:
						errorMsg = string.Format(MTBResource.Instance.GetResString("errCommandNotAllowed"), data);
						exceptionCode = MTBExceptionCode.MTBApiError;
						break;

					case 18:
						errorMsg = string.Format(MTBResource.Instance.GetResString("errPositioningCommandAborted"), data);
						exceptionCode = MTBExceptionCode.PositioningCommandAborted;
						break;

					default:
						errorMsg = string.Format(MTBResource.Instance.GetResString("errCan29"),errorCode.ToString("X2"));
						exceptionCode = MTBExceptionCode.ClientWrongMessageData;
						break;
				}

				m_MTBCtrlComponent.OnMTBError(exceptionCode, errorMsg.ToString());
			}
			catch 
			{}
		}
		#endregion

	}
}
