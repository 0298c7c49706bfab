using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using log4net;
using System.Reflection;
using System.Linq;
using ZENLELIO.MTB.Simulation;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Base class of rt wrapper object,
    /// to be inherited for each specific object
    /// </summary>
    public abstract class MTBRTCtrlRTWrapperDevice : MTBRTCtrlRTServerDevice
    {
        private readonly List<string> m_RtIoObjectConfigsRequested;
        private MTBRTCtrlRTWrapperManager.LvdsDeviceConfig m_LvdsConfig;
        private Dictionary<string, MTBRTCtrlRTWrapperManager.RtIoObject> m_RtIoObjects;
        private MTBRTSimBase m_SimulationDevice;
        private string m_xmlConfigFile;
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static class ExtendedActivator
        {
            public static object CreateInstance(Type type)
            {
                System.Reflection.ConstructorInfo[] constructors = type.GetConstructors();
                // A parameterless constructor is preferred. SingleOrDefault cannot throw here,
                // because a type has at most one such constructor.
                System.Reflection.ConstructorInfo defaultConstructor = constructors.SingleOrDefault(c => !c.GetParameters().Any());
                if (defaultConstructor == null)
                {
                    // The fallback is the first constructor whose parameters are all marked
                    // optional. Each parameter receives its declared default value.
                    System.Reflection.ConstructorInfo constructorWithOptionalParams = constructors.FirstOrDefault(ci => ci.GetParameters().All(p => p.GetCustomAttributes(typeof(OptionalAttribute), false).Any()));
                    if (constructorWithOptionalParams == null)
                    {
                        throw new InvalidOperationException("No default constructor found");
                    }

                    return constructorWithOptionalParams.Invoke(constructorWithOptionalParams.GetParameters().Select(p => p.DefaultValue).ToArray());
                }
                else
                {
                    return Activator.CreateInstance(type);
                }
            }
        }

        

        #region LifeCycle and Semantic
        protected MTBRTCtrlRTWrapperDevice(MTBCtrlRoot root)
            : base(root)
        {
            m_RtIoObjectConfigsRequested = new List<string>();
            m_LvdsConfig = new MTBRTCtrlRTWrapperManager.LvdsDeviceConfig();
            m_RtIoObjects = new Dictionary<string, MTBRTCtrlRTWrapperManager.RtIoObject>();

            m_IsCan29 = false;
            m_ApplicationNameDefine = "RTWrapperDevice";
        }
        #endregion

        #region Properties
        
        /// <summary>
        /// XML node defining the RtObjects to use
        /// </summary>
        public XmlNode RtObjectsNode { get; private set;}

        /// <summary>
        /// the wrapper managing the rt objects
        /// </summary>
        public MTBRTCtrlRTWrapperManager RTWrapperManager { get { return MTBRTCtrlRTWrapperManager.Instance; } }

        /// <summary>
        /// the configuration read from the config xml
        /// </summary>
        public MTBRTCtrlRTWrapperManager.LvdsDeviceConfig LvdsConfig { get { return m_LvdsConfig; } }

        /// <summary>
        /// the init flags the RT-Server needs for this device
        /// </summary>
        public override long NeededRTServerInitFlags { get { return 14L; } }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Calls the RTWrapperManager to build the available RTObjects array according to the specificated hardware.
        /// </summary>
        /// <returns>Returns true if successfull, false else.</returns>
        protected bool BuildHardwareTree()
        {
            bool ret = false;

            // The tree is shared through the manager, so only the first device triggers a build.
            // Later callers report success without rebuilding.
            if (!RTWrapperManager.IsHardwareTreeBuild)
            {
                ret = RTWrapperManager.BuildHardwareTree();
            }
            else
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Parses the given XML node to add RTIOObjects and by reading the configured data
        /// to request RTIOObjects to be initialized by the RTServer
        /// </summary>
        /// <param name="node">the XML node conatining the XML data to start the reading relative to</param>
        /// <returns>success</returns>
        protected bool AddRtIoObjectsConfigXML(XmlNode node)
        {
            bool retValue = true;

            XmlNode providedRtNode = node["ProvidedRtObjects"];

            if (providedRtNode != null)
            {
                //read the existing RT device which are offered by the xml
                AddRtIoObjectsConfigOfferXML(providedRtNode);
            }
            XmlNode requestedRtNode = node["RequestedRtObjects"];

            if (requestedRtNode != null)
            {
                // Every requested child is processed even after a failure. The result is false if
                // any single child fails.
                foreach (XmlNode childNode in requestedRtNode.ChildNodes)
                {
                    retValue &= AddRtIoObjectConfigRequestXML(childNode);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Recursive parsing the steering node of the xml config file to add specified rtIoObjects
        /// </summary>
        /// <param name="node">the node having information about it's component and the childs to parse</param>
        /// <returns>success</returns>
        public bool AddRtIoObjectsConfigOfferXML(XmlNode node)
        {
            bool retValue = true;

            if (node != null)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    // The element name is matched case-insensitively. Any other element is treated
                    // as a container and searched recursively, so RtObject elements may be nested
                    // at any depth.
                    if (string.Compare(childNode.Name, "RtObject", true) == 0)
                    {
                        retValue &= AddRtIoObjectConfigOfferXML(childNode);
                    }
                    else
                    {
                        retValue &= AddRtIoObjectsConfigOfferXML(childNode);
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Parses the given node to add and register odfered RtIoObjects.
        /// The RtIoObject is added to the wrapper manager and offered to the RT-Server.
        /// </summary>
        /// <param name="node">node containing the rtObject information.</param>
        /// <returns>success of the add and registration</returns>
        public bool AddRtIoObjectConfigOfferXML(XmlNode node)
        {
            if (node == null)
            {
                Log.Error($"{this}AddRtIoObjectConfigOfferXML(): invalid parameter. node == null!");
                return false;
            }

            if (node.Attributes == null)
            {
                Log.Error($"{this}AddRtIoObjectConfigOfferXML(): no attributes found in node!");
                return false;
            }
            if (node.Attributes[@"Class"] == null)
            {
                Log.Error($"{this}AddRtIoObjectConfigOfferXML(): missing \"Class\" attribute in node!");
                return false;
            }

            string rtIoObjectClassName = node.Attributes[@"Class"].InnerXml;
            // The class name from the Class attribute is resolved in this namespace, with the
            // entry assembly's version and a fixed public key token, and the lookup throws if the
            // type is not found. The cast throws when the created type is not an RtIoObject. So a
            // bad Class value surfaces as an exception, not as a false return.
            MTBRTCtrlRTWrapperManager.RtIoObject rtIoObject = (MTBRTCtrlRTWrapperManager.RtIoObject)ExtendedActivator.CreateInstance(Type.GetType(string.Format("ZENLELIO.MTB.MicControl.{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488",rtIoObjectClassName,Assembly.GetEntryAssembly().GetName().Version), true));
            rtIoObject.InitFromXML(node);

            MTBRTCtrlRTWrapperManager.RtIoBaseObject rtIoBaseObject = rtIoObject as MTBRTCtrlRTWrapperManager.RtIoBaseObject;

            if (rtIoBaseObject != null)
            {
                if (LvdsConfig.DetectedDeviceInfo == null)
                {
                    Log.WarnFormat("{0}.AddRtIoObjectConfigOfferXML(): using configuration values to add rtObject '{1}' because device hardware '{2}' has not been detected!", this, rtIoObject.RtId,LvdsConfig.ConfiguredDeviceName);
                }
                // 0xFFFF marks a value the XML left unset. Such a value is filled from the
                // detected hardware when detection found the device, otherwise from the configured
                // LVDS values. A value given explicitly in the XML is never overwritten.
                if (rtIoBaseObject.InterfaceBoardNumber == 0xFFFF)
                {
                    rtIoBaseObject.InterfaceBoardNumber = LvdsConfig.DetectedDeviceInfo != null ? LvdsConfig.DetectedDeviceInfo.InterfaceBoardNumber : LvdsConfig.ConfiguredInterfaceBoardNumber;
                }
                if (rtIoBaseObject.LinkNumber == 0xFFFF)
                {
                    rtIoBaseObject.LinkNumber = LvdsConfig.DetectedDeviceInfo != null ? LvdsConfig.DetectedDeviceInfo.LvdsLinkNumber : LvdsConfig.ConfiguredLvdsLinkNumber;
                }
                if (rtIoBaseObject.BaseAddress == 0xFFFF)
                {
                    rtIoBaseObject.BaseAddress = LvdsConfig.DetectedDeviceInfo != null ? LvdsConfig.DetectedDeviceInfo.BaseAddress : LvdsConfig.ConfiguredBaseAddress;
                }
            }

            AddRtIoObjectConfigOffer(rtIoObject);

            return true;
        }
        /// <summary>
        /// Adds the given Rt-Io-Object to the managed objects to be offered to the Rt-Server
        /// </summary>
        /// <param name="rtObject">the object to add</param>
        /// <returns>success</returns>
        public bool AddRtIoObjectConfigOffer(MTBRTCtrlRTWrapperManager.RtIoObject rtObject)
        {
            // A duplicate RtId returns false and leaves the first object in place.
            // AddRtIoObjectConfigOfferXML ignores this result and still returns true.
            if(m_RtIoObjects.ContainsKey(rtObject.RtId))
            {
                return false;
            }

            m_RtIoObjects.Add(rtObject.RtId, rtObject);

            return true;
        }
        /// <summary>
        /// Parses the given node to add and register requested RtIoObjects.
        /// The RtIoObject is added to the wrapper manager and requested to the RT-Server.
        /// </summary>
        /// <param name="node">node containing the rtObject information.</param>
        /// <returns>success of the add and registration</returns>
        public bool AddRtIoObjectConfigRequestXML(XmlNode node)
        {
            // add an existing RT-Server device easily by simply defining it in the XML file because it has already been created by the RT-Server
            if (node == null)
            {
                Log.Error($"{this}AddRtIoObjectConfigRequestXML(): invalid parameter. node == null!");
                return false;
            }

            if (node.Attributes == null)
            {
                Log.Error($"{this}AddRtIoObjectConfigRequestXML(): no attributes found in node!");
                return false;
            }
            if (node.Attributes[@"RtId"] == null || string.IsNullOrEmpty(node.Attributes["RtId"].InnerXml))
            {
                Log.Error($"{this}AddRtIoObjectConfigRequestXML(): missing or empty \"RtId\" attribute in node!");
                return false;
            }

            return AddRtIoObjectConfigRequest(node.Attributes["RtId"].InnerXml);
        }
        /// <summary>
        /// Requests the access to the to the given Rt-IO-Object
        /// </summary>
        /// <param name="rtIoObjectKey">the object to access</param>
        /// <returns>success</returns>
        public bool AddRtIoObjectConfigRequest(string rtIoObjectKey)
        {
            if (string.IsNullOrEmpty(rtIoObjectKey))
            {
                Log.Error($"{this}AddRtIoObjectConfigRequest(): rtIoObjectKey must not be null or empty!");
                return false;
            }

            // Requests are kept unique, so requesting the same key twice leaves one entry. A
            // single remove call then clears it.
            if (!m_RtIoObjectConfigsRequested.Contains(rtIoObjectKey))
            {
                m_RtIoObjectConfigsRequested.Add(rtIoObjectKey);
            }

            return true;
        }

        /// <summary>
        /// Removes the request of the given rt-io-object key. 
        /// </summary>
        /// <param name="rtIoObjectKey">Key of the rt-io-ojbect, to be found in the inverse list</param>
        /// <remarks>Must be called even if the rt-io-object couldn't be initialized! Otherwise this object's Disconnect will fail!</remarks>
        public void RemoveIoObjectConfigRequest(string rtIoObjectKey)
        {
            if (string.IsNullOrEmpty(rtIoObjectKey))
            {
                Log.Error($"{this}AddRtIoObjectConfigRequest(): rtIoObjectKey must not be null or empty!");
                return;
            }

            if (m_RtIoObjectConfigsRequested.Contains(rtIoObjectKey))
            {
                m_RtIoObjectConfigsRequested.Remove(rtIoObjectKey);
            }
        }

		/// <summary>
		/// Parses the specified XML node to check for conditions given in it's children
		/// In case a condition isn't met, the child is deleted.
		/// </summary>
		/// <param name="node">XML node contaning the RtObjects element</param>
		/// <param name="conditions">List of conditions to check.</param>
		/// <returns>True if executed successfully, false elese</returns>
		public bool UseConditions(System.Xml.XmlNode node, List<string> conditions)
		{
			// Check if condition is met or not
			bool noError = true;

			// Loop through all child nodes, back to front, because we delete children in the list!
			XmlNodeList childNodes = node.ChildNodes;
			// The loop runs from the end because RemoveChild shrinks the live ChildNodes list.
			// Going forward would skip the sibling that moves into the removed slot.
			for (int i = childNodes.Count - 1; i >= 0; i--)
			{
				if (childNodes[i] != null)
				{
					// Check if this node has a condition to meet 
					if(childNodes[i].Attributes != null)
					{
						XmlAttribute condAttribute = childNodes[i].Attributes[@"Condition"];
						if (condAttribute != null) // only if the attribute is there!
						{
							// If this condition is not to use, remove the node and that's that!
							if (!conditions.Contains(condAttribute.InnerXml))
							{
								// A child whose Condition is not in the list is dropped with its
								// whole subtree, so its children are not checked. A child without
								// a Condition attribute is always kept and searched further.
								childNodes[i].ParentNode.RemoveChild(childNodes[i]);
								continue; // skip child!
							}
						}
					}
					// Check all children of this child element 
					noError &= UseConditions(childNodes[i], conditions);
				}
			}

			return noError;
		}

        /// <summary>
        /// Wrapper for the generic UseConditions method to parse the loaded rt objects
        /// </summary>
        /// <param name="conditions">list to use</param>
        /// <returns>success</returns>
        protected virtual bool UseConditions(List<string> conditions)
        {
            return UseConditions(RtObjectsNode, conditions);
        }

        /// <summary>
        /// Saves the given xml node to the given path as XML file
        /// </summary>
        /// <param name="node">the node to save</param>
        /// <param name="path">target file</param>

        protected virtual void SaveXmlNode(XmlNode node, string path)
        {
            using (XmlTextWriter xmlWriter = new XmlTextWriter(path, null))
            {
                xmlWriter.Formatting = Formatting.Indented;
                node.WriteContentTo(xmlWriter);
            }
        }

        /// <summary>
        /// Checks if all requested rt-io-objects have been added to the wrapper and if all existing have been added to the
        /// hardware tree.
        /// </summary>
        /// <returns>True if the hardware tree is valid, false if not.</returns>
        /// <remarks>This functions is most useful if new device types are implemented right now, because the configuration 
        /// may not work, while we don't want to start the application at all!</remarks>
        protected bool CheckRequiredRtObjects()
        {
            bool ret = true;
            foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> keyValuePair in m_RtIoObjects)
            {
                if (!keyValuePair.Value.AddedToHardwareTree)
                {
                    Log.Error($"{this}CheckRequiredRtObjects(): offered RtIoObject \"{keyValuePair.Value.RtId}\" has not been added to the hardware tree => is invalid!");
                    ret = false;
                }
            }
            // Requested objects are owned by other devices, so their existence is checked through
            // the manager rather than this device's dictionary.
            foreach (string rtIoKey in m_RtIoObjectConfigsRequested)
            {
                if (RTWrapperManager.GetRtIoObject(rtIoKey) == null)
                {
                    Log.Error($"{this}CheckRequiredRtObjects(): requested RtIoObject \"{rtIoKey}\" has not been added to the hardware tree => is invalid!");
                    ret = false;
                }
            }
            return ret;
        }
        /// <summary>
        /// Adds all registered RtObjects to be offered to the RT-Server to the
        /// rt-wrapper-manager
        /// </summary>
        /// <returns>success</returns>
        protected bool AddRtObjectsToRtWrapperManager()
        {
            bool ret = true;

            foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> keyValuePair in m_RtIoObjects)
            {
                if (!RTWrapperManager.AddRtIoObject(keyValuePair.Value))
                {
                    Log.Error($"{this}AddRtObjectsToRtWrapperManager(): failed to add RtIoObject \"{keyValuePair.Value.RtId}\"!");
                    ret = false;
                }
            }

            return ret;
        }

        #endregion  Methods

        #region MTBRTWrapperManager event handlers
        /// <summary>
        /// Event handler of OnInterfaceBoardDetectionDone event of the rt wrapper,
        /// triggers after searching was performed for interface
        /// board
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        /// <remarks>OnInterfaceBoardDetectionDone will be done no matter if the device has been found or not.
        ///          OnDeviceDetectionDoneEvent relies on OnInterfaceBoardDetectionDone so that functions like GetEventInformation
        ///          can be triggered in OnDeviceDetectionDoneEvent.
        /// </remarks>
        public virtual void OnInterfaceBoardDetectionDone(object sender, EventArgs e)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(string.Format("{0}OnInterfaceBoardDetectionDone()", this));
            }

            // Detection failing here is only logged as info. OnDeviceDetectionDoneEvent makes the
            // same check and marks the device as non-existent.
            if (!RTWrapperManager.ResolveLvdsConfig(LvdsConfig))
            {
                Log.Info($"{this}OnInterfaceBoardDetectionDone(): hardware \"{LvdsConfig.ConfiguredDeviceName}\" not found in device list of rt system => hardware is not available!");
            }
        }

        /// <summary>
        /// Event handler of OnDeviceDetectionDone event of the rt wrapper,
        /// triggers after searching for all connected devvices is performed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        /// <remarks>OnDeviceDetectionDoneEvent relies on the event OnInterfaceBoardDetectionDone for getting triggered!</remarks>
        public virtual void OnDeviceDetectionDoneEvent(object sender, EventArgs e)
        {
            // check for test device existence
            if (!RTWrapperManager.ResolveLvdsConfig(LvdsConfig))
            {
                Log.Error($"{this}OnDeviceDetectionDoneEvent() hardware \"{LvdsConfig.ConfiguredDeviceName}\" not found in device list of rt system => hardware is not available!");

                // reset accessability flags:
                m_Accessibility &= ~((MTBAccessibility.Available|MTBAccessibility.Simulated) | (MTBAccessibility.Available|MTBAccessibility.Simulated));
                ConfigurationHasChanged = true;
            }
        }

        /// <summary>
        /// Event handler of OnHardwareTreePrepareBuild Event of the rt wrapper,
        /// triggered before building the hardware tree
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public virtual void OnHardwareTreePrepareEvent(object sender, EventArgs e)
        {
            // Once a mismatch has been flagged, no RtIoObjects from the XML are offered or
            // requested for the tree build. CheckRequiredRtObjects then has nothing of this
            // device's to check.
            if (!ConfigurationHasChanged)
            {
                // Add all RTIo-Objects
                if (RtObjectsNode != null)
                {
                    AddRtIoObjectsConfigXML(RtObjectsNode);
                }
                AddRtObjectsToRtWrapperManager();
            }
        }

        /// <summary>
        /// Event handler of OnBuildHardwareTreeDone event  of the rt wrapper,
        /// triggers after bulid of hardware tree was done
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public virtual void OnHardwareTreeBuildDoneEvent(object sender, EventArgs e)
        {
            if (e is MTBRTCtrlRTWrapperManager.HardwareTreeBuildDoneEventArgs && Log.IsDebugEnabled)
            {
                Log.Debug($"{this}OnHardwareTreeBuildDoneEvent()");
            }
        }

        #endregion

        #region MTBRTCtrlRTWrapperDevice Overrides
        /// <summary>
        /// Creates the simulation device of this device
        /// </summary>
        /// <param name="node">The XML node containing the data.</param>
        protected override void CreateSimulationDevice(XmlNode node)
        {
            m_SimulationDevice = new MTBRTSimBase();
        }

        /// <summary>
        /// The simulation device of this device
        /// </summary>
        public override IMTBSimDevice SimulationDevice { get { return m_SimulationDevice; } }

        /// <summary>
        /// Initializes a new instance from a XML element node
        /// </summary>
        /// <param name="node">
        /// The XML node containing the data.
        /// </param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if (node == null)
            {
                return;
            }

            // Only the first config file seen is kept. A BaseURI that Uri cannot parse leaves the
            // path null, so a later InitFromXML call can still set it.
            if (m_xmlConfigFile == null && !string.IsNullOrEmpty(node.OwnerDocument.BaseURI))
            {
                try
                {
                    Uri configFile = new Uri(node.OwnerDocument.BaseURI);
                    m_xmlConfigFile = configFile.LocalPath;
                }
                catch 
                {
                    //ignore malformed base URI
                }
            }
            
            if (Log.IsDebugEnabled)
            {
                Log.Debug(string.Format("{0}InitFromXML()", this));
            }

            //read the LVDS data
            m_LvdsConfig.InitFromXML(node);

            if (node[@"RtObjects"] != null)
            {
                //read the existing RT device which are offered by the xml
                this.RtObjectsNode = node["RtObjects"].Clone();
            }
            else
            {
                Log.Error($"{this}InitFromXML(): no \"RtObjects\" entry found.");
            }
            // init base
            base.InitFromXML(node, toCompare);
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Init()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug($"{this}Init()");
            }

            base.Init();
            
            // The events are subscribed only when the manager accepts this device. If Initialize
            // fails, the detection and build callbacks never reach this instance.
            if (this.RTWrapperManager.Initialize(UniqueName, Simulated))
            {
                this.RTWrapperManager.InterfaceBoardDetectionDone += new EventHandler(OnInterfaceBoardDetectionDone);
                this.RTWrapperManager.DeviceDetectionDone += new EventHandler(OnDeviceDetectionDoneEvent);
                this.RTWrapperManager.HardwareTreePrepareBuildEvent += new EventHandler(OnHardwareTreePrepareEvent);
                this.RTWrapperManager.HardwareBuildDoneEvent += new EventHandler(OnHardwareTreeBuildDoneEvent);
            }
        }

        /// <summary>
		/// Connect called by application to prepare an existing connection for use.
        /// </summary>
        /// <returns>False for none recoverable error else true.</returns>
        public override bool Connect()
        {
            bool retValue;

            if (Log.IsDebugEnabled)
            {
                Log.Debug($"{this}Connect()");
            }

            //check sync of simulation mode between device and rt wrapper mananger
            if (Simulated != RTWrapperManager.SimulationMode)
            {
                Log.Error($"{this}Connect() different SimulationMode than RtWrapperManager!");
                Log.Error($"{this}Connect(): connect failed!");
                ConfigurationHasChanged = true;
                return false;
            }

            //setup the rt server manager
            retValue = base.Connect();

            if (!retValue)
            {
                //print error message in case the connect has failed
                Log.Error($"{this}Connect(): base.Connect() failed!");
                return false;
            }

            //check if the wrapper has to be connected again
            if (!RTWrapperManager.IsConnectedToRtSystem)
            {
                // Only the first device to connect opens the shared RT connection. Later devices
                // reuse it.
                retValue = RTWrapperManager.ConnectToRtSystem();

                if (retValue)
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug($"{this}Connect(): RTWrapperManager.Connect() succeeded.");
                    }
                }
                else
                {
                    ConfigurationHasChanged = true;
                    Log.Error($"{this}Connect(): RTWrapperManager.Connect() failed!");
                }
            }
            else
            {
                Log.Debug($"{this}Connect(): RTWrapperManager is already connected!");
            }

            // if wrapper reconnected or was already connected, check for configuration changes.
            if (retValue)
            {
                // This flag can also have been set before Connect. Detection events and a failed
                // hardware init set it. Even with a working RT connection, Connect fails while
                // this flag is set.
                if (ConfigurationHasChanged)
                {
                    Log.Error($"{this}Connect(): Mismatch between configuration and hardware deteced by RT System.");
                    Log.Error($"{this}Connect(): connect failed!");
                    retValue = false;
                }
                else if (Log.IsDebugEnabled)
                {
                    Log.Debug($"{this}Connect(): connect succeeded.");
                }
            }
            else
            {
                // Any failure before this point also flags a configuration change, so later
                // Connect attempts fail until the flag is cleared.
                ConfigurationHasChanged = true;
                Log.Error($"{this}Connect(): connect failed!");
            }

            return retValue;
        }

		/// <summary>
		/// The connection state belongs to the shared manager, not to this device. One device
		/// connecting makes every wrapper device report connected.
		/// </summary>
		public override bool IsConnected => RTWrapperManager.IsConnectedToRtSystem;

		/// <summary>
		/// Builds the hardware tree if the rt system is connected and checks the required rt objects.
		/// </summary>
		/// <returns>True if the hardware tree has been built, false else.</returns>
		protected override bool InitDeviceFromHardware()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug($"{this}InitDeviceFromHardware()");
            }

            bool retValue = true;
			if (this.RTWrapperManager.IsConnectedToRtSystem)
			{
				retValue = this.BuildHardwareTree();
				if (retValue)
				{
					// The result is only logged. A missing object does not make hardware init
					// fail.
					this.CheckRequiredRtObjects();
				}
			}
			else
            {
                // Without an RT connection the tree cannot be built, so the device is flagged as
                // mismatched.
                ConfigurationHasChanged = true;
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Disconnects existing connection to device.
        /// </summary>
        /// <returns>
        /// True if disconnected properly.
        /// </returns>
        public override bool Disconnect()
        {
            bool retValue = false;
            try
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"{this}Disconnect()");
                }

                // Each line removes a new delegate for the same instance method. Event removal
                // matches on target and method, so the handler added in Init is removed. If Init
                // never subscribed, the removal does nothing.
                this.RTWrapperManager.InterfaceBoardDetectionDone -= new EventHandler(OnInterfaceBoardDetectionDone);
                this.RTWrapperManager.DeviceDetectionDone -= new EventHandler(OnDeviceDetectionDoneEvent);
                this.RTWrapperManager.HardwareTreePrepareBuildEvent -= new EventHandler(OnHardwareTreePrepareEvent);
                this.RTWrapperManager.HardwareBuildDoneEvent -= new EventHandler(OnHardwareTreeBuildDoneEvent);
                // The null check comes after the manager has already been used above. Uninitialize
                // releases this device's registration by UniqueName.
                if (this.RTWrapperManager != null) this.RTWrapperManager.Uninitialize(UniqueName);

                //everything was fine so be happy
                retValue = true;
            }
            catch (Exception e)
            {
                Log.Error($"{this}Disconnect() caused exception: '{e.Message}'!");
            }
            finally
            {
                // The base disconnect runs even if unsubscribing or Uninitialize throws. The
                // return value still reports false in that case.
                base.Disconnect();
            }
            return retValue;
        }

        /// <summary>
        /// Dispose of component
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"{this}Dispose({disposing.ToString()})");
                }
            }
            catch (Exception e)
            {
                Log.Error($"{this}Dispose() caused exception: '{e.Message}'!");
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
