/*
 * Acts as the single connection object that clients call across a domain boundary: each client
 * logs in to get a GUID ID, may ask Init for a background start of the shared MTB root, obtains
 * that root with GetRoot and finally logs out. All clients share one client table, one
 * configuration object and one root. On a normal logout the root is disposed only when no
 * remaining client holds microscope control, while shutdown and Dispose force it. Start and
 * dispose are serialised by instance-level method locks and by two manual-reset events, and
 * callers waiting on a background start use Monitor.Wait so the start thread can take the same
 * lock. Subscribers are notified through fire-and-forget events, an optional timer polls heartbeat
 * subscribers and logs out clients that do not answer, and logging verbosity is read from and
 * written to the first log4net appender through reflection.
 */
namespace ZENLELIO.MTB.ClientLayer {
    using System;
    using System.Collections;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;
    using System.IO;
    using ZENLELIO.MTB.Api;
    using ZENLELIO.MTB.MicControl;
    using ZENLELIO.MTB.ConfigControl;
    using log4net.Config;
    using log4net;
    using log4net.Core;

	/// <summary>
	/// Deriving from MarshalByRefObject makes callers in other domains work on a proxy to this one
	/// instance rather than on a copy.
	/// </summary>
	public class MTBConnectionCenter : MarshalByRefObject, IMTBConnection, IMTBClientHeartbeat, IDisposable 
    {
        /// <summary>
        /// Client table shared with the configuration object; most accesses lock its SyncRoot, and
        /// its microscope-control flags decide whether a normal logout may dispose the root.
        /// </summary>
        MTBClientManager		m_MTBClientMgr;
		MTBConfiguration		m_MTBConfiguration;
		/// <summary>
		/// Shared root; null until StartMTB succeeds and set back to null on disposal or when a
		/// start reports false, so null means no root is running.
		/// </summary>
		MTBCtrlRoot				m_MTBRoot;
		MTBUtil					m_MTBUtil;

        /// <summary>
        /// Set by each constructor, so it points at the most recently built instance; ShutDownMTB
        /// relies on it.
        /// </summary>
        static MTBConnectionCenter m_ConnectionCenterSingleton;

        public static readonly System.Diagnostics.TraceSwitch MTBTraceSwitch = new System.Diagnostics.TraceSwitch("MTBTraceSwitch", "MTB kernel trace");

        /// <summary>
        /// Stays null when the configured heartbeat time is zero or negative, which Dispose checks
        /// before closing it.
        /// </summary>
        System.Timers.Timer     m_HeartbeatTimer;


        public MTBConnectionCenter() 
        {
            this.m_MTBClientMgr = new MTBClientManager();
			this.m_MTBConfiguration = new MTBConfiguration(this.m_MTBClientMgr);
			this.m_MTBUtil = new MTBUtil();
            m_ConnectionCenterSingleton = this;

            // The app setting is parsed as a double and used as the timer interval in
            // milliseconds; for example 5000 polls clients every five seconds, while 0 disables
            // heartbeat polling.
            double clientHeartbeatTime = (double)Double.Parse(ConfigurationManager.AppSettings["ClientHeartbeatTime"]);
            if (clientHeartbeatTime > 0)
            {
                m_HeartbeatTimer = new System.Timers.Timer();
                m_HeartbeatTimer.Enabled = true;
                m_HeartbeatTimer.Interval = clientHeartbeatTime;
                m_HeartbeatTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnHeartbeatTimerElapsed);
            }

            // Cached so the LoggingLevel setter can skip the appender update and the change event
            // when the level does not change.
            m_LoggingLevel = GetCurrentLoggingLevel();

            // Both events start signalled so the first StartMTB or DisposeMTB does not wait on the
            // other.
            this.m_StartMTBEvent = new ManualResetEvent(true);
            this.m_DisposeMTBEvent = new ManualResetEvent(true);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, 
            Flags=System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
        public override Object InitializeLifetimeService()
        {
            // A null lease keeps the remoted object alive for the lifetime of its application
            // domain instead of letting it expire after the default lease time.
            return null; 
        }



        MTBLoggingLevel m_LoggingLevel;

