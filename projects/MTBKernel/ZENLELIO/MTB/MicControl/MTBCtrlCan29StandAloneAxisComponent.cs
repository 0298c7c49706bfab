/*
 * Drives one stand-alone axis over a CAN 29-bit link by building small byte payloads and sending
 * them through the port of the owning component's device, which is cast to MTBCtrlCanPortDevice
 * for each message. Lock and Unlock keep the component's lock owner in step with the hardware and
 * raise its locking-changed event. The monitoring methods switch the device's status reports on or
 * off. ProcessStatus compares each status word with the previous one to detect settling and limit
 * changes, so words should be passed in the order they were received. Device error codes are
 * turned into resource texts and reported through the component.
 */
using System;
using System.Threading;
using ZENLELIO.MTB.Api;


namespace ZENLELIO.MTB.MicControl
{
    /// <summary>Object for a CAN 29n MTB stand alone axis component</summary>
	public class MTBCtrlCan29StandAloneAxisComponent
	{
		#region Declarations
        /// <summary>
        /// Owning component; it supplies the CAN ID, device, lock state and events used by every
        /// method here.
        /// </summary>
        private MTBCtrlComponent m_MTBCtrlComponent;
        /// <summary>
        /// Axis number, sent as the command target in every CAN message built by this class.
        /// </summary>
        private short m_CmdNr;
        /// <summary>
        /// Last status word seen, set both by ReadStatus and by ProcessStatus.
        /// </summary>
        private int m_Status;
        /// <summary>
        /// Previous status word handled by ProcessStatus, kept so settle edges and limit
        /// transitions can be detected.
        /// </summary>
        private int m_ProcessedStatus;
        /// <summary>
        /// Settling flag, 0 or 1, switched with Interlocked so only one delayed settle report is
        /// queued at a time; starts at 0 by field default.
        /// </summary>
        private int m_SettlingActive;
        #endregion Declarations

        #region Log4Net
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
#endregion

		#region Init, Uninit
        /// <summary>Standard constructor</summary>
		/// <param name="mtbComponent">MTB component</param>
        /// <param name="cmdNr">Axis number</param>
        public MTBCtrlCan29StandAloneAxisComponent(MTBCtrlComponent mtbComponent, Int16 cmdNr)
        {
            this.m_MTBCtrlComponent = mtbComponent;
            this.m_CmdNr = cmdNr;
            this.m_Status = 0;
            this.m_ProcessedStatus = 0;
        }
		#endregion Init, Uninit

		#region Properties
        /// <summary>Status of MTB component</summary>
        public int Status
        {
            get
            {
                return this.m_Status;
            }
        }
		#endregion Properties
        
