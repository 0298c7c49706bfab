/*
 * Runs event delegates on thread-pool threads so that callers don't wait for the handlers.
 * FireAndForget sends each delegate to a per-client queue, named by the sink's ClientID. Each
 * queue has its own background thread, which delivers one call at a time and waits for the
 * completion callback before starting the next. A newer event for the same method and target
 * replaces one that is still waiting. FireAndForgetRaw and FireAcknowledge skip the queues, and
 * FireAcknowledge sets the caller's event once the handler returns. Handler exceptions are logged,
 * not passed on, and DisposeClient removes a client's queue and stops its thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Collections;
using System.Diagnostics;
using System.Resources;
using System.Runtime.Remoting;
using System.Threading;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    [ComVisible(false)]
    public class AsyncHelper
    {
        /// <summary>
        /// log4net logger
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// All three fire methods use this shape: BeginInvoke on a delegate of this type runs
        /// DynamicInvokeShim asynchronously, and the matching completion callback calls EndInvoke
        /// on it.
        /// </summary>
        private delegate void DynamicInvokeShimProc(Delegate d, object[] args);

        #region members

        // invocationtarget-(sink-)clientID, sync. queue
        private static Hashtable ClientEventQueues = new Hashtable();
        #endregion

        #region QueuedEvents

        /// <summary>
        /// State handed through BeginInvoke to the completion callbacks:
        /// DynamicInvokeDoneAcknowledge sets FinishEvent, and ClientID, when FireQueued sets it,
        /// tells DynamicInvokeDone which queue to release; otherwise the ID is looked up again from
        /// the delegate's target.
        /// </summary>
        private class EndInvokeInformation
        {
            public Delegate D;
            public ManualResetEvent FinishEvent;
            public string ClientID;

            public EndInvokeInformation(Delegate d, ManualResetEvent finishEvent)
            {
                D = d;
                FinishEvent = finishEvent;
            }
        }

        /// <summary>
        /// A waiting call: the delegate and the arguments it will be invoked with.
        /// </summary>
        private class DelegateDescription
        {
            public Delegate d;
            public object[] args;

            public DelegateDescription(Delegate d, object[] args)
            {
                this.d = d;
                this.args = args;
            }
        }

        /// <summary>
        /// Pending calls for one client, stored by key in the base table, with the keys' arrival
        /// order kept in m_QueuedKeys; a dedicated background thread drains them one at a time.
        /// </summary>
        private class QueuedEvents : Hashtable
        {
            Queue m_QueuedKeysUnSync;
            Queue m_QueuedKeys;
            Thread m_DoEventThread;
            ManualResetEvent m_EventAvailableEvent;
            ManualResetEvent m_EventCompletedEvent;
            string m_TargetClientID;
            bool m_Disposed = false;

            public QueuedEvents(string targetID)
            {
                m_TargetClientID = targetID;
                m_QueuedKeysUnSync = new Queue();
                // Synchronized wrapper, since the setter and Dequeue lock on this object but
                // DoEvents reads Count without that lock.
                m_QueuedKeys = Queue.Synchronized(m_QueuedKeysUnSync);
                m_EventAvailableEvent = new ManualResetEvent(false);
                m_EventCompletedEvent = new ManualResetEvent(false);
                m_DoEventThread = new Thread(new ThreadStart(this.DoEvents));
                m_DoEventThread.Name = "Event thread for target " + targetID;
                m_DoEventThread.IsBackground = true;
                // The thread starts at once and blocks on m_EventAvailableEvent until the first
                // call is stored.
                m_DoEventThread.Start();
            }

            ~QueuedEvents()
            {
                this.Dispose(false);
            }

            public void DoEvents()
            {
                while (true)
                {
                    m_EventAvailableEvent.WaitOne();

                    // Reset before draining, so a Set from the setter during the loop below is not
                    // lost: the loop either sees the new key, or the next WaitOne returns at once.
                    m_EventAvailableEvent.Reset();
                    while (m_QueuedKeys.Count > 0)
                    {
                        DelegateDescription dd = Dequeue();
                        if (dd != null)
                        {
                            AsyncHelper.FireQueued(m_TargetClientID, dd.d, dd.args);
                        }
                        Thread.Sleep(0);

                        // Blocks until DynamicInvokeDone calls EventCompleted, so one client's
                        // handlers run strictly one after another even though each runs on a pool
                        // thread.
                        m_EventCompletedEvent.WaitOne();
                        m_EventCompletedEvent.Reset();
                    }
                }
            }

            public override object this[object key]
            {
                get
                {
                    return base[key];
                }
                set
                {
                    lock (this)
                    {
                        if (base.ContainsKey(key))
                        {
                            // Any queued copies of this key are dropped and the key is re-added at
                            // the tail, so only the newest arguments are delivered, at the latest
                            // position: with queue [A, B], setting A again leaves [B, A].
                            int count = m_QueuedKeys.Count;
                            // first we remove all old entries which should be overwritten
                            for (int i = 0; i < count; i++)
                            {
                                String keyQ = (String)m_QueuedKeys.Dequeue();
                                // Keys are compared as strings by value; the keys built by
                                // FireAndForget are strings.
                                if (keyQ != (String)key)
                                    m_QueuedKeys.Enqueue(keyQ);
                            }
                        }
                        base[key] = value;
                        m_QueuedKeys.Enqueue(key);
                        m_EventAvailableEvent.Set();
                    }
                }
            }

            /// <summary>
            /// Goes through the indexer so that a duplicate key replaces the waiting call instead
            /// of throwing as Hashtable.Add would.
            /// </summary>
            public override void Add(object key, object value)
            {
                this[key] = value;
            }


            /// <summary>
            /// Takes the oldest key and removes its entry under the same lock as the setter, so the
            /// key order and the table change together.
            /// </summary>
            private DelegateDescription Dequeue()
            {
                lock (this)
                {
                    object key = m_QueuedKeys.Dequeue();
                    DelegateDescription item = (DelegateDescription)(base[key]);
                    base.Remove(key);
                    return (item);
                }
            }

            public void EventCompleted()
            {
                m_EventCompletedEvent.Set();
            }

            /// <summary>
            /// Aborts the event thread and waits up to 5000 ms for it before closing both wait
            /// handles; m_Disposed makes any later call do nothing.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!m_Disposed)
                {
                    m_DoEventThread.Abort();
                    m_DoEventThread.Join(5000);
                    m_EventAvailableEvent.Close();
                    m_EventCompletedEvent.Close();

                }
                m_Disposed = true;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
        #endregion

        /// <summary>
        /// The target must implement IMTBEventSink, and a failed cast is thrown on to the caller;
        /// an empty ClientID falls back to one fixed shared name. targetID is the target's hash
        /// code, which FireAndForget uses to tell targets apart within one queue.
        /// </summary>
        static private string GetTargetClientID(Delegate toInvoke, out int targetID)
        {
            string sinkName = string.Empty;

            // try to handle MarshalByRefObject as proxy object
            try
            {
                sinkName = ((IMTBEventSink)toInvoke.Target).ClientID;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            if (sinkName == string.Empty)
                sinkName = "ArbitraryTargetClientID";

            targetID = toInvoke.Target.GetHashCode();
            return (sinkName);
        }


        /// <summary>
        /// Runs the delegate on a pool thread without queuing. No ClientID is recorded, so
        /// DynamicInvokeDone derives it from the target and, if that client has a queue, signals
        /// that queue's completion event. Exceptions while starting the call are swallowed.
        /// </summary>
        static public void FireAndForgetRaw(Delegate toInvoke, params Object[] args)
        {
            try
            {
                EndInvokeInformation invokeInfo = new EndInvokeInformation(toInvoke, null);
                new DynamicInvokeShimProc(AsyncHelper.DynamicInvokeShim).BeginInvoke(toInvoke, args, new AsyncCallback(AsyncHelper.DynamicInvokeDone), invokeInfo);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called only from DoEvents; the ClientID recorded here is how DynamicInvokeDone finds the
        /// queue to release.
        /// </summary>
        static private void FireQueued(string clientID, Delegate toInvoke, Object[] args)
        {
            try
            {
                EndInvokeInformation invokeInfo = new EndInvokeInformation(toInvoke, null);
                invokeInfo.ClientID = clientID;
                new DynamicInvokeShimProc(AsyncHelper.DynamicInvokeShim).BeginInvoke(toInvoke, args, new AsyncCallback(AsyncHelper.DynamicInvokeDone), invokeInfo);
            }
            catch (Exception)
            {
            }
        }

        static public void FireAndForget(string uniqueName, Delegate toInvoke, params Object[] args) {
            // When monitoring is on and the target is a remoting proxy, the caller's name is
            // stored under the proxy's URI.
            if (MTBMonitor.Instance.IsEnabled && System.Runtime.Remoting.RemotingServices.IsTransparentProxy(toInvoke.Target)) {
                ObjRef objRef = RemotingServices.GetObjRefForProxy((MarshalByRefObject)toInvoke.Target);
                MTBMonitor.Instance.MTBNamesFromURI[objRef.URI] = uniqueName;
            }

            int targetID;
            string sinkName = GetTargetClientID(toInvoke, out targetID);
    
            //  first event from this sink?
            string methodName = toInvoke.Method.Name;
            // The key joins the method name and the target hash, so OnValueChanged with hash 4711
            // gives OnValueChanged4711; a second event for that method and target replaces the
            // first if the first is not yet delivered. Creating the queue and storing the call
            // both happen under the table lock, so two first events for one sink create only one
            // queue.
            lock (ClientEventQueues.SyncRoot)
            {
                if (!(ClientEventQueues.ContainsKey(sinkName)))
                {
                    ClientEventQueues.Add(sinkName, new QueuedEvents(sinkName));
                }
                ((QueuedEvents)ClientEventQueues[sinkName])[methodName + targetID] = new DelegateDescription(toInvoke, args);
            }

        }

        /// <summary>
        /// Bypasses the queues and sets finishEvent once the handler has returned, so the caller
        /// can wait on it; failures to start the call are logged.
        /// </summary>
        static public void FireAcknowledge(Delegate toInvoke, ManualResetEvent finishEvent, params Object[] args)
        {
            try
            {
                EndInvokeInformation invokeInfo = new EndInvokeInformation(toInvoke, finishEvent);
                new DynamicInvokeShimProc(AsyncHelper.DynamicInvokeShim).BeginInvoke(toInvoke, args, new AsyncCallback(AsyncHelper.DynamicInvokeDoneAcknowledge), invokeInfo);
            }
            catch (Exception ex)
            {
                log.Error("FireAcknowledge failed: " + ex.Message, ex);
            }
        }
        /// <summary>
        /// Handler exceptions are caught and logged here, so EndInvoke in the completion callbacks
        /// does not rethrow them and a queue's completion signal still fires.
        /// </summary>
        static void DynamicInvokeShim(Delegate d, object[] args)
        {
            try
            {
                // DynamicInvoke wraps handler exceptions in TargetInvocationException, so the
                // logged message is the wrapper's; the full exception goes to the logger.
                d.DynamicInvoke(args);
            }
            catch (Exception ex)
            {
                string sourceClass = "(unknown)";
                string sourceMethod = "(unknown)";

                if (d != null) {
                    if (d.Target != null) sourceClass = d.Target.GetType().ToString();
                    if (d.Method != null) sourceMethod = d.Method.Name;
                }

                log.Error("DynamicInvokeShim failed: \"" + ex.Message + "\"; "+
                            "Exception occurred while calling client handler of \""+ sourceClass + "\" method: \"" + sourceMethod + "\"!", ex);
            }
        }


        static void DynamicInvokeDone(IAsyncResult ar)
        {
            try
            {
                ((DynamicInvokeShimProc)((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
                // The wait handle is closed only after EndInvoke has finished the call.
                ar.AsyncWaitHandle.Close();
                EndInvokeInformation info = (EndInvokeInformation)ar.AsyncState;
                string sinkName = info.ClientID;
                // Null for calls from FireAndForgetRaw, which record no ClientID.
                if (sinkName == null)
                {
                    int id;
                    sinkName = GetTargetClientID(info.D, out id);
                }
                lock (ClientEventQueues.SyncRoot)
                {
                    // A client whose queue DisposeClient has already removed is skipped.
                    if (ClientEventQueues.ContainsKey(sinkName))
                    {
                        ((QueuedEvents)ClientEventQueues[sinkName]).EventCompleted();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("DynamicInvokeDone failed: " + ex.Message, ex);
            }
        }

        static void DynamicInvokeDoneAcknowledge(IAsyncResult ar)
        {
            try
            {
                EndInvokeInformation eii = (EndInvokeInformation)ar.AsyncState;
                ((DynamicInvokeShimProc)((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
                ar.AsyncWaitHandle.Close();
                // A null finishEvent throws here, and the exception is logged below.
                eii.FinishEvent.Set();
            }
            catch (Exception ex)
            {
                log.Error("DynamicInvokeDoneAcknowledge failed: " + ex.Message, ex);
            }

        }

        static public void DisposeClient(string clientID)
        {
            QueuedEvents queue;
            lock (ClientEventQueues.SyncRoot)
            {
                // The table entry is removed here; the queue's thread stops when the queue is
                // disposed below.
                queue = (QueuedEvents)ClientEventQueues[clientID];
                ClientEventQueues.Remove(clientID);
            }
            // An unknown clientID yields null from the table. Disposal runs outside the lock
            // because it joins the event thread for up to 5000 ms, which would otherwise hold up
            // every FireAndForget and DynamicInvokeDone call.
            if (queue != null)
            {
                queue.Dispose();
            }
        }


        /// <summary>
        /// <para>Trace an exception that occurred during event invokation.</para>
        /// </summary>
        /// <param name="exc">The exception that occurred.</param>
        /// <param name="badEvent">The delegate invoking the event.</param>
        static public void TraceEventException(Exception exc, Delegate badEvent)
        {
            string sourceMethod;
            // Placeholder names keep the trace output usable when the delegate, its method or its
            // target is null.
            if ((badEvent != null) && (badEvent.Method != null)) {
                sourceMethod = badEvent.Method.ToString();
            } else {
                sourceMethod = "(unknown function)";
            }

            string sourceClass;
            if ((badEvent != null) && (badEvent.Target != null)) {
                sourceClass = badEvent.Target.GetType().ToString();
            } else {
                sourceClass = "(unknown object)";
            }

			Trace.Write("Exception while calling '" + sourceMethod + "' of '" + sourceClass);
			log.Info("'. Event sink removed from invocation list.");
            // The exception itself is logged only when one was passed in.
            if (exc != null) {
                log.Error("Exception message: " + exc.Message, exc);
            }
        }
    }
}
