namespace ZENLELIO.MTB.MicControl
{
	using System;
	using System.Reflection;
	using System.Timers;
	using System.Runtime.CompilerServices;
	using System.Collections;
	using System.Collections.Generic;
	using System.Xml;
	using System.ComponentModel;
	using System.Globalization;
	using System.Text;
	using System.Diagnostics;
	using log4net;
	using ZENLELIO.MTB.Api;
	using ZENLELIO.MTB.Simulation;
	using BelbeNia;
	
	/// <summary>
	/// Represents a controllable component of a Micro-scope.
	/// </summary>
	public class MTBCtrlComponent : MTBCtrlBase, IMTBComponent
	{
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected MTBCtrlDevice m_Device;
		/// <summary>
		/// Identification string assigned in a MTB-Api xml-configuration file
		/// used to access the component.
		/// </summary>
		protected string m_ID;
		/// <summary>
		/// CAN-identification of the component. 
		/// </summary>
		protected int m_CanID;
		/// <summary>
		/// component position, only valid when monitoring is stopped.
		/// </summary>
		protected int m_Position;
		/// <summary>
		/// Target position, current move command.
		/// </summary>
		protected int m_TargetPosition;
		/// <summary>
		/// Last settled position. Not necessarily equal to m_Position.
		/// </summary>
		protected int m_SettledPosition;
		/// <summary>
		/// Tells whether or not to monitor the status byte specified in m_PositionStatusByte
		/// </summary>
		protected bool m_MonitorStatusByte;
		/// <summary>
		/// Status byte to monitor to check for end of move.
		/// </summary>
		protected short m_PositionStatusByte;
		/// <summary>
		/// Determines whether or a whole byte of status information should be monitored, or only 
		/// particular bit.
		/// </summary>
		protected short m_PositionStatusBit;
		/// <summary>
		/// Status byte to monitor for motor is moving
		/// </summary>
		protected short m_MotorMoveStatusByte;
		/// <summary>
		/// List of object of type MonitorInfo, containing status-byte
		/// information on the component.
		/// </summary>
		protected ArrayList m_StatusByteInfo;
		/// <summary>
		/// Timeout for synchronous commands [ms].
		/// </summary>
		protected int m_SyncTimeout;
		/// <summary>
		/// Bitvector indicating the motorization of the component set by a 
		/// MTB-API xml-configuration file.
		/// </summary>
		protected MTBMotorization m_Motorization;

		// synchronization events of position and settle monitoring 
		/// <summary>
		/// Event to synchronize synchronous component movements
		/// </summary>
		protected System.Threading.AutoResetEvent m_SettledEvent;

		/// <summary>
		/// Number of priority positions monitorings
		/// </summary>
		protected int m_PositionHighPriorityCounter;
		/// <summary>
		/// Number of priority status monitorings
		/// </summary>
		protected int m_StatusHighPriorityCounter;
		/// <summary>
		/// Monitoring ID of the device monitoring the position of this component
		/// </summary>
		protected string m_PositionChangedMonitoringID;
		/// <summary>
		/// Monitoring ID of the device monitoring the motor moving status byte
		/// </summary>
		protected string m_MotorMoveMonitoringID;
		/// <summary>
		/// Monitoring ID of the device monitoring the status byte of this component
		/// </summary>
		protected string m_StatusMonitoringID;

		// light path informations
		/// <summary>
		/// The observation light path node to describe the light path within this component
		/// </summary>
		protected MTBLightPathNode m_ObservationPathNode;
		/// <summary>
		/// Identification string of the component, this component has been added to the lightpath.
		/// </summary>
		private string m_ObservationPredID;
		/// <summary>
		/// The transmitted light path node to describe the light path within this component
		/// </summary>
		protected MTBLightPathNode m_TransmittedLightPathNode;
		/// <summary>
		/// Identification string of the component, this component has been added to the lightpath.
		/// </summary>
		private string m_TransmLightPredID;
		/// <summary>
		/// The reflected light path node to describe the light path within this component
		/// </summary>
		protected MTBLightPathNode m_ReflectedLightPathNode;
		/// <summary>
		/// Identification string of the component, this component has been added to the lightpath.
		/// </summary>
		private string m_ReflLightPredID;
		/// <summary>
		/// Preview observation light path node
		/// </summary>
		protected MTBLightPathNode m_PreviewObservationPathNode;

		/// <summary>
		/// Identification string of the component, this component has been added to the lightpath.
		/// </summary>
		private string m_PreviewPredID;
		/// <summary>
		/// Magnification  parameters for optical magnfication <see cref="MagnificationParameters"/>
		/// </summary>
		protected MagnificationParameters m_MagnificationParameters;

		protected bool m_IsSubBus;
		/// <summary>
		/// Minimum status byte update time. If 0 then this value is upated from MTBServer configuration
		/// </summary>
		protected int m_SleepIfStatusByteChanged;
		/// <summary>
		/// The available commandset-modes (synchronous, asynchronous, listening) of the component. 
		/// This will be checked at each command send to a device.
		/// The member is a map mapping a device function (upper case) to a mode value.
		/// </summary>
		protected Dictionary<string, MTBCmdSetModes> m_AvailableCmdSetModes;
		/// <summary>
		/// Indicates the accessibility of the component and the state of the selfadjustment-procedure.
		/// </summary>
		protected MTBAccessibility m_Accessibility;
		/// <summary>
		/// Indicates, whether the component uses monitoring threads of the device.
		/// </summary>
		protected bool m_UseMonitoringThreads;

