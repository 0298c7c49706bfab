using System;
using System.Collections;
using System.Threading;
using System.Xml;

using ZENLELIO.MTB.Api;

using log4net;

namespace ZENLELIO.MTB.MicControl
{


	/// <summary>
	/// Filter module with two filter wheels and three shutters. Lock, unlock and monitoring calls
	/// on the module are passed to every registered part in m_Components.
	/// </summary>
	internal class MTBCtrlFilterModuleMac : MTBCtrlComponent
	{
        #region Data Members
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private bool			m_bIsInitialized;
		private bool			m_bInitializationFailed;
		protected int			m_ModuleAddress;
		private string			m_ModuleIdentification;
		private float			m_FirmwareVersion;
		private DateTime		m_FirmwareDate;
		private byte			m_Switches;
		private string          m_ModuleType;
		//Device has components: Filterwheel1, Filterwheel2, Shutter1 - Shutter3
		private MTBCtrlFilterChangerMac	m_Filterwheel1;
		private MTBCtrlFilterChangerMac	m_Filterwheel2;
		private MTBCtrlShutterMac		m_Shutter1;
		private MTBCtrlShutterMac		m_Shutter2;
		private MTBCtrlShutterMac		m_Shutter3;

		/// <summary>
		/// Keys are "shutter1".."shutter3" and "filterwheel1"/"filterwheel2". SortedList.Add throws
		/// on a duplicate key, so two parts with the same index make Init throw.
		/// </summary>
		protected SortedList			m_Components;

		// Monitoring section:
		private byte	m_ShutterStatusByte;
		private byte	m_ModuleStatusByte;
		private byte	m_Filterwheel2StatusByte;


		// time when the module changed to busy
		private DateTime m_TimeBusyStarted;

		/// <summary>
		/// Wheels and shutters use separate locks so the position poll and the status poll never
		/// wait on each other. Parts reach them through FilterwheelSyncObject and
		/// ShutterSyncObject.
		/// </summary>
		object			m_FilterwheelSyncObject;
		object			m_ShutterSyncObject;
		#endregion Data Members

		public MTBCtrlFilterModuleMac(MTBCtrlDevice device)
			: base(device)
		{
            m_IsCan29 = false;
			m_ModuleType = "";
			m_Components = new SortedList();

			m_bIsInitialized			= false;
			m_bInitializationFailed		= false;

			m_ShutterStatusByte			= 0;
			m_ModuleStatusByte			= 0;
			m_Filterwheel2StatusByte	= 0;
			m_TimeBusyStarted			= DateTime.UtcNow;
			m_FilterwheelSyncObject		= new object();
			m_ShutterSyncObject			= new object();
		}

		#region Initializatioin
		/// <summary>
		/// Initialization of this instance from XML data.
		/// </summary>
		/// <param name="node">XML node to read the configuration data from.</param>
		/// <param name="toCompare">Object that also contains configuration data but read from other source.</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			if(log.IsDebugEnabled)
			{
				log.Debug("InitFromXML");
			}
			base.InitFromXML(node, toCompare);

            base.InitSimulationComponent(node, m_Device.SimulationDevice, (short)((MTBCtrlCanPortDevice)m_Device).CanNodeAddress);

            if (null != toCompare)
			{
				MTBCtrlFilterModuleMac compareData = (MTBCtrlFilterModuleMac) toCompare;
			}
		}
 
