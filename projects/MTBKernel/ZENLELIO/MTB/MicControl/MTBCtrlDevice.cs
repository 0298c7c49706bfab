/*
 * Models one server-controlled device that owns component controllers, keyed and sorted by ID in
 * m_Components, and fans most operations out to them: XML and hardware initialization, monitoring,
 * locking, busy tracking and disposal. InitFromXML creates the components and m_Monitor, so
 * monitoring calls need it first, and Init creates the busy array that busy updates and IsBusy
 * lock on. Connect registers controllable devices in a device list in memory shared between
 * servers, guarded by a named mutex; a clash there sets InUse, and later hardware init and
 * Disconnect then leave the device alone. Descriptor access goes through virtual command hooks
 * that subclasses override. Writes are filtered by data type and by write session, and each
 * accepted write raises a change event unless it repeats the last reported value.
 */
using System;
using BelbeNia;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Xml;
using log4net;
using ThreadMessaging;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;
using ZENLELIO.MTB.Simulation;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Base class of a device controlled by the server, holding its components
    /// </summary>
    public class MTBCtrlDevice : MTBCtrlBase, IMTBDevice, IMTBBase, IMTBIdent, IMTBDescriptors, IMTBDescriptorIO
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set from the "External" attribute in InitFromXML; an external device loads no components
        /// from XML.
        /// </summary>
        private bool m_bIsExternal;
        /// <summary>
        /// Holds the full name of the assembly that declares the concrete device type, and is
        /// compared against the reference device to detect configuration changes.
        /// </summary>
        private string m_sServerName;
        /// <summary>
        /// Simulation flag read from the SimulationMode element; Init turns it into the Simulated
        /// accessibility bit.
        /// </summary>
        private bool m_bSim;
        /// <summary>
        /// True for every subclass and false only for a plain MTBCtrlDevice, which InitFromHardware
        /// fills with dummy identity values.
        /// </summary>
        protected bool m_IsControllableDevice;
        private MTBCtrlRoot m_Root;
        /// <summary>
        /// Component controllers keyed by component ID; the SortedList keeps them ordered by key,
        /// so index-based loops and m_ComponentIsBusy use the same order.
        /// </summary>
        protected SortedList m_Components;
        /// <summary>
        /// Lazily built snapshot of the components that were Available or Simulated at first use;
        /// the int-indexed GetComponent and GetComponentCount use it instead of m_Components.
        /// </summary>
        private ArrayList m_ComponentsControllable;
        /// <summary>
        /// Created only in InitFromXML; every monitoring method dereferences it, so none of them
        /// may run before configuration is loaded.
        /// </summary>
        private MTBMonitoring m_Monitor;
        /// <summary>
        /// Registration ID of the DoMonitoring callback for status bytes; empty means status byte
        /// monitoring is not registered.
        /// </summary>
        protected string m_MonitoringID;
        protected MTBStatusBytes m_StatusBytes;
        protected string m_ApplicationName;
        protected string m_ApplicationVersionString;
        /// <summary>
        /// Cached parsed version; 0 means "not parsed yet", so the ApplicationVersion getter parses
        /// again until a non-zero value is stored.
        /// </summary>
        protected float m_ApplicationVersion;
        /// <summary>
        /// Required prefix of the application name that the hardware reports; while it stays empty,
        /// StartsWith accepts any name.
        /// </summary>
        protected string m_ApplicationNameDefine;
        protected string m_ApplicationDateString;
        protected string m_BiosName;
        protected string m_BiosVersionString;
        protected float m_BiosVersion;
        protected string m_BiosDateString;
        /// <summary>
        /// One entry per component, in the same index order as m_Components; a non-default entry
        /// means that component is busy.
        /// </summary>
        protected BusyState[] m_ComponentIsBusy;
        protected string m_SerialNumber;
        protected MTBAccessibility m_Accessibility;
        /// <summary>
        /// Clients with an open descriptor write session; a client appears once for each successful
        /// BeginWriteSession.
        /// </summary>
        protected List<string> m_DescriptorWriteSessionClientIDs;
        /// <summary>
        /// This field and the four after it remember the last descriptor change that was reported,
        /// so OnDescriptorChanged can suppress an identical repeat.
        /// </summary>
        private bool m_LastDescriptorPermanent;
        private ushort m_LastDescriptorBlockID;
        private ushort m_LastDescriptorEntryID;
        private Type m_LastDescriptorType;
        private object m_LastDescriptorData;
        protected int m_DisposeOrder;
        /// <summary>
        /// Serializes BeginWriteSession and EndWriteSession so the first-client and last-client
        /// checks and the list update happen as one step.
        /// </summary>
        private object m_DescriptorSessionLockObject = new object();

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="root">root controller owning this device</param>
        public MTBCtrlDevice(MTBCtrlRoot root)
        {
            // The empty value is overwritten a few lines below by the assembly name.
            m_sServerName = "";
            m_Root = root;
            m_Components = new SortedList();
            m_MonitoringID = string.Empty;
            m_StatusBytes = new MTBStatusBytes();
            m_ApplicationName = string.Empty;
            m_ApplicationVersionString = string.Empty;
            m_ApplicationDateString = string.Empty;
            m_ApplicationNameDefine = string.Empty;
            m_BiosName = string.Empty;
            m_BiosVersionString = string.Empty;
            m_BiosDateString = string.Empty;
            m_SerialNumber = string.Empty;
            // Uses the runtime type, so a subclass in another assembly reports that assembly and
            // not the one holding this base class.
            m_sServerName = Assembly.GetAssembly(this.GetType()).FullName;
            // Compares the exact type, so any derived device counts as controllable and only a
            // bare MTBCtrlDevice does not.
            m_IsControllableDevice = !this.GetType().Equals(typeof(MTBCtrlDevice));
            m_DisposeOrder = 0;
            m_DescriptorWriteSessionClientIDs = new List<string>();
        }

        public bool Simulated
        {
            get { return m_bSim; }
        }

        /// <summary>
        /// Base devices have no simulator; Connect and Disconnect check for null before starting or
        /// disposing one.
        /// </summary>
        public virtual IMTBSimDevice SimulationDevice
        {
            get { return null; }
        }

        /// <summary>The CAN port of a port device (MTBCtrlCanPortDevice); none here.</summary>
        public virtual Port CanPort { get { return null; } }
        public virtual int CanNodeAddress { get { return -1; } }
        public virtual short CanProcID { get { return 0; } }
        public virtual ProcessIDs CanProcIDs { get { return null; } }

        public virtual bool IsControllableDevice
        {
            get { return m_IsControllableDevice; }
        }

        /// <summary>
        /// The base device never reports a connection; subclasses with a real transport override
        /// this.
        /// </summary>
        public virtual bool IsConnected
        {
            get { return false; }
        }

        public int DisposeOrder
        {
            get { return m_DisposeOrder; }
        }

        public MTBCtrlRoot Root
        {
            get { return m_Root; }
        }

        /// <summary>
        /// Registers an arbitrary callback under callerID plus the delegate's method name, e.g.
        /// "client7" with a method named Poll gives "client7Poll". That ID is returned for
        /// StopMonitoringInternal and ChangeMonitoring.
        /// </summary>
        public string StartMonitoring(string callerID, MTBMonitoringDelegate monitor)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("StartMonitoring for component {0}", Name);

            string monitorID = callerID + monitor.Method.Name;
            m_Monitor.AddComponent(monitorID, monitor);
            return monitorID;
        }

        public void StopMonitoringInternal(string monitorID)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("StopMonitoring for component {0}", Name);

            // A specific ID removes just that callback, while an empty or null ID stops the whole
            // monitor; Dispose uses the empty form.
            if (!string.IsNullOrEmpty(monitorID))
            {
                m_Monitor.RemoveComponent(monitorID);
                return;
            }
            m_Monitor.Stop();
        }

        public void ChangeMonitoring(string monitorID, MTBMonitoringPriorities priority)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("ChangeMonitoring for component {0}:  {1}", Name, priority);

            // No ID given means the status byte monitoring entry registered by StartSBMonitoring.
            if (string.IsNullOrEmpty(monitorID))
                monitorID = m_MonitoringID;

            // The enum's default value maps to ChangePriority(..., true) and every other priority
            // value to false; only that two-way split reaches the monitor.
            if (priority == default(MTBMonitoringPriorities))
            {
                m_Monitor.ChangePriority(monitorID, true);
                return;
            }
            m_Monitor.ChangePriority(monitorID, false);
        }

        /// <summary>
        /// Calls MTBCtrlBase.StartMonitoring, not this class's override, so components are not
        /// started here; a false result from the base leaves the counters and the monitor
        /// untouched.
        /// </summary>
        public void StartSBMonitoring(string clientID, MonitorInfo[] monitorInfo)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("StartMonitoring of status byte for component {0}", Name);

            if (!base.StartMonitoring(clientID))
                return;

            // Each requested status byte gets its client count raised and monitoring enabled;
            // StopSBMonitoring undoes both per entry.
            for (int i = 0; i < monitorInfo.Length; i++)
            {
                m_StatusBytes.IncreaseNumOfClients(monitorInfo[i]);
                m_StatusBytes.EnableMonitoring(monitorInfo[i]);
            }
            MTBMonitoringDelegate monitor = new MTBMonitoringDelegate(DoMonitoring);
            // The ID is derived from the unique name and the method name DoMonitoring, so repeated
            // calls produce the same ID.
            m_MonitoringID = m_UniqueName + monitor.Method.Name;
            m_Monitor.AddComponent(m_MonitoringID, monitor);
        }

        public void StopSBMonitoring(string clientID, MonitorInfo[] monitorInfo)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("StopMonitoring of status byte for component {0}", Name);

            // Nothing is registered yet, or the client never started; either way nothing is
            // changed.
            if (string.IsNullOrEmpty(m_MonitoringID))
                return;
            if (!IsMonitoringForClient(clientID))
                return;

            // The base result decides whether the shared DoMonitoring entry is removed once the
            // per-byte counters are lowered.
            bool lastClient = base.StopMonitoring(clientID);
            for (int i = 0; i < monitorInfo.Length; i++)
            {
                // A status byte is disabled only when its client count drops to zero or below, so
                // other clients that still watch it keep it enabled.
                if (m_StatusBytes.DecreaseNumOfClients(monitorInfo[i]) <= 0)
                    m_StatusBytes.DisableMonitoring(monitorInfo[i]);
            }
            if (lastClient)
            {
                m_Monitor.RemoveComponent(m_MonitoringID);
                m_MonitoringID = string.Empty;
            }
        }

        public virtual float ApplicationVersion
        {
            get
            {
                // Lazy parse: with an empty version string 0 is returned and nothing is cached. A
                // value like "1.25" is parsed with the invariant culture into 1.25f, and a
                // malformed string throws FormatException.
                if (m_ApplicationVersion == 0f)
                {
                    if (GetApplicationVersion().Length == 0)
                        return 0f;
                    m_ApplicationVersion = float.Parse(m_ApplicationVersionString, CultureInfo.InvariantCulture);
                }
                return m_ApplicationVersion;
            }
        }

        /// <summary>
        /// Unknown IDs are ignored; a known component is disposed first and then removed under the
        /// list lock.
        /// </summary>
        public void RemoveComponent(string compID)
        {
            if (!m_Components.ContainsKey(compID))
                return;

            ((MTBCtrlComponent)m_Components[compID]).Dispose();
            lock (m_Components.SyncRoot)
            {
                m_Components.Remove(compID);
            }
        }

        public MTBCtrlRoot GetRootCtrl()
        {
            return m_Root;
        }

        public override void Init()
        {
            if (log.IsDebugEnabled)
                log.Debug("Init");

            // The Simulated flag is derived here from the SimulationMode value that InitFromXML
            // read.
            if (Simulated)
                m_Accessibility |= MTBAccessibility.Simulated;

            base.Init();
            // Each component is initialized in key order, and a configuration change in any of
            // them marks the whole device as changed.
            foreach (DictionaryEntry entry in m_Components)
            {
                ((MTBCtrlComponent)entry.Value).Init();
                if (((MTBCtrlComponent)entry.Value).ConfigurationHasChanged)
                    ConfigurationHasChanged = true;
            }
            // The busy array is created whether or not a component reports a changed configuration.
            m_ComponentIsBusy = new BusyState[m_Components.Count];
        }

        /// <summary>
        /// Unknown component IDs are ignored. The index comes from the sorted list and addresses
        /// the matching slot in m_ComponentIsBusy.
        /// </summary>
        public void UpdateComponentIsBusy(string ID, BusyState isBusy)
        {
            int index = m_Components.IndexOfKey(ID);
            if (index < 0)
                return;

            // Precondition: Init must have created m_ComponentIsBusy, otherwise this lock throws;
            // Init creates it in every case.
            lock (m_ComponentIsBusy.SyncRoot)
            {
                // The new state is written only long enough to compute the device-wide busy value,
                // then the old state is put back. During OnMTBBusyChanged a same-thread reader of
                // IsBusy therefore sees the previous state, since the lock is reentrant, while
                // other threads wait on the lock.
                BusyState oldState = m_ComponentIsBusy[index];
                m_ComponentIsBusy[index] = isBusy;
                bool deviceBusy = IsBusy;
                m_ComponentIsBusy[index] = oldState;
                OnMTBBusyChanged(deviceBusy);
                // The new state is stored for good before the component itself is notified and
                // updated.
                m_ComponentIsBusy[index] = isBusy;
                ((MTBCtrlBase)m_Components[ID]).OnMTBBusyChanged(isBusy != default(BusyState));
                ((MTBCtrlBase)m_Components[ID]).IsBusyState = isBusy;
            }
        }

        /// <summary>
        /// Duplicate IDs make SortedList.Add throw ArgumentException, so an ID can be registered
        /// only once.
        /// </summary>
        public void AddComponent(MTBCtrlComponent comp)
        {
            lock (m_Components.SyncRoot)
            {
                m_Components.Add(comp.ID, comp);
            }
        }

        /// <summary>
        /// registers the device in the memory shared by all servers
        /// </summary>
        /// <returns>false, if the device is already used by another server</returns>
        protected bool AllocateDevice()
        {
            // Returns true only if the mutex was obtained within 10 s, the shared list could be
            // read and written, and the device's unique name was not already in it.
            bool inUse = false;
            // A named mutex shared by all server processes serializes access to the shared device
            // list.
            Mutex mutex = new Mutex(false, "MTBServerDeviceAllocator");
            // Not getting the mutex within 10 seconds is treated the same as the device being in
            // use.
            bool acquired = mutex.WaitOne(10000, false);
            if (!acquired)
                inUse = true;

            if (!inUse)
            {
                MemoryMappedFileView view = null;
                try
                {
                    // Maps the first 8192 bytes of the root's shared memory file: byte 0 is
                    // checked first, and the serialized device name list starts at offset 1.
                    view = m_Root.MTBServerMMF.CreateView(0, 8192, MemoryMappedFileView.ViewAccess.ReadWrite);
                    List<string> devices = null;
                    // A zero at offset 0 means no list has been written yet, so nothing is
                    // deserialized and a new list is created below.
                    if (view.ReadByte(0) == 0)
                    {
                        view.WriteByte(1, 0);
                    }
                    else
                    {
                        devices = (List<string>)view.ReadDeserialize(1);
                        // The device's unique name is the key; another server that already
                        // registered the same name makes this allocation fail.
                        if (devices.Count > 0 && devices.Contains(m_UniqueName))
                            inUse = true;
                    }
                    if (!inUse)
                    {
                        if (devices == null || devices.Count == 0)
                            devices = new List<string>();
                        devices.Add(m_UniqueName);
                        view.WriteSerialize(devices, 1);
                    }
                }
                catch
                {
                    inUse = true;
                }
                finally
                {
                    if (view != null)
                        view.Dispose();
                }
            }
            // The mutex is released only by the owner that acquired it; ReleaseMutex without
            // ownership would throw.
            if (acquired)
                mutex.ReleaseMutex();
            return !inUse;
        }

        /// <summary>
        /// removes the device from the memory shared by all servers
        /// </summary>
        protected void ReleaseDevice()
        {
            Mutex mutex = new Mutex(false, "MTBServerDeviceAllocator");
            // If the mutex cannot be obtained within 10 s, the device stays registered in the
            // shared list.
            if (!mutex.WaitOne(10000, false))
                return;

            MemoryMappedFileView view = null;
            try
            {
                view = m_Root.MTBServerMMF.CreateView(0, 8192, MemoryMappedFileView.ViewAccess.ReadWrite);
                List<string> devices = null;
                if (view.ReadByte(0) == 0)
                {
                    view.WriteByte(1, 0);
                }
                else
                {
                    // Removes this device's unique name and writes the list back; an empty list is
                    // left untouched.
                    devices = (List<string>)view.ReadDeserialize(1);
                    if (devices.Count > 0)
                    {
                        devices.Remove(m_UniqueName);
                        view.WriteSerialize(devices, 1);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (view != null)
                    view.Dispose();
            }
            mutex.ReleaseMutex();
        }

        /// <summary>
        /// Runs only once; accessibility changes after the first call are not reflected in the
        /// controllable list.
        /// </summary>
        private void BuildControllableComponentsList()
        {
            if (m_ComponentsControllable != null)
                return;

            m_ComponentsControllable = new ArrayList();
            foreach (DictionaryEntry entry in m_Components)
            {
                IMTBComponent component = (IMTBComponent)entry.Value;
                // A component counts as controllable when it is Available or Simulated.
                if ((component.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) != 0)
                    m_ComponentsControllable.Add(component);
            }
        }

        /// <summary>
        /// Hook called from InitFromXML only when the device is simulated; the base does nothing.
        /// </summary>
        protected virtual void CreateSimulationDevice(XmlNode node)
        {
        }

        /// <summary>
        /// Hardware sanity checks for the device itself. A zero version or an application name
        /// without the required prefix clears Available and Simulated, marks the configuration
        /// changed, traces expected against found values and returns false.
        /// </summary>
        protected virtual bool InitDeviceFromHardware()
        {
            if (ApplicationVersion == 0f && ApplicationVersion == 0f)
            {
                ConfigurationHasChanged = true;
                m_Accessibility &= ~(MTBAccessibility.Available | MTBAccessibility.Simulated);
                TraceConfigChanged("ApplicationVersion", m_ApplicationVersionString, "!=0.0");
                return false;
            }
            // With m_ApplicationNameDefine empty every name passes, since any string starts with
            // the empty string.
            if (!GetApplicationName().StartsWith(m_ApplicationNameDefine))
            {
                ConfigurationHasChanged = true;
                m_Accessibility &= ~(MTBAccessibility.Available | MTBAccessibility.Simulated);
                TraceConfigChanged("ApplicationName", m_ApplicationName, m_ApplicationNameDefine);
                return false;
            }
            return true;
        }

        protected virtual void InitComponentsFromHardware()
        {
            lock (m_Components.SyncRoot)
            {
                if (m_Components.Count > 0)
                {
                    bool anyChanged = false;
                    foreach (DictionaryEntry entry in m_Components)
                    {
                        ((MTBCtrlComponent)entry.Value).InitFromHardware();
                        if (((MTBCtrlComponent)entry.Value).ConfigurationHasChanged)
                            anyChanged = true;
                    }
                    // The device is flagged changed if any component reports a change; an earlier
                    // change flag is kept.
                    if (anyChanged)
                        ConfigurationHasChanged = true;
                }
            }
        }

        /// <summary>
        /// Called by BeginWriteSession only for the first client; returning false keeps the session
        /// closed.
        /// </summary>
        protected virtual bool BeginWriteSessionCmd(string clientID)
        {
            return true;
        }

        /// <summary>
        /// Called by EndWriteSession only when the last session client leaves; its result becomes
        /// EndWriteSession's result.
        /// </summary>
        protected virtual bool EndWriteSessionCmd(string clientID)
        {
            return true;
        }

        /// <summary>
        /// Device-specific descriptor write; the base writes nothing and returns false, so
        /// WriteDescriptor raises no change event.
        /// </summary>
        public virtual bool WriteDescriptorCmd(bool permanent, ushort blockID, ushort entryID, object data)
        {
            return false;
        }

        /// <summary>
        /// Device-specific descriptor read; the base returns null.
        /// </summary>
        public virtual object ReadDescriptorCmd(bool permanent, ushort blockID, ushort entryID)
        {
            return null;
        }

        /// <summary>
        /// ReadDescriptorCmd that returns null instead of throwing; timeout is the caller's default
        /// and stays as it is.
        /// </summary>
        public object TryReadDescriptorCmd(bool permanent, ushort blockID, ushort entryID, ref int timeout)
        {
            try
            {
                return ReadDescriptorCmd(permanent, blockID, entryID);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reports a descriptor change unless it is exactly the last one reported. Key, type and
        /// value must all match: writing float 1.5 to block 3, entry 5 twice in a row raises the
        /// event only once, while 1.5 followed by 2.0 raises it twice.
        /// </summary>
        protected void OnDescriptorChanged(bool permanent, ushort blockID, ushort entryID, object data)
        {
            // data must be non-null, because GetType is called on it.
            Type dataType = data.GetType();
            // The first call always fires, since m_LastDescriptorType starts null and never equals
            // a real runtime type.
            if (permanent == m_LastDescriptorPermanent && blockID == m_LastDescriptorBlockID && entryID == m_LastDescriptorEntryID && dataType == m_LastDescriptorType)
            {
                if ((dataType == typeof(double) && (double)data == (double)m_LastDescriptorData)
                    || (dataType == typeof(float) && (float)data == (float)m_LastDescriptorData)
                    || (dataType == typeof(short) && (short)data == (short)m_LastDescriptorData)
                    || (dataType == typeof(int) && (int)data == (int)m_LastDescriptorData)
                    || (dataType == typeof(ushort) && (ushort)data == (ushort)m_LastDescriptorData)
                    || (dataType == typeof(uint) && (uint)data == (uint)m_LastDescriptorData)
                    || (dataType == typeof(byte) && (byte)data == (byte)m_LastDescriptorData)
                    || (dataType == typeof(sbyte) && (sbyte)data == (sbyte)m_LastDescriptorData)
                    || (dataType == typeof(string) && (string)data == (string)m_LastDescriptorData))
                {
                    return;
                }
            }

            if (MTBDescriptorChangedEvent != null)
            {
                // Each subscriber is started separately through AsyncHelper; a subscriber whose
                // dispatch throws is unsubscribed and the exception is traced.
                foreach (MTBDescriptorIODescriptorChangedHandler handler in MTBDescriptorChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_UniqueName, handler, new object[] { permanent, blockID, entryID, data });
                    }
                    catch (Exception e)
                    {
                        MTBDescriptorChangedEvent -= handler;
                        AsyncHelper.TraceEventException(e, MTBDescriptorChangedEvent);
                    }
                }
            }
            // The last-reported values are updated even when there are no subscribers, so
            // suppression still works for later subscribers.
            m_LastDescriptorPermanent = permanent;
            m_LastDescriptorBlockID = blockID;
            m_LastDescriptorEntryID = entryID;
            m_LastDescriptorType = dataType;
            m_LastDescriptorData = data;
        }

        /// <summary>
        /// Delegates to the root; calling this after Dispose has cleared m_Root throws
        /// NullReferenceException.
        /// </summary>
        public override MTBClientManager MTBClientMgr
        {
            get { return m_Root.MTBClientMgr; }
        }

        /// <summary>
        /// Each component releases the client first, under the list lock, then the base class does.
        /// </summary>
        public override void DisposeClient(string clientID)
        {
            if (log.IsDebugEnabled)
                log.Debug("DisposeClient");

            lock (m_Components.SyncRoot)
            {
                foreach (DictionaryEntry entry in m_Components)
                {
                    ((MTBCtrlComponent)entry.Value).DisposeClient(clientID);
                }
            }
            base.DisposeClient(clientID);
        }

        /// <summary>
        /// A null node leaves the device untouched. Otherwise the device is marked Configured and
        /// reads its flags and monitor timing. Unless it is external, one component is created per
        /// active Component element. When toCompare is given, it is compared against that reference
        /// device to set ConfigurationHasChanged.
        /// </summary>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
                return;

            if (log.IsDebugEnabled)
                log.Debug("InitFromXML");

            m_Accessibility |= MTBAccessibility.Configured;
            base.InitFromXML(node, toCompare);

            MTBCtrlDevice compareDevice = null;
            if (toCompare != null)
                compareDevice = (MTBCtrlDevice)(object)toCompare;

            try
            {
                // The External attribute and the SimulationMode element are required; if either is
                // missing or not a boolean, the catch below resets both flags and throws an
                // ErrConfigFile exception naming the device.
                m_bIsExternal = bool.Parse(node.Attributes["External"].InnerXml);
                m_bSim = bool.Parse(node["SimulationMode"].InnerXml);
                XmlNode sleepNode = node["MonitoringSleep"];
                if (sleepNode != null)
                {
                    // Up to four sleep values separated by ',' or ';', e.g. "100;200" gives 100
                    // and 200 with the third and fourth null. An empty element yields one empty
                    // entry, which int.Parse rejects, so it ends in the config error.
                    string[] sleeps = sleepNode.InnerXml.Split(new char[] { ',', ';' });
                    int? first = sleeps.Length == 0 ? (int?)null : int.Parse(sleeps[0]);
                    int? second = sleeps.Length <= 1 ? (int?)null : int.Parse(sleeps[1]);
                    int? third = sleeps.Length <= 2 ? (int?)null : int.Parse(sleeps[2]);
                    int? fourth = sleeps.Length <= 3 ? (int?)null : int.Parse(sleeps[3]);
                    m_Monitor = new MTBMonitoring(first, second, third, fourth);
                }
                else
                {
                    m_Monitor = new MTBMonitoring();
                }
                // The simulator is created only after m_bSim is known, and still inside the try,
                // so its failures are reported as config errors too.
                if (Simulated)
                    CreateSimulationDevice(node);
            }
            catch (Exception e)
            {
                m_bIsExternal = false;
                m_bSim = false;
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, e, new object[] { "Device \"" + Name + "\"" });
            }

            if (!m_bIsExternal)
            {
                XmlNode componentsNode = node["Components"];
                if (componentsNode != null)
                {
                    foreach (XmlNode componentNode in componentsNode.SelectNodes("Component"))
                    {
                        try
                        {
                            XmlNode activeNode = componentNode.Attributes.GetNamedItem("Active");
                            // A missing Active attribute means active; only an explicit false
                            // skips the component.
                            if (activeNode != null && !bool.Parse(activeNode.InnerXml))
                                continue;

                            string className = componentNode.Attributes["Class"].InnerXml;
                            // The Class attribute is resolved as a type in the
                            // ZENLELIO.MTB.MicControl namespace, versioned like the entry
                            // assembly. throwOnError is true, so an unknown class throws and is
                            // reported as a Components config error.
                            Type componentType = Type.GetType(string.Format("ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488", className, Assembly.GetEntryAssembly().GetName().Version), true);
                            object[] args = new object[] { this };
                            // Every component class needs a public constructor taking this device
                            // as its only argument.
                            MTBCtrlComponent component = (MTBCtrlComponent)Activator.CreateInstance(componentType, args);
                            MTBCtrlComponent compareComponent = null;
                            if (toCompare != null)
                            {
                                string mtbId = componentNode.Attributes["MTBId"].InnerXml;
                                // The reference device is searched by MTBId; a component with no
                                // counterpart there marks the configuration as changed.
                                if ((compareComponent = (MTBCtrlComponent)compareDevice.m_Components[mtbId]) == null)
                                    ConfigurationHasChanged = true;
                            }
                            component.InitFromXML(componentNode, compareComponent);
                            AddComponent(component);
                        }
                        catch (Exception e)
                        {
                            throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, e, new object[] { "Components \"" + Name + "\"" });
                        }
                    }
                }
            }

            // These device-level comparisons run only while no change has been found yet; the
            // first changed component ends the method early.
            if (toCompare != null && !ConfigurationHasChanged)
            {
                if (m_bIsExternal != compareDevice.m_bIsExternal || m_bSim != compareDevice.m_bSim || m_sServerName != compareDevice.m_sServerName)
                    ConfigurationHasChanged = true;

                for (int i = 0; i < m_Components.Count; i++)
                {
                    if (((MTBCtrlIdent)m_Components.GetByIndex(i)).ConfigurationHasChanged)
                    {
                        ConfigurationHasChanged = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Order of checks: base init, then the dummy path for a non-controllable device, then an
        /// early success for a device claimed by another server, and only after that the real
        /// hardware checks.
        /// </summary>
        public override bool InitFromHardware()
        {
            if (!base.InitFromHardware())
                return false;

            if (!IsControllableDevice)
            {
                // A plain MTBCtrlDevice gets fixed identity values, version 1.0 and "Dummy
                // Device", so ApplicationVersion is non-zero and it is marked Available.
                m_ApplicationVersion = 1f;
                m_ApplicationVersionString = "1.0";
                m_ApplicationName = "Dummy Device";
                m_Accessibility |= MTBAccessibility.Available;
                return true;
            }
            // InUse is set by a failed Connect; the hardware is not queried and true is returned
            // without setting Available.
            if ((m_Accessibility & MTBAccessibility.InUse) != 0)
                return true;

            // Available is set before the checks so that InitDeviceFromHardware can clear it again
            // on failure.
            m_Accessibility |= MTBAccessibility.Available;
            if (!InitDeviceFromHardware())
                return false;

            InitComponentsFromHardware();
            return true;
        }

        /// <summary>
        /// A component returning false is only logged, but a component throwing aborts the whole
        /// step with FinishInitError naming that component.
        /// </summary>
        public override bool FinishInitialization()
        {
            if (!base.FinishInitialization())
                return false;

            foreach (DictionaryEntry entry in m_Components)
            {
                try
                {
                    if (!((MTBCtrlComponent)entry.Value).FinishInitialization())
                        log.ErrorFormat("FinishInitialization of component {0} returned false.", ((MTBCtrlComponent)entry.Value).Name);
                }
                catch (Exception e)
                {
                    throw new MTBException(MTBResource.Instance.GetResString("errFinishInit"), MTBExceptionCode.FinishInitError, e, new object[] { ((MTBCtrlComponent)entry.Value).Name });
                }
            }

            // The final accessibility: a changed configuration or a device that is neither
            // Available nor Simulated loses both flags; otherwise Available is set.
            if (ConfigurationHasChanged || (this.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                m_Accessibility &= ~(MTBAccessibility.Available | MTBAccessibility.Simulated);
            else
                m_Accessibility |= MTBAccessibility.Available;
            return true;
        }

        public override bool StartMonitoring(string clientID)
        {
            if (log.IsDebugEnabled)
                log.Debug("StartMonitoring " + Name);

            // An inaccessible device starts nothing and returns false; otherwise every component
            // starts monitoring for the client.
            if ((this.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                return false;

            for (int i = 0; i < m_Components.Count; i++)
                ((MTBCtrlComponent)m_Components.GetByIndex(i)).StartMonitoring(clientID);
            return true;
        }

        public override bool StopMonitoring(string clientID)
        {
            if (log.IsDebugEnabled)
                log.Debug("StopMonitoring " + Name);

            if ((this.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                return false;

            for (int i = 0; i < m_Components.Count; i++)
                ((MTBCtrlComponent)m_Components.GetByIndex(i)).StopMonitoring(clientID);
            return true;
        }

        /// <summary>
        /// The getter is true if any component is locked; the setter writes the same value to all
        /// components.
        /// </summary>
        public override bool IsLocked
        {
            get
            {
                for (int i = 0; i < m_Components.Count; i++)
                {
                    if (((MTBCtrlComponent)m_Components.GetByIndex(i)).IsLocked)
                        return true;
                }
                return false;
            }
            set
            {
                for (int i = 0; i < m_Components.Count; i++)
                    ((MTBCtrlComponent)m_Components.GetByIndex(i)).IsLocked = value;
            }
        }

        public override bool IsLockedForClient(string clientID)
        {
            for (int i = 0; i < m_Components.Count; i++)
            {
                if (((MTBCtrlComponent)m_Components.GetByIndex(i)).IsLockedForClient(clientID))
                    return true;
            }
            return false;
        }

        public override bool IsLockedForOtherClient(string clientID)
        {
            for (int i = 0; i < m_Components.Count; i++)
            {
                if (((MTBCtrlComponent)m_Components.GetByIndex(i)).IsLockedForOtherClient(clientID))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// All-or-nothing: first checks that no component is locked by another client, then locks
        /// components in key order. If one refuses or throws, those already locked are unlocked in
        /// reverse order before returning false or rethrowing. With no components it returns true.
        /// </summary>
        public override bool Lock(string clientID)
        {
            for (int i = 0; i < m_Components.Count; i++)
            {
                if (((MTBCtrlComponent)m_Components.GetByIndex(i)).IsLockedForOtherClient(clientID))
                    throw new MTBException(MTBResource.Instance.GetResString("errAlreadyLocked"), MTBExceptionCode.AlreadyLocked);
            }

            for (int i = 0; i < m_Components.Count; i++)
            {
                try
                {
                    if (!((MTBCtrlComponent)m_Components.GetByIndex(i)).Lock(clientID))
                    {
                        for (int j = i - 1; j >= 0; j--)
                            ((MTBCtrlComponent)m_Components.GetByIndex(j)).Unlock(clientID);
                        return false;
                    }
                }
                catch
                {
                    for (int j = i - 1; j >= 0; j--)
                        ((MTBCtrlComponent)m_Components.GetByIndex(j)).Unlock(clientID);
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Every component is asked to unlock, whatever the others return.
        /// </summary>
        public override bool Unlock(string clientID)
        {
            bool result = true;
            for (int i = 0; i < m_Components.Count; i++)
                result |= ((MTBCtrlComponent)m_Components.GetByIndex(i)).Unlock(clientID);
            return result;
        }

        /// <summary>
        /// True if any component slot holds a non-default BusyState; it locks the array that Init
        /// creates, so it needs Init to have run.
        /// </summary>
        public override bool IsBusy
        {
            get
            {
                lock (m_ComponentIsBusy.SyncRoot)
                {
                    for (int i = 0; i < m_ComponentIsBusy.Length; i++)
                    {
                        if (m_ComponentIsBusy[i] != default(BusyState))
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Controllable devices must first win the shared-memory registration; on failure they are
        /// marked InUse and changed and return false. Otherwise a simulated device's simulator is
        /// started.
        /// </summary>
        public virtual bool Connect()
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("Connect: {0} (Type: {1})", Name, this.GetType());

            if (IsControllableDevice && !AllocateDevice())
            {
                ConfigurationHasChanged = true;
                m_Accessibility |= MTBAccessibility.InUse;
                TraceConfigChanged("Connect to communication port", "device already in use by other MTB server", m_UniqueName);
                return false;
            }
            if (Simulated && SimulationDevice != null)
                SimulationDevice.StartSimulation();
            return true;
        }

        public virtual bool Disconnect()
        {
            if (log.IsInfoEnabled)
                log.InfoFormat("Disconnect: {0} (Type: {1})", Name, this.GetType());

            try
            {
                // Simulator disposal errors are only logged and do not stop the release of the
                // shared registration in finally.
                if (Simulated && SimulationDevice != null)
                    SimulationDevice.Dispose();
            }
            catch (Exception e)
            {
                log.Error(string.Format("Error on Disconnect: {0}", e.Message), e);
            }
            finally
            {
                // A device marked InUse never registered its name, so it does not remove the entry
                // of the server that owns the device.
                if (IsControllableDevice && (m_Accessibility & MTBAccessibility.InUse) == 0)
                    ReleaseDevice();
            }
            return true;
        }

        /// <summary>
        /// Returns null both for an unknown ID and for a known component that is neither Available
        /// nor Simulated.
        /// </summary>
        public IMTBComponent GetComponent(string ID)
        {
            IMTBComponent component = GetComponentFullConfig(ID);
            if (component != null && (component.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                return null;
            return component;
        }

        /// <summary>
        /// The count and the int-indexed GetComponent cover only the controllable snapshot, so
        /// their indices differ from the FullConfig ones whenever a component is excluded.
        /// </summary>
        public int GetComponentCount()
        {
            if (m_ComponentsControllable == null)
                BuildControllableComponentsList();
            return m_ComponentsControllable.Count;
        }

        public IMTBComponent GetComponent(int index)
        {
            if (m_ComponentsControllable == null)
                BuildControllableComponentsList();
            // Out-of-range indices return null instead of throwing.
            if (index < 0 || index >= m_ComponentsControllable.Count)
                return null;
            return (IMTBComponent)m_ComponentsControllable[index];
        }

        public IMTBComponent GetComponentFullConfig(string ID)
        {
            // SortedList returns null for a missing key, so unknown IDs give null; a null ID
            // throws.
            return (IMTBComponent)m_Components[ID];
        }

        /// <summary>
        /// The component's controller, whatever its accessibility; null if the ID is unknown.
        /// </summary>
        public MTBCtrlComponent GetComponentCtrl(string ID)
        {
            return (MTBCtrlComponent)m_Components[ID];
        }

        public int GetComponentCountFullConfig()
        {
            return m_Components.Count;
        }

        /// <summary>
        /// Indexes all configured components in key order, whatever their accessibility.
        /// </summary>
        public IMTBComponent GetComponentFullConfig(int index)
        {
            if (index < 0 || index >= m_Components.Count)
                return null;
            return (IMTBComponent)m_Components.GetByIndex(index);
        }

        public IMTBRoot GetRoot()
        {
            return m_Root;
        }

        public string ServerName
        {
            get { return m_sServerName; }
        }

        public bool IsExternal
        {
            get { return m_bIsExternal; }
        }

        /// <summary>
        /// The base has no transport: answer is empty and false signals that nothing was sent.
        /// </summary>
        public virtual bool SendRead(string message, out string answer)
        {
            answer = string.Empty;
            return false;
        }

        public virtual bool Send(string message)
        {
            return false;
        }

        public MTBAccessibility Accessibility
        {
            get { return m_Accessibility; }
        }

        public virtual string GetGeneralInfoXML()
        {
            return string.Empty;
        }

        public virtual string GetComponentInfoXML()
        {
            return string.Empty;
        }

        public virtual string GetSparePartExchangeHistoryXML()
        {
            return string.Empty;
        }

        public virtual string GetFirmwareUpdateHistoryXML()
        {
            return string.Empty;
        }

        /// <summary>
        /// Callback registered by StartSBMonitoring; the base does nothing.
        /// </summary>
        public virtual void DoMonitoring()
        {
        }

        public virtual string GetApplicationName()
        {
            return m_ApplicationName;
        }

        public virtual string GetApplicationVersion()
        {
            return m_ApplicationVersionString;
        }

        public virtual string GetApplicationDate()
        {
            return m_ApplicationDateString;
        }

        public virtual string GetBIOSName()
        {
            return m_BiosName;
        }

        public virtual string GetBIOSVersion()
        {
            return m_BiosVersionString;
        }

        public virtual string GetBIOSDate()
        {
            return m_BiosDateString;
        }

        public virtual string GetCPUType(bool subBus)
        {
            return string.Empty;
        }

        public virtual string GetSerialNumber()
        {
            return m_SerialNumber;
        }

        /// <summary>
        /// Throws NotControllable unless the device is Available or Simulated, then delegates to
        /// the device-specific read.
        /// </summary>
        public object ReadDescriptor(bool permanent, ushort blockID, ushort entryID)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            return ReadDescriptorCmd(permanent, blockID, entryID);
        }

        /// <summary>
        /// Checks run in this order: accessibility, an open write session for permanent writes,
        /// membership of this client in it, and the data type. Temporary writes (permanent false)
        /// need no session. A change event is raised only when the device-specific write reports
        /// success.
        /// </summary>
        public bool WriteDescriptor(string clientID, bool permanent, ushort blockID, ushort entryID, object data)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            // A permanent write with no session open at all throws, while one from a client
            // outside an open session only returns false.
            if (permanent && m_DescriptorWriteSessionClientIDs.Count == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errDescriptorWriteSession"), MTBExceptionCode.DescriptorWriteSession);
            if (permanent && !m_DescriptorWriteSessionClientIDs.Contains(clientID))
                return false;

            // The accepted types are the same ones OnDescriptorChanged can compare; null data
            // throws NullReferenceException here.
            Type dataType = data.GetType();
            if (dataType != typeof(double) && dataType != typeof(float) && dataType != typeof(short) && dataType != typeof(int)
                && dataType != typeof(ushort) && dataType != typeof(uint) && dataType != typeof(byte) && dataType != typeof(sbyte)
                && dataType != typeof(string))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errDescriptorDataType"), MTBExceptionCode.DescriptorDataType);
            }

            bool written = WriteDescriptorCmd(permanent, blockID, entryID, data);
            if (written)
                OnDescriptorChanged(permanent, blockID, entryID, data);
            return written;
        }

        /// <summary>
        /// Opens or joins a descriptor write session. Only the first client triggers
        /// BeginWriteSessionCmd, and a refusal there leaves the list empty. A client locked out by
        /// another client's component lock gets WrongLockingID.
        /// </summary>
        public bool BeginWriteSession(string clientID)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            lock (m_DescriptorSessionLockObject)
            {
                bool firstClient = false;
                if (m_DescriptorWriteSessionClientIDs.Count == 0)
                    firstClient = true;
                if (IsLockedForOtherClient(clientID))
                    throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
                if (firstClient && !BeginWriteSessionCmd(clientID))
                    return false;
                // The list accepts the same client again, so each successful BeginWriteSession
                // needs a matching EndWriteSession.
                m_DescriptorWriteSessionClientIDs.Add(clientID);
            }
            return true;
        }

        /// <summary>
        /// Returns true when no session is open and false for a client that is not in it. The last
        /// client triggers EndWriteSessionCmd, and the client is removed even if that command
        /// returns false.
        /// </summary>
        public bool EndWriteSession(string clientID)
        {
            if ((m_Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);

            bool result = true;
            lock (m_DescriptorSessionLockObject)
            {
                if (m_DescriptorWriteSessionClientIDs.Count == 0)
                    return true;
                if (!m_DescriptorWriteSessionClientIDs.Contains(clientID))
                    return false;
                if (m_DescriptorWriteSessionClientIDs.Count == 1)
                    result = EndWriteSessionCmd(clientID);
                // Removes one occurrence only, matching one BeginWriteSession.
                m_DescriptorWriteSessionClientIDs.Remove(clientID);
            }
            return result;
        }

        public event MTBDescriptorIODescriptorChangedHandler MTBDescriptorChangedEvent;

        /// <summary>
        /// Teardown order: close every write session from the last client backwards, stop the whole
        /// monitor, wait 500 ms, dispose and clear components, disconnect, drop the root. Any
        /// exception ends the sequence and is swallowed, and base.Dispose runs in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled)
                    log.Debug("Dispose");

                // Each EndWriteSession removes one entry, so the loop ends when the list is empty;
                // it throws if the device is no longer accessible, which ends the teardown here.
                while (m_DescriptorWriteSessionClientIDs.Count > 0)
                    EndWriteSession(m_DescriptorWriteSessionClientIDs[m_DescriptorWriteSessionClientIDs.Count - 1]);

                // The empty ID makes StopMonitoringInternal stop the monitor as a whole instead of
                // removing one callback.
                StopMonitoringInternal(string.Empty);
                // A fixed 500 ms pause separates stopping the monitor from disposing the
                // components.
                Thread.Sleep(500);
                lock (m_Components.SyncRoot)
                {
                    foreach (DictionaryEntry entry in m_Components)
                    {
                        ((MTBCtrlComponent)entry.Value).Dispose();
                    }
                    m_Components.Clear();
                }
                // Disconnect runs after components are gone and before m_Root is cleared;
                // ReleaseDevice needs the root's shared memory file.
                Disconnect();
                m_Root = null;
            }
            catch
            {
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