		/// <summary>
		/// Indicates if the firstSet off all is used
		/// </summary>
		protected bool m_FirstSet;
		
		/// <summary>
		/// Synchronization-Object for magnification
		/// </summary>
		protected object MagnificationParametersSynchronizer = new Object();
		
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public MTBCtrlComponent(MTBCtrlDevice device)
		{
			// Initial state: no ID, CAN ID -1, position -1 and no position status byte (-1), so
			// InitFromXML adds no status-byte monitor unless a derived class sets
			// m_PositionStatusByte to 0 or more before it runs.
			this.m_Device = device;
			this.m_ID = "";
			this.m_CanID =-1;
			this.m_Position = -1;
			// Int32.MinValue marks that no move command has set a target yet.
			this.m_TargetPosition = Int32.MinValue;
			this.m_PositionStatusByte = -1;
			this.m_PositionStatusBit = -1;
			this.m_StatusByteInfo = new ArrayList();
			// Default synchronous timeout of 2000 ms; the CmdSetTimeout element in the
			// configuration replaces it.
			this.m_SyncTimeout=2000;
			this.m_Motorization = MTBStandardAPI.MTBMotorization_NONE; 
			this.m_SettledEvent = new System.Threading.AutoResetEvent(false);
			this.m_ObservationPathNode = new MTBLightPathNode(this);
			this.m_TransmittedLightPathNode = new MTBLightPathNode(this);
			this.m_ReflectedLightPathNode = new MTBLightPathNode(this);
			this.m_PreviewObservationPathNode = new MTBLightPathNode(this);
			this.m_ObservationPredID="";
			this.m_TransmLightPredID="";
			this.m_ReflLightPredID="";
			this.m_MagnificationParameters = MagnificationParameters.Default();
			// -1 is passed unchanged into MonitorInfo when no SleepIfStatusByteChanged element is
			// configured.
			this.m_SleepIfStatusByteChanged=-1;
			this.m_AvailableCmdSetModes = new Dictionary<string,MTBCmdSetModes>();
			this.m_Accessibility = MTBStandardAPI.MTBAccessibility_UNKNOWN;
			this.m_UseMonitoringThreads=true;
			// The interval is counted in 10 ms units, so 100 means a 1000 ms monitoring interval.
			MonitoringInterval = 100;
		}
        
		#region Public Properties
		/// <summary>
		/// Returns the identification string of this component. Defined 
		/// in the MTB-Api xml-configuration file.
		/// </summary>
		public String ID
		{
			get {return this.m_ID;}
		}

		/// <summary>
		/// Returns the CAN-identification of this component. 
		/// </summary>
		public int CanID
		{
			get {return this.m_CanID;}
		}

		/// <summary>
		/// Returns the device this component belongs to..
		/// </summary>
		public MTBCtrlDevice Device
		{
			get {return this.m_Device;}
		}

		/// <summary>
		/// Gets or sets the ObservationPredID, identifying the predecessor of this component in the observation light path
		/// </summary>
		public string ObservationPredID
		{
			get {return this.m_ObservationPredID;}
			set {this.m_ObservationPredID = value;}
		}

		/// <summary>
		/// Gets or sets the ReflLightPredID, identifying the predecessor of this component in the reflected light path
		/// </summary>
		public string ReflLightPredID
		{
			get {return this.m_ReflLightPredID;}
			set {this.m_ReflLightPredID = value;}
		}

		/// <summary>
		/// Gets or sets the TransmLightPredID, identifying the predecessor of this component in the transmitted light path
		/// </summary>
		public string TransmLightPredID
		{
			get {return this.m_TransmLightPredID;}
			set {this.m_TransmLightPredID = value;}
		}

		/// <summary>
		/// Gets the target position, target of the current move
		/// </summary>
		public int TargetPosition
		{
			get {return this.m_TargetPosition;}
		}

		/// <summary>
		/// Gets the magnification parameters
		/// </summary>
		public MagnificationParameters MagnificationParameters
		{
			get {return this.m_MagnificationParameters;}
		}

		/// <summary>
		/// Devive monitoring interval [MonitoringInterval * 10ms]
		/// </summary>
		public Byte MonitoringInterval
		{
			get;
			set;
		}
		#endregion

		#region (Protected) Methods

		/// <summary>
		/// Returns the asynchronous/synchronous mode for a device command
		/// </summary>
		/// <returns>True if synchronous</returns>
		protected virtual bool DoSynchronous(MTBCmdSetModes mode, int timeout)
		{
			// Only the sync bit of the mode matters; without it the method returns true at once
			// and does not wait.
			if ((mode & MTBStandardAPI.MTBCmdSetModeSync) > 0)
			{
				bool doStartStop = false;
				// If nobody is monitoring, nothing would signal the settled event, so monitoring
				// is started just for this wait under the "MTBServer" client and stopped again
				// afterwards.
				if (!IsMonitoring) 
				{
					// Int32.MinValue matches no real position, so any position update after the
					// restart counts as a change.
					m_Position = Int32.MinValue;
					StartMonitoring("MTBServer");
					doStartStop = true;
				}
                // A negative timeout selects the component's own m_SyncTimeout; zero is passed on
                // and only checks the event without waiting.
                bool retVal = m_SettledEvent.WaitOne((timeout >= 0 ? timeout : m_SyncTimeout), false);
                if (doStartStop)
                {
                    this.StopMonitoring("MTBServer");
                }

				// On timeout the priority is lowered to Normal. This undoes one High request that
				// the caller made for the move, because the settled path that would otherwise undo
				// it never ran.
				if (!retVal) 
				{
					log.ErrorFormat("Timeout in synchronous command for {0}", Name);
					ChangePositionMonitoring(MTBMonitoringPriorities.Normal);
					return false;
				}

			}

			return true;
		}