		/// <summary>
		/// Init the instance with all found configuration data
		/// </summary>
		public override void Init()
		{
			base.Init();

			m_ModuleAddress = ((MTBCtrlCanPortDevice)m_Device).CanNodeAddress;

			//register all components from composite.
			for(int ii = 0, count = m_Device.GetComponentCountFullConfig(); ii < count; ++ii)
			{
				MTBCtrlComponent component = (MTBCtrlComponent)m_Device.GetComponentFullConfig(ii);

				// register shutter components by their index in the register list:
				if(component is MTBCtrlShutterMac)
				{
					MTBCtrlShutterMac shutter = (MTBCtrlShutterMac)component;

					// An index outside 1..3 flags the configuration as changed and leaves Init at
					// once. Later parts stay unregistered and none gets its Module link.
					switch(shutter.ShutterIndex)
					{
						case 1:
							m_Shutter1 = shutter;
							m_Components.Add("shutter1", shutter);
							break;
						case 2:
							m_Shutter2 = shutter;
							m_Components.Add("shutter2", shutter);
							break;
						case 3:
							m_Shutter3 = shutter;
							m_Components.Add("shutter3", shutter);
							break;
						default:
							base.ConfigurationHasChanged = true;
							return;
					}
				}
				else if(component is MTBCtrlFilterChangerMac)
				{
					MTBCtrlFilterChangerMac changer = (MTBCtrlFilterChangerMac)component;

					switch(changer.FilterwheelIndex)
					{
						case 1:
							m_Filterwheel1 = changer;
							m_Components.Add("filterwheel1", changer);
							break;
						case 2:
							m_Filterwheel2 = changer;
							m_Components.Add("filterwheel2", changer);
							break;
						default:
							base.ConfigurationHasChanged = true;
							return;
					}
				}
			}

			// Every stored part must be an MTBCtrlChangerMac, or this cast throws. Parts reach the
			// module through this back-link.
			for(int ii = 0; ii < m_Components.Count; ++ii)
			{
				((MTBCtrlChangerMac)(m_Components.GetByIndex(ii))).Module = this;
			}
		}
		#endregion Initializatioin

		/////////////////////////////////////////////////////////////////////
		// Perform init of hardware (functions with direct access on hardware)
		/////////////////////////////////////////////////////////////////////
		#region Hardware functions

