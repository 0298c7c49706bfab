/*
 * Acts as the top of the controller tree. It builds its devices by reflection from a configuration
 * XML node, keeps them in configuration order, and forwards initialization, monitoring, locking,
 * client cleanup and disposal to each of them. OnConfigChanged shows the required order:
 * InitFromXML, then Init, and each step can set ConfigurationHasChanged from device results.
 * Callers see either the full device list or a cached subset of devices marked available or
 * simulated. A memory-mapped file opened in the constructor is exposed through MTBServerMMF and
 * closed on dispose.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Text;

using ThreadMessaging;
using log4net;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;
using ZENLELIO.MTB.ConfigControl;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlRoot : MTBCtrlBase, IMTBRoot
    {
        #region Members
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Every configured device, active ones only, in the order of the Device nodes, whatever
        /// their accessibility.
        /// </summary>
        private ArrayList m_Devices;
        /// <summary>
        /// Cached subset of m_Devices. It stays null until BuildControllableDevicesList first runs,
        /// and is not rebuilt afterwards.
        /// </summary>
        private ArrayList m_DevicesControllable;
        private MTBClientManager m_MTBClientMgr = null;
        private MTBConfiguration m_MTBConfiguration = null;
        private MemoryMappedFile m_MTBServerMMF = null;
        #endregion Members
        #region Constructors
        public MTBCtrlRoot(MTBConfiguration configuration)
            : base()
        {
            m_MTBConfiguration = configuration;
            m_Devices = new ArrayList();
            try
            {
                // If creating the mapping fails, the exception is swallowed and m_MTBServerMMF
                // stays null.
                m_MTBServerMMF = MemoryMappedFile.CreateFile("MTBServerExchanger", MemoryMappedFile.FileAccess.ReadWrite, 8192);
            }
            catch
            {
            }
        }
        #endregion Constructors
        #region Public Implementation - Interface IMTBRoot
        public bool Connect()
        {
            // The &= operator still calls Connect on every device after a failure. The result is
            // true only if all devices connect, and also when there are no devices.
            bool bOK = true;
            foreach (MTBCtrlDevice dev in m_Devices)
            {
                bOK &= dev.Connect();
            }
            return bOK;

        }

        public void OnConfigChanged(XmlNode node)
        {
            // New root is created from the node
            MTBCtrlRoot newRoot = new MTBCtrlRoot(Configuration);
            // IMPORTANT: configuration changed must be called BEFORE Init() !!
            newRoot.InitFromXML(node, this);
            newRoot.Init();

            // The new root's flag has already picked up changes from device comparison in
            // InitFromXML and from device Init.
            if (newRoot.ConfigurationHasChanged)
            {
                this.ConfigurationHasChanged = true;
                // The default device order will stay the same!
                // Fill the catched array...
                ArrayList arList = new ArrayList();
                // This walks the full configuration of the new root, so components of unavailable
                // devices are reported too.
                for (int i = 0; i < newRoot.GetDeviceCountFullConfig(); i++)
                {
                    MTBCtrlDevice dev = (MTBCtrlDevice)newRoot.GetDeviceFullConfig(i);
                    // Get all components of all new devices to find changed components!
                    for (int j = 0; j < dev.GetComponentCountFullConfig(); j++)
                    {
                        IMTBComponent compo = dev.GetComponentFullConfig(j);
                        if (compo.ConfigurationHasChanged)
                        {
                            arList.Add(compo.ID);
                        }
                    }
                }
                if (MTBConfigChanged != null)
                {
                    // Each subscriber is invoked separately so that one whose dispatch throws can
                    // be removed without blocking the others.
                    Delegate[] observers = MTBConfigChanged.GetInvocationList();
                    for (int i = 0; i < observers.Length; i++)
                    {
                        MTBRootConfigChangedHandler eventTarget = (MTBRootConfigChangedHandler)observers[i];
                        try
                        {
                            // Call all observers asynchronously...
                            AsyncHelper.FireAndForget(m_UniqueName,
                                eventTarget, new object[] { arList.ToArray(Type.GetType("System.String")) });
                        }
                        catch (Exception e)
                        {
                            // A subscriber whose dispatch throws is unsubscribed before the
                            // exception is traced.
                            MTBConfigChanged -= eventTarget;
                            AsyncHelper.TraceEventException(e, MTBConfigChanged);
                        }
                    }
                }

            }
            // root is to be disposed
            // Close the mmf connection!

            newRoot.Dispose();
            newRoot = null;
        }

        public void SetClientManager(MTBClientManager clientMgr)
        {
            m_MTBClientMgr = clientMgr;
        }

        public void RemoveDevice(int ix)
        {
            // Indices outside the list are ignored silently.
            if (ix < 0 || ix >= m_Devices.Count)
            {
                return;
            }
            MTBCtrlDevice device = (MTBCtrlDevice) m_Devices[ix];
            // device gets disposed
            device.Dispose();
            m_Devices.RemoveAt(ix);
        }

        public MTBConfiguration Configuration
        {
            get
            {
                return m_MTBConfiguration;
            }
        }

        public MemoryMappedFile MTBServerMMF
        {
            get
            {
                return m_MTBServerMMF;
            }
        }

        private void BuildControllableDevicesList()
        {	
            // The list is built once. Later changes to m_Devices are not picked up while the
            // cached list exists.
            if (m_DevicesControllable != null)
            {
                //only buid if necessary!
                return;
            }
            // build temporary list of controllable devices
            m_DevicesControllable = new ArrayList();
            foreach (IMTBDevice dev in m_Devices)
            {
                // A device counts as controllable when either the Available or the Simulated flag
                // is set.
                if ((dev.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated))!= 0)
                {
                    m_DevicesControllable.Add(dev);
                }
            }
        }

        /// <summary>
        /// Returns a fragment of four sibling sections (InstrumentInfo, Components,
        /// SparePartExchangeHistory, FirmwareUpdateHistory) with no single root element. Each
        /// section concatenates the matching fragment from every device and skips null or empty
        /// results. GetServiceHistoryXML wraps this fragment in a ServiceHistory element.
        /// </summary>
        public string GetServiceHistoryXMLCmd()
        {
            string formattedDeviceString;
            StringBuilder xmlParam = new StringBuilder();
            xmlParam.Append("<InstrumentInfo>");
            foreach (MTBCtrlDevice dev in m_Devices)
            {
                formattedDeviceString = dev.GetGeneralInfoXML();
                if (!string.IsNullOrEmpty(formattedDeviceString)) xmlParam.Append(formattedDeviceString);
            }
            xmlParam.Append("</InstrumentInfo>");

            xmlParam.Append("<Components>");
            foreach (MTBCtrlDevice dev in m_Devices)
            {
                formattedDeviceString = dev.GetComponentInfoXML();
                if (!string.IsNullOrEmpty(formattedDeviceString)) xmlParam.Append(formattedDeviceString);
            }
            // An empty Component template is always appended after the device entries.
            xmlParam.Append("<Component ComponentName=''><CANAddress /><DeviceID /><FirmwareVersion /><StatisticsInfoCurrent Description=''>"
                + "  <StatisticsInfoCurrentSerial />"
                + "  <StatisticsInfoCurrentValue />"
                + "  <StatisticsInfoCurrentMaxValue />"
                + "</StatisticsInfoCurrent><StatisticsInfoExchanged Description=''>"
                + "  <StatisticsInfoExchangedSerial />"
                + "  <StatisticsInfoExchangedValue />"
                + "  <StatisticsInfoExchangedMaxValue />"
                + "</StatisticsInfoExchanged></Component>");
            xmlParam.Append("</Components>");

            xmlParam.Append("<SparePartExchangeHistory>");
            foreach (MTBCtrlDevice dev in m_Devices)
            {
                formattedDeviceString = dev.GetSparePartExchangeHistoryXML();
                if (!string.IsNullOrEmpty(formattedDeviceString)) xmlParam.Append(formattedDeviceString);
            }
            xmlParam.Append("</SparePartExchangeHistory>");

            #region FirmwareUpdateHistory dummy-XML
            xmlParam.Append("<FirmwareUpdateHistory>");
            foreach (MTBCtrlDevice dev in m_Devices)
            {
                formattedDeviceString = dev.GetFirmwareUpdateHistoryXML();
                if (!string.IsNullOrEmpty(formattedDeviceString)) xmlParam.Append(formattedDeviceString);
            }
            // An empty FirmwareUpdate template is always appended after the device entries.
            xmlParam.Append("<FirmwareUpdate>");
            xmlParam.Append("<FirmwareUpdateDate/>");
            xmlParam.Append("<CANAddress/>");
            xmlParam.Append("<Version/>");
            xmlParam.Append("</FirmwareUpdate>");
            xmlParam.Append("</FirmwareUpdateHistory>");
            #endregion

            return xmlParam.ToString();
        }

        public override void DisposeClient(string clientID)
        {
            if (log.IsInfoEnabled)
            {
                log.Info("DisposeClient");
            }
            // Every device drops the client's state before the base class does the same for the
            // root.
            foreach (MTBCtrlDevice dev in m_Devices)
            {
                dev.DisposeClient(clientID);
            }
            base.DisposeClient(clientID);
        }

        public override MTBClientManager MTBClientMgr
        {
            get
            {
                return m_MTBClientMgr;
            }
        }

        #endregion Public Implementation - Interface IMTBRoot
        #region Public Overrides MTBContainer / MTBCtrlIdent
        // read thru all children of the passed node and initialize members
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {

            if (node == null)
                return;
            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML");
            }

            base.InitFromXML(node, toCompare);

            MTBCtrlRoot ctrToCompare = null;
            if (toCompare != null)
            {
                // toCompare may be the old root!!!
                ctrToCompare = (MTBCtrlRoot) toCompare;
            }
            // A missing Devices node is a config error.
            XmlNode subnodes = node["Devices"];
            if (subnodes == null)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
                    MTBExceptionCode.ErrConfigFile,
                    null,
                    new Object[] {"Devices \""+ Name + "\""}
                );
            }
            XmlNodeList xNL = subnodes.SelectNodes("Device");
            foreach ( XmlNode x in xNL )
            {
                try
                {
                    // A missing Active attribute means the device is active. The value must parse
                    // as a boolean, otherwise the error below is raised.
                    XmlNode noActive = x.Attributes.GetNamedItem( "Active");
                    if (noActive != null && !bool.Parse(noActive.InnerXml))
                    {
                        continue;
                    }
                    string str = x.Attributes["Class"].InnerXml;	// Type of Device as String
                    // The Class attribute names a type in the ZENLELIO.MTB.MicControl namespace.
                    // It is resolved with the entry assembly's version and a fixed public key
                    // token, and GetType throws if the type cannot be found.
                    string typeStr = string.Format("ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488", 
                        str, Assembly.GetEntryAssembly().GetName().Version.ToString());
                    Type type = System.Type.GetType(typeStr, true);	// native class type in assembly "<exeName>.exe"
                    Object[] oa = { (Object)this };
                    // Every device type needs a constructor that takes this root as its only
                    // argument.
                    Object o = Activator.CreateInstance(type, oa);
                    MTBCtrlDevice newDev = (MTBCtrlDevice) o;
                    MTBCtrlDevice devToCompare = null;
                    if (toCompare != null)
                    {
                        //toCompare may be the root of a old configuration
                        devToCompare = (MTBCtrlDevice) ctrToCompare.GetDeviceFullConfig(x.Attributes[ "Name"].InnerXml);
                    }
                    newDev.InitFromXML(x, devToCompare);
                    m_Devices.Add(newDev);
                }
                catch(Exception ex)
                {
                    // The first failing device aborts the loop. Devices added before it stay in
                    // m_Devices.
                    throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
                        MTBExceptionCode.ErrConfigFile,
                        ex,
                        new Object[] {"Devices \"" + Name + "\""}
                    );
                }
            } 		
            if (toCompare != null && !ConfigurationHasChanged)
            {
                // A count mismatch marks the root as changed, and the loop still runs. Any changed
                // device then returns at once.
                if (m_Devices.Count != ctrToCompare.GetDeviceCountFullConfig())
                {
                    ConfigurationHasChanged = true;
                }
                for (int i=0; i < m_Devices.Count; i++)
                {
                    if (((MTBCtrlIdent)m_Devices[i]).ConfigurationHasChanged)
                    {
                        ConfigurationHasChanged = true;
                        return;
                    }
                }
            }
        }

        public override void Init()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Init");
            }

            // Devices are initialized after the base class, in configuration order. A device whose
            // flag is set after Init marks the root as changed.
            base.Init();
            foreach(MTBCtrlDevice dev in m_Devices)
            {	
                dev.Init();
                if (dev.ConfigurationHasChanged)
                {
                    ConfigurationHasChanged = true;
                }
            }
        }

        public override bool InitFromHardware()
        {
            // Get data from hardwarecomponent(s)
            if (!base.InitFromHardware())
            {
                return false; // Abort
            }
            // Only devices not already changed are read from hardware, and their return value is
            // ignored. The root's flag is then overwritten, not combined with its earlier value.
            // It is true only if every device ends up changed, and with zero devices it stays
            // true. For example, devices A (changed) and B (unchanged) give false.
            bool bAllChanged = true;
            foreach(MTBCtrlDevice dev in m_Devices)
            {
                if (dev.ConfigurationHasChanged == false)
                {
                    // Init from hardware!
                    dev.InitFromHardware();
                }
                if (!dev.ConfigurationHasChanged)
                {
                    bAllChanged = false;
                }
            }
            ConfigurationHasChanged = bAllChanged;
            return true;
        }

        public override bool FinishInitialization()
        {
            if (!base.FinishInitialization())
            {
                return false;
            }

            // Device results are ignored, so this returns true whenever the base call succeeds.
            foreach (MTBCtrlDevice ix in m_Devices)
            {
                ix.FinishInitialization();
            }
            return true;
        }

        public override bool StartMonitoring(string clientID)
        {
            if (log.IsInfoEnabled)
            {
                log.Info("StartMonitoring " + Name);
            }
            // Device results are ignored, and the method returns true.
            for (int i = 0; i < m_Devices.Count; i++)
            {
                ((MTBCtrlDevice)m_Devices[i]).StartMonitoring(clientID);
            }
            return true;
        }
		
        public override bool StopMonitoring(string clientID)
        {
            if (log.IsInfoEnabled)
            {
                log.Info("StopMonitoring " + Name);
            }
            // Device results are ignored, and the method returns true.
            for (int i = 0; i < m_Devices.Count; i++)
            {
                ((MTBCtrlDevice)m_Devices[i]).StopMonitoring(clientID);
            }
            return true;
        }
		
        public override bool IsLocked
        {
            get
            {
                // The root counts as locked if any device is locked. The setter below pushes the
                // value to all devices.
                for (int i = 0; i < m_Devices.Count; i++)
                {
                    if (((MTBCtrlDevice)m_Devices[i]).IsLocked)
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {
                for (int i = 0; i < m_Devices.Count; i++)
                {
                    ((MTBCtrlDevice)m_Devices[i]).IsLocked = value;
                }
            }
        }

        public override bool IsLockedForClient(string clientID)
        {
            for (int i = 0; i < m_Devices.Count; i++)
            {
                if (((MTBCtrlDevice)m_Devices[i]).IsLockedForClient(clientID))
                {
                    return true;
                }
            }
            return false;
        }

        public override bool IsLockedForOtherClient(string clientID)
        {
            for (int i = 0; i < m_Devices.Count; i++)
            {
                if (((MTBCtrlDevice)m_Devices[i]).IsLockedForOtherClient(clientID))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Locking has two phases. First, if any device is locked for another client, AlreadyLocked
        /// is thrown before anything is locked. Then devices are locked in order. If one returns
        /// false or throws, only the devices before it are unlocked, in reverse order. For example,
        /// with three devices and a failure at index 2, index 1 and then index 0 are unlocked.
        /// </summary>
        public override bool Lock(string clientID)
        {
            int i = 0;
            // Ask if lockable!
            for (i = 0;i < m_Devices.Count; i++)
            {
                if (((MTBCtrlDevice)m_Devices[i]).IsLockedForOtherClient(clientID))
                {
                    throw new MTBException(MTBResource.Instance.GetResString("errAlreadyLocked"), 
                        MTBExceptionCode.AlreadyLocked);
                }
            }
            // Now lock!
            for (i = 0;i < m_Devices.Count; i++)
            {
                try
                {
                    if (!((MTBCtrlDevice)m_Devices[i]).Lock (clientID))
                    {
                        // Device failed to lock: Unlock all already locked!
                        for (int j = (i-1); j>=0; j--)
                        {
                            ((MTBCtrlDevice)m_Devices[j]).Unlock (clientID);
                        }
                        return false;
                    }
                }
                catch 
                {
                    // Device failed to lock: Unlock all already locked!
                    for (int j = (i-1); j>=0; j--)
                    {
                        ((MTBCtrlDevice)m_Devices[j]).Unlock (clientID);
                    }
                    throw;
                }
            }
            return true;
        }

        public override bool Unlock(string clientID)
        {
            bool bAllOK = true;
            // Unlock is tried on every device even after a failure. The result is true only if all
            // devices succeed.
            for (int i= 0;i < m_Devices.Count; i++)
            {
                bAllOK &= ((MTBCtrlDevice)m_Devices[i]).Unlock (clientID);
            }
            return bAllOK;
        }

        #endregion Public Overrides MTBContainer / MTBCtrlIdent
        #region IMTBRoot
        public int GetDeviceCount()
        {
            if (m_DevicesControllable == null)
            {
                BuildControllableDevicesList();
            }
            return m_DevicesControllable.Count;		
        }

        public IMTBDevice GetDevice(int n)
        {
            if (m_DevicesControllable == null)
            {
                BuildControllableDevicesList();
            }
            // An out-of-range index returns null. The index refers to the controllable subset, not
            // to m_Devices.
            if (n < 0 || n >= m_DevicesControllable.Count)
            {
                return null;
            }
            return (IMTBDevice)m_DevicesControllable[n];	
        }

        public IMTBComponent GetComponent(string ID)
        {
            IMTBComponent compo = GetComponentFullConfig(ID);
            // Components that exist but are neither Available nor Simulated are hidden as null,
            // just like unknown IDs.
            if (compo != null && (compo.Accessibility & (MTBAccessibility.Available | MTBAccessibility.Simulated)) == 0)
            {
                return null;
            }
            return compo;
        }
	
        public int GetDeviceCountFullConfig()
        {
            return m_Devices.Count;
        }

        public IMTBDevice GetDeviceFullConfig(int n)
        {
            if (n < 0 || n >= m_Devices.Count)
            {
                return null;
            }
            return (IMTBDevice)m_Devices[n];
        }

        public IMTBDevice GetDeviceFullConfig(string uniqueName)
        {

            // Returns the first device whose UniqueName matches, or null if none does.
            foreach (IMTBDevice dev in m_Devices)
            {
                if (dev.UniqueName == uniqueName)
                    return dev;
            }
            return null;
        }

        public IMTBComponent GetComponentFullConfig(string ID)
        {
            IMTBComponent compo = null;
            foreach(IMTBDevice dev in m_Devices)
            {
                // Devices are searched in configuration order, so if two devices share an ID, the
                // earlier device wins.
                if ((compo = dev.GetComponentFullConfig(ID)) != null)
                {
                    break;
                }
            }
            return compo;
        }

        /// <summary>
        /// The component's controller from the device that has it, whatever its accessibility.
        /// </summary>
        public MTBCtrlComponent GetComponentCtrl(string ID)
        {
            // The explicit cast throws if the component found is not an MTBCtrlComponent.
            return (MTBCtrlComponent)GetComponentFullConfig(ID);
        }

        /// <summary>
        /// OnConfigChanged raises this event asynchronously, passing the IDs of changed components
        /// as a string array.
        /// </summary>
        public event ZENLELIO.MTB.Api.MTBRootConfigChangedHandler MTBConfigChanged;
		
        public string GetServiceHistoryXML()
        {
            XmlDocument xmlSystemHistory = new XmlDocument();
            xmlSystemHistory.LoadXml(@"<?xml version='1.0' encoding='utf-8'?><ServiceHistory></ServiceHistory>");

            // The timestamp uses the "u" universal sortable format and is followed by a second,
            // empty DateTimeUTC element.
            string subNode = string.Format("<DateTimeUTC>{0}</DateTimeUTC><DateTimeUTC/>", DateTime.UtcNow.ToString("u"));
            subNode +=  GetServiceHistoryXMLCmd();

            // workaround: #1616; 2784
            subNode = subNode.Replace("\0", ""); 

            try
            {
                // Setting InnerXml parses the fragment. Any device text that is not well-formed
                // fails here and is rethrown below together with the fragment.
                xmlSystemHistory["ServiceHistory"].InnerXml = subNode;
            }
            catch (Exception ex)
            {
                throw new MTBException("GetServiceHistoryXML(): Inner xml not well-formed!"
                    ,MTBExceptionCode.XMLParse, ex, new object[] {subNode});
            }
            return xmlSystemHistory.OuterXml;
        }
        #endregion IMTBRoot
        #region overloaded protected: Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Dispose");
                }

                // All attached components (devices) are simply Dispose()'d
                // Sort the Disposables according to their inner disposeorder (uncooled->cooled->other)
                System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, MTBCtrlDevice>> disposeList = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, MTBCtrlDevice>>();
                foreach (MTBCtrlDevice dev in m_Devices)
                {
                    System.Collections.Generic.KeyValuePair<int, MTBCtrlDevice> mypair =
                        new System.Collections.Generic.KeyValuePair<int, MTBCtrlDevice>(dev.DisposeOrder, dev);
                    disposeList.Add(mypair);
                }
                // Devices are sorted by ascending DisposeOrder. The comparison never returns 0, so
                // devices with equal keys are disposed in no fixed order.
                disposeList.Sort(delegate(
                    System.Collections.Generic.KeyValuePair<int, MTBCtrlDevice> pair1, 
                    System.Collections.Generic.KeyValuePair<int, MTBCtrlDevice> pair2) { return (pair1.Key < pair2.Key)? -1 : 1; });
                foreach (System.Collections.Generic.KeyValuePair<int, MTBCtrlDevice> pair in disposeList)
                {
                    pair.Value.Dispose();
                }
                // Close the connection to MTBServer (if any)
                m_MTBServerMMF.Dispose();
            }
            // The class destructor is recalled by the garbage collector after calling Dispose
            // Don't use the destructor for releasing the MMF!! 
            // It is a critical task to run within the destructor!
            // ==> 1st possible crash at exit
            // ==> 2nd possible crash when STA is not finished with the messages pumped
            catch
            {
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
