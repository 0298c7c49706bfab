/*
 * Connects .NET handlers to a COM object's outgoing event interface. Each handler added to
 * MonitorASCII, MonitorRawData, MonitorMessage or MonitorPID gets its own sink helper, which is
 * registered with the container's connection point through Advise. The returned cookie is kept so
 * the sink can later be detached with Unadvise. The connection point and the sink list are created
 * lazily by Init on the first subscription and dropped together when the only remaining sink is
 * removed. Every add and remove accessor locks on the provider instance, so they share one
 * critical section over m_aEventSinkHelpers and m_ConnectionPoint.
 */
namespace BelbeNia {
    
    
    /// <summary>Provides the implementation for _IMonitorEvents</summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal sealed partial class _IMonitorEvents_EventProvider : _IMonitorEvents_Event, System.IDisposable {
        
        /// <summary>
        /// Weak handle to the object given to the constructor, so this provider does not keep it
        /// alive by itself; Init needs its Target to still be an IConnectionPointContainer.
        /// </summary>
        private System.WeakReference m_wkConnectionPointContainer;
        
        /// <summary>
        /// Holds every active sink across all four events in subscription order. It is null until
        /// the first add and again after the last sink is removed, so it is null exactly when
        /// m_ConnectionPoint is.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Obtained in Init; null means no sink is registered and the next add must call Init
        /// first.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Asks the container for the connection point identified by g and starts a fresh, empty
        /// sink list; it is called only from add accessors while the lock is held.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp = null;
            // The sixteen bytes are passed by ref to FindConnectionPoint and select which of the
            // container's connection points is returned.
            System.Guid g = new System.Guid(new byte[] {
                        92,
                        54,
                        170,
                        69,
                        188,
                        147,
                        211,
                        68,
                        181,
                        92,
                        192,
                        127,
                        87,
                        213,
                        253,
                        112});
            ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(m_wkConnectionPointContainer.Target)).FindConnectionPoint(ref g, out tmp);
            m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(tmp));
            // A new list is built on each Init, so sinks from a connection point that was already
            // released are never mixed with the new one.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>ÂèëÈÄÅËß£Êûê‰∫ã‰ª∂</summary>
        public event _IMonitorEvents_MonitorASCIIEventHandler MonitorASCII {
            add {
                _IMonitorEvents_SinkHelper sinkHelper;
                int cookie;
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_ConnectionPoint == null)) {
                        // Lazy setup: the first subscriber, or the first one after a full release,
                        // creates both the connection point and the sink list.
                        Init();
                    }
                    sinkHelper = new _IMonitorEvents_SinkHelper();
                    cookie = 0;
                    // Advise runs before the sink is stored, so if it throws, the finally releases
                    // the lock and the list is left unchanged.
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    // The cookie from Advise is the only handle Unadvise accepts, so it is kept on
                    // the sink for the matching remove.
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_MonitorASCIIDelegate = value;
                    // One sink per add: adding the same delegate twice yields two sinks and two
                    // Advise connections.
                    m_aEventSinkHelpers.Add(sinkHelper);
                }
                finally {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove {
                try {
                    System.Threading.Monitor.Enter(this);
                    // A null list means nothing is subscribed, either never or after a full
                    // release, so removing does nothing.
                    if ((m_aEventSinkHelpers != null)) {
                        // eventCount is taken before RemoveAt and counts sinks of all four events,
                        // not only MonitorASCII ones.
                        int eventCount = m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < eventCount)) {
                            do {
                                _IMonitorEvents_SinkHelper sinkHelper = ((_IMonitorEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                                // Only sinks whose MonitorASCII slot was filled can match, and the
                                // delegate must compare Equal to the one being removed.
                                if (((sinkHelper.m_MonitorASCIIDelegate != null) 
                                            && sinkHelper.m_MonitorASCIIDelegate.Equals(value))) {
                                    // Only the first matching sink is removed, because every path
                                    // below breaks out of the loop; a handler added twice needs
                                    // two removes.
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                    // Example: with 3 sinks listed, eventCount is 3, so after this
                                    // removal the connection point stays open for the other 2.
                                    // With 1 sink, eventCount is 1 and the teardown below runs.
                                    if ((eventCount > 1)) {
                                        break;
                                    }
                                    // Releasing the connection point and nulling both fields
                                    // returns the provider to its initial state, so the next add
                                    // goes through Init again.
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                    break;
                                }
                                // No match here, so move to the next index; if the loop ends
                                // without a match, nothing changes.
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
        
        /// <summary>ÂèëÈÄÅÂéüÂßãÊï∞ÊçÆ‰∫ã‰ª∂</summary>
        public event _IMonitorEvents_MonitorRawDataEventHandler MonitorRawData {
            add {
                _IMonitorEvents_SinkHelper sinkHelper;
                int cookie;
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_ConnectionPoint == null)) {
                        Init();
                    }
                    sinkHelper = new _IMonitorEvents_SinkHelper();
                    cookie = 0;
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    // Only the MonitorRawData slot of this sink is filled, and that slot is what
                    // the matching remove searches for.
                    sinkHelper.m_MonitorRawDataDelegate = value;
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
                                _IMonitorEvents_SinkHelper sinkHelper = ((_IMonitorEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                                // Sinks created for other events leave this slot null and are
                                // skipped, even though they share the same list.
                                if (((sinkHelper.m_MonitorRawDataDelegate != null) 
                                            && sinkHelper.m_MonitorRawDataDelegate.Equals(value))) {
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                    // Teardown depends on the total across events, so removing the
                                    // last MonitorRawData handler keeps the connection point
                                    // while, say, a MonitorPID sink remains.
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
        
        /// <summary>ÂèëÈÄÅÊï∞ÊçÆ‰∫ã‰ª∂Ôºå‰º†ÈÄíÊ∂àÊÅØÂØπË±°Á±ªÂûãÂèÇÊï∞</summary>
        public event _IMonitorEvents_MonitorMessageEventHandler MonitorMessage {
            add {
                _IMonitorEvents_SinkHelper sinkHelper;
                int cookie;
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_ConnectionPoint == null)) {
                        Init();
                    }
                    sinkHelper = new _IMonitorEvents_SinkHelper();
                    cookie = 0;
                    // Each MonitorMessage subscription opens its own connection with its own
                    // cookie; handlers are not combined into one multicast sink.
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_MonitorMessageDelegate = value;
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
                                _IMonitorEvents_SinkHelper sinkHelper = ((_IMonitorEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                                if (((sinkHelper.m_MonitorMessageDelegate != null) 
                                            && sinkHelper.m_MonitorMessageDelegate.Equals(value))) {
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    // Unadvise uses the cookie saved at add time, detaching
                                    // exactly this sink and no other connection.
                                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                    if ((eventCount > 1)) {
                                        break;
                                    }
                                    // Reached only when this sink was the sole entry across all
                                    // events.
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
        
        /// <summary>ÂèëÈÄÅ‰ªÖÊòæÁ§∫ÁâπÂÆöÁöÑPIDÊï∞ÊçÆ‰∫ã‰ª∂Ôºå‰º†ÈÄíÊ∂àÊÅØÂØπË±°Á±ªÂûãÂèÇÊï∞</summary>
        public event _IMonitorEvents_MonitorPIDEventHandler MonitorPID {
            add {
                _IMonitorEvents_SinkHelper sinkHelper;
                int cookie;
                try {
                    System.Threading.Monitor.Enter(this);
                    if ((m_ConnectionPoint == null)) {
                        Init();
                    }
                    sinkHelper = new _IMonitorEvents_SinkHelper();
                    cookie = 0;
                    m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    // The MonitorPID slot marks this sink for the MonitorPID remove.
                    sinkHelper.m_MonitorPIDDelegate = value;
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
                                _IMonitorEvents_SinkHelper sinkHelper = ((_IMonitorEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                                if (((sinkHelper.m_MonitorPIDDelegate != null) 
                                            && sinkHelper.m_MonitorPIDDelegate.Equals(value))) {
                                    // The list is updated before Unadvise, so if Unadvise throws,
                                    // the sink is already gone from the list while the lock is
                                    // still released by the finally.
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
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
        
        /// <summary>
        /// The cast requires the argument to implement IConnectionPointContainer; otherwise the
        /// constructor throws InvalidCastException.
        /// </summary>
        public _IMonitorEvents_EventProvider(object container) {
            // Only the weak reference is stored; no connection point is requested until the first
            // subscription.
            m_wkConnectionPointContainer = new System.WeakReference(((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container)));
        }
        
        public void Dispose() {
            // Runs Finalize directly, then SuppressFinalize keeps the garbage collector from
            // calling the finalizer again for this object.
            Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
}
