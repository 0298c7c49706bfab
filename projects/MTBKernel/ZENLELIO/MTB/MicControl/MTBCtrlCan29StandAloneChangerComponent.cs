using System;
using System.Diagnostics;
using System.Threading;
using BelbeNia;
using log4net;
using ZENLELIO.MTB.Api;


namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Ueberladene Klasse zur Unterstuetzung der Parametersaetze der StandAlone Module
	/// mit eigenem MTB-Ctrl.
	/// </summary>
	public class MTBCtrlCan29StandAloneChangerComponent
	{
		#region Enums, Klassen

		/// <summary>
		/// Enum used to differentiate between the two possible
		/// monitoring versions in different HW components.
		/// </summary>
		public enum MultipleClientMonitoringType
		{
			NotUsed = 0,
			Version1 = 1,
			Version2 = 2
		}
		#endregion

		#region Members

		MTBCtrlComponent m_MTBCtrlComponent;

		short m_CmdNr;

		UInt16 m_Status;
		/// <summary>
		/// The previous status, kept so ProcessStatus can detect the MOVING bit going from set to
		/// clear.
		/// </summary>
		UInt16 m_ProcessedStatus;

        protected MultipleClientMonitoringType m_MultipleClientMonitoringType;

	    /// <summary>
	    /// AutoResetEvent: each set releases one WaitOne and then clears itself.
	    /// </summary>
	    private AutoResetEvent m_StatusMotorMovingClearedEvent;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="mtbComponent"></param>
		/// <param name="cmdNr"></param>
		public MTBCtrlCan29StandAloneChangerComponent(MTBCtrlComponent mtbComponent, short cmdNr)
		{
			m_MTBCtrlComponent = mtbComponent;
			m_CmdNr = cmdNr;

			m_Status = 0;
			m_ProcessedStatus = 0;

			m_MultipleClientMonitoringType = MultipleClientMonitoringType.NotUsed;

		    m_StatusMotorMovingClearedEvent = new AutoResetEvent(false);
		}

		#endregion

        #region Properties abgeleiter Klassen

        /// <summary>
        /// Event that is set when the moving flag of the motor status has been cleared
        /// </summary>
        public AutoResetEvent StatusMotorMovingClearedEvent
        {
            get { return m_StatusMotorMovingClearedEvent; }
            set { m_StatusMotorMovingClearedEvent = value; }
        }

        #endregion

		#region Properties

		/// <summary>
		/// Zuletzt gelesener bzw. empfangener Status.
		/// </summary>
		public UInt16 Status
		{
			get { return m_Status; }
		}

		/// <summary>
		/// Multiple client monitoring.
		/// </summary>
		public MultipleClientMonitoringType MultipleClientMonitoring
		{
			get
			{
				return m_MultipleClientMonitoringType;
			}

            set
            {
                m_MultipleClientMonitoringType = value;
            }
		}

		#endregion

		#region Methode abgeleiter Klassen

		/// <summary>
		/// Schaltet das anzeigen der aktuellen Position sowie Status ein. 
		/// Die Position kann mit dem Event OnPositionChanged erfasst werden,
		/// der Status mit MTBBase_PropertyChanged.
		/// </summary>
		/// <param name="clientID"> Client ID des anfordernden Clients. </param>
		/// <returns> True wenn das anfordern der Positionsmeldungen geklappt hat. </returns>
		public bool StartMonitoring(string clientID)
		{
            byte[] cmdPar = null;
			// "MainCtrl" is handled without any bus command and always succeeds.
			if (String.Compare(clientID, "MainCtrl") == 0)
			{
				return true;
			}

			if (MTBMotorization.None == m_MTBCtrlComponent.Motorization)
				return false;

            // Any type other than Version1, including NotUsed, sends the six-byte
            // multiple-requester form.
            if (MultipleClientMonitoringType.Version1 == m_MultipleClientMonitoringType)
            {
                cmdPar = new byte[] { (byte)m_MTBCtrlComponent.CanID, (byte)DriveMonitoring.ON };
            }
            else
            {
                cmdPar = new byte[] 
                    {
                        (byte)m_MTBCtrlComponent.CanID,
                        (byte)DriveMonitoring.ON_MULTIPLE_REQUESTERS,
                        0x00,
                        m_MTBCtrlComponent.MonitoringInterval,
                        (byte)DriveMonitoring.ON,
                        (byte)m_MTBCtrlComponent.Device.CanProcID
                    };
            }
			
			if (!m_MTBCtrlComponent.Device.CanPort.SendMessage(
				CZCom_MessageType.CZCom_MessageType_CAN29,
				(short)m_MTBCtrlComponent.Device.CanNodeAddress,
				(short)CmdBasic.GENERIC_AID,
				(short)27,
				m_CmdNr,
				(short)CmdSubG29DriveC.Monitoring,
				m_MTBCtrlComponent.Device.CanProcID,
				cmdPar))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Schaltet die Positionsanzeige aus.
		/// </summary>
		/// <param name="clientID"> Client ID des anfordernden Clients. </param>
		/// <returns> True bei Erfolg. </returns>
		public bool StopMonitoring(string clientID)
		{
            byte[] cmdPar = null;
            if (String.Compare(clientID, "MainCtrl") == 0)
			{
				return true;
			}

			if (MTBMotorization.None == m_MTBCtrlComponent.Motorization)
				return false;

            short monitoringState;
            if (MultipleClientMonitoringType.Version1 == m_MultipleClientMonitoringType)
            {
                cmdPar = new byte[] { (byte)m_MTBCtrlComponent.CanID, (byte)DriveMonitoring.ON };
                monitoringState = (short)69;
            }
            else
            {
                cmdPar = new byte[] 
                    {
                        (byte)m_MTBCtrlComponent.CanID,
                        (byte)DriveMonitoring.OFF,
                        0x00,
                        m_MTBCtrlComponent.MonitoringInterval,
                        (byte)DriveMonitoring.ON,
                        (byte)m_MTBCtrlComponent.Device.CanProcID
                    };
                monitoringState = (short)CmdSubG29DriveC.Monitoring;
            }
						
			if (!m_MTBCtrlComponent.Device.CanPort.SendMessage(
				CZCom_MessageType.CZCom_MessageType_CAN29,
				(short)m_MTBCtrlComponent.Device.CanNodeAddress,
				(short)CmdBasic.GENERIC_AID,
				(short)27,
				(short)m_CmdNr,
				monitoringState,
				m_MTBCtrlComponent.Device.CanProcID,
				cmdPar))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Sperrt die Hardware. Nur setzen von Parametern ist noch erlaubt.
		/// </summary>
		/// <param name="clientID"> ID des Clients. </param>
		/// <returns> True wenn Sperren okay ist. False wenn gesperrt oder anderer Client bereits am sperren ist.  </returns>
		public bool Lock(string clientID)
		{
			if (log.IsDebugEnabled)
				log.Debug("Lock ID " + clientID);

			bool lockByCtrl = (String.Compare(clientID, "MainCtrl") == 0);

			// If already locked: "MainCtrl" gets true, the same client gets false, and any other
			// client causes an exception.
			if (m_MTBCtrlComponent.IsLocked)
			{
				if (lockByCtrl)
					return true;
				else if (m_MTBCtrlComponent.LockerClientID == clientID)
					return false;
				else
					throw new MTBException(
						MTBResource.Instance.GetResString("errAlreadyLocked"),
						unchecked((MTBExceptionCode)0x80041009));
			}
			else if (!lockByCtrl && !m_MTBCtrlComponent.MTBClientMgr.Contains(clientID))
			{
				throw new MTBException(
					MTBResource.Instance.GetResString("errClientNotAvailable"),
					MTBError_Base.FACILITY_MC_CTRL | MTBError_Base.E_INVALID,
					clientID);
			}

			// The hardware lock is sent only for coarse or fine accessibility, and never for
			// "MainCtrl". Its result is not checked, and the local state is set either way.
			if (MTBCtrlAccessibility.None != (m_MTBCtrlComponent.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)))
			{
				if (!lockByCtrl)
				{
					byte[] cmdPar = new byte[] { (byte)m_MTBCtrlComponent.CanID, (byte)DriveLock.ON };
					object data;
					m_MTBCtrlComponent.Device.CanPort.SendReadCan29Msg(
						(short)m_MTBCtrlComponent.Device.CanNodeAddress,
						(short)CmdBasic.GENERIC_AID,
						(short)ECanCmdClasses.CMDC_DRIVEC,
						m_CmdNr,
						(short)CmdSubG29DriveC.LockUnlock,
						cmdPar,
						out data,
						m_MTBCtrlComponent.Device.CanProcID);
				}
			}

			// State is set before the event, so handlers see the new lock owner.
			m_MTBCtrlComponent.LockerClientID = clientID;
			m_MTBCtrlComponent.IsLocked = true;
			m_MTBCtrlComponent.OnMTBLockingChanged(true);

			return true;
		}

		/// <summary>
		/// Entsperrt die Hardware. Nur setzen von Parametern ist noch erlaubt.
		/// </summary>
		/// <param name="clientID"> ID des Clients. </param>
		/// <returns> 
		/// True wenn Sperren okay ist.
		/// False wenn der Entsperrende Client nicht als Sperrender definiert ist. 
		/// </returns>
		public bool Unlock(string clientID)
		{
			if (log.IsDebugEnabled)
				log.Debug("Unlock ID " + clientID);

			bool unlockByCtrl = (String.Compare(clientID, "MainCtrl") == 0);
			// "MainCtrl" unlocks unconditionally, even a lock held by another client.
			if (!unlockByCtrl)
			{
				if (!m_MTBCtrlComponent.IsLockedForClient(clientID))
					return false;
			}

			if (MTBCtrlAccessibility.None != (m_MTBCtrlComponent.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)))
			{
				if (!unlockByCtrl)
				{
					byte[] cmdPar = new byte[] { (byte)m_MTBCtrlComponent.CanID, (byte)DriveLock.OFF };
					object data;
					m_MTBCtrlComponent.Device.CanPort.SendReadCan29Msg(
						(short)m_MTBCtrlComponent.Device.CanNodeAddress,
						(short)CmdBasic.GENERIC_AID,
						(short)ECanCmdClasses.CMDC_DRIVEC,
						m_CmdNr,
						(short)CmdSubG29DriveC.LockUnlock,
						cmdPar,
						out data,
						m_MTBCtrlComponent.Device.CanProcID);
				}
			}

			m_MTBCtrlComponent.LockerClientID = "";
			m_MTBCtrlComponent.IsLocked = false;
			m_MTBCtrlComponent.OnMTBLockingChanged(false);

			return true;
		}

		/// <summary>
		/// Reads the status.
		/// </summary>
		/// <param name="status"></param>
		/// <returns></returns>
		public bool ReadStatus(out UInt16 status)
		{
			status = 0;

			// not motorized - no position available
			if (m_MTBCtrlComponent.Motorization == MTBMotorization.None)
				return false;

			object data;
			byte[] cmdData = new byte[] { (byte)m_MTBCtrlComponent.CanID };
			MTBCtrlCanPortDevice device = (MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device;
			if (!device.CanPort.SendReadCan29Msg(
				(short)device.CanNodeAddress,
				(short)CmdBasic.GENERIC_AID,
				(short)ECanCmdClasses.CMDC_MISCC,
                m_CmdNr,
				(short)CmdSubG29MiscC.Status,
				cmdData,
				out data,
				device.CanProcID))
			{
				return false;
			}

			// Byte 0 echoes the CanID, and the status starts at byte 1. The value is also cached
			// for Status.
			status = MTBTool.ConvertCan29UShort((byte[])data, 1);
			m_Status = status;

			return true;
		}

		/// <summary>
		/// ReadMonitoringStatus
		/// </summary>
		/// <param name="status"></param>
		public bool ReadMonitoringStatus(out int status)
		{
            status = 0;

			// not motorized - no position available
			if (m_MTBCtrlComponent.Motorization == MTBMotorization.None)
				return false;

            object data;
            byte[] cmdData = new byte[] { (byte)m_MTBCtrlComponent.CanID };
            MTBCtrlCanPortDevice device = (MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device;

            if (MultipleClientMonitoringType.NotUsed != m_MultipleClientMonitoringType)
            {
                if (!((MTBCtrlCan29Device)m_MTBCtrlComponent.Device).SendReadMultipleCan29Msg(
							(short)device.CanNodeAddress,
							(short)CmdBasic.GENERIC_AID,
							(short)21,
							m_CmdNr,
							(short)CmdSubG29DriveC.Monitoring,
							cmdData,
							out data,
							device.CanProcID, 0))
                {
                    return false;
                }

                if (null == data)
                    return false;

                // One byte array per requester. The result is 1 if any of them reports ON.
                object[] monitoringStatus = (object[])data;
                // The monitoring state in the message is position 1 in version 1 and 4 in version 2
                byte sourceAddressPosition = 1;
                switch (m_MultipleClientMonitoringType)
                {
                    case MultipleClientMonitoringType.Version1:
                        sourceAddressPosition = 1;
                        break;
                    case MultipleClientMonitoringType.Version2:
                        sourceAddressPosition = 4;
                        break;
                }

                for (int i = 0; i < monitoringStatus.Length; i++)
                {
                    if ((byte)DriveMonitoring.ON == ((byte[])monitoringStatus[i])[sourceAddressPosition])
                    {
                        status = 1;
                        break;
                    }
                }
            }
            else
            {
                if (!device.CanPort.SendReadCan29Msg(
							(short)device.CanNodeAddress,
							(short)CmdBasic.GENERIC_AID,
							(short)ECanCmdClasses.CMDC_MISCC,
							m_CmdNr,
							(short)CmdSubG29DriveC.Monitoring,
							cmdData,
							out data,
                            device.CanProcID))
                {
                    return false;
                }

                if (null == data)
                    return false;

                // The raw state byte is returned as is. InitFromHardware treats only 1 as on.
                status = ((byte[])data)[1];
            }

			return true;
		}


		/// <summary>
		/// Position auslesen und Status entsprechend setzen.
		/// </summary>
		/// <param name="status"></param>
		/// <param name="alsoSettled"></param>
        /// <param name="currentPosition"></param>
		public void ProcessStatus(UInt16 status, bool alsoSettled, int currentPosition)
		{
			m_Status = status;

            // Acts only on the change from moving to not moving between successive statuses.
            // Because m_ProcessedStatus starts at 0, the first status processed can never count as
            // a stop.
            if ((((int)status & (int)DriveStatus.MOVING) == 0) &&
                (((int)m_ProcessedStatus & (int)DriveStatus.MOVING) > 0))
			{
			    m_MTBCtrlComponent.UpdateSettled(currentPosition);

                m_StatusMotorMovingClearedEvent.Set();
                // Busy is cleared here only if BUSY_WITHOUT_LED is not set.
                if ((m_MTBCtrlComponent.IsBusyState & BusyState.Busy) == 0)
                {
                    m_MTBCtrlComponent.Device.UpdateComponentIsBusy(m_MTBCtrlComponent.ID, BusyState.NotBusy );
                }
			}

			m_ProcessedStatus = status;
		}

		#endregion

		#region Fehlerbehandlung

		/// <summary>
		/// OnError
		/// </summary>
		/// <param name="errorCode"></param>
		/// <param name="data"></param>
		public void OnCan29Error(byte errorCode, Object data)
		{
			// Errors are reported through OnMTBError and never thrown, because this is called from
			// message handling.
			try
			{
				string text;
				MTBExceptionCode code;
				switch (errorCode)
				{
					// Positioningcommand aborted
					case 18:
						{
							text = String.Format(MTBResource.Instance.GetResString(
								"errPositioningCommandAborted"),
								data);
							code = MTBError_Base.FACILITY_MC | MTBError_Base.E_POS_CANCEL;
							break;
						}
					// COMMAND_IS_NOT_ALLOWED
					case (byte)CmdEC.COMMAND_IS_NOT_ALLOWED:
						{
							text = String.Format(MTBResource.Instance.GetResString(
								"errCommandNotAllowed"),
								data);
							code = MTBError_Base.FACILITY_MC | MTBError_Base.E_COMMAND_NO;
							break;
						}
					// all other
					default:
						{
							// The code is shown as two hex digits, for example 42 becomes "2A".
							text = String.Format(
								MTBResource.Instance.GetResString("errCan29"),
								errorCode.ToString("X2"));
							code = MTBError_Base.FACILITY_STD | MTBError_Base.E_HARD_CANBUS;
							break;
						}
				}
					
				m_MTBCtrlComponent.OnMTBError(code, text.ToString());
			}
			catch
			{
				// don't throw, let other components be called
			}
		}

		#endregion

		#region Logging

		/// <summary>
		/// log
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(
			System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion Logging
	}
}
