using System;
using System.Collections.Generic;
using System.Threading;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Registered worker callbacks that components start again and again by their ID; each start
    /// runs the callback once on a pool thread.
    /// </summary>
    public static class MTBThreadPool
    {
        private static readonly Dictionary<int, WaitCallback> m_Callbacks = new Dictionary<int, WaitCallback>();

        private static int m_LastID;

        public static int RequestThread(WaitCallback callback)
        {
            lock (m_Callbacks)
            {
                m_Callbacks[++m_LastID] = callback;
                return m_LastID;
            }
        }

        /// <summary>
        /// Runs the callback with the parameter; a released or unknown ID does nothing.
        /// </summary>
        public static void StartThread(int threadID, object param)
        {
            WaitCallback callback;
            lock (m_Callbacks)
            {
                if (!m_Callbacks.TryGetValue(threadID, out callback))
                    return;
            }
            ThreadPool.QueueUserWorkItem(callback, param);
        }

        public static void ReleaseThread(int threadID)
        {
            lock (m_Callbacks)
            {
                m_Callbacks.Remove(threadID);
            }
        }
    }
}
