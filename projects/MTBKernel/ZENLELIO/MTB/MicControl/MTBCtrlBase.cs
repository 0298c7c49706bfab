using System;
using System.Threading;
using System.Collections;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using log4net;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MTBCtrlBase.
	/// </summary>
	public abstract class MTBCtrlBase : MTBCtrlIdent, IMTBBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public MTBCtrlBase() : base()
		{
			// Starts as a CAN II.9 device; nothing in this class sets it false.
			m_IsCan29 = true;
			// An empty locker ID means no client holds the lock, and Unlock writes it back on
			// release.
			m_LockerClientID = "";
			m_MonitoringClientIDs = new ArrayList();
			m_IsBusy = BusyState.NotBusy;
		}

		/// <summary>
		/// Clear ressources.
		/// </summary>
		/// <remarks>
		/// Calling Dispose allows the resources used by the device to be
		/// reallocated for other purposes.
		/// </remarks>
		protected override void Dispose(bool disposing)
		{
			// Dispose swallows every exception so base.Dispose in the finally block always runs.
			try
			{
				if (log.IsDebugEnabled)
				{
					log.Debug("Dispose");
				}
				if (disposing)
				{
					// On dispose, the lock held by the current locker is released and its unlock
					// event is raised. When nothing is locked, Unlock simply returns false.
					Unlock(m_LockerClientID);
				}
			}
			catch
			{
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

        /// <summary>
        /// Get mtb client manager.
        /// </summary>
        public virtual MTBClientManager MTBClientMgr { get { return null; } }

        #region IMTBBase Member

        /// <summary>
        /// Get/Set locker client ID.
        /// </summary>
        public string LockerClientID
        {
            get { return m_LockerClientID; }
            set { m_LockerClientID = value; }
        }

        /// <summary>
        /// Get/Set last error code.
        /// </summary>
        public MTBExceptionCode LastErrorCode { get; set; }

        /// <summary>
        /// Dispose ressources of a spezific client.
        /// </summary>
        /// <param name="clientID">Client ID.</param>
	    public virtual void DisposeClient(string clientID)
	    {
            if (log.IsDebugEnabled)
            {
                log.Debug("DisposeClient");
            }
		    // Unlock runs before StopMonitoring, and both run for the same client. An exception
		    // from either is swallowed, so a throw from Unlock also skips StopMonitoring.
		    try
		    {
                Unlock(clientID);
                StopMonitoring(clientID);
		    }
		    catch{}
	    }

        /// <summary>
        /// Register a client monitoring.
        /// </summary>
        /// <param name="clientID">Client ID.</param>
        /// <returns>True, client monitoring is registered, otherwise false.</returns>
	    public virtual bool RegisterClientMonitoring(string clientID)
        {
            // Registration already done?
            if (m_MonitoringClientIDs.Contains(clientID))
            {
                // Registering twice is refused, so each client ID appears in the list at most
                // once.
                return false;
            }
            // Register in table
            m_MonitoringClientIDs.Add(clientID);
            return true;
        }

        /// <summary>
        /// Unregister a client monitoring.
        /// </summary>
        /// <param name="clientID">Client ID.</param>
        /// <returns>True, client monitoring is unregistered, otherwise false.</returns>
        public virtual bool UnregisterClientMonitoring(string clientID)
        {
            // Registration exists?
            if (!m_MonitoringClientIDs.Contains(clientID))
            {
                // Unregistering an unknown ID returns false and raises no monitoring event.
                return false;
            }

            // Remove from table
            m_MonitoringClientIDs.Remove(clientID);
            return true;
        }

        /// <summary>
        /// Get/Set busy state.
        /// </summary>
        public virtual BusyState IsBusyState
        {
            get 
            { 
                return m_IsBusy; 
            }
            set
            {
                m_IsBusy = value;
            }

        }

        /// <summary>
        /// Busy event.
        /// </summary>
        public event MTBBaseBusyChangedHandler MTBBusyChangedEvent;

        /// <summary>
        /// Error event.
        /// </summary>
        public event MTBBaseErrorHandler MTBErrorEvent;

        /// <summary>
        /// Locking event.
        /// </summary>
        public event MTBBaseLockingChangedHandler MTBLockingChangedEvent;

        /// <summary>
        /// Monitoring event.
        /// </summary>
        public event MTBBaseMonitoringChangedHandler MTBMonitoringChangedEvent;

        /// <summary>
        /// On MTB Error.
        /// </summary>
        /// <param name="code">Error code.</param>
        /// <param name="msg">Error message.</param>
        public void OnMTBError(MTBExceptionCode code, string msg)
        {
            // cache last error status
            LastErrorCode = code;

            // Invoke Error event
            if (MTBErrorEvent != null)
            {
                // Build a list of all event receiver
	            Delegate[] delegates = MTBErrorEvent.GetInvocationList();
                // Let target invoke it's event function in it's own context.
                foreach (MTBBaseErrorHandler handler in delegates)
                {
                    try
                    {
                        // Each handler is invoked on its own, so one slow or failing remote
                        // subscriber does not block the others.
                        AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { code, msg });
                    }
                    catch (Exception ex)
                    {
                        // A handler whose dispatch throws is dropped from the event and is not
                        // called again.
                        MTBErrorEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBErrorEvent);
                    }
                }
            }
        }

        /// <summary>
        /// On Monitoring changed.
        /// </summary>
        /// <param name="started">Monitoring started, otherwise stopped.</param>
        /// <param name="clientID">Client ID.</param>
        protected void OnMTBMonitoringChanged(bool started, string clientID)
        {
            // Invoke Monitoring changed event
            if (MTBMonitoringChangedEvent != null)
            {
                // Build a list of all event receiver
                Delegate[] delegates = MTBMonitoringChangedEvent.GetInvocationList();
                // Let target invoke it's event function in it's own context.
                foreach (MTBBaseMonitoringChangedHandler handler in delegates)
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { started, clientID });
                    }
                    catch (Exception ex)
                    {
                        MTBMonitoringChangedEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBMonitoringChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// On locking changed.
        /// </summary>
        /// <param name="started">Locked, otherwise not locked.</param>
        public void OnMTBLockingChanged(bool started)
        {
            // Invoke locking changed event
            if (MTBLockingChangedEvent != null)
            {
                // Build a list of all event receiver
                Delegate[] delegates = MTBLockingChangedEvent.GetInvocationList();
                // Let target invoke it's event function in it's own context.
                foreach (MTBBaseLockingChangedHandler handler in delegates)
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { started });
                    }
                    catch (Exception ex)
                    {
                        MTBLockingChangedEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBLockingChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// On Busy changed.
        /// </summary>
        /// <param name="busy">Busy, otherwise not busy.</param>
        public void OnMTBBusyChanged(bool busy)
        {
            // This compares against IsBusy, which is always false while no client monitors. With
            // no monitors the event fires only when busy is true.
            if (busy == IsBusy)
            {
                return;
            }

            if (MTBBusyChangedEvent != null)

            {
                // Build a list of all event receiver
                Delegate[] delegates = MTBBusyChangedEvent.GetInvocationList();
                // Let target invoke it's event function in it's own context.
	            foreach (MTBBaseBusyChangedHandler handler in delegates)
	            {
                    try
		            {
			            AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { busy });
                    }
                    catch (Exception ex)
                    {
                        MTBBusyChangedEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBBusyChangedEvent);
		            }
		        }
            }
        }

        /// <summary>
        /// Check if there is any monitoring.
        /// </summary>
	    public bool IsMonitoring
        {
            get
            {
		        // A device with no registered monitoring clients counts as not monitoring.
		        return m_MonitoringClientIDs.Count>0;
            }
        }

        /// <summary>
        /// Check if client is monitoring.
        /// </summary>
	    public bool IsMonitoringForClient(string clientID)
	    {
		    // This early return gives the same result as the Contains check; it only skips the
		    // lookup.
		    if (!IsMonitoring)
		    {
			    return false;
		    }
            if (m_MonitoringClientIDs.Contains(clientID))
            {
                return true;
            }
            return false;
	    }

        /// <summary>
        /// Start monitoring of device.
        /// </summary>
        /// <param name="clientID">Client ID.</param>
        /// <returns>True, device monitoring started, otherwise false.</returns>
        public virtual bool StartMonitoring(string clientID)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("StartMonitoring ID " + clientID);
            }

            // The event fires only when a client is newly registered. A duplicate start returns
            // false and stays silent.
            if (!RegisterClientMonitoring(clientID))
            {
                return false;
            }

            OnMTBMonitoringChanged(true, clientID);
            return true;
        }

	    /// <summary>
        /// Stop monitoring of device.
	    /// </summary>
        /// <param name="clientID">Client ID.</param>
        /// <returns>True, the device stopped monitoring, otherwise false.</returns>
	    public virtual bool StopMonitoring(string clientID)
	    {
            if (log.IsDebugEnabled)
            {
                log.Debug("StopMonitoring ID " + clientID);
            }

		    if (!UnregisterClientMonitoring(clientID))
		    {
			    return false;
		    }

		    // Stopping raises the stopped event only for a client that really was registered.
		    OnMTBMonitoringChanged(false, clientID);

            // Returns true only when the last monitoring client has stopped. While others still
            // monitor it returns false, even though this client was removed.
            if (m_MonitoringClientIDs.Count>0)
            {
                return false;
            }
            return true;
	    }

	    /// <summary>
        /// Check if device is locked.
	    /// </summary>
	    public virtual bool IsLocked
	    {
		    get
		    {
			    return m_IsLocked;
		    }
            set
            {
                m_IsLocked = value;
            }
        }

	    /// <summary>
        /// Check if device is locked by the client.
	    /// </summary>
	    public virtual bool IsLockedForClient(string clientID)
	    {
		    // An ID matches only while the locked flag is set, so a leftover locker ID with no
		    // lock gives false.
		    if (m_IsLocked)
		    {
                if (clientID == m_LockerClientID)
                {
				    return true;
                }
		    }
		    return false;
	    }

	    /// <summary>
        /// Check if device is locked by another client.
	    /// </summary>
	    public virtual bool IsLockedForOtherClient(string clientID)
	    {
		    // Any ID that differs from the locker counts as another client while locked, and that
		    // includes null.
		    if (m_IsLocked)
		    {
                if (clientID != m_LockerClientID)
                {
				    return true;
                }
		    }
		    return false;
	    }

        /// <summary>
        /// Lock device for exclusive use by the client.
        /// </summary>
        /// <param name="clientID">Client ID.</param>
        /// <returns>True, the device was locked, otherwise false.</returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public virtual bool Lock(string clientID)
	    {
            if (log.IsDebugEnabled)
            {
                log.Debug("Lock ID " + clientID);
            }
		    // A repeat lock by the current locker returns false without throwing. This check runs
		    // before the locked test, so a re-lock never raises AlreadyLocked.
		    if (m_LockerClientID == clientID)
		    {
			    return false;
		    }

		    if (m_IsLocked)
		    {
                throw new MTBException(MTBResource.Instance.GetResString("errAlreadyLocked"), MTBExceptionCode.AlreadyLocked);
		    }

            // The client must already be known to the client manager. This base class returns a
            // null MTBClientMgr, so a subclass has to override it before Lock can reach this line.
            if (!MTBClientMgr.Contains(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errClientNotAvailable"), MTBExceptionCode.ClientNotAvailable, new object[] { clientID });
            }

		    // The locker ID is written before the flag, so IsLockedForClient needs both to match.
		    // Both writes happen inside the synchronized method.
		    m_LockerClientID = clientID;
		    m_IsLocked = true;

		    OnMTBLockingChanged(true);
		    return true;
	    }
    
        /// <summary>
        /// Unlock device that was locked by the client.
        /// </summary>
        /// <param name="clientID">Client ID.</param>
        /// <returns>True, the device was unlocked, otherwise false.</returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
		public virtual bool Unlock(string clientID)
	    {
            if (log.IsDebugEnabled)
            {
                log.Debug("Unlock ID " + clientID);
            }

		    // Only the current locker can unlock. Other IDs, or an unlocked device, get false and
		    // no event.
		    if (!IsLockedForClient(clientID))
		    {
			    return false;
		    }

		    m_LockerClientID = "";
		    m_IsLocked = false;

		    OnMTBLockingChanged(false);

    	    return true;
	    }

        /// <summary>
        /// Wait until idle.
        /// </summary>
        /// <param name="timeout">Timeout.</param>
        /// <returns>True if idle, otherwise false.</returns>
	    public virtual bool WaitReady(int timeout)
	    {
		    // The timeout is in milliseconds and a TimeSpan tick is 100 ns, so 10000 ticks make 1
		    // ms. For example, a timeout of 500 gives 5,000,000 ticks.
		    long maxTicks = (long)timeout*10000;
		    DateTime start = DateTime.UtcNow;

		    //wait for stop busy or timeout
		    while (IsBusy && (DateTime.UtcNow - start).Ticks<maxTicks)
		    {
			    // Busy is polled every 10 ms, so the wait can overrun the timeout by about one
			    // poll interval.
			    Thread.Sleep(10);
		    }
		    // After a timeout the busy state is read once more, so a device that turns idle right
		    // at the deadline still counts as ready.
		    if (IsBusy)
		    {
			    return false;
		    }
		    return true;
	    }

        /// <summary>
        /// Check if device is busy.
        /// </summary>
	    public virtual bool IsBusy
	    {
		    get
		    {
                // Without any monitoring client no busy updates arrive, so the device always
                // reports not busy here.
                if (!IsMonitoring)
                {
                    return false;
                }

			    if (m_IsBusy != BusyState.NotBusy)
			    {
				    return true;
			    }
                return false;
		    }
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Log instance.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Indicates if device is CAN II or CAN II.9.
        /// </summary>
        protected bool m_IsCan29;
        /// <summary>
        /// Flag for locked state.
        /// </summary>
        protected bool m_IsLocked;
        /// <summary>
        /// Locker client ID.
        /// </summary>
		protected string m_LockerClientID;
        /// <summary>
        /// Monitoring client IDs.
        /// </summary>
        protected ArrayList m_MonitoringClientIDs;
        /// <summary>
        /// Flag for busy state.
        /// </summary>
        protected BusyState m_IsBusy;

        #endregion
    }
}