		/// <summary>
		/// Informs the parent device, that this component has been removed
		/// </summary>
		public void RemoveLightPathNode() 
		{
			// The parent's magnification is read before the nodes are removed, because after
			// Remove the predecessor can no longer be reached. If the predecessor is not a
			// component, the default parameters are passed on.
			MagnificationParameters magnParams = MagnificationParameters.Default();
			object comp = this.m_ObservationPathNode.GetPredecessor().CtrlComponent;
			if (comp is MTBCtrlComponent)
			{
				magnParams = ((MTBCtrlComponent)comp).m_MagnificationParameters;
			}
			
			this.m_ObservationPathNode.Remove();
			this.m_TransmittedLightPathNode.Remove();
			this.m_ReflectedLightPathNode.Remove();
			this.m_PreviewObservationPathNode.Remove();
			// Successors are reached through the observation and preview nodes of this component,
			// so this call only reaches what those nodes still list after Remove.
			UpdateTotalMagnification(magnParams);
		}

		/// <summary>
		/// Updates the the total magnification within the component lookup tables. 
		/// </summary>
		/// <param name="magnParams">New magnification parameters</param>
		public virtual void UpdateTotalMagnification(MagnificationParameters magnParams) 
		{
			// The same parameters are pushed down recursively through the observation and preview
			// successors, so the whole subtree ends up with one shared MagnificationParameters
			// value. A cycle in the light path would recurse without end.
			this.m_MagnificationParameters = magnParams;

			for (int i=0;i<this.m_ObservationPathNode.GetSuccessors().Count;i++)
			{
				object comp = ((MTBLightPathNode.NodeInfo)this.m_ObservationPathNode.GetSuccessors()[i]).CtrlComponent;
				if (comp is MTBCtrlComponent)
				{
					((MTBCtrlComponent)comp).UpdateTotalMagnification(magnParams);
				}
			}
			for (int i=0;i<this.m_PreviewObservationPathNode.GetSuccessors().Count;i++)
			{
				object comp =  ((MTBLightPathNode.NodeInfo)this.m_PreviewObservationPathNode.GetSuccessors()[i]).CtrlComponent;
				if (comp is MTBCtrlComponent)
				{
					((MTBCtrlComponent)comp).UpdateTotalMagnification(magnParams);
				}
			}
		}

		/// <summary>
		/// Initializes the simulation.
		/// </summary>
		/// <param name="node">XML-Node containing configuration information.</param>
		protected void InitSimulationComponent( XmlNode node, params object[] arguments)
		{
            // Simulation objects are only created for a simulated device that has a
            // SimulationClass element; in every other case the method does nothing.
            if (!m_Device.Simulated)
                return;
            if (node == null)
                return;
            if (node["SimulationClass"] == null)
                return;
            string name = node["SimulationClass"].InnerXml;
            // A type name without an assembly part is looked up in the MTBSimulation assembly.
            if (!name.Contains(",")) name += ",MTBSimulation";
            // The simulation assembly must be strong-named with the given token and have the same
            // version as the entry assembly, otherwise Type.GetType throws (throwOnError is true).
            string viewerType = String.Format("{0}, Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488", name, Assembly.GetEntryAssembly().GetName().Version);
            Type objectType = Type.GetType(viewerType, true);
            object comp;
            if (log.IsDebugEnabled)
            {
                StringBuilder str = new StringBuilder();
                for (int i = 0; i < arguments.Length; i++)
                {
                    // A null entry in arguments throws here, but only when debug logging is on.
                    str.Append(arguments[i].ToString() + ", ");
                }
                log.Debug("Class: " + name + "Arguments: " + str.ToString());
            }
            // The constructor is chosen from the runtime types of arguments, so the order and
            // types given by the derived class must match a constructor of the simulation class.
            comp = Activator.CreateInstance(objectType, arguments);
            if (node["Simulation"] != null)
            {
                ((IMTBSimComponent)comp).InitFromXML(node["Simulation"]);
            }
            m_Device.SimulationDevice.AddComponent(comp);
		}

		#region Virtual Functions
		
		/// <summary>
		/// Virtual function, when the component position changed. Just before the internal position is changed
		/// </summary>
		/// <param name="position"> new position</param>
		public virtual void OnPositionChanged(int position)
		{
		}

		/// <summary>
		/// Internal position has been changed (Invoked by monitoring thread)
		/// </summary>
		/// <param name="position">The new position</param>
		public virtual void UpdatePosition(int position) 
		{
			// Derived classes are notified while m_Position still holds the old value, so they can
			// compare the old and new position.
			OnPositionChanged(position);
			m_Position = position;
		}