		/// <summary>
		/// Performes an initialization of this component from the hardware.
		/// </summary>
		/// <returns>
		/// True if initialization was successfully done
		/// False otherwise, also if initialization of XML configuration failed
		/// </returns>
		public override bool InitFromHardware()
		{
			// Initialization runs at most once. After a failure the sticky flag makes every later
			// call return false until it is cleared.
			if(m_bIsInitialized)
			{
				return true;
			}
			
			if(m_bInitializationFailed)
			{
				// Return false if initialization has failed before.
				// Clear flag m_bInitializationFailed if you want to
				// redo the initialization.
				return false;
			}
			
			m_bInitializationFailed = false;

			// Call base class method first. It will do all the stuff concerning delayed initialization
			// and return false if there is no intialization necessary.
			// If the method returns false do nothing more.
			if(false == base.InitFromHardware())
			{
				return false;
			}

			// Only addresses 17..21 are accepted. This path does not set the failure flag, so the
			// next call checks again.
			if(!(17<=m_ModuleAddress && 21>=m_ModuleAddress))
			{
				return false;
			}
			try
			{
				// Up to two tries to read an identification that contains "EFILS". A busy module
				// gets 11.5 s to finish its movement before the next try.
				for(int nIndex = 0; nIndex < 2; ++nIndex)
				{
					// Read identification of module type
					if(false == ((MTBCtrlDeviceMac)m_Device).ReadModuleInfo((byte)m_ModuleAddress, out m_ModuleIdentification, out m_Switches, out m_FirmwareVersion, out m_FirmwareDate))
					{
						base.ConfigurationHasChanged = true;
						m_bInitializationFailed = true;
						return false;
					}

					if(m_ModuleIdentification.Contains("EFILS"))
					{
						// successful
						break;
					}
					else
					{
						// something wrong with communication, try again after a short wait:
						if((byte)MTBMacRetStatus.BUSY == DoReadModuleStatusByte())
						{
							Thread.Sleep(TimeSpan.FromMilliseconds(11500));	// module busy: wait for the pending movement to end
						}

					}
				}

				// Both tries done without a match: mark the configuration changed and fail for
				// good.
				if(!m_ModuleIdentification.Contains("EFILS"))
				{
					base.ConfigurationHasChanged = true;
					m_bInitializationFailed = true;
					return false;
				}
				// For MAC6000 ReadCANModuleInfo must be called before.
				if(m_Device.GetApplicationName() == "MAC6000")
				{
					// Read module firmware date
					byte[] retData;
					// The date reply needs at least four bytes: day, month, then a little-endian
					// year (bytes 0x10, 0x02 give 16 + 2*256 = 528). An out-of-range day or month
					// makes the DateTime constructor throw, which the catch below turns into a
					// failed init.
					if(((MTBCtrlDeviceMac)m_Device).MAC6000SendReadCommand((byte)m_ModuleAddress, 0x54, 2, new byte[0], out retData)
						&& 4 <= retData.Length)
					{
						int day		= retData[0];
						int month	= retData[1];
						int year	= retData[2] + 256*retData[3];
						DateTime firmwareDate = new DateTime(year, month, day);
						string firmwareDateString = firmwareDate.ToString("d", System.Globalization.DateTimeFormatInfo.InvariantInfo);
					}

					// Read module identification digits and letters
					retData = null;
					if(((MTBCtrlDeviceMac)m_Device).MAC6000SendReadCommand((byte)m_ModuleAddress, 0x54, 4, new byte[0], out retData)
						&& 4 <= retData.Length)
					{
						// The pair is taken from reply bytes 2 and 1, in that order. Any other
						// pair leaves ModuleType empty, so filter wheel 2 is later read from the
						// module status byte.
						int Digit0	= retData[2];
						int Digit1	= retData[1];
						if(Digit0 == 0x51 && Digit1 == 0x0A)
						{
							m_ModuleType = "DC";
						}
						else if (Digit0 == 0x50 && Digit1 == 0x09)
						{
							m_ModuleType = "ST";
						}
					}

					// Check if reference movement is performed and stop operation if true
					if((byte)MTBMacRetStatus.BUSY == DoReadModuleStatusByte())
					{
						Thread.Sleep(TimeSpan.FromMilliseconds(2000));	// wait for motor to settle down

						if((byte)MTBMacRetStatus.BUSY == DoReadModuleStatusByte())
						{
							if(((MTBCtrlDeviceMac)m_Device).LowLevelStopMotor((byte)m_ModuleAddress))
							{
								Thread.Sleep(TimeSpan.FromMilliseconds(100));	// wait for motor to stop
							}
						}
					}
				}
				else
				{
					// If device ID is not MAC6000, the filter module is treated as ST
					m_ModuleType = "ST";
				}

				// These reads come after any stop above, so the cached bytes reflect the settled
				// module.
				m_ModuleStatusByte			= DoReadModuleStatusByte();			// Module status byte: busy / error / position reached & position

				// Status of filterwheel 2 depends on module type
				if(m_ModuleType == "DC")										// L-DCC2 module
				{
					m_Filterwheel2StatusByte = DoReadFilterwheel2StatusByte();	// Module status byte for filterwheel 2
				}
				else															// ST 9 / ST 10 (only one filterwheel component in same byte as shutters)
				{
					m_Filterwheel2StatusByte = m_ModuleStatusByte;				// Module status byte for filterwheel 2
				}
				ReadShutterStatusByte();
			}
			catch(Exception)
			{
				// The failure flag set here makes every later call return false without touching
				// the hardware. The exception is still passed to the caller.
				base.ConfigurationHasChanged = true;
				m_bInitializationFailed = true;
				base.TraceConfigChanged("Communication error", "", "");
				throw;
			}

			if(!m_bInitializationFailed)
			{
				m_bIsInitialized = true;
			}

			return m_bIsInitialized;
		}
		#endregion Hardware functions


		#region Consumer Management

		/// <summary>
		/// Start of monitoring for specified clientID for the whole module.
		/// </summary>
		/// <param name="clientID">Identification of a host application (client).</param>
		/// <returns>True if monitoring for the device has not been already enabled</returns>
		public override bool StartMonitoring(string clientID)
		{
			// Parts are started only when the module itself accepted the client, so a repeated
			// start does not reach them twice.
			if(!base.StartMonitoring(clientID))
			{
				return false;
			}

			// start also for all components:
			for(int ii = 0; ii < m_Components.Count; ++ii)
			{
				((MTBCtrlBase)(MTBCtrlComponent)m_Components.GetByIndex(ii)).StartMonitoring(clientID);
			}
			return true;
		}

