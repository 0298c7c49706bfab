/*
 * Wraps a component whose Device is a fluorescence LED device, passing monitoring and status calls
 * on to that device and managing a client lock on the component. Lock and Unlock decide whether
 * the caller may take or release the lock. When the component's Accessibility has a bit in mask 6
 * and the caller is not "MainCtrl", they also send a CAN lock or unlock message. They then set
 * LockerClientID and IsLocked and raise OnMTBLockingChanged. ProcessStatus maps the component to
 * one bit of a status word and locks or unlocks as "MainCtrl" when that bit disagrees with
 * IsLocked. It ignores the status word entirely while m_LockingChanging is set during Lock or
 * Unlock.
 */
using System;
using System.Reflection;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class MTBCtrlComponentFluorescenceLED
    /// </summary>
    public class MTBCtrlComponentFluorescenceLED
    {
        #region member variables

        /// <summary>
        /// The unchecked cast keeps the 32-bit pattern of a hex literal larger than Int32.MaxValue,
        /// so the constant becomes a negative Int32 that is then cast to MTBExceptionCode.
        /// </summary>
        private const Int32 ExCodeLockAlreadyLocked = unchecked((Int32)0x80040E09);
        private const Int32 ExCodeClientNotAvailable = unchecked((Int32)0x80040E0A);
        /// <summary>
        /// Tests the bits with values 2 and 4 of Accessibility. If either is set, Lock and Unlock
        /// send a CAN message for non-"MainCtrl" callers.
        /// </summary>
        private const Int32 WriteableSerialAccessMask = 6;

        private MTBCtrlComponent m_MTBCtrlComponent;
        /// <summary>
        /// True only while Lock or Unlock runs, and reset in their finally blocks. ProcessStatus
        /// does nothing while it is true.
        /// </summary>
        private Boolean m_LockingChanging;

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region constructor / destructor

        /// <summary>
        /// Constructor of class MTBCtrlComponentFluorescenceLED
        /// </summary>
        public MTBCtrlComponentFluorescenceLED(MTBCtrlComponent mtbComponent)
        {
            this.m_MTBCtrlComponent = mtbComponent;
            this.m_LockingChanging = false;
        }

        #endregion

        #region methods

        /// <summary>
        /// Enables the Microscope to send status change events
        /// </summary>
        /// <param name="ClientID">ClientID</param>
        /// <returns>true if successful</returns>
        public bool StartMonitoring(String clientID)
        {
            // The cast throws InvalidCastException if Device is not a fluorescence LED device. The
            // ID sent appends UniqueName, so one client monitoring several components uses a
            // distinct ID for each.
            MTBCtrlDeviceFluorescenceLED fluoDevice = (MTBCtrlDeviceFluorescenceLED)this.m_MTBCtrlComponent.Device;
            return fluoDevice.SendStartMonitoring(clientID + this.m_MTBCtrlComponent.UniqueName);
        }

        /// <summary>
        /// Disables the Microscope to send status change events
        /// </summary>
        /// <param name="ClientID">ClientID</param>
        /// <returns>true if successful</returns>
        public bool StopMonitoring(String clientID)
        {
            MTBCtrlDeviceFluorescenceLED fluoDevice = (MTBCtrlDeviceFluorescenceLED)this.m_MTBCtrlComponent.Device;
            // Builds the same client ID plus UniqueName as StartMonitoring, so a stop matches the
            // earlier start.
            return fluoDevice.SendStopMonitoring(clientID + this.m_MTBCtrlComponent.UniqueName);
        }

        /// <summary>
        /// Lock this MTBCtrlIdent for clientID
        /// </summary>
        /// <param name="ClientID">ClientID</param>
        /// <exception cref="MTBException"></exception>
        /// <returns>true</returns>
        public bool Lock(String clientID)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Lock ID " + clientID);
            }
            // Set before the try so the finally clears it on every return or exception path.
            this.m_LockingChanging = true;
            try
            {

            // "MainCtrl" is the identity ProcessStatus uses. It skips the client registry check
            // and the CAN message below.
            Boolean isMTBRunning = (clientID == "MainCtrl");
            
            if (this.m_MTBCtrlComponent.IsLocked)
            {
                // "MainCtrl" on an already locked component returns true and leaves the current
                // locker unchanged.
                if (isMTBRunning)
                {
                    return true;
                }

                // A client that already holds the lock gets false, and nothing changes.
                if (this.m_MTBCtrlComponent.LockerClientID == clientID)
                {
                    return false;
                }

                // Any other client finds the lock held by someone else and gets an exception.
                throw new MTBException(MTBResource.Instance.GetResString("errAlreadyLocked"), (MTBExceptionCode)ExCodeLockAlreadyLocked);
            }

            // The registry check is reached only when the component is unlocked.
            if (isMTBRunning == false && this.m_MTBCtrlComponent.MTBClientMgr.Contains(clientID) == false)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errClientNotAvailable"), (MTBExceptionCode)ExCodeClientNotAvailable, clientID);
            }

            // For example, Accessibility 4 gives 4 & 6 = 4, so the message is sent; Accessibility
            // 1 gives 0, so no message is sent.
            if (((Int32)this.m_MTBCtrlComponent.Accessibility & WriteableSerialAccessMask) != 0 && isMTBRunning == false)
            {
                // The bit position is 8 for changers, 9 when CanID is 0, and CanID otherwise. For
                // example, CanID 2 gives a mask of 1 << 2 = 4.
                Int32 canid = this.m_MTBCtrlComponent.CanID; ;
                if (this.m_MTBCtrlComponent is IMTBChanger)
                {
                    canid = 8;
                }
                else
                {
                    if (this.m_MTBCtrlComponent.CanID == 0)
                    {
                        canid = 9;
                    }
                }

                // The payload is a zero byte followed by a short with one bit set. For canid 9
                // that short is 512.
                Byte[] canMsgPar = MTBTool.ConvertCan29Data(new object[] { (byte)0, (short)(1 << canid) });

                // The read-back value is discarded. If the send throws, the state updates below
                // are skipped, so the local lock state stays as it was.
                object canMsgDummyReadBack;
                ((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanPort.
                SendReadCan29Msg((short)((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanNodeAddress,
                                 (short)16,
                                 (short)25,
                                 (short)178,
                                 (short)66, //Lock
                                 canMsgPar,
                                 out canMsgDummyReadBack,
                                 ((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanProcID,
                                 0);
            }

            // State is updated before the event is raised, so handlers see the new locker and
            // IsLocked.
            this.m_MTBCtrlComponent.LockerClientID = clientID;
            this.m_MTBCtrlComponent.IsLocked = true;
            this.m_MTBCtrlComponent.OnMTBLockingChanged(true);
            return true;
            }
            finally
            {
                this.m_LockingChanging = false;
            }
        }


        /// <summary>
        /// Unlock this MTBCtrlIdent for clientID
        /// </summary>
        /// <param name="ClientID">ClientID</param>
        /// <exception cref="MTBException"></exception>
        /// <returns>true</returns>
        public bool Unlock(String clientID)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Unlock ID " + clientID);
            }
            this.m_LockingChanging = true;
            try
            {

            Boolean isMTBRunning = (clientID == "MainCtrl");

            // A normal client may unlock only if IsLockedForClient confirms it holds the lock;
            // otherwise the call returns false with no change. "MainCtrl" unlocks whoever holds
            // the lock.
            if (isMTBRunning == false && this.m_MTBCtrlComponent.IsLockedForClient(clientID) == false)
            {
                return false;
            }

            if (((Int32)this.m_MTBCtrlComponent.Accessibility & WriteableSerialAccessMask) != 0 && isMTBRunning == false)
            {
                // Uses the same bit selection as Lock, so the unlock message names the same bit
                // the lock message set.
                Int32 canid = this.m_MTBCtrlComponent.CanID; ;
                if (this.m_MTBCtrlComponent is IMTBChanger)
                {
                    canid = 8;
                }
                else
                {
                    if (this.m_MTBCtrlComponent.CanID == 0)
                    {
                        canid = 9;
                    }
                }

                Byte[] canMsgPar = MTBTool.ConvertCan29Data(new object[] { (byte)0, (short)(1 << canid) });

                object canMsgDummyReadBack;
                ((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanPort.
                SendReadCan29Msg((short)((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanNodeAddress,
                                 (short)16,
                                 (short)25,
                                 (short)178,
                                 (short)67, //Unlock
                                 canMsgPar,
                                 out canMsgDummyReadBack,
                                 ((MTBCtrlCanPortDevice)this.m_MTBCtrlComponent.Device).CanProcID,
                                 0);
            }

            // An empty string marks that no client holds the lock.
            this.m_MTBCtrlComponent.LockerClientID = "";
            this.m_MTBCtrlComponent.IsLocked = false;
            this.m_MTBCtrlComponent.OnMTBLockingChanged(false);

            return true;
            }
            finally
            {
                this.m_LockingChanging = false;
            }
        }

        /// <summary>
        /// Read Status and do internal processing if something changed
        /// </summary>
        /// <param name="status">out parameter for actual status</param>
        /// <exception cref="MTBCanException"></exception>
        /// <returns>true if successful</returns>
        public bool ReadStatus(out int status)
        {
            MTBCtrlDeviceFluorescenceLED fluoDevice = (MTBCtrlDeviceFluorescenceLED)this.m_MTBCtrlComponent.Device;
            return fluoDevice.ReadStatus(out status);
        }

        /// <summary>
        /// Reads the device's Status on every access; no value is cached here.
        /// </summary>
        public int Status
        {
            get
            {
                MTBCtrlDeviceFluorescenceLED fluoDevice = (MTBCtrlDeviceFluorescenceLED)this.m_MTBCtrlComponent.Device;
                return fluoDevice.Status;
            }
        }

        /// <summary>
        /// Read status events which are enabled with SendStartMonitoring 
        /// </summary>
        /// <param name="status">out parameter for actual status</param>
        /// <exception cref="MTBCanException"></exception>
        /// <returns>true if successful</returns>
        public bool ReadMonitoringStatus(out int status)
        {
            MTBCtrlDeviceFluorescenceLED fluoDevice = (MTBCtrlDeviceFluorescenceLED)this.m_MTBCtrlComponent.Device;
            return fluoDevice.ReadMonitoringStatus(out status);
        }

        /// <summary>
        /// Process given status, status can be eg. the actual status from eg. MCU66, ReadStatus(), or a message from HandleStatusChange (e.g. from MCU66- low pressure button pressed)
        /// </summary>
        /// <param name="status">actual status</param>
        public void ProcessStatus(int status)
        {
            // Status words arriving while Lock or Unlock is running are dropped, not queued.
            if (this.m_LockingChanging == false)
            {
                // The status bit index is 7 for changers and 6 when CanID is 0. Otherwise it is 9
                // + (CanID - 1) * 3, so CanID 1, 2 and 3 map to bits 9, 12 and 15. This numbering
                // differs from the CAN mask bit used in Lock and Unlock.
                Int32 nSlider = 9;
                if (this.m_MTBCtrlComponent is IMTBChanger)
                {
                    nSlider = 7;
                }
                else
                {
                    if (this.m_MTBCtrlComponent.CanID == 0)
                    {
                        nSlider = 6;
                    }
                    else
                    {
                        nSlider += ((this.m_MTBCtrlComponent.CanID - 1) * 3);
                    }
                }

                // A set bit locks and a clear bit unlocks, both as "MainCtrl". That path bypasses
                // client checks and CAN messages, so it only changes local state and raises
                // OnMTBLockingChanged.
                if ((status & (1 << nSlider)) > 0)
                {
                    if (this.m_MTBCtrlComponent.IsLocked == false)
                    {
                        this.Lock("MainCtrl");
                    }
                }
                else
                {
                    if (this.m_MTBCtrlComponent.IsLocked == true)
                    {
                        this.Unlock("MainCtrl");
                    }
                }
            }
        }
        #endregion
    }
}