        public MTBLoggingLevel LoggingLevel 
        {
            set 
            {     
                // Only a real change rewrites the appender threshold and raises the change event;
                // assigning the current level does nothing.
                if (value != this.m_LoggingLevel) 
                {
                    MTBConnectionCenter.SetCurrentLoggingLevel(value);
                    this.m_LoggingLevel = value;
                    this.OnLoggingLevelChanged(this.m_LoggingLevel);
                }
            }
            get 
            {
			    return this.m_LoggingLevel;
            }
        }


        
        static MTBLoggingLevel GetCurrentLoggingLevel()
        {
			// Without a log4net repository the level falls back to Info; a repository with no
			// appenders reports Info as well.
			if (LogManager.GetRepository() == null) {
				return MTBLoggingLevel.MTBLogInfo;
			}
			
			var appenders = LogManager.GetRepository().GetAppenders();
			if (null != appenders && 0 < appenders.Length)
			{
				var appender = appenders.GetValue(0);
				// Threshold is read by reflection, so any appender type exposing a Threshold
				// property of type Level works; only the first appender is consulted.
				var threshold = (Level) appender.GetType().GetProperty("Threshold").GetValue(appender, null);

				// log4net levels are ordered Debug < Info < Warn < Error < Fatal < Off, so the
				// first bound the threshold does not exceed wins; a Warn threshold fails the Debug
				// and Info tests and maps to MTBLogWarn, and anything above Fatal maps to
				// MTBLogOff.
				if (threshold <= Level.Debug)
				{ 
					return MTBLoggingLevel.MTBLogDebug;
				}
				if (threshold <= Level.Info)
				{ 
					return MTBLoggingLevel.MTBLogInfo;
				}
				if (threshold <= Level.Warn)
				{
					return MTBLoggingLevel.MTBLogWarn;
				}
				if (threshold <= Level.Error)
				{ 
					return MTBLoggingLevel.MTBLogError;
				}
				if (threshold <= Level.Fatal)
				{ 
					return MTBLoggingLevel.MTBLogFatal;
				}
				return MTBLoggingLevel.MTBLogOff;
			}
			return MTBLoggingLevel.MTBLogInfo;
        }


		/// <summary>
		/// Mirrors GetCurrentLoggingLevel: it changes only the first appender's threshold and does
		/// nothing when there is no repository or no appender.
		/// </summary>
		static void SetCurrentLoggingLevel(MTBLoggingLevel level) 
        {
			if (LogManager.GetRepository() == null) {
				return;
			}
			
			var appenders = LogManager.GetRepository().GetAppenders();
			if (null != appenders && 0 < appenders.Length)
			{
				var appender = appenders.GetValue(0);
				Type t = appender.GetType();
				var levelProperty = t.GetProperty("Threshold");
				var activateOptions = t.GetMethod("ActivateOptions");
								
				switch (level) 
				{
					case MTBLoggingLevel.MTBLogDebug: 
					{
						levelProperty.SetValue(appender, Level.Debug, null);
						break;
					}
					case MTBLoggingLevel.MTBLogInfo: 
					{
						levelProperty.SetValue(appender, Level.Info, null);
						break;
					}
					case MTBLoggingLevel.MTBLogWarn: 
					{
						levelProperty.SetValue(appender, Level.Warn, null);
						break;
					}
					case MTBLoggingLevel.MTBLogError: 
					{
						levelProperty.SetValue(appender, Level.Error, null);
						break;
					}
					case MTBLoggingLevel.MTBLogFatal: 
					{
						levelProperty.SetValue(appender, Level.Fatal, null);
						break;
					}
					case MTBLoggingLevel.MTBLogOff: 
					{
						levelProperty.SetValue(appender, Level.Off, null);
						break;
					}
				}
				// ActivateOptions is invoked after the threshold change so the appender applies
				// its options again.
				activateOptions.Invoke(appender, null);

				if (log.IsDebugEnabled)
				{
					log.DebugFormat("Logging level set to {0}", level.ToString());
				}
			}
		}

        
		public string ActiveConfigurationFile 
        {
			set 
            {
				// A non-empty path to a missing file is ignored without any error, while null or
				// an empty string is passed through to the configuration.
				if ((!string.IsNullOrEmpty(value)) && (!File.Exists(value)))
				{
					return;
				}

				this.m_MTBConfiguration.ActiveConfig = value;
			}

			get 
            {
                return this.m_MTBConfiguration.ActiveConfig;
			}
		}