		/// <summary>
		/// Virtual function, when the component position has settled. Just before the internal position is changed
		/// </summary>
		/// <param name="position">New position</param>
		public virtual void OnPositionSettled(int position)
		{
		}

		/// <summary>
		/// Internal position has settled. (Invoked by monitoring thread)
		/// </summary>
		/// <param name="position">The new position</param>
		public virtual void UpdateSettled(int position) 
		{
			// A settle also counts as a position change, so OnPositionChanged runs first.
			// m_SettledPosition is updated last, so OnPositionSettled still sees the previous
			// settled value.
			UpdatePosition(position);
			OnPositionSettled(position);
			m_SettledPosition = position;
		}

		#endregion

		#endregion

		#region IMTBComponent

		/// <summary>The SettledEvent member is used to synchronize synchronous component movement.
		/// </summary>
		public System.Threading.AutoResetEvent SettledEvent 
		{
			get {return m_SettledEvent;}
		}

		/// <summary>
		/// Changes the monitoring speed of the position status byte.
		/// If the device has an individiual monitoring thread for the position status byte it will be sped up
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void ChangePositionMonitoring(MTBMonitoringPriorities priority)
		{
			// High and Normal requests are reference-counted. Only the first High request and the
			// Normal request that brings the count back to 0 reach the device. Example: High,
			// High, Normal, Normal causes two device calls, one at the first High and one at the
			// last Normal. An unmatched Normal request is ignored.
			if (!this.IsMonitoring) return;

			if (priority == MTBMonitoringPriorities.High)
			{
				m_PositionHighPriorityCounter++;
				if (m_PositionHighPriorityCounter > 1) return;
			}
			else
			{
				if (m_PositionHighPriorityCounter > 0)
					m_PositionHighPriorityCounter--;
				else
					return;
				if (m_PositionHighPriorityCounter > 0) return;
			}

			// In status-byte mode there is no own position monitoring ID, so the change is sent
			// with an empty ID.
			if (m_MonitorStatusByte && m_StatusByteInfo.Count >  0)
			{
				m_Device.ChangeMonitoring(String.Empty,priority);
			}
			else
			{
				m_Device.ChangeMonitoring(m_PositionChangedMonitoringID,priority);
			}
		}

		/// <summary>
		/// Changes the monitoring speed of the position status byte.
		/// If the device has an individiual monitoring thread for the position status byte it will be sped up
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public  void ChangeStatusMonitoring(MTBMonitoringPriorities priority)
		{
			// Same reference counting as in ChangePositionMonitoring, applied to the status
			// monitoring ID.
			if (!this.IsMonitoring) return;
				
			if (priority == MTBMonitoringPriorities.High)
			{
				m_StatusHighPriorityCounter++;
				if (m_StatusHighPriorityCounter > 1) return;
			}
			else
			{
				if (m_StatusHighPriorityCounter > 0)
					m_StatusHighPriorityCounter--;
				else
					return;
				if (m_StatusHighPriorityCounter > 0) return;
			}
			m_Device.ChangeMonitoring(m_StatusMonitoringID,priority);
		}

		/// <summary>
		/// Sends a write-message to the device with the components CAN address.
		/// </summary>
		/// <param name="cmdClass">Command-class.</param>
		/// <param name="cmdNr">Command number.</param>
		/// <param name="cmdSubNr">Command sub number.</param>
		/// <param name="data">Data</param>
		/// <returns><c>True</c> if successful, else <c>False</c>.</returns>
		public bool SendMessage(short cmdClass ,short cmdNr ,short cmdSubNr, object data)
		{
            return SendMessage(cmdClass, cmdNr, cmdSubNr, null, data);
		}

		/// <summary>
		/// Sends a write-message to the device with the components CAN address.
		/// </summary>
		/// <param name="cmdClass">Command-class.</param>
		/// <param name="cmdNr">Command number.</param>
		/// <param name="cmdSubNr">Command sub number.</param>
		/// <param name="data">Data</param>
		/// <param name="procID">The can device procID. If null, then the default will be taken</param>
		/// <returns><c>True</c> if successful, else <c>False</c>.</returns>
		public bool SendMessage(short cmdClass ,short cmdNr ,short cmdSubNr, short? procID, object data)
		{
		    // Only CAN port devices can send messages; for any other device, or when it is not
		    // connected, the call returns false without sending.
		    if(!(m_Device is MTBCtrlCanPortDevice))
		        return false;
			if (!m_Device.IsConnected) return false;

			MTBCtrlCanPortDevice device = ((MTBCtrlCanPortDevice)m_Device);
			bool res = true;
			// The CAN frame format, 29-bit or 11-bit identifier, is chosen from the m_IsCan29
			// flag.
			CZCom_MessageType type = m_IsCan29 ? CZCom_MessageType.CZCom_MessageType_CAN29 : CZCom_MessageType.CZCom_MessageType_CAN11;
			// On a sub-bus the component's CAN ID is added as the sub-address; otherwise the
			// message goes to the device node directly.
			if (m_IsSubBus)
			{
				res = device.CanPort.SendMessageSubbus( 
					type, 
					(short)device.CanNodeAddress, 
					(short)16, 
					(short)m_CanID, 
                    cmdClass, 
					cmdNr, 
					cmdSubNr, 
					procID ?? device.CanProcID, data);
			}
			else
			{
				res = device.CanPort.SendMessage(
                    type, 
                    (short)device.CanNodeAddress, 
                    (short)16,
                    cmdClass,
                    cmdNr, cmdSubNr, 
                    procID ?? device.CanProcID, 
                    data);
			}
			return res;
		}