        #region Monitoring
        /// <summary>Start monitoring of MTB component</summary>
        /// <param name="clientID">Client ID</param>
        public bool StartMonitoring(string clientID)
        {
            object data;
            // Payload is CAN ID, 0x12, 0x00, monitoring interval, 0x10, processor ID;
            // StopMonitoring sends the same bytes except 0x00 in the second position.
            data = new byte[] { (byte)this.m_MTBCtrlComponent.CanID, 0x12, 0x00, this.m_MTBCtrlComponent.MonitoringInterval, 0x10, (byte)((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanProcID };
            // The result reflects only whether SendMessage accepted the message; no reply is read
            // here.
            if (!((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanPort.SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29, (Int16)((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanNodeAddress, 0x10, 0x1B, this.m_CmdNr, 0x1F, ((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanProcID, data))
            {
                return false;
            }
            return true;
        }

        /// <summary>Stop monitoring of MTB component</summary>
        /// <param name="clientID">Client ID</param>
        public bool StopMonitoring(string clientID)
        {
            object data;
            // Same payload layout as StartMonitoring, with the second byte 0x00 instead of 0x12.
            data = new byte[] { (byte)this.m_MTBCtrlComponent.CanID, 0x00, 0x00, this.m_MTBCtrlComponent.MonitoringInterval, 0x10, (byte)((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanProcID };
            if (!((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanPort.SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29, (Int16)((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanNodeAddress, 0x10, 0x1B, this.m_CmdNr, 0x1F, ((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanProcID, data))
            {
                return false;
            }
            return true;
        }
		#endregion Monitoring

		#region Lock, Unlock
		/// <summary>Lock mtb component</summary>
		/// <param name="clientID">Client ID</param>
		public bool Lock(string clientID)
		{
            if (log.IsDebugEnabled) { log.Debug("Lock ID " + clientID); }
			// Only the exact strings "MainCtrl" and "MTBServer" get the privileged path;
			// comparison is case-sensitive.
			bool isMainCtrl = (clientID == "MainCtrl");
			bool isMTBServer = (clientID == "MTBServer");
			// Privileged callers take over a lock whatever its owner. Other clients fail with
			// false if they already hold it, get an exception if someone else holds it, and get an
			// exception if a client manager exists and does not know them.
			if (isMainCtrl || isMTBServer)
			{
				//Is already locked for this mtb component
				if (m_MTBCtrlComponent.IsLocked)
				{
					//MainCtrl or MTBServer are telling me that this mtb component is locked and tries to lock again for itself
					return true;
				}
			}
            else 
			{
				//The mtb component is available to this client
				if (m_MTBCtrlComponent.IsLocked)
				{
					//Is mtb component is already locked by client
					if (m_MTBCtrlComponent.LockerClientID == clientID)
					{
						//This mtb component is already locked for this client
						return false;
					}
					else
					{
						//This mtb component is already locked by someone else
						throw new MTBException(MTBResource.Instance.GetResString("errAlreadyLocked"), MTBExceptionCode.AlreadyLocked);
					}
				}
				// Always true inside this else branch, so the registration check runs for every
				// non-privileged client.
				if (false == isMainCtrl && false == isMTBServer)
				{
					// With no client manager set, any client ID is accepted.
					if (m_MTBCtrlComponent.MTBClientMgr != null && false == m_MTBCtrlComponent.MTBClientMgr.Contains(clientID))
					{
						//Client is not available
						throw new MTBException(MTBResource.Instance.GetResString("errClientNotAvailable"), MTBExceptionCode.ClientNotAvailable, clientID);
					}
				}
			}
            // The hardware lock message is sent only when the component allows hardware or local
            // control, and never for MainCtrl; MTBServer still sends it.
            if ((((m_MTBCtrlComponent.Accessibility & MTBCtrlAccessibility.HardwareControl) == MTBCtrlAccessibility.HardwareControl)
                || ((m_MTBCtrlComponent.Accessibility & MTBCtrlAccessibility.LocalControl) == MTBCtrlAccessibility.LocalControl))
                && false == isMainCtrl)
            {
                //Lock
                object data;
                // Second byte 0x01 requests lock; Unlock sends 0x00 in the same position.
                data = new byte[] { (byte)m_MTBCtrlComponent.CanID, 0x01 };
                ((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanPort.SendReadCan29Msg(
                    (Int16)((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanNodeAddress,
                    0x10, 0x19, this.m_CmdNr, 0x61, data, out data,
                    ((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanProcID, 0);
            }
			// Lock state is updated and the event raised after the message is sent; the send
			// result and reply are not checked, so these steps run even if the device did not
			// answer.
			m_MTBCtrlComponent.LockerClientID = clientID;
            m_MTBCtrlComponent.IsLocked = true;
            m_MTBCtrlComponent.OnMTBLockingChanged(true/*IsLocked*/);
			return true;
        }

		/// <summary>Unlock mtb component</summary>
		/// <param name="clientID">Client ID</param>
		public bool Unlock(string clientID)
		{
            if (log.IsDebugEnabled) { log.Debug("Unlock ID " + clientID); }
			bool isMainCtrl = (clientID == "MainCtrl");
			// MainCtrl may unlock without being the locker; any other client must hold the lock or
			// gets false with no change.
			if (false == isMainCtrl)
			{
				//Is this client the locker?
				if (m_MTBCtrlComponent.IsLockedForClient(clientID) == false)
				{
					//This client tries to unlock but the mtb component is not locked by this client
					return false;
				}
			}
            // Same accessibility rule as Lock, so a MainCtrl unlock clears only the software state
            // and sends nothing.
            if ((((m_MTBCtrlComponent.Accessibility & MTBCtrlAccessibility.HardwareControl) == MTBCtrlAccessibility.HardwareControl)
                || ((m_MTBCtrlComponent.Accessibility & MTBCtrlAccessibility.LocalControl) == MTBCtrlAccessibility.LocalControl))
                && false == isMainCtrl)
            {
                //Unlock
                object data;
                data = new byte[] { (byte)m_MTBCtrlComponent.CanID, 0x00 };
                ((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanPort.SendReadCan29Msg(
                    (Int16)((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanNodeAddress, 
                    0x10, 0x19, this.m_CmdNr, 0x61, data, out data,
                    ((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanProcID, 0);
            }
			// Owner is cleared to an empty string rather than null.
			m_MTBCtrlComponent.LockerClientID = "";
            m_MTBCtrlComponent.IsLocked = false;
            m_MTBCtrlComponent.OnMTBLockingChanged(false/*IsLocked*/);
			return true;
        }
		#endregion Lock, Unlock

		#region Status
        /// <summary>Read status of axis</summary>
        /// <param name="status">Status</param>
        public bool ReadStatus(out int status)
        {
            // Status stays 0 when the request fails, and the cached m_Status is left unchanged.
            status = 0;
            object recData;
            object data = new byte[] { (byte)this.m_MTBCtrlComponent.CanID };
            if (!((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanPort.SendReadCan29Msg(
                    (Int16)((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanNodeAddress,
                    0x10, 0x18, this.m_CmdNr, 0x01, data, out recData, ((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanProcID, 0))
            {
                return false;
            }
            // The status value is decoded from the reply starting at index 1, after the leading
            // byte.
            status = MTBTool.ConvertCan29Long((byte[])recData , 1);
            // Only ReadStatus caches the value; ReadMonitoringStatus does not.
            this.m_Status = status;
            return true;
        }

        /// <summary>Read monitoring status of axis</summary>
        /// <param name="status">Status</param>
        public bool ReadMonitoringStatus(out int status)
        {
            status = 0;
            object recData;
            object data = new byte[] { (byte)this.m_MTBCtrlComponent.CanID };
            if (!((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanPort.SendReadCan29Msg(
                    (Int16)((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanNodeAddress,
                    0x10, 0x18, this.m_CmdNr, 0x1F, data, out recData, ((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanProcID, 0))
            {
                return false;
            }
            // Only the single byte at index 1 of the reply is returned, so the value ranges from 0
            // to 255.
            status = ((byte[])recData)[1];
            return true;
        }

        /// <summary>Report the settled position after a short delay</summary>
        /// <param name="state">Unused</param>
        private void DoSettledAsync(object state)
        {
            // Waits 250 ms before reporting the settled position and clearing the busy state.
            Thread.Sleep(250);
            ((MTBCtrlComponent)(object)m_MTBCtrlComponent).UpdateSettled(((MTBCtrlContinual)(object)m_MTBCtrlComponent).Position);
            m_MTBCtrlComponent.Device.UpdateComponentIsBusy(m_MTBCtrlComponent.ID, BusyState.NotBusy);
            // Resetting the flag last lets the next settle edge queue a new report only after this
            // one has finished.
            Interlocked.Exchange(ref m_SettlingActive, 0);
        }
		
        /// <summary>Process status of MTB component</summary>
        /// <param name="status">Status</param>
        public void ProcessStatus(int status, bool alsoSettled)
        {
            // The raw word is stored at once; the edge checks below compare it with
            // m_ProcessedStatus instead.
            this.m_Status = status;

            #region Settled position
            if (m_MTBCtrlComponent is MTBCtrlContinual)
            {
                MTBCtrlContinual ctrlContinual = (MTBCtrlContinual)m_MTBCtrlComponent;
                #region Stand-alone axis
                if (m_MTBCtrlComponent is MTBCtrlCan29StandAloneAxis)
                {
                    // Settling is looked at only when the component is not marked busy.
                    if ((((MTBCtrlBase)m_MTBCtrlComponent).IsBusyState & BusyState.Busy) != BusyState.Busy)
                    {
                        // Bit 2 clear means settled; for example, status 0x04 is unsettled and
                        // 0x00 is settled.
                        bool settled = ((status >> 2 & 0x0001) == 0) ? true : false;
                        bool lastSettled = ((m_ProcessedStatus >> 2 & 0x0001) == 0) ? true : false;
                        //Settle changed from FALSE -> TRUE
                        if (settled && (false == lastSettled) && Interlocked.Exchange(ref m_SettlingActive, 1) == 0)
                        {
                            ThreadPool.QueueUserWorkItem(new WaitCallback(DoSettledAsync));
                        }
                    }
                }
                #endregion //Stand-alone
                #region HW limits
                // Bit 7 marks the upper hardware limit and bit 6 the lower; upper is tested first,
                // so 0xC0 counts as upper.
                if ((status >> 7 & 0x0001) == 0x0001)
                {
                    if (ctrlContinual.IsOnHWLimit != MTBLimits.Upper)
                    {
                        // The event fires only on a change into this limit, so repeated words with
                        // the same bit do not raise it again.
                        ctrlContinual.OnHWLimitReached(true, MTBLimits.Upper);
                    }
                    ctrlContinual.IsOnHWLimit = MTBLimits.Upper;
                }
                else if ((status >> 6 & 0x0001) == 0x0001)
                {
                    if (ctrlContinual.IsOnHWLimit != MTBLimits.Lower)
                    {
                        ctrlContinual.OnHWLimitReached(true, MTBLimits.Lower);
                    }
                    ctrlContinual.IsOnHWLimit = MTBLimits.Lower;
                }
                else
                {
                    if (ctrlContinual.IsOnHWLimit != MTBLimits.None)
                    {
                        // Leaving a limit reports false together with the limit that was just
                        // left, before the state is reset to None.
                        ctrlContinual.OnHWLimitReached(false, ctrlContinual.IsOnHWLimit);
                    }
                    ctrlContinual.IsOnHWLimit = MTBLimits.None;
                }
                #endregion
            }
            #endregion
            #region Axis
            if (m_MTBCtrlComponent is MTBCtrlAxis)
            {
                MTBCtrlAxis ctrlAxis = (MTBCtrlAxis)m_MTBCtrlComponent;
                #region SW limits
                // Software limits follow the same pattern: bit 5 upper and bit 4 lower, with upper
                // winning when both are set; for example, 0x30 counts as upper.
                if ((status >> 5 & 0x0001) == 0x0001)
                {
                    if (ctrlAxis.IsOnSWLimit != MTBLimits.Upper)
                    {
                        ctrlAxis.OnSWLimitReached(true, MTBLimits.Upper);
                    }
                    ctrlAxis.IsOnSWLimit = MTBLimits.Upper;
                }
                else if ((status >> 4 & 0x0001) == 0x0001)
                {
                    if (ctrlAxis.IsOnSWLimit != MTBLimits.Lower)
                    {
                        ctrlAxis.OnSWLimitReached(true, MTBLimits.Lower);
                    }
                    ctrlAxis.IsOnSWLimit = MTBLimits.Lower;
                }
                else
                {
                    if (ctrlAxis.IsOnSWLimit != MTBLimits.None)
                    {
                        ctrlAxis.OnSWLimitReached(false, ctrlAxis.IsOnSWLimit);
                    }
                    ctrlAxis.IsOnSWLimit = MTBLimits.None;
                }
                #endregion
            }
            #endregion
            // Saved only after all checks, so the next call compares against this word.
            m_ProcessedStatus = status;
            }
		#endregion Status

		#region Error
        /// <summary>Process normal CAN 29 error</summary>
        /// <param name="errorCode">Error code</param>
        /// <param name="data">Data</param>
        public void OnCan29Error(byte errorCode, object data)
        {
            // Any exception while building or reporting the error is caught and dropped, so a
            // failure here never reaches the caller.
            try
            {
                string errorText;
                MTBExceptionCode exceptionCode;
                switch (errorCode)
                {
                    case 0x12: //Cancel
                        // The data object is formatted into the aborted-positioning text.
                        errorText = string.Format(MTBResource.Instance.GetResString("errPositioningCommandAborted"), data);
                        exceptionCode = MTBExceptionCode.PositioningCommandAborted;
                        break;
                    case 0x0D: //Not implemented
						// Code 0x0D is reported as a command-not-allowed error with the data
						// formatted into the text.
						errorText = string.Format(MTBResource.Instance.GetResString("errCommandNotAllowed"), data);
						exceptionCode = MTBExceptionCode.RemoteCommandNoCommandsAllowed;
						break;
                    default:
                        // Unknown codes show as two uppercase hex digits; for example, 0x2A
                        // becomes "2A".
                        errorText = string.Format(MTBResource.Instance.GetResString("errCan29"), errorCode.ToString("X2"));
                        exceptionCode = MTBExceptionCode.Can29Error;
                        break;
                }
                m_MTBCtrlComponent.OnMTBError(exceptionCode, errorText.ToString());
            }
            catch
            {
            }
        }
        #endregion Error
    }
}
