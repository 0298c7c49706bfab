/*
 * Tracks one component's status word and lock owner, and talks to its device with CAN29 messages
 * by casting the owning component's Device to MTBCtrlCanPortDevice (and to MTBCtrlCan29Device for
 * multi-frame reads). Lock and Unlock record the owner on the component and raise
 * OnMTBLockingChanged. For clients other than "MainCtrl" they also send a message to the device
 * first. ProcessStatus stores an incoming status word and, unless a lock change is already
 * running, calls Lock or Unlock as "MainCtrl" so the component's lock follows one status bit
 * chosen by CanID.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Xml.Schema;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading;
using log4net;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
	#region class MTBCtrlComponentPeCon

	/// <summary>
	/// Class MTBCtrlComponentPeCon
	/// </summary>
	public class MTBCtrlComponentPeCon
	{
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Every device call goes through this component's Device property, so that object must be
        /// an MTBCtrlCanPortDevice or the casts throw InvalidCastException.
        /// </summary>
        private MTBCtrlComponent m_MTBCtrlComponent;                //reference to the mtb component

        //Status
        private int m_Status;
        
        //Locking
        private bool m_LockingChanging;

		
		#region public

		/// <summary>
		/// Constructor
		/// </summary>
        /// <param name="mtbComponent">reference to the mtb component</param>
		public MTBCtrlComponentPeCon(MTBCtrlComponent mtbComponent)
		{
            m_MTBCtrlComponent = mtbComponent;

            m_Status = 0;
            // m_LockingChanging is true only while Lock or Unlock runs, so ProcessStatus does not
            // start a second lock change in the middle of one.
            m_LockingChanging = false;
		}

        public int Status
        {
            // Holds the last value from ReadStatus or ProcessStatus, and 0 before either has run.
            get { return m_Status; }
        }


        /// <summary>
        /// start the monitoring
        /// </summary>
        public bool StartMonitoring(string clientID)
        {
            byte[] data = new byte[2];
            // The payload is the component's CanID followed by 16, the same two bytes
            // StopMonitoring sends.
            data[0] = (byte)m_MTBCtrlComponent.CanID;
            data[1] = 16;
            // Starting and stopping differ only in the argument 1 here versus 2. The result is
            // whatever SendMessage returns.
            return ((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanPort.SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29, (short)((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanNodeAddress, 16, 27, 
                                                                                   176, 1, ((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanProcID, data); 
        } 

        /// <summary>
        /// stop the monitoring
        /// </summary>
        public bool StopMonitoring(string clientID)
        {
            byte[] data = new byte[2];
            data[0] = (byte)m_MTBCtrlComponent.CanID;
            data[1] = 16;
            return ((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanPort.SendMessage(BelbeNia.CZCom_MessageType.CZCom_MessageType_CAN29, (short)((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanNodeAddress, 16, 27, 
                                                                                   176, 2, ((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanProcID, data);
        }
 
#endregion
		
#region locking

        /// <summary>
        /// Lock
        /// </summary>
        public bool Lock(string clientID)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Lock ID " + clientID);
            }

            m_LockingChanging = true;
            // "MainCtrl" is the caller name ProcessStatus uses. It skips the client registration
            // check and the device message.
            bool forMainCtrl = (clientID == "MainCtrl");

            // If a lock is already held, the flag is cleared first so it is not left set when this
            // throws. MainCtrl gets true, the current holder gets false, and any other client gets
            // AlreadyLocked.
            if (m_MTBCtrlComponent.IsLocked)
            {
                m_LockingChanging = false;
                if (forMainCtrl)
                {
                    return true;
                }
                else if (m_MTBCtrlComponent.LockerClientID == clientID)
                {
                    return false; 
                }
                else
                {
                    throw new MTBException(MTBResource.Instance.GetResString("errAlreadyLocked"), MTBExceptionCode.AlreadyLocked);
                }
            }

            // A normal client must be registered with MTBClientMgr, otherwise ClientNotAvailable
            // is thrown with its id.
            if (!forMainCtrl && !m_MTBCtrlComponent.MTBClientMgr.Contains(clientID))
            {
                m_LockingChanging = false;
                throw new MTBException(MTBResource.Instance.GetResString("errClientNotAvailable"), MTBExceptionCode.ClientNotAvailable, clientID);
            }

            // The mask 6 tests the Accessibility values 2 and 4, and either one being set triggers
            // the device message.
            if (((int)m_MTBCtrlComponent.Accessibility & 6) != 0 &&
                !forMainCtrl)
            {
                byte[] data = new byte[2];
                data[0] = (byte)m_MTBCtrlComponent.CanID;
                // Byte 1 is a one-hot mask from CanID. For example, CanID 1 gives 0x01 and CanID 3
                // gives 0x04, so values 1 to 8 each set one bit.
                data[1] = (byte)(1 << (m_MTBCtrlComponent.CanID - 1));
                object response;
                ((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanPort.SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanNodeAddress, 16, 25,
                    176, 66, data, out response, ((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanProcID, 0);
            }

            // The owner and the flag are set before the event is raised, so handlers already see
            // the new lock state.
            m_MTBCtrlComponent.LockerClientID = clientID;
            m_MTBCtrlComponent.IsLocked = true;
            m_MTBCtrlComponent.OnMTBLockingChanged(true);

            m_LockingChanging = false;

            return true;
        }

        /// <summary>
        /// Unlock
        /// </summary>
        public bool Unlock(String clientID)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Unlock ID " + clientID);
            }

            m_LockingChanging = true;
            bool forMainCtrl = (clientID == "MainCtrl");

            // A normal client can only unlock a lock it holds itself. Otherwise this returns false
            // and nothing changes. MainCtrl unlocks no matter who holds the lock.
            if (!forMainCtrl && !m_MTBCtrlComponent.IsLockedForClient(clientID))
            {
                m_LockingChanging = false;
                return false;
            }

            if (((int)m_MTBCtrlComponent.Accessibility & 6) != 0 &&
                !forMainCtrl)
            {
                byte[] data = new byte[2];
                data[0] = (byte)m_MTBCtrlComponent.CanID;
                data[1] = (byte)(1 << (m_MTBCtrlComponent.CanID - 1));
                object response;
                ((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanPort.SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanNodeAddress, 16, 25,
                    176, 67, data, out response, ((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanProcID, 0);
            }

            // An empty LockerClientID marks that no client holds the lock.
            m_MTBCtrlComponent.LockerClientID = "";
            m_MTBCtrlComponent.IsLocked = false;
            m_MTBCtrlComponent.OnMTBLockingChanged(false);

            m_LockingChanging = false;

            return true;
        }

#endregion

#region com

        /// <summary>
        /// Sends the CanID and reads a status word. If the send fails, it returns false with status
        /// 0 and leaves m_Status unchanged.
        /// </summary>
        public bool ReadStatus(out int status)
        {
            status = 0;
            object responseData;

            byte[] id = new byte[1];
            id[0] = (byte)m_MTBCtrlComponent.CanID;
            if (!((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanPort.SendReadCan29Msg((short)((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanNodeAddress, 
                                                                    16, 
                                                                    24,
                                                                    176,
                                                                    16, 
                                                                    id, 
                                                                    out responseData, 
                                                                    ((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanProcID, 
                                                                    0)) return false;

            // The status value is decoded from the response bytes starting at offset 1, and then
            // it is cached for Status and ProcessStatus.
            status = MTBTool.ConvertCan29Long((byte[])responseData, 1);
            m_Status = status;

            return true;
        }

        /// <summary>
        /// Read Monitoring state
        /// </summary>
        public bool ReadMonitoringStatus(out int status)
        {

            status = 0;
            object responseData;

            byte[] id = new byte[1];
            id[0] = (byte)m_MTBCtrlComponent.CanID;
            // Unlike the other calls, this one casts Device to MTBCtrlCan29Device and reads
            // several frames.
            if (!((MTBCtrlCan29Device)m_MTBCtrlComponent.Device).SendReadMultipleCan29Msg((short)((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanNodeAddress, 
                                                                     16, 
                                                                     21, 
                                                                     176,
                                                                     1, 
                                                                     id, 
                                                                     out responseData, 
                                                                     ((MTBCtrlCanPortDevice)m_MTBCtrlComponent.Device).CanProcID, 
                                                                     0)) return false;

            // The response is an array of byte arrays. Status becomes 1 if any frame has 16 in
            // byte 1, the value the monitoring messages send, and stays 0 otherwise. m_Status is
            // not touched.
            foreach (byte[] data in (object[])responseData)
            {
                if (data[1] == 16)
                {
                    status = 1;
                }
            }

            return true;
        }


        public void ProcessStatus(int status)
        {
            m_Status = status;

            if (!m_LockingChanging)
            {
                // The tested bit is 11 + (CanID - 1) * 6. For example, CanID 1 tests bit 11
                // (0x800) and CanID 2 tests bit 17 (0x20000).
                if ((status & (0x00000001 << (11 + (m_MTBCtrlComponent.CanID - 1) * 6))) > 0)
                {
                    if (!m_MTBCtrlComponent.IsLocked)
                    {
                        // The lock is only taken when the component is unlocked, so Lock passes
                        // its checks and records "MainCtrl" as the owner.
                        Lock("MainCtrl");
                    }
                }
                else
                {
                    if (m_MTBCtrlComponent.IsLocked)
                    {
                        // Runs as MainCtrl, so it clears the lock even when a normal client holds
                        // it.
                        Unlock("MainCtrl");
                    }
                }
            }
        }

		#endregion
	}
	#endregion
}