		/// <summary>
		/// Sends a read-message to the device with the components CAN address. 
		/// If timout&gt;0, the command will be queued by the MTB-Server
		/// at high-speed(timout[ms]/4).
		/// </summary>
		/// <param name="cmdClass">Command-class.</param>
		/// <param name="cmdNr">Command number.</param>
		/// <param name="cmdSubNr">Command sub number.</param>
		/// <param name="data">Data.</param>
		/// <param name="answer">Answer from device.</param>
		/// <param name="timeout">If greather than 0, then command will be send as a syschronous command.
		/// Timeout in ms in which the command must have executed. </param>
		/// <returns><c>True</c> if successful, else <c>False</c>.</returns>
		public bool SendReadMessage(short cmdClass ,short cmdNr ,short cmdSubNr, Object data, out Object answer, int timeout=0)
		{
			// answer is set to null first, so every early return leaves a defined out value.
			answer = null;
		    if (!(m_Device is MTBCtrlCanPortDevice))
		        return false;
			if (!m_Device.IsConnected) return false;
			
			MTBCtrlCanPortDevice device = ((MTBCtrlCanPortDevice)m_Device);
			bool res = true;
			// 29-bit messages pass the data object and the timeout through.
			if (m_IsCan29)
			{
				if (m_IsSubBus)
				{
					res = device.CanPort.SendReadCan29MsgSubbus(
						(short)(m_CanID),
						(short)(device.CanNodeAddress),
						(short)16,
						cmdClass, cmdNr, cmdSubNr,
						data, out answer, device.CanProcID, timeout);
				}
				else
				{
					res = device.CanPort.SendReadCan29Msg(
                        (short)(device.CanNodeAddress),
                        (short)16,
                        cmdClass, cmdNr, cmdSubNr,
						data, out answer, device.CanProcID, timeout);
				}
			}
			else
			{
				String strAnswer;
				// For 11-bit messages the data must be a string; any other type throws
				// InvalidCastException. The timeout is not passed on in this case.
				String strData = (String)data;
				if (m_IsSubBus)
				{
					res = device.CanPort.SendReadCan11MsgSubbus(
                        (short)(device.CanNodeAddress),
                        (short)16,
                        (short)(m_CanID), strData, out strAnswer, device.CanProcID);
				}
				else
				{
					res = device.CanPort.SendReadCan11Msg(
                        (short)(device.CanNodeAddress),
                        (short)16,
                        strData, out strAnswer, device.CanProcID);
				}
				answer = strAnswer;
			}
			return res;
		}

		/// <summary>
		/// Returns a special xml command for start service history read actions
		/// </summary>
		/// <returns></returns>
		public virtual string GetServiceHistoryXMLCmd()
		{
			return String.Empty;
		}
		
		/// <summary>
		/// Client-MTB-Manager of the controlled device.
		/// </summary>
		public override ZENLELIO.MTB.ClientLayer.MTBClientManager MTBClientMgr
		{
			get { return m_Device.MTBClientMgr; }
		}

		#endregion

		#region MTBCtrlBase