        /// <summary>
        /// Fires the MTB connection possible event for all event handlers asynchronously
        /// </summary>
        public void OnMTBConnectionPossible() 
        {
            if (MTBConnectionPossibleEvent != null) 
            {
				// GetInvocationList returns a copy, so removing a failing handler inside the loop
				// does not disturb the iteration; each subscriber is dispatched on its own so one
				// failure does not stop the rest.
				foreach (MTBConnectionPossibleHandler handler in MTBConnectionPossibleEvent.GetInvocationList()) 
                {
					try 
                    {
						AsyncHelper.FireAndForget("MTBServer", handler);
					}
					catch (Exception e) 
                    {
						// A handler whose dispatch throws is unsubscribed and the exception
						// traced, so it is not tried again on later notifications; the two other
						// event raisers below follow the same pattern.
						MTBConnectionPossibleEvent -= handler;
						AsyncHelper.TraceEventException(e, MTBConnectionPossibleEvent);
						continue;
					}
				}
			}
		}


		/// <summary>
		/// Fires the MTB config mismatch event for all event handlers asynchronously
		/// </summary>
		/// <param name="componentNames"></param>
		public void OnMTBConfigMismatch(Array componentNames) 
        {
            if (MTBConfigMismatchEvent != null) 
            {
				foreach (MTBConfigMismatchHandler handler in MTBConfigMismatchEvent.GetInvocationList()) 
                {
					try 
                    {
						AsyncHelper.FireAndForget("MTBServer", handler,  componentNames);
					}
					catch (Exception e) 
                    {
						MTBConfigMismatchEvent -= handler;
						AsyncHelper.TraceEventException(e, MTBConfigMismatchEvent);
						continue;
					}
				}
			}
		}


		/// <summary>
		/// Fires the MTB logging level changed event for all event handlers asynchronously
		/// </summary>
		/// <param name="newLoggingLevel"></param>
		public void OnLoggingLevelChanged(MTBLoggingLevel newLoggingLevel) 
        {
            if (MTBLoggingLevelChangedEvent != null) 
            {
				foreach (MTBLoggingLevelChangedEventHandler handler in MTBLoggingLevelChangedEvent.GetInvocationList()) 
                {
					try 
                    {
						AsyncHelper.FireAndForget("MTBServer", handler,  newLoggingLevel);
					}
					catch (Exception e) 
                    {
						MTBLoggingLevelChangedEvent -= handler;
						AsyncHelper.TraceEventException(e, MTBLoggingLevelChangedEvent);
						continue;
					}
				}
			}
		}


        /// <summary>
        /// Static entry point that force-disposes the root of the last constructed instance,
        /// ignoring microscope control, and then empties its client table; it does nothing if no
        /// instance was ever built.
        /// </summary>
        public static void ShutDownMTB()
        {
            if (log.IsInfoEnabled) 
            {
				log.Info("ShutDownMTB");
			}

            if (m_ConnectionCenterSingleton != null)
            {
                m_ConnectionCenterSingleton.DisposeMTB(true);
                m_ConnectionCenterSingleton.m_MTBClientMgr.Dispose();
            }
		}


        /// <summary>
        /// MethodImplOptions.Synchronized locks this instance for the whole call, the same monitor
        /// that Init, Logout, GetRoot and DisposeMTB hold.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
		protected bool StartMTB() 
        {
            bool mtbInstant = false;

            try 
            {
                // Resetting the start event first makes a DisposeMTB wait until this start
                // finishes, and waiting on the dispose event keeps a start from overlapping a
                // disposal already under way.
                this.m_StartMTBEvent.Reset();
                this.m_DisposeMTBEvent.WaitOne();
			    // InitMTB fills m_MTBRoot through the ref argument; its boolean result is passed
			    // back to callers, which drop the root when it is false.
			    mtbInstant = this.m_MTBConfiguration.InitMTB(ref this.m_MTBRoot);
			    this.ValidateMTBInit();
            }
			catch 
            {
				// On any failure the partly built root is released and cleared before the
				// exception is rethrown, so callers never see a half-initialised root.
				this.m_MTBConfiguration.DisposeMTB();
				this.m_MTBRoot = null;
				throw;
			}
            finally
            {
                // Signals the start event even on failure, otherwise a later DisposeMTB would
                // block on it.
                this.m_StartMTBEvent.Set();
            }

            this.m_MTBRoot.SetClientManager(this.m_MTBClientMgr); // client manager for resolve connections parameters

			return mtbInstant;
		}


