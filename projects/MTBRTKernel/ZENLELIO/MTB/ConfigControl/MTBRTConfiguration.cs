using System;
using System.IO;
using System.Reflection;
using System.Xml;


using log4net;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.ConfigControl
{
    /// <summary>
    /// Can be reached over .NET Remoting. Connect, Disconnect and Dispose share one client id with
    /// the RT server and the wrapper manager singletons.
    /// </summary>
    public class MTBRTConfiguration : MarshalByRefObject, IMTBIdent, IMTBRTConfiguration, IDisposable
    {
        #region Constants

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string ClientId = "MTBRTConfiguration";

        #endregion

        #region Fields

        private bool isConnected;
        private bool connectedToRtServer;
        private bool wrapperManagerInitialized;

        #endregion

        #region Constructors

        public MTBRTConfiguration()
        {
            connectedToRtServer = false;
        }

        #endregion

        #region object override

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // A null lease means a remoted instance never expires, so it lives as long as its
            // AppDomain.
            return null;
        }

        #endregion

        #region IMTBRTConfiguration implementation

        public bool ConfigurationHasChanged => false;

        public string Name => "RT-System AutoConfiguration";

        public string UniqueName => "RT-System AutoConfiguration";

        public string GetConfiguration()
        {
            return string.Empty;
        }
        public bool Connect()
        {
            // A second Connect after success does nothing. After a failed Connect, isConnected
            // stays false and every step runs again.
            if (isConnected) { return true; }

            RtInterfaceType interfaceType;
            bool isResyncMode;
            long filterMask;

            try
            {
                if(!FindInstalledInterfaceBoard(out interfaceType))
                {
                    Log.Warn("Connect(): Error occurred during searching installed interface cards using MicoIF for test!");

                    // If no known card is found, Connect carries on as if a controller card were
                    // present.
                    interfaceType = RtInterfaceType.RtInterfaceType_Controller;
                }
            }
            catch(Exception ex)
            {
                Log.Warn("Connect(): Exception occurred during searching installed interface cards: " + ex.Message);

                // WMI is not implemented everywhere (Mono): an exception while querying it is
                // treated like no known card found.
                interfaceType = RtInterfaceType.RtInterfaceType_Controller;
            }

            if(RtInterfaceType.RtInterfaceType_Unknown == interfaceType)
            {
                String NoCardFoundWarning = "Connect(): No supported interface card has been found.";
                Log.Info(NoCardFoundWarning);

                return false;
            }

            isResyncMode = false;
            // Combined mask is 0x0C | 0x02 = 0x0E.
            filterMask = 0x0CL;
            filterMask |= 0x02L;

            if(!MTBRTRTSConnection.Instance.ConnectClientToRtServer(ClientId, filterMask))
            {
                Log.Error("Connect(): ConnectDeviceToRtServer() failed!");

                return false;
            }

            // Set right away so that Disconnect undoes the server registration even when a later
            // step fails.
            connectedToRtServer = true;

            if(!MTBRTCtrlRTWrapperManager.Instance.Initialize(ClientId, false))
            {
                Log.Error("Connect(): MTBRTCtrlRTWrapperManager.Initialize() failed!");

                return false;
            }

            // Set right away so that Disconnect uninitializes the manager even when a later step
            // fails.
            wrapperManagerInitialized = true;

            if(!MTBRTCtrlRTWrapperManager.Instance.SetInterfaceType(interfaceType))
            {
                Log.ErrorFormat("Connect(): MTBRTCtrlRTWrapperManager.SetInterfaceType({0}) failed!", interfaceType);

                return false;
            }

            if(!MTBRTCtrlRTWrapperManager.Instance.SetResync(isResyncMode))
            {
                Log.ErrorFormat("Connect(): MTBRTCtrlRTWrapperManager.SetResync({0}) failed!", isResyncMode);

                return false;
            }

            if(!MTBRTCtrlRTWrapperManager.Instance.ConnectToRtSystem())
            {
                Log.Error("Connect(): MTBRTCtrlRTWrapperManager.Connect() failed!");

                return false;
            }
            isConnected = true;
            return true;
        }

        /// <summary>
        /// Undoes the steps in reverse order of Connect. Each step runs only if its flag is set, so
        /// this works after a partial Connect and on repeated calls.
        /// </summary>
        public void Disconnect()
        {
            if(wrapperManagerInitialized)
            {
                MTBRTCtrlRTWrapperManager.Instance.Uninitialize(ClientId);
                wrapperManagerInitialized = false;
            }

            if(connectedToRtServer)
            {
                MTBRTRTSConnection.Instance.DisconnectClientFromRtServer(ClientId);
                connectedToRtServer = false;
            }

            isConnected = false;
        }

        public string GetConnectedHardware()
        {
            // Returns an empty string while not connected.
            string result = string.Empty;
            if(isConnected)
            {
                MTBRTRTSConnection.IRtsHardwareInfo hardwareInfo = MTBRTRTSConnection.Instance.FoundHardwareInfo;

                using(StringWriter sw = new StringWriter())
                {
                    // one InterfaceBoard element per board: with more than one board the text is a
                    // fragment, not a document
                    using(XmlWriter writer = XmlWriter.Create(sw, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
                    {
                        // The writer is disposed before sw is read, so all of its output is
                        // flushed into sw.
                        hardwareInfo.Serialize(writer);
                    }
                    result = sw.ToString();
                }
            }
            return result;
        }
        #endregion

        #region IDisposable Member

        /// <summary>
        /// Gibt den Speicher frei, den das <see cref="MTBRTConfiguration"/> belegt.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gibt den von uns verwendeten Speicher frei
        /// </summary>
        /// <param name="disposing">True when called from Dispose</param>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(Log.IsInfoEnabled) { Log.Info("Dispose"); }
            }

            // Runs whether or not disposing is true; only the log line depends on it.
            Disconnect();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Scans the local machine's PnP devices and stops at the first match. If both cards are
        /// present, WMI's enumeration order decides which one is found.
        /// </summary>
        private bool FindInstalledInterfaceBoard(out RtInterfaceType interfaceBoard)
        {
            System.Management.ManagementScope safeguard = new System.Management.ManagementScope(@"\\" + Environment.MachineName + @"\root\CIMV2");
            System.Management.SelectQuery query = new System.Management.SelectQuery("SELECT Name,Service,HardwareID FROM Win32_PnPEntity");

            System.Management.ManagementObjectSearcher moSearcher = new System.Management.ManagementObjectSearcher(safeguard, query);
            System.Management.ManagementObjectCollection moCollection = moSearcher.Get();

            interfaceBoard = RtInterfaceType.RtInterfaceType_Unknown;

            foreach(System.Management.ManagementObject mo in moCollection)
            {
                if(null == mo) { continue; }

                System.Management.PropertyData data = mo.Properties["HardwareID"];

                // Devices without a HardwareID are skipped.
                if(null == data.Value) { continue; }

                // HardwareID usually comes back as a string array; only its first entry is
                // checked.
                string deviceId = data.IsArray ? ((string[])data.Value)[0] : data.Value.ToString();

                if(deviceId.Contains("VEN_10EE&DEV_0303"))
                {
                    interfaceBoard = RtInterfaceType.RtInterfaceType_Controller;

                    Log.InfoFormat("FindInstalledInterfaceBoard(): found device id {0} => {1}", deviceId, interfaceBoard.ToString());

                    break;
                }
                else if(deviceId.Contains("VEN_10EE&DEV_0304"))
                {
                    interfaceBoard = RtInterfaceType.RtInterfaceType_AxisBoard;

                    Log.InfoFormat("FindInstalledInterfaceBoard(): found device id {0} => {1}", deviceId, interfaceBoard.ToString());

                    break;
                }
            }

            return (RtInterfaceType.RtInterfaceType_Unknown != interfaceBoard);
        }

        #endregion
    }
}