		/// <summary>
		/// Called when configuration xml node received from the request configuration request (arrow) to the MTBService.
		/// </summary>
		/// <param name="node">XML configuration node.</param>
        /// <param name="toCompare">Ident to the MTBCtrlBase object, having a configruation object, loaded from previous session</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if (node == null) 
			{
				return;
			}
			if (log.IsDebugEnabled) log.Debug("InitFromXML");
			// The component-config flag is set before parsing, so it stays set even if parsing
			// later throws.
			m_Accessibility |= MTBStandardAPI.MTBAccessibility_COMPONENTCONFIG;
			base.InitFromXML(node, toCompare);
			try
			{
				// A missing MTBId attribute throws NullReferenceException, which the catch below
				// turns into an MTBException.
				m_ID = node.Attributes["MTBId"].InnerXml;
				XmlNode xmlnode = node.Attributes["CANId"];
                if (xmlnode != null)
                {
                    // CANId is read as hexadecimal without a "0x" prefix, for example "1A" gives
                    // 26. An empty attribute gives 0.
                    m_CanID = Int32.Parse((xmlnode.InnerXml.Length>0 ? xmlnode.InnerXml : "0"),System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                xmlnode = node["MonitorStatusByte"];
                if (xmlnode != null)
                {
                    m_MonitorStatusByte = bool.Parse(xmlnode.InnerXml);
                }
                xmlnode = node["CmdSetTimeout"];
                if (xmlnode != null)
                {
                    m_SyncTimeout =  Int32.Parse(xmlnode.InnerXml);
                }
                xmlnode = node["Motorization"];
                if (xmlnode != null)
                {
                    m_Motorization = (MTBMotorization)Int16.Parse(xmlnode.InnerXml);
                }	
				xmlnode = node["SleepIfStatusByteChanged"];
				if (xmlnode != null)
				{
					m_SleepIfStatusByteChanged = Int32.Parse(xmlnode.InnerXml);
				}
				// m_PositionStatusByte is not read from this node. A derived class must set it
				// before this point for a status-byte monitor to be added. Each call adds another
				// entry.
				if (m_PositionStatusByte >= 0)
				{
					MonitorInfo info = new MonitorInfo(m_PositionStatusByte, m_PositionStatusBit,
						new MTBStatusMonitoringDelegate(DoStatusByteMonitoring), m_SleepIfStatusByteChanged);
					m_StatusByteInfo.Add(info);
				}
				xmlnode = node["ObsPredec"];
				if (xmlnode != null)
				{
					m_ObservationPredID = xmlnode.InnerXml;
				}
				xmlnode = node["TLPredec"];
				if (xmlnode != null)
				{
					m_TransmLightPredID = xmlnode.InnerXml;
				}
				xmlnode = node["RLPredec"];
				if (xmlnode != null)
				{
					m_ReflLightPredID = xmlnode.InnerXml;
				}
				xmlnode = node["PVPredec"];
				if (xmlnode != null)
				{
					m_PreviewPredID = xmlnode.InnerXml;
				}
				xmlnode = node["MonitoringInterval"];
				if (xmlnode != null)
				{
				    // Values above 255 wrap around in the byte cast, for example 300 becomes 44.
				    // Negative values also wrap.
				    MonitoringInterval = (Byte) Int32.Parse(xmlnode.InnerXml);
				}
			}
			catch (Exception ex)
			{
			    // Any parse failure, whether a bad number, bool or missing attribute, is reported
			    // as a configuration file error for this component.
			    throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBStandardAPI.MTB_E_FAIL, ex, new object[] { "Component \"" + Name + "\"" });
			}
			// Only a change in status-byte monitoring or motorization marks the configuration as
			// changed. The timeout values are copied onto the previous object, so changing them
			// does not cause a re-adjustment.
			if (toCompare != null && !ConfigurationHasChanged)
			{
				// toCompare must be a MTBCtrlComponent, otherwise the cast throws.
				MTBCtrlComponent comp = (MTBCtrlComponent)toCompare;
                if (m_MonitorStatusByte != comp.m_MonitorStatusByte || m_Motorization != comp.m_Motorization)
				{
					ConfigurationHasChanged = true;
				}
				comp.m_SyncTimeout = m_SyncTimeout;
				comp.m_SleepIfStatusByteChanged = m_SleepIfStatusByteChanged;
			}
		}

		/// <summary>
		/// Second initialization step. Called after InitFromXML.
		/// </summary>
		public override void Init()
		{
			if (log.IsDebugEnabled) log.Debug("Init");
			if (m_Device.Simulated)
			{
                // Self-adjustment is assumed here. FinishInitialization clears these flags again
                // if the configuration has changed.
                m_Accessibility |= MTBStandardAPI.MTBAccessibility_SIMSELFADJ;
			}
			else
			{
				m_Accessibility |= MTBStandardAPI.MTBAccessibility_SELFADJ;
			}
			base.Init();
			if (m_Motorization == MTBStandardAPI.MTBMotorization_NONE)
			{
				// Components without a motor use no device monitoring threads, so StartMonitoring
				// and StopMonitoring only run the base client bookkeeping for them.
				m_UseMonitoringThreads = false;
			}			

			// initialize passesd through light path nodes
			MTBCtrlComponent comp = (MTBCtrlComponent)m_Device.GetRootCtrl().GetComponentFullConfig(m_ObservationPredID);
			// Links are only made if the predecessor exists and is not this component. An empty or
			// unknown ID leaves the node without a predecessor.
			if (comp != null && comp != this)
			{
				m_ObservationPathNode.SetPredecessor(new MTBLightPathNode.NodeInfo(comp, comp.m_ObservationPathNode));
				comp.m_ObservationPathNode.AddSuccessor(new MTBLightPathNode.NodeInfo(this, m_ObservationPathNode));
			}
			comp = (MTBCtrlComponent)m_Device.GetRootCtrl().GetComponentFullConfig(m_TransmLightPredID);
			if (comp != null && comp != this)
			{
				m_TransmittedLightPathNode.SetPredecessor(new MTBLightPathNode.NodeInfo(comp, comp.m_TransmittedLightPathNode));
				comp.m_TransmittedLightPathNode.AddSuccessor(new MTBLightPathNode.NodeInfo(this, m_TransmittedLightPathNode));
			}
			comp = (MTBCtrlComponent)m_Device.GetRootCtrl().GetComponentFullConfig(m_ReflLightPredID);
			if (comp != null && comp != this)
			{
				m_ReflectedLightPathNode.SetPredecessor(new MTBLightPathNode.NodeInfo(comp, comp.m_ReflectedLightPathNode));
				comp.m_ReflectedLightPathNode.AddSuccessor(new MTBLightPathNode.NodeInfo(this, m_ReflectedLightPathNode));
			}
			// Unlike the other predecessor IDs, m_PreviewPredID is not set in the constructor, so
			// it stays null unless PVPredec is configured.
			if (m_PreviewPredID != null)
			{
				comp = (MTBCtrlComponent)m_Device.GetRootCtrl().GetComponentFullConfig(m_PreviewPredID);
				if (comp != null && comp != this)
				{
					m_PreviewObservationPathNode.SetPredecessor(new MTBLightPathNode.NodeInfo(comp, comp.m_PreviewObservationPathNode));
					comp.m_PreviewObservationPathNode.AddSuccessor(new MTBLightPathNode.NodeInfo(this, m_PreviewObservationPathNode));
				}
			}
		}