        /// <summary>
        /// With forceDisposing false the root survives while any remaining client holds microscope
        /// control; with true it is disposed whenever one exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
		protected void DisposeMTB(bool forceDisposing) 
        {
            if (log.IsDebugEnabled) log.Debug("DisposeMTB");
            
            try
            {
                // Order mirrors StartMTB: mark a disposal as running, then wait for any start to
                // complete before touching the root.
                this.m_DisposeMTBEvent.Reset();
                this.m_StartMTBEvent.WaitOne();

                // Early returns still pass through finally, so the dispose event is set again on
                // every path.
                if (this.m_MTBRoot == null)
                    return;

                lock (this.m_MTBClientMgr.SyncRoot)
                {
                    if (!forceDisposing)
                    {
                        if (this.m_MTBClientMgr.HasMicCtrlClient())
                            return;
                    }
                }
  
                // The change flag is read before disposal because the root is gone afterwards;
                // when a changed configuration is released on a normal logout, listeners learn
                // that a new connection is possible.
                bool hasChanged = this.m_MTBRoot.ConfigurationHasChanged;
			    this.m_MTBConfiguration.DisposeMTB();
			    this.m_MTBRoot = null;

			    if (!forceDisposing && hasChanged)
				    this.OnMTBConnectionPossible();

			    // A full collection plus a 100 ms pause follow each real disposal, so every
			    // disposal costs at least that delay.
			    GC.Collect();
			    System.Threading.Thread.Sleep(100);
            }
            finally
            {
                this.m_DisposeMTBEvent.Set();
            }
		}


		/// <summary>
		/// Does work only when the freshly started root reports a changed configuration; it gathers
		/// the names of what differs, clears every change flag it visits and raises the mismatch
		/// event once.
		/// </summary>
		private void ValidateMTBInit() 
        {
			if (this.m_MTBRoot.ConfigurationHasChanged) 
            {
				ArrayList	alMismatchDevices	= new ArrayList();
				ArrayList	alMismatchComponents = new ArrayList();

				for (int i = 0; i < this.m_MTBRoot.GetDeviceCountFullConfig(); i++) 
                {
					ArrayList		alComponentIDs	= new ArrayList();
					MTBCtrlDevice	device			= (MTBCtrlDevice) this.m_MTBRoot.GetDeviceFullConfig(i);

					for (int j = 0; j < device.GetComponentCountFullConfig(); j++) 
                    {
						MTBCtrlComponent component = (MTBCtrlComponent) device.GetComponentFullConfig(j);
						// A changed component contributes its name and has its flag cleared, so
						// the same mismatch is not reported again.
						if (component.ConfigurationHasChanged) 
                        {
							alMismatchComponents.Add(component.Name);
							alComponentIDs.Add(component.ID);
							component.ConfigurationHasChanged = false;
						}
					}
					// A device is reported by its own name only when none of its components
					// changed; for example a device whose second component changed yields just
					// that component's name, while a changed device with unchanged components
					// yields the device name.
					if ((alComponentIDs.Count == 0) && device.ConfigurationHasChanged) 
                    {
						alMismatchComponents.Add(device.Name);
						alMismatchDevices.Add(i);
					}

                    // Skip device with no component connected
                    if (device.GetComponentCount() == 0)
                    {
                        alMismatchDevices.Add(i);
                    }

					device.ConfigurationHasChanged = false;
				}
				this.m_MTBRoot.ConfigurationHasChanged = false;
				// Type.GetType("System.String") gives the string type, so listeners receive a
				// string array, which is empty when only the root's own flag was set.
				this.OnMTBConfigMismatch(alMismatchComponents.ToArray(Type.GetType("System.String")));
			}
		}


