using System.Reflection;
using System.Threading;
using ZENLELIO.MTB.Api;
using log4net;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class for MTBCtrlShutterUniblitz
    /// </summary>
    public class MTBCtrlShutterUniblitz : MTBCtrlChangerUniblitz, IMTBShutter
    {
        #region private Fields

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private short m_OpenPos;
        private Timer m_ExposeTimer;
        private EventWaitHandle m_ExposeTimeWaitHandle;
        private int m_ExposeThreadID;

        #endregion

        #region public Methods

        /// <summary>
        /// Constructor for MTBCtrlShutterUniblitz
        /// </summary>
        /// <param name="device">Device the Shutter belongs to</param>
        public MTBCtrlShutterUniblitz(MTBCtrlDevice device): base(device)
        {
            // -1 marks the open position as not yet known. Init derives it from the element state.
            m_OpenPos = -1;
            // from Base in MTB
            m_AvailableCmdSetModes["EXPOSE"] = MTBCmdSetModes.Synchronous;
            // The expose timer starts disarmed. CloseShutter arms it for each exposure.
            m_ExposeTimer = new Timer(ExposeTimerFunc, null, Timeout.Infinite, Timeout.Infinite);
            // AutoReset means each timer expiry releases exactly one waiting CloseShutter.
            m_ExposeTimeWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
            // One pooled thread is reserved for the whole lifetime of the object and released in
            // Dispose.
            m_ExposeThreadID = MTBThreadPool.RequestThread(CloseShutter);
        }

        /// <summary>
        /// Opens shutter
        /// </summary>
        /// <param name="exposeTime">Time to keep shutter open; is ignored if mode is Free</param>
        /// <param name="mode">pass modes for opening and closing (Free, ExposeTime)</param>
        /// <param name="timeout">wait for command to be finished in ms -1 = don't wait</param>
        /// <returns>true if successfull</returns>
        public bool ExposeCmd(int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            // Clears any signal left by an earlier move, so a waiter only sees the settling of
            // this exposure's moves.
            m_SettledEvent.Reset();
            
            // The open command is sent only when the last reported position is not already open.
            if (m_Position != m_OpenPos) {
                if (false == SetPositionCmd(m_OpenPos, mode, timeout)) {
                    return false;
                }
            }

            // The thread entry takes a single object, so the parameters are packed in the order
            // CloseShutter unpacks them: time, mode, timeout.
            object[] closeParams = new object[] { exposeTime, mode, timeout };
            // In Synchron mode the caller's thread does the closing, so ExposeCmd blocks for the
            // exposure time plus the close. Otherwise the reserved pool thread does it.
            if ((mode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous) {
                CloseShutter(closeParams);
            } else {
                MTBThreadPool.StartThread(m_ExposeThreadID, closeParams);
            }

            return true;
        }

        /// <summary>
        /// Closes shutter after exposeTime
        /// </summary>
        /// <param name="param">params to pass the shutter and modes for opening and closing (Free, ExposeTime)</param>
        public void CloseShutter(object param)
        {
            int exposeTime = (int)((object[])param)[0];
            MTBCmdSetModes mode = (MTBCmdSetModes)((object[])param)[1];
            int timeout = (int)((object[])param)[2];

            // exposeTime must be 0 or more. -1 is Timeout.Infinite, so the wait below would never
            // end, and other negatives make Change throw.
            m_ExposeTimer.Change(exposeTime, Timeout.Infinite);
            m_ExposeTimeWaitHandle.WaitOne();
            // Yields until the component is no longer busy, which includes the opening move's
            // settle time, so the close follows a settled open.
            while (IsBusy) {
                Thread.Sleep(0);
            }
            // The closed position is whichever of 1 and 2 is not the open one. For example, open 1
            // gives close 2.
            SetPositionCmd(m_OpenPos == 1 ? 2 : 1, mode, timeout);
        }

        private void ExposeTimerFunc(object state)
        {
            m_ExposeTimeWaitHandle.Set();
        }

        /// <summary>
        /// Initializes the shutter and determines its open position
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (m_OpenPos == -1) {
                // The open flag of the first element decides which of the two positions counts as
                // open.
                if (((MTBCtrlShutterState)m_Elements[0]).Open) {
                    m_OpenPos = 1;
                } else {
                    m_OpenPos = 2;
                }
            }
        }

        /// <summary>
        /// to be called by MTBController after all components are in OnlseLine state
        /// </summary>
        /// <returns>true if successfull</returns>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
                return false;

            // close the Shutter
            SetPositionCmd(m_OpenPos == 1 ? 2 : 1, MTBCmdSetModes.Default, -1);

            return true;
        }

        #endregion

        #region protected Methods

        /// <summary>
        /// Dispose the MTBCtrlShutterUniblitz object
        /// </summary>
        /// <param name="disposing">Unmanaged resources are always released when the method is called. Managed objects are released when the parameter is true and the method has been called directly or indirectly by a user's code. Managed objects are never disposed if the parameter is false.</param>
        protected override void Dispose(bool disposing)
        {
            try {
                if (log.IsDebugEnabled)
                    log.Debug("Dispose");
                // Releases the thread reserved in the constructor, inside the try, so base.Dispose
                // still runs if release fails.
                MTBThreadPool.ReleaseThread(m_ExposeThreadID);
            } catch {
                // don't throw exceptions within dispose, just ignore the exception
            } finally {
                base.Dispose(disposing);
            }
        }
        #endregion
        #region IMTBShutter Members
        /// <summary>
        /// Opens shutter
        /// </summary>
        /// <param name="exposeTime">Time to keep shutter open; is ignored if mode is Free</param>
        /// <param name="mode">pass modes for opening and closing (Free, ExposeTime)</param>
        /// <returns>true if successfull</returns>
        public bool Expose(int exposeTime, MTBCmdSetModes mode)
        {
            // Check Accessibility
            if ((m_Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Check Lock Status
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            // Overloads without a timeout pass -1 and do not wait for the command to finish.
            return ExposeCmd(exposeTime, mode, -1);
        }

        /// <summary>
        /// Opens shutter
        /// </summary>
        /// <param name="exposeTime">Time to keep shutter open; is ignored if mode is Free</param>
        /// <param name="mode">pass modes for opening and closing (Free, ExposeTime)</param>
        /// <param name="timeout">wait for command to be finished in ms -1 = don't wait</param>
        /// <returns>true if successfull</returns>
        public bool Expose(int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            // Check Accessibility
            if ((m_Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Check Lock Status
            if (IsLocked)
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);

            return ExposeCmd(exposeTime, mode, timeout);
        }

        /// <summary>
        /// Opens shutter
        /// </summary>
        /// <param name="clientID">pass ID mainly to check Locking purposses</param>
        /// <param name="exposeTime">Time to keep shutter open; is ignored if mode is Free</param>
        /// <param name="mode">pass modes for opening and closing (Free, ExposeTime)</param>
        /// <returns>true if successfull</returns>
        public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode)
        {
            // Check Accessibility
            if ((m_Accessibility & (MTBAccessibility.ReadWrite | MTBAccessibility.ReadWrite)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Check Lock Status
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.AlreadyLocked);

            // The clientID overloads fail only when another client holds the lock. The plain
            // overloads fail on any lock.
            return ExposeCmd(exposeTime, mode, -1);
        }

        /// <summary>
        /// Opens shutter
        /// </summary>
        /// <param name="clientID">pass ID mainly to check Locking purposses</param>
        /// <param name="exposeTime">Time to keep shutter open; is ignored if mode is Free</param>
        /// <param name="mode">pass modes for opening and closing (Free, ExposeTime)</param>
        /// <param name="timeout">wait for command to be finished in ms -1 = don't wait</param>
        /// <returns>true if successfull</returns>
        public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            // Check Accessibility
            if ((m_Accessibility & (MTBAccessibility.ReadWrite |MTBAccessibility.ReadWrite)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            // Check Lock Status
            if (IsLockedForOtherClient(clientID))
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.AlreadyLocked);

            return ExposeCmd(exposeTime, mode, timeout);
        }
        #endregion
    }
}
