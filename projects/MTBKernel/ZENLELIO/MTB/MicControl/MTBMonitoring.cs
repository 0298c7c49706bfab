using System;
using System.Threading;
using System.Collections;
using log4net;
using System.Reflection;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// monitoring threads
    /// </summary>
    public class MTBMonitoring
    {
        #region constants and fields

        /// <summary>
        /// monitoring status of a device whose main controller monitors it
        /// </summary>
        public const int MainCtrlActiv = 1;

        /// <summary>
        /// the logger instance
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// normal prio monitoring thread
        /// </summary>
        private MonitorThread m_NormalPrioMonitor;

        /// <summary>
        /// high prio monitoring thread
        /// </summary>
        private MonitorThread m_HighPrioMonitor;

        /// <summary>
        /// sleep time after of each monitoring function for normal prio tasks
        /// </summary>
        private int m_CommandSleepNormal = 5;

        /// <summary>
        /// sleep time after iteration for normal prios  for normal prio tasks
        /// </summary>
        private int m_IntervalSleepNormal = 100;

        /// <summary>
        /// sleep time after of each monitoring function for high prio tasks
        /// </summary>
        private int m_CommandSleepHigh = 1;

        /// <summary>
        /// sleep time after iteration for normal prios for high prio tasks
        /// </summary>
        private int m_IntervalSleepHigh = 1;

        #endregion

        #region methods

        /// <summary>
        /// A single worker thread calls every active monitor in ID order, then sleeps for the
        /// interval.
        /// </summary>
        public class MonitorThread
        {
            #region constants and fields

            /// <summary>
            /// list of monitors
            /// </summary>
            private SortedList m_Monitors;

            /// <summary>
            /// the monitor thread
            /// </summary>
            private Thread m_MonitorThread;

            /// <summary>
            /// sleep time after of each monitoring function
            /// </summary>
            private int m_CommandSleep;

            /// <summary>
            /// sleep time after iteration
            /// </summary>
            private int m_IntervalSleep;

            /// <summary>
            /// is this a high speed monitor?
            /// </summary>
            private bool m_IsHighSpeedMonitor;

            /// <summary>
            /// synchronization enum for thread stop/run/pause
            /// </summary>
            private enum ThreadSyncState { Run, Pause, PauseAutoRun, End };

            /// <summary>
            /// synchronization for thread stop/run/pause
            /// </summary>
            private ThreadSyncState m_SyncState;

            #endregion

            #region methods
            /// <summary>
            /// ctor
            /// </summary>
            public MonitorThread(int commandSleep, int intervalSleep, bool isHighSpeed)
            {
                m_Monitors = new SortedList();
                m_MonitorThread = new Thread(new ThreadStart(MonitorFunc));
                m_MonitorThread.Name = "Monitoring_" + commandSleep + "_" + intervalSleep;
                m_CommandSleep = commandSleep;
                m_IntervalSleep = intervalSleep;
                m_IsHighSpeedMonitor = isHighSpeed;
                // Pause is only the starting value; the loop runs until End no matter the state.
                m_SyncState = ThreadSyncState.Pause;
            }

            /// <summary>
            /// monitoring thread function
            /// </summary>
            private void MonitorFunc()
            {
                try
                {
                    while (m_SyncState != ThreadSyncState.End)
                    {
                        // The lock is held for the whole pass, including the sleeps, so adding or
                        // removing a monitor waits until the pass ends.
                        lock (m_Monitors.SyncRoot)
                        {
                            foreach (DictionaryEntry kvp in m_Monitors)
                            {
                                if (m_SyncState == ThreadSyncState.PauseAutoRun)
                                {
                                    // PauseAutoRun is set when a monitor moves to the
                                    // high-priority thread; this pause of 100 ms lets the waiting
                                    // command finish.
                                    Thread.Sleep(100); // wait until waiting command is finished
                                    m_SyncState = ThreadSyncState.Run;
                                }
                                MonitorInfo mi = (MonitorInfo)kvp.Value;
                                if (mi.Active)
                                {
                                    try
                                    {
                                        mi.Monitor();
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Error("Monitor " + mi.ID + " failed", ex);
                                    }
                                    Thread.Sleep(m_CommandSleep);
                                }
                                if (m_SyncState == ThreadSyncState.End)
                                {
                                    break;
                                }
                            }
                        }
                        
                        // This sleep runs outside the lock, so other threads can change the list
                        // between passes.
                        Thread.Sleep(m_IntervalSleep);
                    }
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// add monitoring info object
            /// </summary>
            /// <param name="monitorInfo">monitor info struct</param>
            public void AddComponent(MonitorInfo monitorInfo)
            {
                lock (m_Monitors.SyncRoot)
                {
                    if (m_Monitors.Contains(monitorInfo.ID))
                    {
                        return; // already tasked
                    }
                    m_Monitors.Add(monitorInfo.ID, monitorInfo);
                    // The thread starts lazily on the first add; a thread that has been stopped is
                    // never restarted.
                    if ((m_MonitorThread.ThreadState & ThreadState.Unstarted) == ThreadState.Unstarted)
                    {
                        m_MonitorThread.Start();
                        Thread.Sleep(100);
                    }
                }
            }

            /// <summary>
            /// remove device monitor
            /// </summary>
            /// <param name="monitorID"></param>
            public void RemoveComponent(String monitorID)
            {
                lock (m_Monitors.SyncRoot)
                {
                    m_Monitors.Remove(monitorID);
                }
            }

            /// <summary>
            /// stop monitoring
            /// </summary>
            public void Stop()
            {
                lock (m_Monitors.SyncRoot)
                {
                    m_Monitors.Clear();
                }
                // The list is cleared before End is set, so any pass still running finishes over
                // an empty list.
                if ((m_MonitorThread.ThreadState & ThreadState.Unstarted) == 0)
                {
                    // is running
                    m_SyncState = ThreadSyncState.End;
                    // If the thread does not end within 5 s, this throws; the thread keeps
                    // running.
                    if (!m_MonitorThread.Join(5000))
                    {
                        throw new MTBException(MTBResource.Instance.GetResString("errMonitoringFinish"), MTBExceptionCode.MonitoringFinish);
                    }
                }
            }

            /// <summary>
            /// activate/deactivate monitoring tasks
            /// </summary>
            /// <param name="monitorID">the monitor id</param>
            /// <param name="activate">true or false</param>
            public void Activate(String monitorID, bool activate)
            {
                // Reads the list without its lock.
                MonitorInfo mi = (MonitorInfo)m_Monitors[monitorID];
                if (mi != null)
                {
                    mi.Active = activate;
                    if (!activate)
                    {
                        // Only the normal thread pauses, so the high-priority thread takes over
                        // without delay.
                        if (!m_IsHighSpeedMonitor)
                        {
                            m_SyncState = ThreadSyncState.PauseAutoRun;
                        }
                    }
                }
            }

            #endregion

            #region properties
            /// <summary>
            /// get / set thread prio
            /// </summary>
            public ThreadPriority Priority
            {
                get { return m_MonitorThread.Priority; }
                set { m_MonitorThread.Priority = value; }
            }
            #endregion
        }
        
        #region Constructors
        /// <summary>
        /// normal ctor
        /// </summary>
        public MTBMonitoring()
        {
            m_NormalPrioMonitor = new MonitorThread(m_CommandSleepNormal, m_IntervalSleepNormal, false);
            m_HighPrioMonitor = new MonitorThread(m_CommandSleepHigh, m_IntervalSleepHigh, true);
        }

        /// <summary>
        /// monitor service sleep parameters should be set via configuration
        /// </summary>
        /// <param name="commandSleepNormal">sleep time after of each monitoring function in ms</param>
        /// <param name="intervalSleepNormal">sleep time after iteration in ms</param>
        /// <param name="commandSleepHigh">sleep time after of each monitoring function in ms</param>
        /// <param name="intervalSleepHigh">sleep time after iteration in ms</param>
        public MTBMonitoring(Int32? commandSleepNormal, Int32? intervalSleepNormal, Int32? commandSleepHigh, Int32? intervalSleepHigh)
        {
            if (commandSleepNormal.HasValue) m_CommandSleepNormal = commandSleepNormal.Value;
            if (intervalSleepNormal.HasValue) m_IntervalSleepNormal = intervalSleepNormal.Value;
            if (commandSleepHigh.HasValue) m_CommandSleepHigh = commandSleepHigh.Value;
            if (intervalSleepHigh.HasValue) m_IntervalSleepHigh = intervalSleepHigh.Value;

            m_NormalPrioMonitor = new MonitorThread(m_CommandSleepNormal, m_IntervalSleepNormal, false);
            m_HighPrioMonitor = new MonitorThread(m_CommandSleepHigh, m_IntervalSleepHigh, true);
        }
        #endregion Constructors

        #region Public Functions
        /// <summary>
        /// add device monitor
        /// </summary>
        /// <param name="monitorID">monitor id usually device name</param>
        /// <param name="monitor">the monitor function</param>
        public void AddComponent(String monitorID, MTBMonitoringDelegate monitor)
        {
            // Every device is added to both threads; it starts active on the normal thread and
            // inactive on the high-priority one, and ChangePriority later switches which one is
            // active.
            m_NormalPrioMonitor.AddComponent(new MonitorInfo(monitorID, monitor, true/*start always, stop by activate*/));
            m_HighPrioMonitor.AddComponent(new MonitorInfo(monitorID, monitor, false/*start always, stop by activate*/));
        }

        /// <summary>
        /// remove device monitor
        /// </summary>
        /// <param name="monitorID"></param>
        public void RemoveComponent(String monitorID)
        {
            m_NormalPrioMonitor.RemoveComponent(monitorID);
            m_HighPrioMonitor.RemoveComponent(monitorID);
        }

        /// <summary>
        /// change prio of given monitoring task
        /// </summary>
        /// <param name="monitorID">monitor id usually device name</param>
        /// <param name="toHigh">true: to high priority task, false: to normal prio task</param>
        public void ChangePriority(String monitorID, bool toHigh)
        {
            if (toHigh)
            {
                m_NormalPrioMonitor.Priority = ThreadPriority.BelowNormal;
                m_HighPrioMonitor.Priority = ThreadPriority.AboveNormal;
                // The normal copy is deactivated before the high one is activated, so the same
                // monitor never runs on both threads at once.
                m_NormalPrioMonitor.Activate(monitorID, false);
                m_HighPrioMonitor.Activate(monitorID, true);
            }
            else
            {
                m_NormalPrioMonitor.Priority = ThreadPriority.Normal;
                m_HighPrioMonitor.Priority = ThreadPriority.BelowNormal;
                // The reverse order is used here for the same reason.
                m_HighPrioMonitor.Activate(monitorID, false);
                m_NormalPrioMonitor.Activate(monitorID, true);
            }
        }

        /// <summary>
        /// stop all monitorings
        /// </summary>
        public void Stop()
        {
            if (log.IsInfoEnabled)
                log.Info("Stop Monitoring");
            // If the normal thread fails to stop, this throws and the high-priority thread is
            // never stopped.
            m_NormalPrioMonitor.Stop();
            m_HighPrioMonitor.Stop();
        }
        #endregion Public Functions

        #endregion
    }

    /// <summary>
    /// internal struct for monitor info
    /// </summary>
    public class MonitorInfo
    {
        #region constants and fields
        public Int16 ByteNumber;

        public Int16 BitNumber;

        public MTBStatusMonitoringDelegate StatusMonitor;

        public bool Active;

        public MTBMonitoringDelegate Monitor;

        public String ID;

        public int SleepIfStatusByteChanged;

        #endregion
        #region methods

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="byteNumber">status byte number</param>
        /// <param name="bitNumber">status bit number</param>
        /// <param name="monitor">the monitoring sleep function</param>
        /// <param name="sleepIfStatusByteChanged">after monitoring: 
        ///  if != -1: time in ms to sleep if the state of a bit not handles by monitor function has changed</param>
        public MonitorInfo(Int16 byteNumber, Int16 bitNumber, MTBStatusMonitoringDelegate monitor, int sleepIfStatusByteChanged)
        {
            ByteNumber = byteNumber;
            BitNumber = bitNumber;
            StatusMonitor = monitor;
            Active = true;
            ID = String.Empty;
            SleepIfStatusByteChanged = sleepIfStatusByteChanged;
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="monitorID">the monitor id</param>
        /// <param name="monitor">the monitor function</param>
        /// <param name="active">is active?</param>
        public MonitorInfo(string monitorID, MTBMonitoringDelegate monitor, bool active)
        {
            ID = monitorID;
            Monitor = monitor;
            Active = active;
            // -1 means no sleep after a status change.
            SleepIfStatusByteChanged = -1; // if does not import if CAN bit changes
        }
        #endregion
    }
}
