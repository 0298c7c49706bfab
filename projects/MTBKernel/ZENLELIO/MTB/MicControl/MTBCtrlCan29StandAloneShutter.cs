using System;
using ZENLELIO.MTB.Api;
using System.Threading;
using System.Resources;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class implements can29 stand alone shutter  
    /// </summary>
    public class MTBCtrlCan29StandAloneShutter : MTBCtrlCan29StandAloneChanger, IMTBShutter
    {
        /// <summary>
        /// Start shutter open position
        /// </summary> 
        private short m_OpenPos;

        /// <summary>
        /// Initializes a new instance of the MTBCtrlCan29StandAloneShutter class
        /// </summary> 
        public MTBCtrlCan29StandAloneShutter(MTBCtrlDevice device)
            : base(device)
        {
            // -1 means the open position is not yet known; ExposeCmd fixes it on first use.
            m_OpenPos = -1;

            // Expose only offers waiting until the move is no longer busy.
            m_AvailableCmdSetModes["EXPOSE"] = MTBCmdSetModes.Wait;
        }
   
        /// <summary>
        /// Expose the shutter, if necessary exhange the position if the actual position 
        /// is not equals the expose position
        /// </summary> 
        public bool ExposeCmd(int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            // determine the open position from the state of the first element
            if (m_OpenPos == -1)
            {
                // The open position is decided once, from the first element's state, and is reused
                // for every later exposure.
                if (((MTBCtrlShutterState)m_Elements[0]).Open)
                {
                    // Position 1 is open when the first element reports open; the closed position
                    // is then 2.
                    m_OpenPos = 1;
                }
                else
                {
                    // Otherwise position 2 is open and 1 closes the shutter.
                    m_OpenPos = 2;
                }
            }
            // Clear the setttled event 
            m_SettledEvent.Reset();
            // Take the cached position when monitoring runs, to avoid an extra bus read.
            int actuPosition;
            if (IsMonitoring)
            {
                //get actual position from monitoring thread
                actuPosition = m_Position;
            }
            else
            {
                // read actual position fo can slave
                actuPosition = ReadPosition();
            }

            // command set position only if the actual position
            // is unequal than open/ expose position
            if ((actuPosition != m_OpenPos)
                && (!SetPositionCmd((int)m_OpenPos, mode, timeout)))
            {
                // The exposure is not started when the move to the open position fails.
                return false;
            }

            // check usage of wait till busy
            if ((mode & MTBCmdSetModes.Wait) == MTBCmdSetModes.Wait)
            {
                // convert ms into ticks
                exposeTime *= 10000;

                // Ticks are 100 ns, so 10000 per ms; a 50 ms exposure waits 500000 ticks. Large ms
                // values overflow the int product.
                DateTime startTime = DateTime.UtcNow;
                // wait till expose time is finished
                while ((DateTime.UtcNow - startTime).Ticks < exposeTime)
                {
                    // Sleeping 10 ms per loop means the exposure may run up to about 10 ms longer
                    // than asked.
                    System.Threading.Thread.Sleep(10);
                }
                // toggle position 
                SetPositionCmd((m_OpenPos == 1 ? 2 : 1), mode, timeout);
            }
            else // shortest timed
            {
                // build parameter for delegate
                object[] param = new object[] { exposeTime, mode, timeout };

                // start a new thread to close the shutter
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CloseShutter),
                    param);
            }
            // In background mode, true only means the shutter was opened and the close was queued.
            return true;
        }

        /// <summary>
        /// Close shutter after expose time is finished   
        /// </summary> 
        public void CloseShutter(object param)
        {
            // The array order must match ExposeCmd: expose time, mode, timeout.
            int exposeTime = (int)((object[])param)[0];
            MTBCmdSetModes mode = (MTBCmdSetModes)((object[])param)[1];
            int timeout = (int)((object[])param)[2];

            // The timer starts only after the open move has finished, so the move time is not
            // counted in the exposure.
            while (IsBusy)
            {
                System.Threading.Thread.Sleep(10);
            }
            // convert ms into ticks
            exposeTime *= 10000;

            DateTime startTime = DateTime.UtcNow;
            // wait till expose time is finished
            while ((DateTime.UtcNow - startTime).Ticks < exposeTime)
            {
                System.Threading.Thread.Sleep(10);
            }
            // toggle position 
            SetPositionCmd((m_OpenPos == 1 ? 2 : 1), mode, timeout);
        }

        #region MTBMotCtrlShutter Members
        /// <summary>
        /// Exposes the shutter for the specified time in ms
        /// </summary>
        public bool Expose(int exposeTime, MTBCmdSetModes mode)
        {
            // check if changer is enabled for access control
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl |
                MTBCtrlAccessibility.LocalControl)) == 0)
            {
                // Not controllable unless the changer is reserved or blocked for access control.
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                    MTBExceptionCode.NotControllable);
            }

            // check if changer is locked at all
            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                    MTBExceptionCode.Locked);
            }

            // -1 is passed as the timeout when the caller gives none.
            return ExposeCmd(exposeTime, mode, -1);
        }

        /// <summary>
        /// Exposes the changer for the specified time
        /// </summary>
        public bool Expose(int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            // check if changer is enabled for access control
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl |
                MTBCtrlAccessibility.LocalControl)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                    MTBExceptionCode.NotControllable);
            }

            // check if changer is locked at all
            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                    MTBExceptionCode.Locked);
            }

            return ExposeCmd(exposeTime, mode, timeout);
        }

        /// <summary>
        /// Exposes the shutter for the specified time in ms
        /// </summary>
        public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode)
        {
            // check if changer is enabled for access control
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl |
                MTBCtrlAccessibility.LocalControl)) == 0)
            {
                // Same accessibility rule as the overloads without a client ID.
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                    MTBExceptionCode.NotControllable);
            }

            // check if clientID is equal to lockings clientID
            if (IsLockedForOtherClient(clientID))
            {
                // A lock held by another client rejects the call; the caller's own lock does not.
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                    MTBExceptionCode.WrongLockingID);
            }

            return ExposeCmd(exposeTime, mode, -1);
        }

        /// <summary>
        /// Exposes the changer for the specified time
        /// </summary>
        public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            // check if changer is enabled for access control
            if ((m_Accessibility & (MTBCtrlAccessibility.HardwareControl |
                MTBCtrlAccessibility.LocalControl)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                    MTBExceptionCode.NotControllable);
            }

            // check if clientID is equal to lockings clientID
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                    MTBExceptionCode.WrongLockingID);
            }

            return ExposeCmd(exposeTime, mode, timeout);
        }
        #endregion
    }
}
