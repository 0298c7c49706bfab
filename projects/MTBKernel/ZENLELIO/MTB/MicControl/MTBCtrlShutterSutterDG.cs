/*
 * Uses a two-position DG changer as a shutter: one position opens it and the other closes it. An
 * exposure moves to the open position, starts a one-shot timer for the exposure time, and waits
 * for it on a wait handle. It then waits until the device is no longer busy and moves to the
 * closed position. The closing runs on the caller's thread in synchronous mode and on a pool
 * thread reserved in the constructor otherwise; the timer, wait handle and lock are shared by all
 * exposures. Init decides which position is open from the state of the first element.
 */
using BelbeNia;
using log4net;
using System.Reflection;
using System.Threading;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlShutterSutterDG : MTBCtrlChangerSutterDG, IMTBShutter
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 1 or 2 once Init has run; -1 until then.
        /// </summary>
        private short m_OpenPos;
        private readonly Timer m_ExposeTimer;
        private readonly EventWaitHandle m_ExposeTimeWaitHandle;
        private readonly object m_ExposeLock = new object();
        /// <summary>
        /// Pool thread reserved for CloseShutter and released in Dispose.
        /// </summary>
        private int m_ExposeThreadID;

        public MTBCtrlShutterSutterDG(MTBCtrlDevice device)
            : base(device)
        {
            m_OpenPos = -1;
            // Verschluss enthaelt Befehl EXPOSE
            m_AvailableCmdSetModes["EXPOSE"] = MTBCmdSetModes.Synchronous;
            // Einen Timer erzeugen
            m_ExposeTimer = new Timer(ExposeTimerFunc, null, Timeout.Infinite, Timeout.Infinite);
            // Erzeuge WaitHandle fuer Belichte-Timer
            m_ExposeTimeWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
            // Thread fuer Belichtung anfordern
            m_ExposeThreadID = MTBThreadPool.RequestThread(CloseShutter);
        }

        // Oeffnungs-Position
        public int OpenPos
        {
            get { return m_OpenPos; }
        }

        // Schliess-Position
        public int ClosedPos
        {
            get
            {
                //  Wenn Pos 1 offen, dann Pos 2 geschlossen sonst umgekehrt
                if (m_OpenPos == 1) 
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
        }

        // Ausloesen
        public bool ExposeCmd(int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            m_SettledEvent.Reset();
            // Als erstes muss Verschluss geoeffnet werden
            if (m_Position != m_OpenPos)
            {
                // Position
                if (!SetPositionCmd(m_OpenPos, mode, timeout))
                {
                    return false;
                }
            }
            // Verschluss soll geschlossen werden
            // Argumente an ShutterProcDelegate
            object[] Params = {
                                  exposeTime,
                                  mode,
                                  timeout,
                              };
            // Funktion muss in dem selben Thread laufen wie Funktion EVT_Cmd_Settled
            if ((mode & MTBCmdSetModes.Synchronous) == MTBCmdSetModes.Synchronous)
            {
                // In synchronous mode this call blocks for the whole exposure and the close.
                CloseShutter(Params);
            }
            else
            {
                // Asynchronous mode returns at once; the close runs later on the reserved pool
                // thread with the same arguments.
                MTBThreadPool.StartThread(m_ExposeThreadID, Params);
            }
            return true;
        }

        public void CloseShutter(object param)
        {
            // Arguments arrive as {exposeTime, mode, timeout}, in the order packed by ExposeCmd.
            int ExposeTime = (int)((object[])param)[0];
            MTBCmdSetModes Mode = (MTBCmdSetModes)((object[])param)[1];
            int CmdTimeout = (int)((object[])param)[2];
            // Fuer die Dauer der Belichtungszeit bleibt der Shutter offen
            lock (m_ExposeLock)
            {
                // The lock makes concurrent exposures wait in turn, since they share one timer and
                // one auto-reset handle. Example: exposeTime 50 fires the timer once after 50 ms,
                // and 0 fires it at once. Timeout.Infinite (-1) never fires it, so the wait does
                // not end, and any other negative value makes Timer.Change throw.
                m_ExposeTimer.Change(ExposeTime, Timeout.Infinite);
                // Warten bis Belichtungszeit ohne busy abgelaufen ist
                m_ExposeTimeWaitHandle.WaitOne();
            }
            // warte bis Device not busy, dann sofort closed !!
            while (IsBusy) 
            {
                // Sleep(0) yields the time slice while polling IsBusy, so the close follows as
                // soon as the device is free.
                Thread.Sleep(0);
            }
            // Verschluss schliessen...
            SetPositionCmd((m_OpenPos == 1) ? 2 : 1, Mode, CmdTimeout);
        }

        // Callback-Funktion des Belichte-Timers
        private void ExposeTimerFunc(object state)
        {
            // Releases exactly one waiter in CloseShutter, because the handle resets
            // automatically.
            m_ExposeTimeWaitHandle.Set();
        }

        // Componente aufm Device intialisieren, z.B. Position und Geschwindigkeit Reeadn, Holen der Extensions
        // Wird z.B. nach einem Close und Connect im MTBCtrlBase aufgerufen 
        // InitFromHardware setzt ConfigurationHasChanged = true, falls sich z.B. Geschwindigkeit geaendert hat
        public override void Init()
        {
            base.Init();
            // Auswertung des Zustands
            if (m_OpenPos == -1)
            {
                if (((MTBCtrlShutterState)m_Elements[0]).Open == true)
                {
                    m_OpenPos = 1;
                }
                else
                {
                    m_OpenPos = 2;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Dispose");
                }
                // Any exception while releasing the pool thread is swallowed so that base disposal
                // still runs.
                MTBThreadPool.ReleaseThread(m_ExposeThreadID);
            }
            catch 
            {
            } 
            finally
            {
                base.Dispose(disposing);
            }
        }

        #region IMTBShutter Members

        // Ausloesen in Verbindung mit Verschlusszeit
        public bool Expose(int exposeTime, MTBCmdSetModes mode)
        {
            // Every overload first rejects callers without write access, then checks locking; the
            // overloads without a timeout pass Timeout.Infinite.
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),MTBExceptionCode.NotControllable);
            }
            if (IsLocked == true)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"),MTBExceptionCode.Locked);
            }
            return ExposeCmd(exposeTime, mode, Timeout.Infinite);
        }

        public bool Expose(int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),MTBExceptionCode.NotControllable);
            }
            if (IsLocked == true)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"),MTBExceptionCode.Locked);
            }
            return ExposeCmd(exposeTime, mode, timeout);
        }

        public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            // This lock check is per client: the call is refused only when another client ID holds
            // the lock.
            if (IsLockedForOtherClient(clientID) == true)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }
            return ExposeCmd(exposeTime, mode, Timeout.Infinite);
        }

        public bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode, int timeout)
        {
            if ((m_Accessibility & MTBCtrlAccessibility.ReadWrite) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            if (IsLockedForOtherClient(clientID) == true)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }
            return ExposeCmd(exposeTime, mode, timeout);
        }

        #endregion
    }

}