		/// <summary>
		/// Stop of monitoring for specified clientID for the whole module.
		/// </summary>
		/// <param name="clientID">Identification of a host application (client).</param>
		/// <returns>True if the module had been previously monitored.</returns>
		public override bool StopMonitoring(string clientID)
		{
			if(!base.StopMonitoring(clientID))
			{
				return false;
			}

			// stop also for all components:
			for(int ii = 0; ii < m_Components.Count; ++ii)
			{
				((MTBCtrlBase)(MTBCtrlComponent)m_Components.GetByIndex(ii)).StopMonitoring(clientID);
			}
			return true;
		}
		#endregion Monitoring
		#region Client Management

		/// <summary>
		/// Lock of instance to make the calling client the owner
		/// </summary>
		/// <param name="clientID">Identification of a host application (client)</param>
		/// <returns>True if instance has been successfully locked.
		///			 False otherwise</returns>
		public override bool Lock(String clientID)
		{
			// Every part gets the lock attempt whatever the module's own result. Their results are
			// ignored, and only the module's result is returned.
			bool bSucceed = base.Lock(clientID);

			for(int ii = 0; ii < m_Components.Count; ++ii)
			{
				((MTBCtrlBase)(MTBCtrlComponent)m_Components.GetByIndex(ii)).Lock(clientID);
			}

			return bSucceed;
		}
		
		/// <summary>
		/// Unlock of instance if it was locked.
		/// </summary>
		/// <param name="clientID">Identification of a host application (client)</param>
		/// <returns>True if the instance has been successfully unlocked
		///			 False otherwise</returns>
		public override bool Unlock(string clientID)
		{
			bool bSucceed = base.Unlock(clientID);

			for(int ii = 0; ii < m_Components.Count; ++ii)
			{
				((MTBCtrlBase)(MTBCtrlComponent)m_Components.GetByIndex(ii)).Unlock(clientID);
			}

			return bSucceed;
		}
		#endregion Client Management

		#region Change Monitoring


		/// <summary>
		/// Checks the change monitoring by reading the module status byte and the filterwheel positions.
		/// Then calls the change monitoring functions of the filterwheel components and adapts
		/// the own monitoring rate if the module changed between busy and idle.
		/// </summary>
		public override void DoPositionChangedMonitoring()
		{
			if(false == IsFilterwheelMonitoring())
			{
				return;
			}

			//CanPort Monitoring data has been requested

			try
			{
				// Runs under the filter wheel lock. Any exception inside is swallowed, so a failed
				// poll only skips this cycle.
				lock (FilterwheelSyncObject)
				{
					byte moduleStatusByte = 0;
					int nNewPos1 = 0;
					byte fw2StatusByte = 0;
					int nNewPos2 = 0;


					// If the module was already busy, status is read before the positions.
					// Otherwise the positions are read first and status after them. Keep the two
					// orders apart.
					if((byte)MTBMacRetStatus.BUSY == m_ModuleStatusByte)		// already busy
					{
						moduleStatusByte = DoReadModuleStatusByte();			// Module status byte: busy ? / error / position reached & position
						fw2StatusByte = moduleStatusByte;						// ST doesn't need a separate status request

						// Filter wheel 2 has its own status read only on a DC module. It is
						// skipped when the status byte is 0, which is also what a failed read
						// returns.
						if(0 != moduleStatusByte && "DC" == m_ModuleType && null != m_Filterwheel2)
						{
							fw2StatusByte = DoReadFilterwheel2StatusByte();		// LCC-2 Module needs 2nd & 3rd status byte request
						}

						// read the position if monitored:
						if(null != m_Filterwheel1)
						{
							// read the position because it might have changed and the components letter ID needs to be updated:
							//
							nNewPos1 = m_Filterwheel1.DoReadPosition();				
						}
						if(null != m_Filterwheel2)
						{
							// read the position because it might have changed and the components letter ID needs to be updated:
							//
							nNewPos2 = m_Filterwheel2.DoReadPosition();				
						}
					}
					else
					{
						// read the position if monitored:
						if(null != m_Filterwheel1)
						{
							// read the position because it might have changed and the components letter ID needs to be updated:
							//
							nNewPos1 = m_Filterwheel1.DoReadPosition();				
						}
						if(null != m_Filterwheel2)
						{
							// read the position because it might have changed and the components letter ID needs to be updated:
							//
							nNewPos2 = m_Filterwheel2.DoReadPosition();				
						}

						moduleStatusByte = DoReadModuleStatusByte();			// Module status byte: busy ? / error / position reached & position
						fw2StatusByte = moduleStatusByte;						// ST doesn't need a separate status request

						if(0 != moduleStatusByte && "DC" == m_ModuleType && null != m_Filterwheel2)
						{
							fw2StatusByte = DoReadFilterwheel2StatusByte();		// LCC-2 Module needs 2nd & 3rd status byte request
						}
					}

					DateTime utcNow		= DateTime.UtcNow;
					bool bChangedToBusy = false;
					bool bChangedToIdle = false;

					// Only changes into or out of BUSY set a flag. A change between two non-busy
					// values just updates the cache, and both flags can never be set together.
					if(moduleStatusByte != m_ModuleStatusByte)
					{
						if((byte)MTBMacRetStatus.BUSY == moduleStatusByte)
						{
							// remember the time the module became busy
							m_TimeBusyStarted = utcNow;
							bChangedToBusy = true;
						}

						if((byte)MTBMacRetStatus.BUSY == m_ModuleStatusByte)
						{
							bChangedToIdle = true;
						}

						m_ModuleStatusByte = moduleStatusByte;
					}

					m_Filterwheel2StatusByte = fw2StatusByte;

					//now perform the equal monitoring for the changers (components)
					if(null != m_Filterwheel1)
					{
						// Wheel 1 is always judged by the module status byte. Wheel 2 uses its own
						// byte, which equals the module byte unless the module is DC.
						m_Filterwheel1.DoPositionChangedMonitoring(m_ModuleStatusByte, nNewPos1);
					}

					if(null != m_Filterwheel2)
					{
						m_Filterwheel2.DoPositionChangedMonitoring(m_Filterwheel2StatusByte, nNewPos2);
					}

					// The poll rate goes to Fastest when a movement starts and back to Fast when
					// it ends.
					if(bChangedToBusy)
					{
						// now change own monitoring rate, depending on clients
						base.ChangePositionMonitoring(MTBMonitoringPriorities.High);
					}
					else
					{
						if(bChangedToIdle)
						{
							base.ChangePositionMonitoring(MTBMonitoringPriorities.Normal);
						}
					}

				}
			}
			catch(Exception)
			{
			}
		}

