/*
 * Exposes a component's device as an LED-array service. Monitoring and status calls are passed to
 * the device, cast to MTBCtrlDeviceLEDArray. Lock and Unlock record the lock owner and lock flag
 * on the shared MTBCtrlComponent. When that component is occupied or reserved, they also send a
 * CAN29 occupy-port message through the same device, cast to MTBCtrlCanPortDevice. ProcessStatus
 * copies the device's Locked status bit into the component by calling Lock or Unlock as
 * "MainCtrl". m_LockingChanging is set while Lock or Unlock runs, and ProcessStatus ignores status
 * during that time.
 */
namespace ZENLELIO.MTB.MicControl
{
    using log4net;
    using System;
    using System.Reflection;
    using ZENLELIO.MTB.Api;
    using BelbeNia;

    /// <summary>
    /// External LED-Array service component.
    /// </summary>
    public class MTBCtrlComponentLEDArray
    {
        /// <summary>
        /// One logger for the type; the Debug calls below are guarded by IsDebugEnabled so the
        /// message strings are only built when debug logging is on.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Module related mtb component.
        /// </summary>
        private MTBCtrlComponent m_MTBCtrlComponent;

        /// status locked changing flag
        private bool m_LockingChanging;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="mtbComponent">component reference</param>
        public MTBCtrlComponentLEDArray(MTBCtrlComponent mtbComponent)
        {
            this.m_MTBCtrlComponent = mtbComponent;
            // Starts false so ProcessStatus acts on the very first status it is given.
            this.m_LockingChanging = false;
        }

        /// <summary>
        /// Start monitoring.
        /// </summary>
        /// <param name="clientID">client id</param>
        public bool StartMonitoring(string clientID)
        {
            // The monitoring key is the client ID followed by the component's UniqueName, e.g.
            // "C1" and "LED" give "C1LED"; StopMonitoring builds its key the same way.
            return ((MTBCtrlDeviceLEDArray)this.m_MTBCtrlComponent.Device).SendStartMonitoring(clientID + this.m_MTBCtrlComponent.UniqueName);
        }

        /// <summary>
        /// Stop monitoring.
        /// </summary>
        /// <param name="clientID">client id</param>
        public bool StopMonitoring(string clientID)
        {
            return ((MTBCtrlDeviceLEDArray)this.m_MTBCtrlComponent.Device).SendStopMonitoring(clientID + this.m_MTBCtrlComponent.UniqueName);
        }

        /// <summary>
        /// Locking.
        /// </summary>
        /// <param name="clientID">client id</param>
        public bool Lock(string clientID)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Lock ID " + clientID);
            }

