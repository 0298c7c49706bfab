namespace ZENLELIO.MTB.MicControl
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Timers;

    using BelbeNia;
    using log4net;

    /// <summary>
    /// server process id handling.
    /// </summary>
    public class ProcessIDs
    {
        #region constants and fields

        /// <summary>
        /// number of process IDs so far
        /// </summary>
        internal const int NUMOFPIDS = 5;

        /// <summary>
        /// timeout to look at expiring process IDs
        /// </summary>
        internal const int TIMEOUTINTERVAL = 200;

        /// <summary>
        /// lists of available process IDs from server
        /// </summary>
        private Dictionary<Int16, ProcessID> m_ProcessIDs;

        /// <summary>
        /// current can port
        /// </summary>
        private Port m_CanPort;

        /// <summary>
        /// timeout timer for expiring process ids
        /// </summary>
        private Timer m_TimeoutTimer;

        /// <summary>
        /// number of expiring IDs
        /// </summary>
        private int m_NumOfExpiringIDs;

        #endregion
        #region methods

        /// <summary>
        /// ctor
        /// </summary>
        public ProcessIDs()
        {
            // Capacity matches the number of IDs fetched up front; more IDs can be added later on
            // demand.
            m_ProcessIDs = new Dictionary<Int16, ProcessID>(NUMOFPIDS);
            // Every 200 ms the timer checks requested IDs that carry a timeout.
            m_TimeoutTimer = new System.Timers.Timer(TIMEOUTINTERVAL);
            m_TimeoutTimer.Elapsed += new ElapsedEventHandler(OnTimeoutTimerElapsed);
        }

        /// <summary>
        /// ctor
        /// </summary>
        public ProcessIDs(Port canPort)
            : this()
        {
            // Fetches the initial IDs at construction, so the port must already be usable here.
            GetFromServer(canPort);
        }

        /// <summary>
        /// get process ids from can server
        /// </summary>
        /// <param name="canPort">current can port</param>
        public void GetFromServer(Port canPort)
        {
            m_CanPort = canPort;
            for (int i = 0; i < NUMOFPIDS; i++)
            {
                // An ID of 0 from the server means none is available, so 0 never serves as a valid
                // process ID.
                Int16 id = canPort.GetProcID();
                // Stops early when the server runs out, so fewer than NUMOFPIDS IDs may be held.
                if (id == 0) break;
                ProcessID pid = new ProcessID(id);
                m_ProcessIDs.Add(id, pid);
            }
        }

        /// <summary>
        /// release process ids to can server
        /// </summary>
        public void ReleaseToServer()
        {
            // The timer is stopped first so that an expiry check cannot run on IDs that are being
            // released.
            m_TimeoutTimer.Enabled = false;
            lock (m_ProcessIDs)
            {
                foreach (KeyValuePair<Int16, ProcessID> kvp in m_ProcessIDs)
                {
                    // Every ID goes back to the server, including ones still requested by clients.
                    m_CanPort.ReleaseProcID(kvp.Value.Value);
                }
                m_ProcessIDs.Clear();
            }
            m_NumOfExpiringIDs = 0;
        }

        /// <summary>
        /// request process id.
        /// </summary>
        public Int16 RequestID()
        {
            // A timeout of 0 means the ID never expires, and the null timeout function is then
            // never called.
            return RequestID(0, null, string.Empty, null);
        }

        /// <summary>
        /// request process id.
        /// </summary>
        public Int16 RequestID(int timeout, ProcessIDTimeoutFunc timeoutFunc, string clientID, object tag)
        {
            // 0 doubles as the "no ID available" result returned to the caller.
            Int16 ID = 0;
            lock (m_ProcessIDs)
            {
                // first look in existing IDs
                foreach (KeyValuePair<Int16, ProcessID> kvp in m_ProcessIDs)
                {
                    // A free pooled ID is reused before a new one is asked of the server.
                    if (!kvp.Value.IsRequested)
                    {
                        kvp.Value.Request(timeout, timeoutFunc, clientID, tag);
                        ID = kvp.Value.Value;
                        break;
                    }
                }
                // if no free internal IDs, get external new ones
                if (ID == 0)
                {
                    // The pool grows without limit; IDs taken here are created already requested.
                    ID = m_CanPort.GetProcID();
                    if (ID != 0)
                    {
                        // take over new ID
                        ProcessID pid = new ProcessID(ID, true, timeout, timeoutFunc, clientID, tag);
                        m_ProcessIDs.Add(ID, pid);
                    }
                }

                // Only IDs with a timeout are counted; for example, two requests with 500 ms and
                // one with 0 give a count of 2.
                if (ID != 0 && timeout != 0)
                {
                    // count done IDs
                    m_NumOfExpiringIDs += 1;
                }

                // The timer runs only while at least one counted ID may still expire.
                if (m_NumOfExpiringIDs > 0)
                {
                    // start timeout
                    m_TimeoutTimer.Enabled = true;
                }
            }
            return ID;
        }

        /// <summary>
        /// release process id
        /// </summary>
        public void ReleaseID(Int16 ID)
        {
            lock (m_ProcessIDs)
            {
                ProcessID pid;
                // Unknown or already free IDs are ignored, so releasing twice does not decrement
                // the counter again.
                if (m_ProcessIDs.TryGetValue(ID, out pid))
                {
                    if (pid.IsRequested)
                    {
                        pid.IsRequested = false;

                        // decrement expired ids
                        if (pid.Timeout != 0)
                        {
                            m_NumOfExpiringIDs -= 1;
                        }
                    }
                }

                // if no more done ids expiring view stop
                if (m_NumOfExpiringIDs <= 0)
                {
                    m_TimeoutTimer.Enabled = false;
                }
            }
        }

        /// <summary>
        /// timer for timeout of process ids.
        /// </summary>
        /// <param name="sender">the sender object</param>
        /// <param name="e">event info</param>
        private void OnTimeoutTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread, so it shares the lock with requests and releases.
            lock (m_ProcessIDs)
            {
                foreach (KeyValuePair<Int16, ProcessID> kvp in m_ProcessIDs)
                {
                    ProcessID pid = kvp.Value;
                    // CheckTimeouted also clears IsRequested, so each expired ID is counted down
                    // only once.
                    if (pid.IsRequested && pid.Timeout != 0 && pid.CheckTimeouted())
                    {
                        m_NumOfExpiringIDs -= 1;
                    }
                }

                // if no more done ids expiring view stop
                if (m_NumOfExpiringIDs <= 0)
                {
                    m_TimeoutTimer.Enabled = false;
                }
            }
        }

        /// <summary>
        /// is a process id requested for client?
        /// </summary>
        /// <param name="clientID">the client id to lock for</param>
        /// <returns>true if succeeded</returns>
        public bool RequestedForClient(string clientID)
        {
            lock (m_ProcessIDs)
            {
                foreach (KeyValuePair<Int16, ProcessID> kvp in m_ProcessIDs)
                {
                    ProcessID pid = kvp.Value;
                    // Null or empty client IDs never match, so anonymous requests never count as
                    // held by a client.
                    if (pid.IsRequested && !string.IsNullOrEmpty(pid.ClientID) && pid.ClientID == clientID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// set the job related tag for clients info. 
        /// </summary>
        /// <param name="ID">the process id</param>
        /// <param name="tag">the specific client tag</param>
        public void SetTag(Int16 ID, object tag)
        {
            // Reads the dictionary without the lock used everywhere else.
            ProcessID pid;
            if (m_ProcessIDs.TryGetValue(ID, out pid))
            {
                pid.Tag = tag;
            }
        }

        /// <summary>
        /// get the job related tag for clients info. 
        /// </summary>
        /// <param name="ID">the process id</param>
        /// <returns>the tag</returns>
        public object GetTag(Int16 ID)
        {
            ProcessID pid;
            if (m_ProcessIDs.TryGetValue(ID, out pid))
            {
                return pid.Tag;
            }
            return null;
        }

        #endregion
    }

    /// <summary>
    /// internal struct for a process id
    /// </summary>
    class ProcessID
    {
        /// <summary>
        /// the logger instance
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Value is fixed at construction; all other fields change on each request.
        /// </summary>
        private Int16 m_Value;
        private bool m_IsRequested;
        private int m_Timeout;
        private ProcessIDTimeoutFunc m_TimeoutFunc;
        private DateTime m_RequestTime;
        private string m_ClientID;
        private object m_Tag;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="value">the proc id</param>
        public ProcessID(Int16 value)
        {
            m_Value = value;
        }

        /// <summary>
        /// ctor
        /// </summary>
        public ProcessID(Int16 value, bool isRequested, int timeout, ProcessIDTimeoutFunc timeoutFunc, string clientID, object tag)
            : this(value)
        {
            IsRequested = isRequested;
            Timeout = timeout;
            TimeoutFunc = timeoutFunc;
            ClientID = clientID;
            Tag = tag;
        }

        /// <summary>
        /// the proc id
        /// </summary>
        public Int16 Value
        {
            get { return m_Value; }
        }

        /// <summary>
        /// is this requested
        /// </summary>
        public bool IsRequested
        {
            get { return m_IsRequested; }
            set
            {
                // set start timeout time
                m_RequestTime = DateTime.UtcNow;
                m_IsRequested = value;
            }
        }

        /// <summary>
        /// timeout in mSec
        /// </summary>
        public int Timeout
        {
            get { return m_Timeout; }
            set { m_Timeout = value; }
        }
       
        /// <summary>
        /// the function for timeout handling
        /// </summary>
        public ProcessIDTimeoutFunc TimeoutFunc
        {
            get { return m_TimeoutFunc; }
            set { m_TimeoutFunc = value; }
        }
       
        /// <summary>
        /// the client id
        /// </summary>
        public string ClientID
        {
            get { return m_ClientID; }
            set { m_ClientID = value; }
        }

        /// <summary>
        /// the client / device dependent tag
        /// </summary>
        public object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        /// <summary>
        /// request id.
        /// </summary>
        /// <param name="timeout">the timeout</param>
        /// <param name="timeoutFunc">the timeout func</param>
        public void Request(int timeout, ProcessIDTimeoutFunc timeoutFunc, string clientID, object tag)
        {
            // IsRequested is set first, which restarts the request time before the new timeout
            // takes effect.
            IsRequested = true;
            Timeout = timeout;
            TimeoutFunc = timeoutFunc;
            ClientID = clientID;
            Tag = tag;
        }

        /// <summary>
        /// check timeout elapsed for process ids and call timeout function
        /// </summary>
        /// <returns>true if timeouted</returns>
        public bool CheckTimeouted()
        {
            // For example, a request at t and a 500 ms timeout expire on the first check at or
            // after t+500 ms; with a 200 ms timer the delay can reach about 700 ms.
            if (m_RequestTime + TimeSpan.FromMilliseconds(m_Timeout) <= DateTime.UtcNow)
            {
                log.ErrorFormat("Timeout for {0} for process ID {1}", ClientID, Value);
                // The backing field is cleared directly so that the request time stays unchanged.
                m_IsRequested = false;
                // This is called while the ProcessIDs lock is held, and the timeout function must
                // not be null.
                m_TimeoutFunc.Invoke();
                return true;
            }
            return false;
        }
    }
}