		public override void DoStatusMonitoring()
		{
			// check if monitoring required, skip if not:
			if(false == IsShutterMonitoring())
			{
				return;
			}

			try
			{
				// Shutters all share one status byte. It is read once and handed to each
				// registered shutter.
				lock (ShutterSyncObject)
				{
					ReadShutterStatusByte();

					//now perform it for the changers (components)
					if(null != m_Shutter1)
					{
						m_Shutter1.DoStatusByteMonitoring(m_ShutterStatusByte);
					}
					if(null != m_Shutter2)
					{
						m_Shutter2.DoStatusByteMonitoring(m_ShutterStatusByte);
					}
					if(null != m_Shutter3)
					{
						m_Shutter3.DoStatusByteMonitoring(m_ShutterStatusByte);
					}
				}
			}
			catch(Exception)
			{
			}
		}
		#endregion Change Monitoring


		public string ModuleType
		{
			get{return m_ModuleType;}
		}

        public byte ReadShutterStatusByte()
        {
            byte[] retData;
            // Command 0x73 with a one-byte reply. On failure an error is raised and the previous
            // cached value is returned unchanged.
            if (((MTBCtrlDeviceMac)m_Device).LowLevelSendReadCommand((byte)m_ModuleAddress, 0x73, 1, out retData))
            {
                return m_ShutterStatusByte = retData[0];
            }
            else
            {
                base.OnMTBError(unchecked((MTBExceptionCode)0x80041011), MTBResource.Instance.GetResString("errCanCommunication"));
            }

            return m_ShutterStatusByte;
        }

		public byte ShutterStatusByte
		{
			get{return m_ShutterStatusByte;}
		}