            // Set before any check, so ProcessStatus ignores status arriving while the lock
            // changes, including during OnMTBLockingChanged; the finally block clears it on every
            // return and every exception.
            this.m_LockingChanging = true;
            try
            {
            // "MainCtrl" is the ID ProcessStatus uses; it skips the client-registry check and
            // never sends the CAN message.
            bool isMainCtrl = (clientID == "MainCtrl");

            if (this.m_MTBCtrlComponent.IsLocked)
            {
                // main ctrl has alway the permission to lock again.
                if (isMainCtrl)
                {
                    // Already locked: MainCtrl gets true and the owner stays unchanged, the
                    // current owner gets false, and any other client gets an AlreadyLocked
                    // exception.
                    return true;
                }

                if (this.m_MTBCtrlComponent.LockerClientID == clientID)
                {
                    return false;
                }
                else
                {
                    throw new MTBException(MTBResource.Instance.GetResString("errAlreadyLocked"), MTBExceptionCode.AlreadyLocked);
                }
            }

            // Any caller other than MainCtrl must be registered in MTBClientMgr, else
            // ClientNotAvailable is thrown with the ID as argument.
            if (!isMainCtrl && !this.m_MTBCtrlComponent.MTBClientMgr.Contains(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errClientNotAvailable"), MTBExceptionCode.ClientNotAvailable, new object[] { clientID });
            }

            // The mask is nonzero when either the Occupied or the Reserved bit is set in
            // Accessibility.
            if ((ushort)(this.m_MTBCtrlComponent.Accessibility & (MTBAccessibility.Occupied | MTBAccessibility.Reserved)) != 0 
                && (clientID != "MainCtrl"))
            {
                // send lock can message to service/function module
                ushort cmd = 0x202;

                // send command to occupy and reserve the port
                byte[] reqData = MTBTool.ConvertCan29Data(new object[] { (byte)0, cmd });
                // The reply in oData is not read; the message uses the Write access type with the
                // CAN node address and process ID of the device.
                object oData;

                ((IPort)((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanPort).SendReadCan29Msg(
                        (short)((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanNodeAddress,
                        (short)CAN29ProtocolParam.FunctionModulePrioLevel,
                        (short)CAN29ProtocolParam.ReservatePortModule,   // service/function module address
                        (short)CAN29ProtocolFunctCodes.OccupyPortFunct        // occupy port
                        , (short)CAN29ProtocolAccessTypes.Write,
                        reqData,
                        out oData,
                        ((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanProcID, 0);       // no ignor time
            }

            // Owner and flag are set only after the send returns, so if the send throws the
            // component stays unlocked.
            this.m_MTBCtrlComponent.LockerClientID = clientID;
            this.m_MTBCtrlComponent.IsLocked = true;

            // start the state event
            this.m_MTBCtrlComponent.OnMTBLockingChanged(true);

            return true;
            }
            finally
            {
                this.m_LockingChanging = false;
            }
        }

        /// <summary>
        /// Unlocking.
        /// </summary>
        /// <param name="clientID">client id</param>
        public bool Unlock(string clientID)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Unlock ID " + clientID);
            }

            this.m_LockingChanging = true;
            try
            {
            bool isMainCtrl = (clientID == "MainCtrl");

            // is locked from other clients ?
            if (!isMainCtrl && !this.m_MTBCtrlComponent.IsLockedForClient(clientID))
            {
                // For a client other than MainCtrl, false is returned and nothing changes when
                // IsLockedForClient reports no lock for that client; MainCtrl unlocks whoever
                // holds the lock.
                return false;
            }

            if ((ushort)(this.m_MTBCtrlComponent.Accessibility & (MTBAccessibility.Occupied | MTBAccessibility.Reserved)) != 0 
                && (clientID != "MainCtrl"))
            {
                // send lock can message to service/function module
                ushort cmd = 0x202;

                // send command to occupy and not reserve the port
                byte[] reqData = MTBTool.ConvertCan29Data(new object[] { (byte)0, cmd });
                // Same data and function code as in Lock, but with the Delete access type.
                object oData;

                ((IPort)((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanPort).SendReadCan29Msg(
                        (short)((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanNodeAddress,
                        (short)CAN29ProtocolParam.FunctionModulePrioLevel,
                        (short)CAN29ProtocolParam.ReservatePortModule,   // service/function module address
                        (short)CAN29ProtocolFunctCodes.OccupyPortFunct        // occupy/not reserve
                        , (short)CAN29ProtocolAccessTypes.Delete,
                        reqData,
                        out oData,
                        ((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanProcID, 0);       // no ignor time
            }

            // unlock
            this.m_MTBCtrlComponent.LockerClientID = "";
            // The owner is cleared to an empty string before the flag is dropped and the event is
            // raised with false.
            this.m_MTBCtrlComponent.IsLocked = false;

            // start the state event
            this.m_MTBCtrlComponent.OnMTBLockingChanged(false);
            return true;
            }
            finally
            {
                this.m_LockingChanging = false;
            }
        }

        /// <summary>
        /// Read status.
        /// </summary>
        public bool ReadStatus(out ulong status)
        {
            // Passes the call to the device; the returned bool and the out value both come from
            // it.
            return ((MTBCtrlDeviceLEDArray)this.m_MTBCtrlComponent.Device).ReadStatus(out status); 
        }

        /// <summary>
        /// Read status.
        /// </summary>
        public ulong Status
        {
            // Reads the device's Status property directly, without the out-parameter form used by
            // ReadStatus.
            get { return ((MTBCtrlDeviceLEDArray)this.m_MTBCtrlComponent.Device).Status; }
        }

        /// <summary>
        /// Read monitoirng status.
        /// </summary>
        public bool ReadMonitoringStatus(out int status)
        {
            // Passes the call to the device, like ReadStatus.
            return ((MTBCtrlDeviceLEDArray)this.m_MTBCtrlComponent.Device).ReadMonitoringStatus(out status); 
        }

        /// <summary>
        /// Process status.
        /// </summary>
        /// <param name="status">device status</param>
        public void ProcessStatus(ulong status)
        {
            // to avaoid locking esceed loop
            if (!this.m_LockingChanging)
            {
                // module locked
                ulong flag = (ulong)LEDArrayStatusFlags.Locked;
                // Locked bit set while the component is unlocked leads to Lock("MainCtrl"); bit
                // clear while the component is locked leads to Unlock("MainCtrl"); when bit and
                // state already agree nothing happens.
                if ((status & flag) > 0)
                {
                    if (!this.m_MTBCtrlComponent.IsLocked)
                    {
                        // As MainCtrl on an unlocked component this only sets the owner and flag
                        // and raises the event, because MainCtrl sends no CAN message.
                        this.Lock("MainCtrl");
                    }
                }
                else if (this.m_MTBCtrlComponent.IsLocked)
                {
                    this.Unlock("MainCtrl");
                }
            }
        }
    }
}