        /// <summary>
        /// Polls clients once per timer tick; IDs are gathered for removal first and logged out
        /// afterwards, because Logout deletes entries from the table being enumerated.
        /// </summary>
        protected void OnMTBClientHeartbeat()
        {
            lock(this.m_MTBClientMgr.SyncRoot)
            {
                if (this.m_MTBClientMgr.Count == 0) 
                    return;
            }

            ArrayList removeClientIDs = new ArrayList();
            
            // With no heartbeat subscribers no client can prove it is alive, so every registered
            // client is scheduled for removal.
            if (this.MTBClientHeartbeat == null)
            {
                if (log.IsInfoEnabled)
                {
                    log.Info("### Heartbeat: Event not implemented, so all clients will be removed! ###");
                }

                lock(this.m_MTBClientMgr.SyncRoot)
                {
                    foreach (DictionaryEntry de in this.m_MTBClientMgr)
                    {
                        MTBClient item = (MTBClient)de.Value;
                        removeClientIDs.Add(item.ID);
                    }
                }
            }
            else
            {
                ArrayList aliveClientIDs = new ArrayList();
                string ID = "";
                // Handlers are called through reflection with an argument array, so a value a
                // handler writes to its by-reference parameter is read back from paramlist[0] as
                // that client's ID.
                object[] paramlist = new object[] {ID};
                foreach (MTBClientHeartbeatHandler handler in this.MTBClientHeartbeat.GetInvocationList()) 
                {
                    try{
                        // Each call runs synchronously on the timer thread; a handler that throws
                        // is unsubscribed and no ID is counted as alive for it.
                        handler.Method.Invoke(handler.Target, paramlist);
                        aliveClientIDs.Add((string)paramlist[0]);
                        }
                    catch {
                        if (log.IsInfoEnabled){
                            log.Info("### Heartbeat failed for a client (exception thrown)! ###");
                        }
                        this.MTBClientHeartbeat -= handler;
                        continue;
                        }
                }

			    lock (this.m_MTBClientMgr.SyncRoot)
			    {
                    foreach (DictionaryEntry de in this.m_MTBClientMgr) 
                    {
                        MTBClient client = (MTBClient)de.Value;
                        // Any client whose ID was not returned by some handler is removed,
                        // including clients that never subscribed a handler at all.
                        if (!aliveClientIDs.Contains(client.ID)) 
                        {
                            if (log.IsInfoEnabled)
                            {
                                log.Info(string.Format("### Heartbeat failed for client {0} (did not answer)! ###", client.ID));
                            }
                            removeClientIDs.Add(client.ID);
                        }
                    }
                }
            }

			foreach (string item in removeClientIDs) 
            {
                if(log.IsInfoEnabled){
                    log.Info(string.Format("### Heartbeat: Start removing client {0}! ###", item));
                }
				// Logout runs outside any table lock and, being synchronized, waits for other
				// locked entry points to finish.
				this.Logout(item);
			}
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so heartbeat work runs
        /// concurrently with client calls.
        /// </summary>
        private void OnHeartbeatTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.OnMTBClientHeartbeat();
        }


