/*
 * Keeps a keyed registry of digital and analog port objects for a port-capable device. Ports are
 * created through AddPort, looked up by key, and receive value changes through OnValueChanged.
 * Reads and writes of port values go to the device itself, once the key is found registered here.
 * InitFromXML fills the list of generic IO port keys, which AddPort consults when it builds each
 * port, so configuration has to be loaded before ports are added for that flag to apply. The
 * management members take a shared lock; PortKeys, Ports and GetDigitalPort read the dictionary
 * without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using log4net;
using log4net.Repository.Hierarchy;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTCtrlPortsController : MTBCtrlComponent, IMTBRTPortControllerManagement, IMTBRTPortController
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Ports indexed by key string. Entries are added only in AddPort and removed only all at
        /// once in Dispose.
        /// </summary>
        private readonly Dictionary<string, MTBRTPort> m_Ports = new Dictionary<string, MTBRTPort>();
        /// <summary>
        /// Lock taken by GetPort, AddPort and OnValueChanged around dictionary access; it is also
        /// handed out through SyncObject.
        /// </summary>
        private readonly object m_SyncObject;
        /// <summary>
        /// Keys listed under the GenericPorts configuration element. A port whose key appears here
        /// is built with its generic flag set; the list is rebuilt on each InitFromXML.
        /// </summary>
        private List<string> m_GenericIoPortKeys = new List<string>();


        public MTBRTCtrlPortsController(MTBCtrlDevice device)
            : base(device)
        {
            m_IsCan29 = false;
            m_UseMonitoringThreads = false;
            m_SyncObject = new object();
        }



        /// <summary>
        /// Direct cast of the base device: a device that does not implement IMTBRTPortDevice throws
        /// InvalidCastException here, and a null device yields null.
        /// </summary>
        private IMTBRTPortDevice PortDevice
        {
            get { return (IMTBRTPortDevice) m_Device; }
        }

        public object SyncObject
        {
            get { return m_SyncObject; }
        }

        /// <summary>
        /// Returns null for an unknown key; a null key makes the dictionary lookup throw
        /// ArgumentNullException.
        /// </summary>
        MTBRTPort IMTBRTPortControllerManagement.GetPort(string portKey)
        {
            lock (m_SyncObject)
            {
                MTBRTPort port;
                m_Ports.TryGetValue(portKey, out port);
                return port;
            }
        }

        /// <summary>
        /// Returns true only when a new port was created and stored. A duplicate key, or a type
        /// other than Digital or Analog, logs an error and returns false.
        /// </summary>
        bool IMTBRTPortControllerManagement.AddPort(MTBRTPort.MTBRTPortType portType, string portKey, bool isReadOnly)
        {
            lock (m_SyncObject)
            {
                if (!m_Ports.ContainsKey(portKey))
                {
                    MTBRTPort newPort = null;

                    switch (portType)
                    {
                        case MTBRTPort.MTBRTPortType.Digital:
                            // The last argument tells the port whether its key was listed as a
                            // generic port in the configuration.
                            newPort = new MTBRTDigitalPort(PortDevice, portKey, isReadOnly, m_GenericIoPortKeys.Contains(portKey));
                            break;

                        case MTBRTPort.MTBRTPortType.Analog:
                            newPort = new MTBRTAnalogPort(PortDevice, portKey, isReadOnly, m_GenericIoPortKeys.Contains(portKey));
                            break;

                        default:
                            log.Error("MTBRTCtrlPortsController::AddPort(): unsupported port type '" + portType + "'!");
                            break;
                    }

                    if (newPort != null)
                    {
                        // Stored under the key the new port reports about itself.
                        m_Ports.Add(newPort.PortKey, newPort);
                        return true;
                    }
                    log.Error("MTBRTCtrlPortsController::AddPort(): failed to create port with portkey '" + portKey + "'!");
                    return false;
                }
            }
            // Reached only when the key was already present; the lock has already been released at
            // this point.
            log.Error("MTBRTCtrlPortsController::AddPort(): port with portkey '" + portKey + "' has already been added!");
            return false;
        }

        /// <summary>
        /// Forwards the value and timestamp to the port's own handler. Calling GetPort, which takes
        /// the same lock again, works because Monitor locks are reentrant on the same thread.
        /// </summary>
        void IMTBRTPortControllerManagement.OnValueChanged(string portKey, object newValue, object timeStamp)
        {
            lock (m_SyncObject)
            {
                MTBRTPort port = ((IMTBRTPortControllerManagement)this).GetPort(portKey);
                if (port != null)
                {
                    port.OnValueChanged(newValue, timeStamp);
                }
                else
                {
                    log.Error("MTBRTCtrlPortsController::OnValueChanged(): no port with portkey '" + portKey + "' found!");
                }
            }
        }

        #region IMTBRTPortController Members

        public string[] PortKeys
        {
            // Builds a fresh array on each call, in dictionary enumeration order.
            get { return m_Ports.Values.Select(port => port.PortKey).ToArray(); }
        }

        /// <summary>
        /// An unknown key yields null; otherwise the result is a direct cast of whichever port is
        /// stored under that key.
        /// </summary>
        public void GetDigitalPort(string portKey, out IMTBRTDigitalPort port)
        {
            MTBRTPort mtbRtPort;
            m_Ports.TryGetValue(portKey, out mtbRtPort);
            port = (IMTBRTDigitalPort) mtbRtPort;
        }

        /// <summary>
        /// Returns the shared wrapper manager singleton, not an object owned by this controller.
        /// </summary>
        public void GetRtWrapperManager(out IMTBRTCtrlRTWrapperManager wrapperManager)
        {
            wrapperManager = MTBRTCtrlRTWrapperManager.Instance;
        }
        #endregion

        #region IMTBRTIoPortController Members

        public IMTBRTIoPort[] Ports
        {
            // Builds a fresh array on each call by casting every stored port.
            get { return m_Ports.Values.Cast<IMTBRTIoPort>().ToArray(); }
        }
        #endregion

        #region IMTBRTPortController Members

        /// <summary>
        /// The port lookup only confirms that the key is registered. The write itself goes to the
        /// device by key, and the device's result is returned.
        /// </summary>
        bool IMTBRTPortController.SetPortValue(string portKey, object newValue)
        {
            MTBRTPort port = ((IMTBRTPortControllerManagement) this).GetPort(portKey);
            IMTBRTPortDevice portDevice = PortDevice;
            if (port != null && portDevice != null)
            {
                return portDevice.SetPortValue(portKey, newValue);
            }
            log.Error("MTBRTCtrlPortsController::SetPortValue(): port or portDevice == null!");
            return false;
        }

        /// <summary>
        /// Returns null when the key is unknown or the device is missing, which callers cannot tell
        /// apart from a device that returns null.
        /// </summary>
        object IMTBRTPortController.GetPortValue(string portKey)
        {
            MTBRTPort port = ((IMTBRTPortControllerManagement) this).GetPort(portKey);
            IMTBRTPortDevice portDevice = PortDevice;
            if (port != null && portDevice != null)
            {
                return PortDevice.GetPortValue(portKey);
            }
            log.Error("MTBRTCtrlPortsController::GetPortValue(): port or portDevice == null!");
            return null;
        }
        #endregion


        #region IMTBAssemblyPart Members

        /// <summary>
        /// Initializes the object values from specified XML data.
        /// 
        /// <note type="Developerremarks">Implemented to NOT throw exceptions!</note>
        /// </summary>
        /// <param name="node">XmlNode of an XmlDevice</param>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            // A null node leaves the previous generic-port list untouched.
            if (node == null)
            {
                return;
            }

            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML - MTBRTCtrlPortsController");
            }

            base.InitFromXML(node, toCompare);

            // Cleared before parsing, so a repeated InitFromXML replaces the keys instead of
            // adding to them. Ports created earlier keep the flag they were built with.
            m_GenericIoPortKeys.Clear();
            XmlNode genericPorts = node["GenericPorts"];
            if (genericPorts != null)
            {
                // The inner text of each child becomes a key. Blank or whitespace-only entries are
                // skipped, and duplicates are kept.
                foreach (XmlNode port in genericPorts)
                {
                    if (port != null)
                    {
                        string key = port.InnerText;
                        if (!string.IsNullOrWhiteSpace(key))
                        {
                            m_GenericIoPortKeys.Add(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Real initialization of the MTB-Application.
        /// The execution final decides which kind of initialization will be done
        /// </summary>
        public override void Init()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Init - MTBRTCtrlPortsController");
            }

            base.Init();
        }

        /// <summary>
        /// Real initialization of the MTB-Application from hardware.
        /// The execution final decides which kind of initialization will be done
        /// </summary>
        public override bool InitFromHardware()
        {
            // Queries no hardware and always reports success.
            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromHardware - MTBRTCtrlPortsController");
            }

            return true;
        }

        public override bool FinishInitialization()
        {
            // Port keys are logged only if the base initialization succeeded.
            if (!base.FinishInitialization())
            {
                return false;
            }

            string[] portKeys = PortKeys;
            string availablePorts = "MSG: MTBRTCtrlPortsController::FinishInitialization(): Available ports: ";
            if (portKeys.GetLength(0) > 0)
            {
                string tempString = availablePorts;
                // Logs the keys ten per debug line. With 23 keys, lines are written after the 10th
                // and 20th keys, and the final call logs the last 3. With exactly 10 keys, that
                // final line carries only the prefix.
                for (int i = 0; i < portKeys.GetLength(0); i++)
                {
                    tempString += portKeys[i] + "; ";
                    if ((i + 1) % 10 == 0)
                    {
                        log.Debug(tempString);
                        tempString = availablePorts;
                    }
                }
                log.Debug(tempString);
            }
            else
            {
                log.Debug(availablePorts + "none");
            }
            return true;
        }

        /// <summary>
        /// Releases the resources used by the ports controller.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Dispose - MTBRTCtrlPortsController");
                }

                // Only drops the references; the ports themselves are not disposed here. The base
                // Dispose runs in finally even if logging throws.
                m_Ports.Clear();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
   }
}