        public byte DoReadModuleStatusByte()
        {
            byte statusByte;
            if (((MTBCtrlDeviceMac)m_Device).LowLevelReadStatus((byte)m_ModuleAddress, out statusByte))
            {
                return statusByte;
            }
            // A failed read reports the CAN error and returns 0. Callers cannot tell this apart
            // from a real status of 0.
            base.OnMTBError(unchecked((MTBExceptionCode)0x80041011), MTBResource.Instance.GetResString("errCanCommunication"));
            return 0;
        }

        public byte DoReadFilterwheel2StatusByte()
		{
			byte fw2State;
            // Filter wheel 2 status is polled at the module address plus 10, e.g. module 17 is
            // read at 27.
            if (((MTBCtrlDeviceMac)m_Device).LowLevelReadStatus((byte)(m_ModuleAddress + 10), out fw2State))
            {
                return fw2State;
            }

            base.OnMTBError(unchecked((MTBExceptionCode)0x80041011), MTBResource.Instance.GetResString("errCanCommunication"));
			return 0;
		}


		public byte ModuleStatusByte
		{
			get{return m_ModuleStatusByte;}
		}
		// Shutter monitoring
		/// <summary>
		/// Depending on ShutterIndex monitoring will be activated for a specific shutter.
		/// Each shutter monitoring is different from others.
		/// </summary>
		/// <param name="ShutterIndex"></param>
		/// <returns></returns>
		public bool StartShutterMonitoring(int ShutterIndex)
		{
			// The monitoring key is "Shutter" plus the index, e.g. "Shutter2". IsShutterMonitoring
			// looks up the same strings, so the formats must stay alike.
			string strIndex = "Shutter" + ShutterIndex;

			if(log.IsDebugEnabled)
			{
				log.Debug("StartShutterMonitoring " + Name + " for shutter: " + ShutterIndex);
			}
			return base.StartMonitoring(strIndex);
		}
		
		/// <summary>
		/// Depending on ShutterIndex monitoring will be deactivated for a specific shutter.
		/// Each shutter monitoring is different from others.
		/// </summary>
		/// <param name="ShutterIndex"></param>
		public bool StopShutterMonitoring(int ShutterIndex)
		{
			string strIndex = "Shutter" + ShutterIndex;

			if(log.IsDebugEnabled)
			{
				log.Debug("StopShutterMonitoring " + Name + " for shutter: " + ShutterIndex);
			}
			return base.StopMonitoring(strIndex);
		}

		/// <summary>
		/// Test if a specific shutter is monitored.
		/// </summary>
		/// <returns>true if shutters are monitored</returns>
		public bool IsShutterMonitoring()
		{
			// Checks keys "Shutter1" up to and including "Shutter" + ShutterCount. Any one active
			// key is enough.
			for(int ii = 1; ii < (int)MTBCtrlMacDevices.ShutterCount + 1; ++ii)
			{
				string strIndex = "Shutter" + ii;

				if(IsMonitoringForClient(strIndex))
				{
					return true;
				}
			}

			return false;
		}

		public bool StartFilterwheelMonitoring(int ShutterIndex)
		{
			// The key is "Filterwheel" plus the given index. It must match the strings
			// IsFilterwheelMonitoring checks.
			string strIndex = "Filterwheel" + ShutterIndex;

			if(log.IsDebugEnabled)
			{
				log.Debug("StartFilterwheelMonitoring " + Name + " for filterwheel: " + ShutterIndex);
			}
			return base.StartMonitoring(strIndex);
		}
		
		public bool StopFilterwheelMonitoring(int FilterwheelIndex)
		{
			string strIndex = "Filterwheel" + FilterwheelIndex;

			if(log.IsDebugEnabled)
			{
				log.Debug("StopFilterwheelMonitoring " + Name + " for filterwheel: " + FilterwheelIndex);
			}
			return base.StopMonitoring(strIndex);
		}

		public bool IsFilterwheelMonitoring()
		{
			for(int ii = 1; ii < (int)MTBCtrlMacDevices.FilterwheelCount + 1; ++ii)
			{
				string strIndex = "Filterwheel" + ii;

				if(IsMonitoringForClient(strIndex))
				{
					return true;
				}
			}

			return false;
		}

		public object FilterwheelSyncObject
		{
			get{return m_FilterwheelSyncObject;}
		}

		public object ShutterSyncObject
		{
			get{return m_ShutterSyncObject;}
		}
	}
}