        /// <summary>
		/// Third initialization step. Called after InitFromHardware on all Component objects...
		/// </summary>
		public override bool InitFromHardware()
		{
			// base class initialization
			if (!base.InitFromHardware())
			{
				return false;
			}
			// Non-motorized components report false here even after a successful base
			// initialization.
			if (m_Motorization == MTBStandardAPI.MTBMotorization_NONE)
			{
				return false;
			}
			return true;
		}

        /// <summary>
        /// In this step, derived classes can start additional initializationroutines.
        /// </summary>
        public override bool FinishInitialization()
        {
            if (!base.FinishInitialization()) return false;

            // Self-adjustment is only kept if neither the component nor the device configuration
            // has changed and the device itself is self-adjusted. Otherwise both flags are cleared
            // and the device's self-adjustment error flag, if set, is copied.
            if (this.ConfigurationHasChanged || m_Device.ConfigurationHasChanged || (m_Device.Accessibility & (MTBStandardAPI.MTBAccessibility_SIMSELFADJ| MTBStandardAPI.MTBAccessibility_SELFADJ)) == 0)
            {
                m_Accessibility &= ~(MTBStandardAPI.MTBAccessibility_SIMSELFADJ | MTBStandardAPI.MTBAccessibility_SELFADJ);
                if ((m_Device.Accessibility & MTBStandardAPI.MTBAccessibility_ERRORSELFADJ) > 0)
                {
                    m_Accessibility |= MTBStandardAPI.MTBAccessibility_ERRORSELFADJ;
                }
            }
            else
            {
                m_Accessibility |= MTBStandardAPI.MTBAccessibility_SELFADJ;
            }
            return true;
        }

        /// <summary>
        /// Adds the passed clientID to the list of clients interested in Monitoring and starts the monitoring, 
        /// depending on the Accessibility.
        /// </summary>
        /// <param name="clientID">ClientID to add to the List of interested clients</param>
        /// 
        /// <returns>True on success, false if functon fails</returns>
        public override bool StartMonitoring(String clientID)
        {
            if (log.IsDebugEnabled) log.Debug("StartMonitoring " + this.Name + " for client: " + clientID);

            // Monitoring is refused while the component is not self-adjusted, in simulation or on
            // hardware.
            if ((m_Accessibility & (MTBStandardAPI.MTBAccessibility_SELFADJ | MTBStandardAPI.MTBAccessibility_SIMSELFADJ)) == 0)
            {
                return false;
            }

            // The base call decides whether this is the first interested client. Only then are the
            // per-component device monitors started.
            bool doStart = base.StartMonitoring(clientID);
            // Device monitoring threads are only used for 11-bit CAN components with monitoring
            // threads enabled.
            if (!m_IsCan29 && m_UseMonitoringThreads)
            {
                if (doStart)
                {
                    m_StatusMonitoringID = m_Device.StartMonitoring(m_ID, new MTBMonitoringDelegate(DoStatusMonitoring));
                }
                if (m_MonitorStatusByte && m_StatusByteInfo.Count > 0)
                {
                    // Status-byte monitoring is registered under the key client ID plus component
                    // ID, so every client registers its own entry. StopMonitoring must use the
                    // same key.
                    m_Device.StartSBMonitoring(clientID+m_ID, (MonitorInfo[])(m_StatusByteInfo.ToArray(typeof(MonitorInfo))));
                }
                else
                {
                    // The position and motor-move monitors are started once, for the first client
                    // only.
                    if (!doStart) return false;
                    m_PositionChangedMonitoringID = m_Device.StartMonitoring(m_ID, new MTBMonitoringDelegate(DoPositionChangedMonitoring));
                    m_MotorMoveMonitoringID = m_Device.StartMonitoring(m_ID, new MTBMonitoringDelegate(DoMotorMoveMonitoring));
                }
            }
            return doStart;
        }

        /// <summary>
        /// Removes the passed clientID from the list of clients interested in monitoring and stops the monitoring
        /// </summary>
        /// <param name="clientID">ClientID to add to the List of interested clients</param>
        /// 
        /// <returns>True on success, false if functon fails</returns>		
        public override bool StopMonitoring(String clientID)
        {
            if (log.IsDebugEnabled) log.Debug("StopMonitoring " + this.Name + " for client: " + clientID);

            if ((m_Accessibility & (MTBStandardAPI.MTBAccessibility_SELFADJ | MTBStandardAPI.MTBAccessibility_SIMSELFADJ)) == 0)
            {
                return false;
            }

            // The base call decides whether the last client has left. Only then are the shared
            // monitors stopped.
            bool doStop = base.StopMonitoring(clientID);
            if (!m_IsCan29 && m_UseMonitoringThreads)
            {
                if (doStop)
                {
                    // The IDs are cleared after stopping, so a repeated stop does not stop a
                    // monitor twice.
                    if (!string.IsNullOrEmpty(m_StatusMonitoringID))
                    {
                        m_Device.StopMonitoringInternal(m_StatusMonitoringID);
                        m_StatusMonitoringID = string.Empty;
                    }
                }
                if (m_MonitorStatusByte && m_StatusByteInfo.Count > 0)
                {
                    m_Device.StopSBMonitoring(clientID+m_ID, (MonitorInfo[])(m_StatusByteInfo.ToArray(typeof(MonitorInfo))));
                }
                else
                {
                    if (!doStop) return false;
                    if (!string.IsNullOrEmpty(m_PositionChangedMonitoringID))
                    {
                        m_Device.StopMonitoringInternal(m_PositionChangedMonitoringID);
                        m_PositionChangedMonitoringID = string.Empty;
                    }
                    if (!string.IsNullOrEmpty(m_MotorMoveMonitoringID))
                    {
                        m_Device.StopMonitoringInternal(m_MotorMoveMonitoringID);
                        m_MotorMoveMonitoringID = string.Empty;
                    }
                }
            }
            return doStop;
        }
		
