/*
 * Wraps a device driven through a CAN-style Port object and a base class for focus mapping on a
 * focus drive. MTBCtrlCanPortDevice reads its port settings from XML in InitFromXML, and Connect
 * then claims a process ID, applies the serial settings, opens the port and hooks receive
 * handlers. Disconnect undoes these steps in reverse and releases the IDs. MTBFocusMapping puts
 * access and lock checks in front of a set of overridable hardware read and command methods. It
 * scales map points between physical units and raw values through the X, Y and focus axis scales.
 * MTBCtrlPiezoFocusInfo is a component that adds nothing to its base.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Collections;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Simulation;
using System.Reflection;
using log4net;
using log4net.Appender;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>机柜装置基类 </summary>
	public class MTBCtrlCanPortDevice : MTBCtrlDevice
	{
        /// <summary>
        /// Logger for this class; InitFromXML writes its entry trace only when debug logging is
        /// enabled.
        /// </summary>
        private static readonly log4net.ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 端口类型
        /// </summary>
        private CZCom_PortType m_PortType;
        /// <summary>
        /// 端口号
        /// </summary>
		protected int m_PortNo;
        /// <summary>
        /// 端口波特率
        /// </summary>
        private int m_PortBaud;
        /// <summary>
        /// 端口地址
        /// </summary>
        private string m_PortAddr;
        /// <summary>
        /// Hardware handshake flag, passed to the port as bHandshake on Connect; it stays true
        /// unless an RS232, USB or USBHID configuration sets it.
        /// </summary>
        private bool m_RTSCTS;
        /// <summary>
        /// Serial data bits; -1 means not configured, and Connect then leaves the port's own
        /// setting alone.
        /// </summary>
        private int m_DataBits;
        /// <summary>
        /// Parity as a PORT_PARITY_Enum value, or -1 when not configured or when the letter in
        /// RS232Settings is not one of n, o, e, m, s.
        /// </summary>
        private int m_Parity;
        /// <summary>
        /// Stop bits as a PORT_STOPBITS_Enum value, or -1 when not configured or when the text is
        /// not "1", "1.5" or "2".
        /// </summary>
        private int m_StopBits;
        /// <summary>
        /// Set only by CreateSimulationDevice; it stays null until that has run.
        /// </summary>
        private MTBSimBase m_SimulationDevice;
        /// <summary>
        /// Can
        /// </summary>
		protected short m_CanProcID;
        /// <summary>
        /// Can通讯模式
        /// </summary>
		protected ProcessIDs m_ProcessIDs;
        /// <summary>
        ///  Can端口
        /// </summary>
        protected Port m_CanPort;
        /// <summary>
        /// can节点地址
        /// </summary>
		protected int m_CanNodeAddress;
        /// <summary>
        /// 节点延迟硬件方面控制节点速率
        /// </summary>
        protected int m_SubbusDelay;
        /// <summary>
        /// 当前Can节点对应总线参数
        /// </summary>
        protected int m_BusSelect;
		
		/// <summary>该构造函数由XML-Configuration调用. </summary>
		public MTBCtrlCanPortDevice( MTBCtrlRoot root ) : base( root )
		{
			// -1 in the serial fields, the node address, the subbus delay and the bus select means
			// "not given in the configuration"; later code tests for -1 before using them.
			m_IsControllableDevice = true;
			m_PortType = CZCom_PortType.CZCom_PortType_None;
			m_PortAddr = "";
			// The port object exists from construction, so CanPort is non-null even before Connect
			// or for port type None.
			m_CanPort = new PortClass();
            m_CanNodeAddress = -1;
            m_RTSCTS = true;
            m_DataBits = -1;
            m_Parity = -1;
            m_StopBits = -1;
            m_SubbusDelay = -1;
            m_BusSelect = -1;
		}
        /// <summary>can节点地址</summary>
		public override int CanNodeAddress
		{
			// Stays -1 when the CanNode attribute is present but empty.
			get { return m_CanNodeAddress; }
		}


		/// <summary>返回模拟设备 (装置存在的情况下)</summary>
		public override IMTBSimDevice SimulationDevice
		{
			// Null until CreateSimulationDevice has built the simulation object.
			get { return m_SimulationDevice; }
		}

        /// <summary>
        /// Filled by Connect from the port, and reset to 0 by Disconnect; Disconnect uses 0 to tell
        /// that there is nothing to release.
        /// </summary>
        public override short CanProcID
        {
            get { return m_CanProcID; }
        }

        /// <summary>
        /// Null until the first Connect with a port type other than None.
        /// </summary>
        public override ProcessIDs CanProcIDs
        {
            get { return m_ProcessIDs; }
        }
		
		/// <summary>返回Can端口 (装置存在的情况下) </summary>
		public override Port CanPort
		{
			// Returns the object created in the constructor, whether or not it is connected.
			get { return m_CanPort; }
		}

		/// <summary>
		/// Stays None until InitFromXML has parsed a PortType attribute.
		/// </summary>
		protected CZCom_PortType PortType
		{
			get { return m_PortType; }
		}

        /// <summary>
        /// Set only for RS232; for the other port types it keeps its previous value.
        /// </summary>
        protected int PortBaud
        {
            get { return m_PortBaud; }
        }

        /// <summary>
        /// Empty string unless the port type is USB, USBHID or Ethernet, where it takes the
        /// PortBaudAddr attribute.
        /// </summary>
        protected string PortAddr
        {
            get { return m_PortAddr; }
        }

		/// <summary>
		/// Computed from the configured port type, so a device set to port type None reports false
		/// here.
		/// </summary>
		public override bool IsControllableDevice { get { return (PortType != CZCom_PortType.CZCom_PortType_None); } }

        /// <summary>
        /// -1 unless the node carries a BusSelect attribute, which is read as a hex string.
        /// </summary>
        public int BusSelect
        {
            get { return m_BusSelect; }
        }

        /// <summary>
        /// Builds an assembly-qualified name that pins the class to the MTBSimulation assembly, at
        /// the same version as the running entry assembly. sClassName must be the full type name
        /// inside that assembly. Because throwOnError is true, an unknown name or a missing
        /// assembly throws instead of returning null.
        /// </summary>
        public virtual Type GetSimulationDeviceType(string sClassName)
        {
            string strPath = string.Format("{0},MTBSimulation , Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488",
                sClassName,Assembly.GetEntryAssembly().GetName().Version);
            return Type.GetType(strPath, true);
        }

        protected override void CreateSimulationDevice(XmlNode node)
        {
            // The SimulationClass child element is required; if it is missing, the indexer returns
            // null and reading InnerXml throws.
            string strType = node["SimulationClass"].InnerXml;
            Type classType = GetSimulationDeviceType(strType);
            // The simulation class needs a public constructor taking exactly these eight values in
            // this order, or Activator throws. The values are the port fields as they stand when
            // this runs.
            Object[] constructorParms = new Object[] { m_PortType, m_PortNo, m_PortBaud, m_RTSCTS, m_PortAddr, m_DataBits, m_Parity, m_StopBits };
            m_SimulationDevice = (MTBSimBase)Activator.CreateInstance(classType, constructorParms);
            // The optional Simulation child element carries settings for the simulation object
            // itself.
            if (node["Simulation"] != null)
            {
                m_SimulationDevice.InitFromXML(node["Simulation"]);
            }
        }

		/// <summary>Initialisiert das Objekt (server-seitig). </summary>
		public override void InitFromXML( XmlNode node, MTBCtrlIdent toCompare )
		{
			// A null node leaves every field and the base class untouched.
			if( node == null ) return;
            if (log.IsDebugEnabled)
            {
                log.Debug("InitFromXML");
            }
			try
			{
				String strNode;
				// CanNode, PortType, PortNo, PortBaudAddr and RTSCTS are required attributes. A
				// missing one makes the indexer return null, and the resulting exception becomes
				// the configuration error below.
				strNode = node.Attributes["CanNode"].InnerXml;
				if( !String.IsNullOrEmpty( strNode ) ) 
					m_CanNodeAddress = Int32.Parse( strNode );

                // SubbusDelay is read from a child element, not an attribute, and only when that
                // element exists.
                if( node["SubbusDelay"] != null ) 
                    m_SubbusDelay= Int32.Parse( node["SubbusDelay"].InnerXml );

				strNode = node.Attributes["PortType"].InnerXml;
                string strPortNo = node.Attributes["PortNo"].InnerXml;
                // PortBaudAddr is read as a baud rate for RS232 and as an address for USB, USBHID
                // and Ethernet.
                string str2 = node.Attributes["PortBaudAddr"].InnerXml;
                string strRTSCTS = node.Attributes["RTSCTS"].InnerXml;
                string strRS232Settings = string.Empty;
                if (node.Attributes["RS232Settings"] != null)
                {
                    strRS232Settings = node.Attributes["RS232Settings"].InnerXml;
                }
                // BusSelect is optional and given in hex; MTBTool converts it, and the result is
                // cast to a signed int.
                if (node.Attributes["BusSelect"] != null)
                    m_BusSelect = (Int32)MTBTool.UInt32FromHexString(node.Attributes["BusSelect"].InnerXml);
				// PortNo must parse as an integer for every port type, including None.
				m_PortNo = Int32.Parse( strPortNo );
				// The port type text is matched exactly and case-sensitively. Any other value
				// throws "Invalid port type" and is then wrapped as a configuration error.
				switch( strNode )
				{
                    case "RS232": 
                        m_PortType = CZCom_PortType.CZCom_PortType_RS232;
					    m_PortBaud = Int32.Parse( str2 );
                        // RS232Settings is comma-separated as data bits, parity letter and stop
                        // bits, and any field may be left out or empty. For example, "8,e,2" gives
                        // data bits 8, EVENPARITY and TWOSTOPBITS, while "7" sets only the data
                        // bits.
                        if (strRS232Settings.Length > 0)
                        {
                            string[] split = strRS232Settings.Split(',');
                            // A non-numeric data-bits field makes Int32.Parse throw, which becomes
                            // the configuration error.
                            if (split.Length >= 1 && split[0].Length > 0)
                            {
                                m_DataBits = Int32.Parse(split[0]);
                            }
                            if (split.Length >= 2 && split[1].Length > 0)
                            {
                                // An unknown parity letter falls through without a match and
                                // leaves m_Parity at -1.
                                switch (split[1])
                                {
                                    case "n":
                                        m_Parity = (Int32)PORT_PARITY_Enum.NOPARITY;
                                        break;
                                    case "o":
                                        m_Parity = (Int32)PORT_PARITY_Enum.ODDPARITY;
                                        break;
                                    case "e":
                                        m_Parity = (Int32)PORT_PARITY_Enum.EVENPARITY;
                                        break;
                                    case "m":
                                        m_Parity = (Int32)PORT_PARITY_Enum.MARKPARITY;
                                        break;
                                    case "s":
                                        m_Parity = (Int32)PORT_PARITY_Enum.SPACEPARITY;
                                        break;
                                }
                            }
                            if (split.Length >= 3 && split[2].Length > 0)
                            {
                                // Stop bits are compared as text, so "1.0" or "2.0" match nothing
                                // and leave m_StopBits at -1.
                                switch (split[2])
                                {
                                    case "1":
                                        m_StopBits = (Int32)PORT_STOPBITS_Enum.ONESTOPBIT;
                                        break;
                                    case "1.5":
                                        m_StopBits = (Int32)PORT_STOPBITS_Enum.ONE5STOPBITS;
                                        break;
                                    case "2":
                                        m_StopBits = (Int32)PORT_STOPBITS_Enum.TWOSTOPBITS;
                                        break;
                                }
                            }
                        }
                        // Boolean.Parse accepts only "true" or "false" (any letter case); other
                        // text throws and becomes the configuration error.
                        m_RTSCTS = Boolean.Parse(strRTSCTS);
                        break;
                    case "USB": 
                        m_PortType = CZCom_PortType.CZCom_PortType_USB;
                        m_RTSCTS = Boolean.Parse(strRTSCTS);		// PortBaud wird nicht gebraucht, wohl aber PortAddr
                        m_PortAddr = str2;
                        break;
                    case "USBHID": 
                        m_PortType = CZCom_PortType.CZCom_PortType_HID;
                        m_RTSCTS = Boolean.Parse(strRTSCTS);		// PortBaud wird nicht gebraucht, wohl aber PortAddr
                        m_PortAddr = str2;
                        break;
                    // Ethernet ignores the RTSCTS attribute, so m_RTSCTS keeps its value from the
                    // constructor, but the attribute must still be present because it is read
                    // above.
                    case "Ethernet":
                        m_PortType = CZCom_PortType.CZCom_PortType_Ethernet;
                        m_PortAddr = str2;
                        break;
                    // None ignores the baud/address text and the handshake flag; PortNo has still
                    // been parsed.
                    case "None":
                        m_PortType = CZCom_PortType.CZCom_PortType_None;
                        break;
                    default: 
                        throw new Exception("Invalid port type");
				}
			}
			catch( Exception e )
			{
				// Every failure in the block above becomes one MTBException with the ErrConfigFile
				// code and the device name; the first exception is kept as the inner exception.
				throw( new MTBException( MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.ErrConfigFile, e, "Device \"" + Name + "\"" ));
			}

			// The base class initialises after the port fields are set, and the change check below
			// reads ConfigurationHasChanged only after the base call.
			base.InitFromXML( node, toCompare );

            MTBCtrlCanPortDevice toCompareEx = null;
			if (toCompare != null)
			{
				// toCompare must be an MTBCtrlCanPortDevice here, or the cast throws
				// InvalidCastException.
				toCompareEx = (MTBCtrlCanPortDevice )toCompare;
			}
			// Compares against the previous configuration only if a previous one is given and the
			// base has not already flagged a change. Any difference in address, port or serial
			// settings then marks the configuration as changed.
			if (toCompare != null && !ConfigurationHasChanged)
			{
                if (m_CanNodeAddress != toCompareEx.m_CanNodeAddress
                    || m_PortType != toCompareEx.m_PortType
                    || m_PortNo != toCompareEx.m_PortNo
                    || m_PortBaud != toCompareEx.m_PortBaud
                    || m_DataBits != toCompareEx.m_DataBits
                    || m_Parity != toCompareEx.m_Parity
                    || m_StopBits != toCompareEx.m_StopBits
                    || m_RTSCTS != toCompareEx.m_RTSCTS
                    || m_PortAddr != toCompareEx.m_PortAddr
                    || m_BusSelect != toCompareEx.m_BusSelect)
                {
                    ConfigurationHasChanged = true;
				}
			}
		}

		/// <summary>指示是否实现了硬件连接 (或虚拟连接) </summary>
		public override bool IsConnected
		{
			get
			{
				if (m_CanPort != null)
				{
					return (m_CanPort.IsConnected);
				}
				else
				{
					return false;
				}
			}
		}

        /// <summary>
        /// Opens the port synchronously with the current process ID. RS232 connects with the baud
        /// rate, and every other type connects with the address. ConnectedPortNo reports the port
        /// number or USB product ID that actually worked, and 0 on failure.
        /// </summary>
        protected virtual bool ConnectToPort(int ConfiguredPortNo, out int ConnectedPortNo)
		{
			bool flag;
            ConnectedPortNo = 0;
            if (m_PortType == CZCom_PortType.CZCom_PortType_RS232)
            {
                // ConnectSync can return true while the port is still not connected or not ready,
                // so all three conditions are tested below.
                flag =  m_CanPort.ConnectSync( m_CanProcID, m_PortType, (int)ConfiguredPortNo, m_PortBaud);
            }
            else
            {
				flag =  m_CanPort.ConnectSync(m_CanProcID, m_PortType, (int)ConfiguredPortNo, m_PortAddr);
            }
			// Only USB has a fallback. On failure it tries the alternative product IDs that the
			// configuration lists for the configured number; every other port type simply returns
			// false.
			if (!flag || !m_CanPort.IsConnected || !m_CanPort.IsConnectionReady)
			{
                // USB-Ports 
                if (m_PortType == CZCom_PortType.CZCom_PortType_USB)
                {
                    MTBCtrlRoot root = Root;
                    int[] alternativeUSBProductIDs = root.Configuration.GetAlternativeUSBProductIDs(ConfiguredPortNo);
                    if (alternativeUSBProductIDs != null)
                    {
                        // The IDs are tried in list order and the first one that connects and is
                        // ready wins. For example, with configured 5 and alternatives {7, 9}, if 7
                        // fails and 9 works, ConnectedPortNo becomes 9.
                        for (int i = 0; i < alternativeUSBProductIDs.Length; i++)
                        {
                            flag = m_CanPort.ConnectSync(m_CanProcID, m_PortType, (int)alternativeUSBProductIDs[i], m_PortAddr);
                            if (!flag || !m_CanPort.IsConnected || !m_CanPort.IsConnectionReady)
                            {
                                // Resets flag so that running out of alternatives returns false,
                                // even when ConnectSync itself reported success for a port that
                                // was not ready.
                                flag = false; // nochmal explizit: wegen false==m_CanPort.IsConnectionReady;
                                continue;
                            }
                            else
                            {
                                flag = true;
                                ConnectedPortNo = alternativeUSBProductIDs[i];
                                break;
                            }
                        }
                    }
                }
			}
            else
            {
                // The configured number worked on the first attempt.
                ConnectedPortNo = ConfiguredPortNo;
            }
            // Connect uses only this result and ignores which port number answered.
            return flag;
		}

        /// <summary>The handlers of this device and its components hooked to the port's receive events.</summary>
        private ArrayList m_CanHandlers = new ArrayList();

        /// <summary>Opens the port: process IDs, port settings, connect, receive events to the components.</summary>
        public override bool Connect()
        {
            // The base class must connect first; if it refuses, no process ID is taken and the
            // port is not touched.
            if (!base.Connect())
                return false;
            // A device without a port counts as connected, but m_CanProcID stays 0, so Disconnect
            // later skips all port teardown.
            if (m_PortType == CZCom_PortType.CZCom_PortType_None)
                return true;
            // The process ID must be obtained before ConnectToPort, because ConnectSync sends it
            // with the connection request.
            m_CanProcID = m_CanPort.GetProcID();
            m_ProcessIDs = new ProcessIDs(m_CanPort);
            // Serial settings are pushed to the port only when configured; -1 leaves the port's
            // own defaults in place.
            if (m_DataBits != -1)
                m_CanPort.DataBits = (short)m_DataBits;
            if (m_Parity != -1)
                m_CanPort.Parity = (sbyte)m_Parity;
            if (m_StopBits != -1)
                m_CanPort.StopBits = (short)m_StopBits;
            m_CanPort.bHandshake = m_RTSCTS;
            int connectedPortNo;
            // On failure the process ID already taken stays in m_CanProcID, and Disconnect
            // releases it when it is non-zero.
            if (!ConnectToPort(m_PortNo, out connectedPortNo))
            {
                // The device stays in the configuration, but it is not available.
                m_Accessibility &= ~(MTBAccessibility.Available | MTBAccessibility.Simulated);
                TraceConfigChanged("Connect to communication port", "port not connected", m_UniqueName);
                return false;
            }
            // The error handler is hooked only after a successful connect.
            m_CanPort.Error += new _IPortEvents_ErrorEventHandler(OnCanError);
            ArrayList targets = new ArrayList(m_Components.Values);
            // The device itself is hooked first, followed by each of its components.
            targets.Insert(0, this);
            foreach (object target in targets)
            {
                // Each target may provide a handler for the asynchronous event, the synchronous
                // event, both, or neither; targets without a handler are skipped.
                HookCanHandler(target, "OnCanMessageReceived", typeof(_IPortEvents_ReceivedCANMessageEventHandler));
                HookCanHandler(target, "OnCanMessageReceivedSync", typeof(_IPortEvents_ReceivedCANMessageSyncEventHandler));
            }
            return true;
        }

        /// <summary>
        /// Binds a target's handler method to one of the port's two receive events by name, through
        /// reflection, so components can take part without implementing an interface.
        /// </summary>
        private void HookCanHandler(object target, string methodName, Type handlerType)
        {
            MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Only a method with exactly eight parameters is used, and anything else is skipped
            // without error. If the parameter types still do not fit the delegate type,
            // CreateDelegate throws.
            if (method == null || method.GetParameters().Length != 8)
                return;
            // The delegate is bound to this specific target instance, which can be a private
            // method of a component.
            Delegate handler = Delegate.CreateDelegate(handlerType, target, method);
            if (handler is _IPortEvents_ReceivedCANMessageEventHandler)
                m_CanPort.ReceivedCANMessage += (_IPortEvents_ReceivedCANMessageEventHandler)handler;
            else
                m_CanPort.ReceivedCANMessageSync += (_IPortEvents_ReceivedCANMessageSyncEventHandler)handler;
            // The exact delegate instance is kept, because Disconnect must pass that same instance
            // to remove the subscription.
            m_CanHandlers.Add(handler);
        }

        /// <summary>Closes the port and gives the process IDs back.</summary>
        public override bool Disconnect()
        {
            // Port teardown runs only if Connect obtained a process ID, so a second call, or a
            // call for port type None, goes straight to the base.
            if (m_CanProcID != 0)
            {
                foreach (Delegate handler in m_CanHandlers)
                {
                    if (handler is _IPortEvents_ReceivedCANMessageEventHandler)
                        m_CanPort.ReceivedCANMessage -= (_IPortEvents_ReceivedCANMessageEventHandler)handler;
                    else
                        m_CanPort.ReceivedCANMessageSync -= (_IPortEvents_ReceivedCANMessageSyncEventHandler)handler;
                }
                // Clearing the list makes sure a later Connect does not remove stale delegates a
                // second time.
                m_CanHandlers.Clear();
                // A freshly created delegate removes the earlier subscription, because delegates
                // compare equal when their target and method are the same.
                m_CanPort.Error -= new _IPortEvents_ErrorEventHandler(OnCanError);
                // The order is: disconnect the port with the process ID, return the process IDs
                // object to the server, then release the process ID itself.
                m_CanPort.Disconnect(m_CanProcID);
                m_ProcessIDs.ReleaseToServer();
                m_CanPort.ReleaseProcID(m_CanProcID);
                // Resets the marker that Disconnect and CanProcID rely on.
                m_CanProcID = 0;
            }
            // The base class is disconnected in every case, after the port.
            return base.Disconnect();
        }

        /// <summary>
        /// 由can发生器调用
        /// </summary>
        /// <param name="errorNmbr">错误号</param>
        /// <param name="procID">发生错误的通道</param>
        /// <param name="errorStr">错误信息</param>
        private void OnCanError(CZCom_Error errorNmbr, short procID, string errorStr)
        {
            // The localized "errCan" text is prefixed to the port's message, followed by the error
            // number in brackets.
            string strLanguage = MTBResource.Instance.GetResString("errCan");
            strLanguage += errorStr + " (" + errorNmbr + ")";
            // Port errors are reported as MTB errors with the MTBCtrlCommandError code.
            OnMTBError(MTBExceptionCode.MTBCtrlCommandError, strLanguage);
        }
		/// <summary>Sendet einen Befehl. </summary>
        public override bool Send(string message)
		{
            // A null or empty message returns false without contacting the port.
            if (String.IsNullOrEmpty(message))
            {
                return false;
            }
			// Sending needs either hardware or local control access; with neither, the call
			// returns false instead of throwing.
			if( (Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None )
				return false;

			// The port result is returned unchanged, tagged with this device's process ID.
			return m_CanPort.Send(message, m_CanProcID);			
		}
	}

    /// <summary>
    /// Focus-mapping front end for one focus drive. Public methods check access (HardwareControl or
    /// LocalControl) and locking on the owning focus. They then call protected Read... and ...Cmd
    /// methods, which by default do nothing and return Off, false, 0, an empty list or a pair of
    /// Int32.MinValue values. Each overload without a clientID uses IsLocked, and each overload
    /// with one uses IsLockedForOtherClient.
    /// </summary>
    public class MTBFocusMapping : MarshalByRefObject, IMTBFocusMapping
    {
        /// <summary>
        /// The owning focus supplies the access rights, the lock state, the monitoring flag, the
        /// unique name for events and the focus position scale.
        /// </summary>
        protected MTBCtrlContinual m_OwnerFocus;
        /// <summary>
        /// Cached on/off state, updated by StartMonitoring, and by GetMappingOnOff when the focus
        /// is not monitoring.
        /// </summary>
        protected MTBOnOff m_OnOff;
        /// <summary>
        /// Cached mapping mode. It decides whether the first coordinate of each map point is scaled
        /// with the X or the Y axis, so it must be current before points are read or written.
        /// </summary>
        protected MTBFocusMappingMode m_MappingMode;
        /// <summary>
        /// Filled by InitFromHardware; until then it is 0, so every entry index counts as out of
        /// range.
        /// </summary>
        protected int m_MaxMappingPositionListLength;
        protected MTBCtrlAxis m_XAxis;
        protected MTBCtrlAxis m_YAxis;

        /// <summary>
        /// Starts with mapping Off and mode MappingOff. Until the mode is read from hardware, the
        /// first point coordinates are scaled with the Y axis.
        /// </summary>
        public MTBFocusMapping(MTBCtrlContinual focus, MTBCtrlAxis xAxis, MTBCtrlAxis yAxis)
        {
            m_OwnerFocus = focus;
            m_XAxis = xAxis;
            m_YAxis = yAxis;
            m_OnOff = MTBOnOff.Off;
            m_MappingMode = MTBFocusMappingMode.MappingOff;
        }

        public event MTBFocusMappingOnOffChangedHandler MTBFocusMappingOnOffChangedEvent;

        /// <summary>
        /// Fires only when the new state differs from the cached m_OnOff. Callers must therefore
        /// raise the event before storing the new value, or nothing fires.
        /// </summary>
        protected void OnMappingOnOffChanged(MTBOnOff onOff)
        {
            if (onOff == m_OnOff)
            {
                return;
            }
            if (MTBFocusMappingOnOffChangedEvent != null)
            {
                // Each subscriber is called separately through AsyncHelper under the focus's
                // unique name.
                foreach (MTBFocusMappingOnOffChangedHandler handler in MTBFocusMappingOnOffChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_OwnerFocus.UniqueName, handler, onOff);
                    }
                    catch (Exception ex)
                    {
                        // A subscriber that makes the dispatch throw is removed from the event and
                        // the exception is traced; the other subscribers are still called.
                        MTBFocusMappingOnOffChangedEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBFocusMappingOnOffChangedEvent);
                    }
                }
            }
        }

        public event MTBFocusMappingModeChangedHandler MTBFocusMappingModeChangedEvent;

        /// <summary>
        /// Works like OnMappingOnOffChanged but compares with and notifies about the cached mapping
        /// mode.
        /// </summary>
        protected void OnMappingModeChanged(MTBFocusMappingMode mode)
        {
            if (mode == m_MappingMode)
            {
                return;
            }
            if (MTBFocusMappingModeChangedEvent != null)
            {
                foreach (MTBFocusMappingModeChangedHandler handler in MTBFocusMappingModeChangedEvent.GetInvocationList())
                {
                    try
                    {
                        AsyncHelper.FireAndForget(m_OwnerFocus.UniqueName, handler, mode);
                    }
                    catch (Exception ex)
                    {
                        MTBFocusMappingModeChangedEvent -= handler;
                        AsyncHelper.TraceEventException(ex, MTBFocusMappingModeChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// The Read... and ...Cmd methods below are the hardware hooks that a derived class
        /// overrides. These defaults report mapping off, an empty list and failure for every
        /// command.
        /// </summary>
        protected virtual MTBOnOff ReadMappingOnOff()
        {
            return MTBOnOff.Off;
        }

        protected virtual bool SetMappingOnOffCmd(MTBOnOff onOff)
        {
            return false;
        }

        protected virtual MTBFocusMappingMode ReadMappingMode()
        {
            return MTBFocusMappingMode.MappingOff;
        }

        protected virtual bool SetMappingModeCmd(MTBFocusMappingMode mappingMode)
        {
            return false;
        }

        protected virtual int ReadMaxMappingPositionListLength()
        {
            return 0;
        }

        protected virtual int ReadMappingPositionListLength()
        {
            return 0;
        }

        protected virtual ArrayList ReadMappingPositionList()
        {
            return new ArrayList();
        }

        protected virtual bool SetMappingPositionListCmd(ArrayList unscaledList)
        {
            return false;
        }

        /// <summary>
        /// A pair of Int32.MinValue values is the marker for "no entry", which the list methods
        /// below also use to recognise the end of a list.
        /// </summary>
        protected virtual int[] ReadMappingPositionListEntry(int index)
        {
            return new int[] { Int32.MinValue, Int32.MinValue };
        }

        protected virtual bool SetMappingPositionListEntryCmd(int index, int[] entry)
        {
            return false;
        }

        protected virtual bool ClearMappingPositionListCmd()
        {
            return false;
        }

        protected virtual bool ActivateFocusMapCmd()
        {
            return false;
        }

        /// <summary>
        /// Returning null gives this remoting object an unlimited lifetime, so the proxy held by a
        /// client does not expire.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override Object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Reads the maximum list length once and caches it; entry methods and the list length cap
        /// depend on this having run.
        /// </summary>
        public virtual bool InitFromHardware()
        {
            m_MaxMappingPositionListLength = ReadMaxMappingPositionListLength();
            return true;
        }

        /// <summary>
        /// Reads the current state and mode and raises a change event for each one that differs
        /// from the cached value, before updating the cache.
        /// </summary>
        public virtual void StartMonitoring()
        {
            MTBOnOff mappingOnOff = ReadMappingOnOff();
            OnMappingOnOffChanged(mappingOnOff);
            m_OnOff = mappingOnOff;

            MTBFocusMappingMode mappingMode = ReadMappingMode();
            OnMappingModeChanged(mappingMode);
            m_MappingMode = mappingMode;
        }

        public MTBOnOff GetMappingOnOff()
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            // While the focus is monitoring, the cached value is trusted; otherwise it is read
            // from hardware, with the event raised before the cache is updated.
            if (!m_OwnerFocus.IsMonitoring)
            {
                MTBOnOff mappingOnOff = ReadMappingOnOff();
                OnMappingOnOffChanged(mappingOnOff);
                m_OnOff = mappingOnOff;
            }
            return m_OnOff;
        }

        public bool SetMappingOnOff(MTBOnOff onOff)
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            // This overload refuses whenever the focus is locked, whatever client holds the lock.
            if (m_OwnerFocus.IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }
            return SetMappingOnOffCmd(onOff);
        }

        public bool SetMappingOnOff(string clientID, MTBOnOff onOff)
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            // This overload refuses only if a client other than clientID holds the lock.
            if (m_OwnerFocus.IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }
            return SetMappingOnOffCmd(onOff);
        }

        public MTBFocusMappingMode GetMappingMode()
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            // Same read-or-cache rule as GetMappingOnOff; this is one of the places where the
            // cached mode that decides X or Y scaling is refreshed.
            if (!m_OwnerFocus.IsMonitoring)
            {
                MTBFocusMappingMode mappingMode = ReadMappingMode();
                OnMappingModeChanged(mappingMode);
                m_MappingMode = mappingMode;
            }
            return m_MappingMode;
        }

        public bool SetMappingMode(MTBFocusMappingMode mappingMode)
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            if (m_OwnerFocus.IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }
            return SetMappingModeCmd(mappingMode);
        }

        public bool SetMappingMode(string clientID, MTBFocusMappingMode mappingMode)
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            if (m_OwnerFocus.IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }
            return SetMappingModeCmd(mappingMode);
        }

        /// <summary>
        /// Returns the cached value from InitFromHardware without an access check.
        /// </summary>
        public int MaxMappingPositionListLength
        {
            get { return m_MaxMappingPositionListLength; }
        }

        /// <summary>
        /// Read from hardware on each access, after the access check.
        /// </summary>
        public int MappingPositionListLength
        {
            get 
            {
                if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
                {
                    throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
                }
                return ReadMappingPositionListLength(); 
            }
        }

        /// <summary>
        /// Converts each raw pair into physical values in the given unit. Element 0 uses the X axis
        /// scale in XMapping or XYMapping mode and the Y axis scale in any other mode, and element
        /// 1 always uses the focus scale.
        /// </summary>
        public ArrayList GetMappingPositionList(string unit)
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            ArrayList unscaledList = ReadMappingPositionList();
            ArrayList list = new ArrayList();
            for (int i = 0; i < unscaledList.Count; i++)
            {
                Double[] item = new Double[2];
                // The hardware hook must deliver int[2] items, or the cast throws.
                int[] unscaledItem = (int[])unscaledList[i];
                if (m_MappingMode == MTBFocusMappingMode.XMapping || m_MappingMode == MTBFocusMappingMode.XYMapping)
                {
                    item[0] = m_XAxis.PositionScales[unit].GetScaledValue(unscaledItem[0]);
                }
                else
                {
                    item[0] = m_YAxis.PositionScales[unit].GetScaledValue(unscaledItem[0]);
                }
                item[1] = m_OwnerFocus.PositionScales[unit].GetScaledValue(unscaledItem[1]);
                list.Add(item);
            }
            return list;
        }

        public bool SetMappingPositionList(ArrayList list, string unit)
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            if (m_OwnerFocus.IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }
            // Passes "MTBServer" as the client ID after the general lock check; the overload then
            // repeats the access check and applies its own lock check to that ID.
            return SetMappingPositionList("MTBServer", list, unit);
        }

        public bool SetMappingPositionList(string clientID, ArrayList list, string unit)
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            if (m_OwnerFocus.IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }

            // Int32.MaxValue stands for "no invalid entry found".
            Int32 firstInvalidPosIndex = 0x7fffffff;
            for (int i = 0; i < list.Count; i++)
            {
                Double[] item = (Double[])list[i];
                // An entry with either coordinate equal to Int32.MinValue ends the list, so it and
                // everything after it are not sent.
                if (item[0] == Int32.MinValue || item[1] == Int32.MinValue)
                {
                    firstInvalidPosIndex = i;
                    break;
                }
            }
            // If a marker was found, the length is the marker's index; otherwise it is the list
            // count capped at the hardware maximum. For example, with a maximum of 10, 15 valid
            // points send 10, while 6 points with a marker at index 3 send 3.
            Int32 dataListLength = (firstInvalidPosIndex < 0x7fffffff) ? firstInvalidPosIndex : Math.Min(list.Count, m_MaxMappingPositionListLength);

            ArrayList unscaledList = new ArrayList();
            // Each item must be a double[2]. Element 0 is converted to a raw value with the X or Y
            // scale, chosen by the cached mode as in GetMappingPositionList, and element 1 with
            // the focus scale.
            for (int i = 0; i < dataListLength; i++)
            {
                int[] unscaledItem = new int[2];
                Double[] item = (Double[])list[i];
                if (m_MappingMode == MTBFocusMappingMode.XMapping || m_MappingMode == MTBFocusMappingMode.XYMapping)
                {
                    unscaledItem[0] = m_XAxis.PositionScales[unit].GetADValue(item[0]);
                }
                else
                {
                    unscaledItem[0] = m_YAxis.PositionScales[unit].GetADValue(item[0]);
                }
                unscaledItem[1] = m_OwnerFocus.PositionScales[unit].GetADValue(item[1]);
                unscaledList.Add(unscaledItem);
            }

            // An empty result list is still passed on to the hardware hook.
            return SetMappingPositionListCmd(unscaledList);
        }

        public Double[] GetMappingPositionListEntry(int index, string unit)
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            // An index outside 0 to maximum-1 returns the pair of Int32.MinValue values instead of
            // throwing; before InitFromHardware every index is outside.
            if (index < 0 || index >= m_MaxMappingPositionListLength)
            {
                return new Double[] { Convert.ToDouble(Int32.MinValue), Convert.ToDouble(Int32.MinValue) };
            }
            int[] unscaledItem = ReadMappingPositionListEntry(index);
            // Scales the raw pair the same way as GetMappingPositionList: X or Y for element 0
            // depending on the cached mode, and the focus scale for element 1.
            return new Double[] { ((m_MappingMode == MTBFocusMappingMode.XMapping || m_MappingMode == MTBFocusMappingMode.XYMapping) ? m_XAxis.PositionScales[unit].GetScaledValue(unscaledItem[0]) : m_YAxis.PositionScales[unit].GetScaledValue(unscaledItem[0])), m_OwnerFocus.PositionScales[unit].GetScaledValue(unscaledItem[1]) };
        }

        public bool SetMappingPositionListEntry(int index, Double[] entry, string unit)
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            if (m_OwnerFocus.IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }
            // Uses the "MTBServer" client ID after the general lock check, as
            // SetMappingPositionList does.
            return SetMappingPositionListEntry("MTBServer", index, entry, unit);
        }

        public bool SetMappingPositionListEntry(string clientID, int index, Double[] entry, string unit)
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            if (m_OwnerFocus.IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }
            // An out-of-range index returns false before any scaling or hardware call.
            if (index < 0 || index >= m_MaxMappingPositionListLength)
            {
                return false;
            }
            int[] unscaledItem = new int[2];
            // entry must hold two values; element 0 is scaled with the X or Y axis depending on
            // the cached mode, and element 1 with the focus.
            if (m_MappingMode == MTBFocusMappingMode.XMapping || m_MappingMode == MTBFocusMappingMode.XYMapping)
            {
                unscaledItem[0] = m_XAxis.PositionScales[unit].GetADValue(entry[0]);
            }
            else
            {
                unscaledItem[0] = m_YAxis.PositionScales[unit].GetADValue(entry[0]);
            }
            unscaledItem[1] = m_OwnerFocus.PositionScales[unit].GetADValue(entry[1]);
            return SetMappingPositionListEntryCmd(index, unscaledItem);
        }

        /// <summary>
        /// Clears the list in hardware; this overload refuses whenever the focus is locked.
        /// </summary>
        public bool ClearMappingPositionList()
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            if (m_OwnerFocus.IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }
            return ClearMappingPositionListCmd();
        }

        /// <summary>
        /// Clears the list in hardware unless a client other than clientID holds the lock.
        /// </summary>
        public bool ClearMappingPositionList(string clientID)
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            if (m_OwnerFocus.IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }
            return ClearMappingPositionListCmd();
        }

        /// <summary>
        /// Activates the stored map in hardware after the access check and the general lock check.
        /// </summary>
        public bool ActivateFocusMap()
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            if (m_OwnerFocus.IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"), MTBExceptionCode.Locked);
            }
            return ActivateFocusMapCmd();
        }

        /// <summary>
        /// Activates the stored map after the access check, unless a client other than clientID
        /// holds the lock.
        /// </summary>
        public bool ActivateFocusMap(string clientID)
        {
            if ((m_OwnerFocus.Accessibility & (MTBCtrlAccessibility.HardwareControl | MTBCtrlAccessibility.LocalControl)) == MTBCtrlAccessibility.None)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"), MTBExceptionCode.NotControllable);
            }
            if (m_OwnerFocus.IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"), MTBExceptionCode.WrongLockingID);
            }
            return ActivateFocusMapCmd();
        }
    }

    /// <summary>
    /// A component of a device that only passes the device to its base constructor and adds no
    /// state or behaviour.
    /// </summary>
    internal class MTBCtrlPiezoFocusInfo : MTBCtrlComponent
    {
        public MTBCtrlPiezoFocusInfo(MTBCtrlDevice device)
            : base(device)
        {
        }
    }
}
