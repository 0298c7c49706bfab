/*
 * Connects .NET handlers to a COM object's outgoing port event interface, covering eight events:
 * character, byte, synchronous, CAN-message and error notifications. Each add creates a sink
 * helper holding that one delegate, registers it with the container's connection point through
 * Advise, and keeps the cookie. The matching remove finds the sink and passes that cookie to
 * Unadvise. Init runs lazily on the first add and creates the connection point and sink list
 * together. When the only sink across all eight events is removed, both are dropped, so the next
 * add starts over with Init. All accessors serialize on a lock taken on the provider instance.
 */
namespace BelbeNia {
    
    
    /// <summary>Provides the implementation for _IPortEvents</summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal sealed partial class _IPortEvents_EventProvider : _IPortEvents_Event, System.IDisposable {
        
        /// <summary>
        /// Weak handle to the event source given to the constructor; the provider never holds it
        /// strongly, and Init reads its Target to find the connection point.
        /// </summary>
        private System.WeakReference m_wkConnectionPointContainer;
        
        /// <summary>
        /// Shared by all eight events. Each entry is a sink with one delegate slot filled, plus its
        /// cookie. The list is null before the first add and after the last remove.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Set by Init and cleared only on the final removal. add checks this field, while remove
        /// checks the list; the two are always set and cleared together.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Must run with the lock held and only while the connection point is absent, since it
        /// overwrites both fields with new objects.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp = null;
            // These bytes form the interface ID handed to FindConnectionPoint, which selects the
            // port event connection point on the container.
            System.Guid g = new System.Guid(new byte[] {
                        117,
                        84,
                        139,
                        202,
                        132,
                        28,
                        165,
                        71,
                        146,
                        228,
                        197,
                        162,
                        173,
                        61,
                        153,
                        219});
            ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(m_wkConnectionPointContainer.Target)).FindConnectionPoint(ref g, out tmp);
            // The result of FindConnectionPoint is stored as is; every later Advise and Unadvise
            // in this class goes through this one object.
            m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(tmp));
            // The sink list always starts empty here, in step with the new connection point.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>ÂèëÈÄÅÂ≠óÁ¨¶‰∫ã‰ª∂</summary>
        public event _IPortEvents_ReceivedCharEventHandler ReceivedChar {
            add {
                _IPortEvents_SinkHelper sinkHelper;
                int cookie;
                try {
                    // The lock is taken inside try, and the finally exits it on every path,
                    // including when Init, Advise or Add throws.
                    System.Threading.Monitor.Enter(this);
                    if ((m_ConnectionPoint == null)) {
                        // Init is needed only when no connection point exists, which is the very
                        // first add or the first after a full release.
                        Init();
                    }
                    sinkHelper = new _IPortEvents_SinkHelper();
                    cookie = 0;
                    // Advise hands the sink object to the COM side and returns a cookie; the sink
                    // is recorded in the list only after this succeeds.
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_ReceivedCharDelegate = value;
                    // The list entry is what lets the matching remove find the cookie later;
                    // without it, this connection could not be undone.
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_aEventSinkHelpers != null)) {
                        // Example: if ReceivedChar and Received each have one handler, eventCount
                        // is 2. Removing the ReceivedChar handler then breaks below and keeps the
                        // connection point for Received.
                        int eventCount = m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < eventCount)) {
                            do {
                                _IPortEvents_SinkHelper sinkHelper = ((_IPortEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                                // The null check skips sinks made for the other seven events,
                                // whose ReceivedChar slot is empty.
                                if (((sinkHelper.m_ReceivedCharDelegate != null) 
                                            && sinkHelper.m_ReceivedCharDelegate.Equals(value))) {
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                    // Since eventCount is the count before RemoveAt, a value above
                                    // 1 means at least one sink is still registered.
                                    if ((eventCount > 1)) {
                                        break;
                                    }
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                    break;
                                }
                                // The do-while runs at most eventCount times and stops at the
                                // first match, so later duplicates of the same handler stay
                                // registered.
                                index = (index + 1);
                            }
                            while ((index < eventCount));
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>ÂèëÈÄÅÂ≠óÁ¨¶‰∫ã‰ª∂Ôºå‰º†ÈÄíÂ≠óËäÇÁ±ªÂûãÂèÇÊï∞Ôºå‰∏ÄÁßíÊúÄÂ§ö120KB‰ΩøÁî®ÁöÑÂ†ÜÊ†àÂÜÖÂ≠ò</summary>
        public event _IPortEvents_ReceivedEventHandler Received {
            add {
                _IPortEvents_SinkHelper sinkHelper;
                int cookie;
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_ConnectionPoint == null)) {
                        // The null check and Init happen under the same lock as Advise, so two
                        // threads adding at once cannot both create a connection point.
                        Init();
                    }
                    sinkHelper = new _IPortEvents_SinkHelper();
                    cookie = 0;
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    // Only the Received slot is set; the other slots of this sink stay null.
                    sinkHelper.m_ReceivedDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                try {
                    System.Threading.Monitor.Enter(this);
                    // With the list null there is nothing to detach, so removing a handler that
                    // was never added, or removing after a full release, is a no-op.
                    if ((m_aEventSinkHelpers != null)) {
                        int eventCount = m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < eventCount)) {
                            do {
                                _IPortEvents_SinkHelper sinkHelper = ((_IPortEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                                // Equals on delegates compares target and method, so a new
                                // delegate over the same method and target still matches.
                                if (((sinkHelper.m_ReceivedDelegate != null) 
                                            && sinkHelper.m_ReceivedDelegate.Equals(value))) {
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                    if ((eventCount > 1)) {
                                        break;
                                    }
                                    // The release happens only when the removed sink was the
                                    // single entry in the whole list, not merely the last Received
                                    // sink.
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                    break;
                                }
                                index = (index + 1);
                            }
                            while ((index < eventCount));
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>ÂèëÈÄÅÂ≠óÁ¨¶‰∫ã‰ª∂Ôºå‰ºöÂÅúÊ≠¢Êé•Êî∂Ôºå‰º†ÈÄíÂ≠óËäÇÁ±ªÂûãÂèÇÊï∞Ôºå‰∏ÄÁßíÊúÄÂ§ö120KB‰ΩøÁî®ÁöÑÂ†ÜÊ†àÂÜÖÂ≠ò</summary>
        public event _IPortEvents_ReceivedSyncEventHandler ReceivedSync {
            add {
                _IPortEvents_SinkHelper sinkHelper;
                int cookie;
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_ConnectionPoint == null)) {
                        // The first subscriber to any of the eight events triggers Init; later
                        // ones reuse the same connection point.
                        Init();
                    }
                    sinkHelper = new _IPortEvents_SinkHelper();
                    cookie = 0;
                    // A separate Advise call is made per handler, so N ReceivedSync handlers mean
                    // N connections, each with its own cookie.
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    // The delegate is stored after the cookie, but both are set before the sink is
                    // added to the list, so remove never sees a half-filled entry.
                    sinkHelper.m_ReceivedSyncDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_aEventSinkHelpers != null)) {
                        int eventCount = m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < eventCount)) {
                            do {
                                _IPortEvents_SinkHelper sinkHelper = ((_IPortEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                                // ReceivedSync sinks are told apart from Received sinks only by
                                // which slot is non-null.
                                if (((sinkHelper.m_ReceivedSyncDelegate != null) 
                                            && sinkHelper.m_ReceivedSyncDelegate.Equals(value))) {
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    // Unadvise is given the cookie saved at add time, which
                                    // identifies this sink's connection.
                                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                    if ((eventCount > 1)) {
                                        break;
                                    }
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                    // After this break, m_aEventSinkHelpers is null and the loop
                                    // condition is not evaluated again.
                                    break;
                                }
                                index = (index + 1);
                            }
                            while ((index < eventCount));
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>ÂèëÈÄÅÂ≠óÁ¨¶‰∫ã‰ª∂Ôºå‰º†ÈÄíÁÆÄÊòìCAN‰ø°ÊÅØÁªìÊûÑÁ±ªÂûãÂèÇÊï∞ÔºåÈ´òÊïàÂø´ÈÄü</summary>
        public event _IPortEvents_ReceivedCANMessageEventHandler ReceivedCANMessage {
            add {
                _IPortEvents_SinkHelper sinkHelper;
                int cookie;
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_ConnectionPoint == null)) {
                        // Because m_ConnectionPoint and m_aEventSinkHelpers change together, a
                        // non-null connection point here means the list exists and Add below can
                        // proceed.
                        Init();
                    }
                    sinkHelper = new _IPortEvents_SinkHelper();
                    cookie = 0;
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    // The ReceivedCANMessage slot marks this sink for the matching remove.
                    sinkHelper.m_ReceivedCANMessageDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_aEventSinkHelpers != null)) {
                        int eventCount = m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < eventCount)) {
                            do {
                                _IPortEvents_SinkHelper sinkHelper = ((_IPortEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                                // A delegate that was never added here finds no sink, so the loop
                                // runs to eventCount and leaves everything untouched.
                                if (((sinkHelper.m_ReceivedCANMessageDelegate != null) 
                                            && sinkHelper.m_ReceivedCANMessageDelegate.Equals(value))) {
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    // The sink leaves the list before Unadvise runs, so if
                                    // Unadvise throws, the list no longer holds this sink.
                                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                    if ((eventCount > 1)) {
                                        break;
                                    }
                                    // Releasing the COM reference and nulling both fields puts the
                                    // provider back in the state the constructor left it in.
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                    break;
                                }
                                index = (index + 1);
                            }
                            while ((index < eventCount));
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>ÂèëÈÄÅÂ≠óÁ¨¶‰∫ã‰ª∂Ôºå‰ºöÂÅúÊ≠¢Êé•Êî∂Ôºå‰º†ÈÄíÁÆÄÊòìCAN‰ø°ÊÅØÁªìÊûÑÁ±ªÂûãÂèÇÊï∞ÔºåÈ´òÊïàÂø´ÈÄü</summary>
        public event _IPortEvents_ReceivedCANMessageSyncEventHandler ReceivedCANMessageSync {
            add {
                _IPortEvents_SinkHelper sinkHelper;
                int cookie;
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_ConnectionPoint == null)) {
                        // Init also replaces the sink list, which is empty at this point because
                        // the previous one was dropped with the old connection point.
                        Init();
                    }
                    sinkHelper = new _IPortEvents_SinkHelper();
                    cookie = 0;
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    // Only this slot is filled, so one sink serves exactly one event.
                    sinkHelper.m_ReceivedCANMessageSyncDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_aEventSinkHelpers != null)) {
                        int eventCount = m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < eventCount)) {
                            do {
                                _IPortEvents_SinkHelper sinkHelper = ((_IPortEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                                // The slot check keeps a ReceivedCANMessageSync remove from
                                // detaching a ReceivedCANMessage sink.
                                if (((sinkHelper.m_ReceivedCANMessageSyncDelegate != null) 
                                            && sinkHelper.m_ReceivedCANMessageSyncDelegate.Equals(value))) {
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                    // Example: with one sink for ReceivedCANMessageSync and one
                                    // for Error, eventCount is 2, so this removal breaks and the
                                    // Error sink keeps its connection.
                                    if ((eventCount > 1)) {
                                        break;
                                    }
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                    break;
                                }
                                index = (index + 1);
                            }
                            while ((index < eventCount));
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>ÂèëÈÄÅÈîôËØØ‰ª£Á†Å‰∫ã‰ª∂</summary>
        public event _IPortEvents_ErrorNumberEventHandler ErrorNumber {
            add {
                _IPortEvents_SinkHelper sinkHelper;
                int cookie;
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_ConnectionPoint == null)) {
                        // An ErrorNumber handler alone is enough to open the connection point; no
                        // data event needs to be subscribed first.
                        Init();
                    }
                    sinkHelper = new _IPortEvents_SinkHelper();
                    cookie = 0;
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    // The ErrorNumber slot marks this sink for the matching remove.
                    sinkHelper.m_ErrorNumberDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_aEventSinkHelpers != null)) {
                        int eventCount = m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < eventCount)) {
                            do {
                                _IPortEvents_SinkHelper sinkHelper = ((_IPortEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                                // The first sink whose ErrorNumber delegate compares Equal is the
                                // one removed.
                                if (((sinkHelper.m_ErrorNumberDelegate != null) 
                                            && sinkHelper.m_ErrorNumberDelegate.Equals(value))) {
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                    if ((eventCount > 1)) {
                                        break;
                                    }
                                    // Reached only when eventCount was 1, meaning this ErrorNumber
                                    // sink was the sole registration across all eight events.
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                    break;
                                }
                                index = (index + 1);
                            }
                            while ((index < eventCount));
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>ÂèëÈÄÅÈîôËØØÊèèËø∞‰∫ã‰ª∂</summary>
        public event _IPortEvents_ErrorDescriptionEventHandler ErrorDescription {
            add {
                _IPortEvents_SinkHelper sinkHelper;
                int cookie;
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_ConnectionPoint == null)) {
                        Init();
                    }
                    sinkHelper = new _IPortEvents_SinkHelper();
                    cookie = 0;
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    // Storing the sink keeps a strong reference to it and its delegate until the
                    // matching remove takes it out.
                    sinkHelper.m_ErrorDescriptionDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_aEventSinkHelpers != null)) {
                        int eventCount = m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < eventCount)) {
                            do {
                                _IPortEvents_SinkHelper sinkHelper = ((_IPortEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                                // The ErrorDescription slot is checked, so only sinks added
                                // through this event can match.
                                if (((sinkHelper.m_ErrorDescriptionDelegate != null) 
                                            && sinkHelper.m_ErrorDescriptionDelegate.Equals(value))) {
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                    if ((eventCount > 1)) {
                                        break;
                                    }
                                    // After this release, a later add to any event obtains a fresh
                                    // connection point through Init.
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                    break;
                                }
                                index = (index + 1);
                            }
                            while ((index < eventCount));
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>ÂèëÈÄÅÈîôËØØ‰∫ã‰ª∂ÂèäÈîôËØØ‰ª£Á†Å„ÄÅÈîôËØØÊèèËø∞‰∫ã‰ª∂</summary>
        public event _IPortEvents_ErrorEventHandler Error {
            add {
                _IPortEvents_SinkHelper sinkHelper;
                int cookie;
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_ConnectionPoint == null)) {
                        Init();
                    }
                    sinkHelper = new _IPortEvents_SinkHelper();
                    cookie = 0;
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    // The Error slot marks this sink for the matching remove.
                    sinkHelper.m_ErrorDelegate = value;
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_aEventSinkHelpers != null)) {
                        int eventCount = m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < eventCount)) {
                            do {
                                _IPortEvents_SinkHelper sinkHelper = ((_IPortEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                                // The Error slot is checked, so sinks made for ErrorNumber or
                                // ErrorDescription are not candidates here.
                                if (((sinkHelper.m_ErrorDelegate != null) 
                                            && sinkHelper.m_ErrorDelegate.Equals(value))) {
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                    if ((eventCount > 1)) {
                                        break;
                                    }
                                    // Reached only for the sole remaining sink; both fields are
                                    // nulled so the add accessors see an uninitialised provider.
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                    break;
                                }
                                // Advancing past a non-matching sink; index never exceeds the
                                // count taken before the loop.
                                index = (index + 1);
                            }
                            while ((index < eventCount));
                        }
                    }
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        
        /// <summary>
        /// The argument must implement IConnectionPointContainer; otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        public _IPortEvents_EventProvider(object container) {
            // Construction does no COM calls beyond the cast; the connection point is fetched on
            // first subscription.
            m_wkConnectionPointContainer = new System.WeakReference(((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container)));
        }
        
        public void Dispose() {
            // Calls Finalize directly, then SuppressFinalize stops the garbage collector from
            // calling the finalizer again for this object.
            Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
}