		#endregion

		#region IMTBIdent
		#region IMTBComponent

		/// <summary>
		/// Returns the device this component belongs to.
		/// </summary>
		/// <returns></returns>
		public IMTBDevice GetDevice()
		{
			return this.m_Device;
		}
		
		/// <summary>
		/// Timeout for synchronous commands of this component.
		/// </summary>
		public int SyncTimeout
		{
			get {return m_SyncTimeout;}
			set {m_SyncTimeout =  value;}
		}

		/// <summary>
		/// Bitvector indicating the motorization of the component set by a 
		/// MTB-API xml-configuration file.
		/// </summary>
		public MTBMotorization Motorization
		{
			get {return m_Motorization;}
			set {m_Motorization = value;}
		}

		/// <summary>
		/// Observation lightpath node
		/// </summary>
		public IMTBLightPathNode ObservationPathNode
		{
			get {return m_ObservationPathNode;}
		}

		/// <summary>
		/// Reflected light lightpath node
		/// </summary>
		public IMTBLightPathNode ReflectedLightPathNode
		{
			get {return m_ReflectedLightPathNode;}
		}

		/// <summary>
		/// Preview light lightpath node
		/// </summary>
		public IMTBLightPathNode PreviewObservationPathNode
		{
			get {return m_PreviewObservationPathNode;}
		}

		/// <summary>
		/// Transmitted light lightpath node
		/// </summary>
		public IMTBLightPathNode TransmittedLightPathNode
		{
			get {return m_TransmittedLightPathNode;}
		}

		/// <summary>
		/// Returns the asysnccommand-/synccommand-/listening-mode of the functionName as enum-bitvaluse
		/// </summary>
		/// <param name="functionName">Function to check. Name is one of 'MTBxxxx call on IMTBComponent or IMTBDevice
		/// interface.</param>
		/// <returns></returns>
		public MTBCmdSetModes AvailableCmdSetModes(string functionName)
		{
			// The lookup ignores case. If a name is not found, trailing digits and underscores are
			// removed and the lookup is tried again, for example "MTBMOVE_2" becomes "MTBMOVE". If
			// neither is found, the default enum value is returned.
			functionName = functionName.ToUpperInvariant();
			MTBCmdSetModes modes;
			if (!m_AvailableCmdSetModes.TryGetValue(functionName, out modes))
			{
				functionName = functionName.TrimEnd(new char[] {'_','1','2','3','4','5','6','7','8','9','0'});
				m_AvailableCmdSetModes.TryGetValue(functionName, out modes);
			}
			return modes;
		}

		/// <summary>
		/// Get/Set Accessibility (accessibility modes, self-adjusting-mode) of the device. 
		/// </summary>
		public MTBAccessibility Accessibility 
		{
			get {return this.m_Accessibility;}
			set {m_Accessibility = value;}
		}

		#endregion
		#endregion



		#region  Monitoring delegates

		/// <summary>
		/// Once monitoring method. Will called each sendtime.
		/// </summary>
		public virtual void DoStatusMonitoring()
		{
		}

		/// <summary>
		/// Once monitoring method. Will called each time the position status byte has changed.
		/// </summary>
		/// <param name="byteNr">Number of status byte.</param>
		/// <param name="bitNr">BitNr of a single bit to monitor, if less than 0 monitor whole byte.</param>
		/// <param name="isSet">True if the bit is set, else false if cleared.</param>
		/// <param name="wasSet">True if the bit was set, else false if cleared.</param>
		public virtual void DoStatusByteMonitoring(int byteNr, int bitNr, bool isSet, bool wasSet)
		{
		}

		/// <summary>
		/// Monitoring method thread dependand on changes in the position information of the component.
		/// </summary>
		public virtual void DoPositionChangedMonitoring()
		{
		}

		/// <summary>
		/// Monitoring method thread dependand on changes in the MotorMove-Statusbyte of the component.
		/// </summary>
		public virtual void DoMotorMoveMonitoring()
		{
		}

		#endregion

		#region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (log.IsDebugEnabled) log.Debug("Dispose");
                if (disposing)
                {
                    // The settled event is only closed when disposing is true. Errors during
                    // cleanup are ignored so that base.Dispose always runs.
                    m_SettledEvent.Close();
                }
            }
            catch {}
            finally
            {
                base.Dispose(disposing);
            }
        }

		#endregion
	}
}