        /// <summary>
        /// Returns the version of the entry assembly.
        /// </summary>
        public static string CallingAssemblyVersion
        {
			get 
            {
                return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Login(string culture, out string ID)
        {
            if (log.IsInfoEnabled) 
            {
				log.Info("Login started" + System.DateTime.Now);
			}

            // Only the first login sets the resource culture; later culture values are ignored
            // until ResetCultureInfo runs after the last logout.
            if (!MTBResource.Instance.CultureIsSet)
            {
                MTBResource.Instance.CultureInfoString = culture;
            }

            lock (this.m_MTBClientMgr.SyncRoot)
            {
                // The new ID is a fresh GUID string, returned to the caller and used as the table
                // key; creating it under the table lock keeps it in step with heartbeat
                // enumeration.
                this.m_MTBClientMgr.CreateClient(out ID);
            }

            if (log.IsInfoEnabled) 
            {
				log.Info("Login finished: Client with ID " + ID + " added, nClients: " + this.m_MTBClientMgr.Count);
			}
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Logout(string ID) 
        {
			if (log.IsInfoEnabled) 
            {
				log.Info("Logout started. Client with ID " + ID + " starts to log out.");
			}

			// A pending background start from Init is waited for in 10 ms steps; Monitor.Wait
			// releases the lock this synchronized method holds on this, letting StartMTB, which
			// needs that lock, run to completion.
			while (this.m_StartMTBAsync != null && ! this.m_StartMTBAsyncResult.IsCompleted) 
            {
				lock (this) Monitor.Wait(this, 10);
			}
			// EndInvoke collects the start result and rethrows any exception from StartMTB; a
			// false result drops the root.
			if (this.m_StartMTBAsync != null) 
            {
				StartMTBAsyncDelegate startMTBAsync = this.m_StartMTBAsync;
				this.m_StartMTBAsync = null;
				if (! startMTBAsync.EndInvoke(this.m_StartMTBAsyncResult)) 
                {
					this.m_MTBRoot = null;
				}
			}

            lock (this.m_MTBClientMgr.SyncRoot)
            {
                // The client is removed from every registry before DisposeMTB, so its own
                // microscope-control flag no longer counts when deciding whether the root stays
                // alive.
                this.m_MTBClientMgr.DisposeClient(ID);
            }

			this.m_MTBConfiguration.DisposeClient(ID);
			AsyncHelper.DisposeClient(ID);
			this.DisposeMTB(false);

            // When the last client leaves, the culture is reset so the next first login may set it
            // again.
            if (this.m_MTBClientMgr.Count == 0)
                MTBResource.Instance.ResetCultureInfo();

			if (log.IsInfoEnabled) 
            {
				log.Info("Logout finished. Client with ID " + ID + " removed, nClients: " + this.m_MTBClientMgr.Count);
			}
        }


        /// <summary>
        /// Starts the root on a background thread and returns at once; it does nothing when a root
        /// exists or a start is already pending, and throws MTB_E_INVALIDCLIENTID for an unknown
        /// ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Init(string ID)
        {
            if (log.IsInfoEnabled)
            {
                log.Info("Init");
            }

            if (this.m_MTBRoot != null)
                return;
			if (this.m_StartMTBAsync != null) 
            {
				return;
			}

            lock (this.m_MTBClientMgr.SyncRoot)
            {
                if (!this.m_MTBClientMgr.Contains(ID))
                {
                    throw new MTBException(MTBResource.Instance.GetResString("errClientNotExists"),
                        MTBExceptionCode.MTB_E_INVALIDCLIENTID, ID);
                }
            }

			try 
            {
				this.m_StartMTBAsync = new StartMTBAsyncDelegate(this.StartMTB);
				// BeginInvoke runs StartMTB on a thread-pool thread; the async result is kept so
				// Logout or GetRoot can wait for it and harvest it with EndInvoke.
				this.m_StartMTBAsyncResult = this.m_StartMTBAsync.BeginInvoke(null, null);

                Thread.Sleep(50);
			}
			catch 
            {
				// If starting the delegate itself fails, both fields are cleared so a later Init
				// can try again.
				this.m_MTBRoot = null;
				this.m_StartMTBAsync = null;
				throw;
			}
  
        }


        /// <summary>
        /// Stays non-null from Init until GetRoot or Logout harvests the result of the background
        /// start.
        /// </summary>
        private StartMTBAsyncDelegate	m_StartMTBAsync;
        private IAsyncResult			m_StartMTBAsyncResult;
        /// <summary>
        /// Signalled except while StartMTB runs; DisposeMTB waits on it.
        /// </summary>
        private System.Threading.ManualResetEvent m_StartMTBEvent;
        /// <summary>
        /// Signalled except while DisposeMTB runs; StartMTB waits on it.
        /// </summary>
        private System.Threading.ManualResetEvent m_DisposeMTBEvent;


        /// <summary>
        /// Returns the shared root for a known client, starting it synchronously if no background
        /// start is pending; it may return null when a start reports false.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IMTBRoot GetRoot(string ID)
        {
		    if (log.IsInfoEnabled) 
            {
				log.InfoFormat("GetRoot started for client: {0}", ID);
			}

            lock (this.m_MTBClientMgr.SyncRoot)
            {
                if (!this.m_MTBClientMgr.Contains(ID)) 
                {
                    throw new MTBException(MTBResource.Instance.GetResString("errClientNotExists"),
					    MTBExceptionCode.MTB_E_INVALIDCLIENTID, ID);
                }
            }

            // A root whose configuration changed after it was built is refused with
            // MTB_E_CONFIGINVALID rather than handed out.
            if ((this.m_MTBRoot != null) && this.m_MTBRoot.ConfigurationHasChanged)
                 throw new MTBException(MTBResource.Instance.GetResString("errConfigInvalid"), MTBExceptionCode.MTB_E_CONFIGINVALID);

            bool mtbInstant = true;

			try 
            {
				while (this.m_StartMTBAsync != null && ! this.m_StartMTBAsyncResult.IsCompleted) 
                {
					lock (this) Monitor.Wait(this, 10);
				}
				if (this.m_StartMTBAsync != null) 
                {
					// mtbInstant starts true, so with no pending start the synchronous path below
					// runs; a false result from the background start both drops the root and
					// suppresses a second synchronous attempt.
					if (!(mtbInstant = this.m_StartMTBAsync.EndInvoke(this.m_StartMTBAsyncResult))) 
                    {
						this.m_MTBRoot = null;
					}
					this.m_StartMTBAsync = null;
				}

				if ((this.m_MTBRoot == null) && mtbInstant) 
                {
					if (!(mtbInstant = this.StartMTB())) 
                    {
						this.m_MTBRoot = null;
					}
				}

				if (this.m_MTBRoot != null) 
                {
					// Marking the caller as holding microscope control keeps DisposeMTB(false)
					// from releasing the root when other clients log out; for example, if A got
					// the root and B logs out, the root stays, and it is released only once no
					// remaining client has received it.
					this.m_MTBClientMgr.SetMicCtrlClient(ID);
				}

			}
			catch
			{
				// Any failure clears the root and the pending start so a later call starts afresh.
				this.m_MTBRoot = null;
				this.m_StartMTBAsync = null;
				throw;
			}

			if (log.IsInfoEnabled)
			{
				log.InfoFormat("GetRoot finished for client: {0}", ID);
			}
			return this.m_MTBRoot;
        }


        public void Close() 
        { 
        }


        /// <summary>
        /// Configuration, utility and monitor objects are handed out only to registered IDs plus
        /// the built-in "MTBServer" ID that the client table always accepts; unknown IDs get null.
        /// </summary>
        public IMTBConfiguration GetConfiguration(String ID) 
        {
            lock (this.m_MTBClientMgr.SyncRoot)
            {
                if (this.m_MTBClientMgr.Contains(ID))
                {
                    return this.m_MTBConfiguration;
                }
            }

            return null;
        }

        public IMTBFwSettings GetFwSettings(String ID) 
        {
            return null;
        }

        public IMTBUtil GetUtil(String ID) 
        {
            lock (this.m_MTBClientMgr.SyncRoot)
            {
                if (this.m_MTBClientMgr.Contains(ID))
                {
                    return this.m_MTBUtil;
                }
            }

            return null;
        }

        public IMTBMonitor GetMTBMonitor(String ID)
        {
            lock (this.m_MTBClientMgr.SyncRoot)
            {
                if (this.m_MTBClientMgr.Contains(ID))
                {
                    // Each successful call registers the error message type with the shared
                    // monitor before returning it.
                    MTBMonitor.Instance.AddMessageType(MTBMonitorMessageTypes.MTBMonitorMessageTypeError);
                    return MTBMonitor.Instance;
                }
            }

            return null;
        }


        /// <summary>
        /// Returns the ID of the MTBConnetion object
        /// </summary>
        public String ID         
        { 
            get 
            { 
                // The connection itself reports an empty ID; client IDs are the GUID strings
                // issued by Login.
                return ""; 
            }
        }

		public string MTBVersion
		{
            get 
            {
                return CallingAssemblyVersion;
			}
		}


		public string AvailableAssemblies
		{
			get
			{
                // If a kernel assembly was loaded from the global assembly cache, candidates come
                // from the GAC for the executing version; otherwise every .dll beside the
                // executing assembly is listed.
                int count = AppDomain.CurrentDomain.GetAssemblies().Select(x => x).Where(y => y.GetName().Name.Contains("MTBKernel") && y.GlobalAssemblyCache).Count();
                string[] assemblyFiles;
                if (count > 0)
                {
                    assemblyFiles = AssemblyLister.GetMTBAssembliesFromGAC(Assembly.GetExecutingAssembly().GetName().Version);
                }
                else
                {
                    assemblyFiles = Directory.GetFileSystemEntries(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.dll");
                }

			    AppDomainSetup setup = new AppDomainSetup();
                setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;  
			    // Versions are read inside a separate application domain, so the assemblies it
			    // loads are released by AppDomain.Unload instead of staying in this domain.
			    AppDomain appDomain = AppDomain.CreateDomain("AssemblyListerDomain", null, setup);  
			    AssemblyLister enu = (AssemblyLister)Activator.CreateInstance
				    (
                    appDomain,
                    typeof(AssemblyLister).Assembly.FullName,   
                    typeof(AssemblyLister).FullName,
                    false,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null,
                    null,
                    CultureInfo.CurrentCulture,
                    new object[0]
					).Unwrap();
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                foreach (string assemblyFile in assemblyFiles)
				{
					FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assemblyFile);
                    string assemblyVersion = string.Empty;
					assemblyVersion = enu.GetAssemblyVersion(assemblyFile);
                    stringBuilder.AppendFormat("{0}, Version={1}, AssemblyVersion={2}\r\n",
								Path.GetFileName(fileVersionInfo.FileName), fileVersionInfo.FileVersion, assemblyVersion);
				}

			    AppDomain.Unload(appDomain);
                if (stringBuilder.Length >= 2)
				    stringBuilder.Remove(stringBuilder.Length - 2, 2);
                return stringBuilder.ToString();
			}
		}


		public string LoadedAssemblies
		{
			get
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					stringBuilder.Append(assembly.ToString() + "\r\n");
				}
				// Trims the final CR LF; the current domain has at least this assembly loaded, so
				// the builder is never empty here.
				stringBuilder.Remove(stringBuilder.Length - 2, 2);
				return stringBuilder.ToString();
			}
		}


		public string InstalledServicePacks
		{
			get
			{
				System.Text.StringBuilder tragets = new System.Text.StringBuilder();
				try
				{
					// The Patches folder name is appended directly, so
					// ActiveConfigurationDirectory must end with a path separator; a missing
					// folder throws, which the outer catch turns into an empty result.
					string[] patchFiles = Directory.GetFiles(this.m_MTBConfiguration.ActiveConfigurationDirectory + "Patches", "*.czspd");
					string patchFile;
					for (int i = 0; i < patchFiles.Length; i++)
					{
						patchFile = patchFiles[i];
						try
						{
							XmlDocument xmlDocument = new XmlDocument();
							// A null resolver stops the XML loader from fetching external entities
							// or DTDs.
							xmlDocument.XmlResolver = null;
							xmlDocument.Load(patchFile);
							// Each service pack contributes the Name attribute of its ServicePack
							// element; files without it are skipped, and unreadable files are
							// logged as warnings without stopping the loop.
							XmlNode xmlAttribute = xmlDocument.SelectSingleNode("//ServicePack/@Name");
							if ((xmlAttribute != null))
								tragets.Append(xmlAttribute.InnerText + "\r\n");
						}
						catch (Exception e)
						{
							log.Warn("Problem reading " + patchFile, e);
						}
					}
				}
				catch (Exception )
				{
				}
				// Drops the final CR LF; for example a single name "SP1\r\n" of length 5 becomes
				// "SP1".
				if (tragets.Length > 2)
					tragets.Remove(tragets.Length - 2, 2);
				return tragets.ToString();
			}
		}

        /// <summary>
        /// Logger named after this class, shared by all static and instance members.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Event link definition to allow external listener.
        /// </summary>
        public event MTBConnectionPossibleHandler		MTBConnectionPossibleEvent;

        /// <summary>
        /// Event link definition to allow external listener.
        /// </summary>
        public event MTBConfigMismatchHandler			MTBConfigMismatchEvent;

		/// <summary>
		/// Event link definition to allow external listener.
		/// </summary>
		public event MTBLoggingLevelChangedEventHandler	MTBLoggingLevelChangedEvent;

        /// <summary>
        /// Indicates whether or not the configuration in memory has changed. Use this property 
        /// to check whether to call "GetRoot" after a specific MTB operation (i.e. "Save")
        /// </summary>
        public bool ConfigurationHasChanged
        {
            // Locks like the other synchronized members, so it waits until a running start or
            // dispose finishes, and reports false when no root exists.
            [MethodImpl(MethodImplOptions.Synchronized)]
		    get
            {
			    return this.m_MTBRoot != null && this.m_MTBRoot.ConfigurationHasChanged;
            }
        }


        /// <summary>
        /// Event link definition to allow external listener.
        /// </summary>
        public event MTBClientHeartbeatHandler MTBClientHeartbeat;


        /// <summary>
        /// Removes all clients from the MTBManager.
        /// </summary>
        /// <param name="disposing">Dispose or not.</param>
        protected virtual void Dispose(bool disposing) 
        {
		    // Apart from logging, only the disposing path does work: it force-disposes the root,
		    // empties the client table and then closes the events and timer; the events are closed
		    // last because DisposeMTB still signals them.
		    if (log.IsDebugEnabled)
		    {
			    log.Debug("Dispose");
		    }

            if( disposing )
            {
                this.DisposeMTB(true);

                this.m_MTBClientMgr.Dispose();

                this.m_DisposeMTBEvent.Close();
                this.m_StartMTBEvent.Close();

                if (this.m_HeartbeatTimer != null)
                    this.m_HeartbeatTimer.Close();
            }
        }


        public void Dispose() 
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
