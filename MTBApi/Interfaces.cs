// Interfaces of the contract ZENLELIO.MTB.Api: core, server and simulation.
// Members mirror the kernel classes that implement them (their public API), the
// hierarchy mirrors the class hierarchy.
using System;
using System.Collections;
using System.Xml;

namespace ZENLELIO.MTB.Api
{
	/// <summary>
	/// Identity shared by the tree's objects and by light path nodes: a Name, a UniqueName, and the
	/// configuration text with a flag telling whether it has changed.
	/// </summary>
	public interface IMTBIdent
	{
		bool ConfigurationHasChanged { get; }
		string GetConfiguration();
		string Name { get; }
		string UniqueName { get; }
	}

	/// <summary>
	/// Locking and monitoring are keyed by a client ID string, so one object can tell the client
	/// that holds it apart from the others. Lock, Unlock, StartMonitoring, StopMonitoring and the
	/// ForClient queries all take that ID. The four events report changes of busy, error, locking
	/// and monitoring state.
	/// </summary>
	public interface IMTBBase : IMTBIdent
	{
		string LockerClientID { get; set; }
		MTBExceptionCode LastErrorCode { get; set; }
		void DisposeClient(string clientID);
		bool RegisterClientMonitoring(string clientID);
		bool UnregisterClientMonitoring(string clientID);
		event MTBBaseBusyChangedHandler MTBBusyChangedEvent;
		event MTBBaseErrorHandler MTBErrorEvent;
		event MTBBaseLockingChangedHandler MTBLockingChangedEvent;
		event MTBBaseMonitoringChangedHandler MTBMonitoringChangedEvent;
		bool IsMonitoring { get; }
		bool IsMonitoringForClient(string clientID);
		bool StartMonitoring(string clientID);
		bool StopMonitoring(string clientID);
		bool IsLocked { get; set; }
		bool IsLockedForClient(string clientID);
		bool IsLockedForOtherClient(string clientID);
		bool Lock(string clientID);
		bool Unlock(string clientID);
		bool WaitReady(int timeout);
		bool IsBusy { get; }
	}

	/// <summary>
	/// Devices are reached two ways, each with its own count: the plain getters and the FullConfig
	/// getters. An index taken from GetDeviceCount belongs with GetDevice, and one from
	/// GetDeviceCountFullConfig belongs with GetDeviceFullConfig.
	/// </summary>
	public interface IMTBRoot : IMTBBase
	{
		bool Connect();
		void RemoveDevice(int ix);
		int GetDeviceCount();
		IMTBDevice GetDevice(int n);
		IMTBComponent GetComponent(string ID);
		int GetDeviceCountFullConfig();
		IMTBDevice GetDeviceFullConfig(int n);
		IMTBDevice GetDeviceFullConfig(string uniqueName);
		IMTBComponent GetComponentFullConfig(string ID);
		event MTBRootConfigChangedHandler MTBConfigChanged;
		string GetServiceHistoryXML();
	}

	/// <summary>
	/// A device reaches up to its root through GetRoot and down to its components by ID or index,
	/// with the same plain and FullConfig split as the root. Send and SendRead carry a raw message
	/// string; SendRead returns the answer through its out parameter beside the bool result.
	/// </summary>
	public interface IMTBDevice : IMTBBase
	{
		bool Simulated { get; }
		IMTBSimDevice SimulationDevice { get; }
		bool IsControllableDevice { get; }
		bool IsConnected { get; }
		int DisposeOrder { get; }
		float ApplicationVersion { get; }
		void RemoveComponent(string compID);
		bool Connect();
		bool Disconnect();
		IMTBComponent GetComponent(string ID);
		int GetComponentCount();
		IMTBComponent GetComponent(int index);
		IMTBComponent GetComponentFullConfig(string ID);
		int GetComponentCountFullConfig();
		IMTBComponent GetComponentFullConfig(int index);
		IMTBRoot GetRoot();
		string ServerName { get; }
		bool IsExternal { get; }
		bool SendRead(string message, out string answer);
		bool Send(string message);
		MTBAccessibility Accessibility { get; }
	}

	/// <summary>
	/// Read-only descriptor text of a device: three XML documents, plus plain strings for
	/// application, BIOS, CPU and serial number.
	/// </summary>
	public interface IMTBDescriptors
	{
		string GetGeneralInfoXML();
		string GetComponentInfoXML();
		string GetSparePartExchangeHistoryXML();
		string GetFirmwareUpdateHistoryXML();
		string GetApplicationName();
		string GetApplicationVersion();
		string GetApplicationDate();
		string GetBIOSName();
		string GetBIOSVersion();
		string GetBIOSDate();
		string GetCPUType(bool subBus);
		string GetSerialNumber();
	}

	/// <summary>
	/// An entry is addressed by a permanent flag, a block ID and an entry ID. Values travel as
	/// object, so the caller has to know each entry's type. WriteDescriptor, BeginWriteSession and
	/// EndWriteSession all take a client ID.
	/// </summary>
	public interface IMTBDescriptorIO
	{
		object ReadDescriptor(bool permanent, ushort blockID, ushort entryID);
		bool WriteDescriptor(string clientID, bool permanent, ushort blockID, ushort entryID, object data);
		bool BeginWriteSession(string clientID);
		bool EndWriteSession(string clientID);
		event MTBDescriptorIODescriptorChangedHandler MTBDescriptorChangedEvent;
	}

	/// <summary>
	/// A component belongs to one device (GetDevice). For the light path it has three settable
	/// string IDs, one each for observation, reflected light and transmitted light. It also has
	/// four IMTBLightPathNode getters, the fourth for the preview observation path.
	/// </summary>
	public interface IMTBComponent : IMTBBase
	{
		String ID { get; }
		int CanID { get; }
		string ObservationPredID { get; set; }
		string ReflLightPredID { get; set; }
		string TransmLightPredID { get; set; }
		int TargetPosition { get; }
		/// <summary>
		/// A Byte, so only values from 0 to 255 can be set.
		/// </summary>
		Byte MonitoringInterval { get; set; }
		void RemoveLightPathNode();
		IMTBDevice GetDevice();
		int SyncTimeout { get; set; }
		MTBMotorization Motorization { get; set; }
		IMTBLightPathNode ObservationPathNode { get; }
		IMTBLightPathNode ReflectedLightPathNode { get; }
		IMTBLightPathNode PreviewObservationPathNode { get; }
		IMTBLightPathNode TransmittedLightPathNode { get; }
		MTBCmdSetModes AvailableCmdSetModes(string functionName);
		MTBAccessibility Accessibility { get; set; }
	}

	/// <summary>
	/// Entry point of a client session. Login takes a culture string and hands back an ID through
	/// its out parameter. Logout, Init and every Get method take an ID string; the Get methods
	/// return the root, configuration, firmware settings, util and monitor interfaces of this file.
	/// </summary>
	public interface IMTBConnection
	{
		MTBLoggingLevel LoggingLevel { set; get; }
		string ActiveConfigurationFile { set; get; }
		void Login(string culture, out string ID);
		void Logout(string ID);
		void Init(string ID);
		IMTBRoot GetRoot(string ID);
		void Close();
		IMTBConfiguration GetConfiguration(String ID);
		IMTBFwSettings GetFwSettings(String ID);
		IMTBUtil GetUtil(String ID);
		IMTBMonitor GetMTBMonitor(String ID);
		String ID { get; }
		string MTBVersion { get; }
		string AvailableAssemblies { get; }
		string LoadedAssemblies { get; }
		string InstalledServicePacks { get; }
		event MTBConnectionPossibleHandler MTBConnectionPossibleEvent;
		event MTBConfigMismatchHandler MTBConfigMismatchEvent;
		event MTBLoggingLevelChangedEventHandler MTBLoggingLevelChangedEvent;
		bool ConfigurationHasChanged { get; }
	}

	public interface IMTBClientHeartbeat
	{
		event MTBClientHeartbeatHandler MTBClientHeartbeat;
	}

	public interface IMTBConfiguration
	{
		event MTBConfigChangedEventHandler ConfigChangedEvent;
		event MTBMonitorASCIIEventHandler MonitorASCIIEvent;
		event MTBMonitorMessageEventHandler MonitorMessageEvent;
		event MTBMonitorPIDEventHandler MonitorPIDEvent;
		event MTBMonitorRawDataEventHandler MonitorRawDataEvent;
		event MTBCanSrvReceivedCharEventHandler CanSrvReceivedCharEvent;
		event MTBCanSrvReceivedEventHandler CanSrvReceivedEvent;
		event MTBCanSrvReceivedSyncEventHandler CanSrvReceivedSyncEvent;
		event MTBCanSrvReceivedCANMessageEventHandler CanSrvReceivedCANMessageEvent;
		event MTBCanSrvReceivedCANMessageEventHandler CanSrvReceivedCANMessageSyncEvent;
		event MTBCanSrvErrorNumberEventHandler CanSrvErrorNumberEvent;
		event MTBCanSrvErrorDescriptionEventHandler CanSrvErrorDescriptionEvent;
		event MTBCanSrvErrorEventHandler CanSrvErrorEvent;
		bool IsInitialized { get; }
		bool DisposeMTB();
		void DisposeClient(string clientID);
		string ActiveConfigurationDirectory { get; }
		string ActiveConfig { get; set; }
		string ReadActiveConfiguration();
		string ReadConfiguration();
		void WriteConfiguration(string configuration);
		string ReadComponents();
		string ReadUserComponents();
		void WriteUserComponents(string components);
		void ConfigChanged();
		void ReleaseCanServer(string clientID, string instanceID);
		void ReleaseCanServerMonitor(string clientID, string instanceID);
		string ReadComponentsFile(string filename);
		void WriteComponentsFile(string contents, string filename);
		int GetComponentsFileVersion(string filename);
		int[] GetAlternativeUSBProductIDs(int originalProductID);
		/// <summary>
		/// Returns a string and fills two arrays through out parameters. CheckGetConfigurationNames
		/// pairs the arrays by index and allows the microscope array to be shorter.
		/// </summary>
		string GetConfigurationNames(out string[] configurationNames, out string[] microscopeNames);
		object GetRTConfiguration();
		/// <summary>
		/// Returns the server as object and an instance ID through the out parameter.
		/// ReleaseCanServer takes a client ID together with an instance ID, and GetCanServerMonitor
		/// pairs with ReleaseCanServerMonitor in the same way.
		/// </summary>
		object GetCanServer(string clientID, out string instanceID);
		object GetCanServerMonitor(string clientID, out string instanceID);
	}

	public interface IMTBEventSink
	{
		string ClientID { get; set; }
	}

	public interface IMTBMonitor
	{
		void AddMessageType(MTBMonitorMessageTypes messageType);
		event MTBMonitorMessageHandler MTBMonitorMessageEvent;
	}

	public interface IMTBUtil
	{
		string GetNameFromUniqueName(string uniqueName);
	}

	public interface IMTBFwSettings
	{
	}

	/// <summary>
	/// Extends IDisposable, so a holder can release it with using or Dispose. AddComponent accepts
	/// any object, so checking the component's type falls to the implementation.
	/// </summary>
	public interface IMTBSimDevice : IDisposable
	{
		void StartSimulation();
		void AddComponent(object component);
	}

	public interface IMTBSimComponent
	{
		void InitFromXML(XmlNode node);
	}

	/// <summary>
	/// A node on one light path, with a single predecessor component and any number of successors.
	/// GetSuccessors returns an untyped ArrayList, while Successors and SuccessorIsInLight return
	/// arrays.
	/// </summary>
	public interface IMTBLightPathNode : IMTBIdent
	{
		ArrayList GetSuccessors();
		void Remove();
		IMTBComponent Predecessor { get; }
		IMTBComponent[] Successors { get; }
		bool[] SuccessorIsInLight { get; }
	}
}

// The descriptor entry interfaces of the user-component writer (MTBCreateUserComponents) are
// implemented in files that import no namespace: they stand in ZENLELIO.MTB.
namespace ZENLELIO.MTB
{
	/// <summary>
	/// Read-only view of one objective's descriptor entries, each name carrying a prefix before its
	/// underscore. The types fix the ranges: xn6_WorkingDistance is a ushort from 0 to 65535, and
	/// the transmission limits are shorts.
	/// </summary>
	public interface IGetObjectiveEntries
	{
		string xn0_Name { get; }
		string xn1_OrderID { get; }
		float xn2_Magnification { get; }
		float xn3_Aperture { get; }
		string xn4_Immersion { get; }
		string xn5_Contrast { get; }
		ushort xn6_WorkingDistance { get; }
		string xn7_ID { get; }
		string xn8_Features { get; }
		string xn9_Category { get; }
		float xnA_CoverSlipThicknessMax { get; }
		float xnB_CoverSlipThicknessMin { get; }
		short xnC_UpperTransmission { get; }
		short xnD_LowerTransmission { get; }
		byte x8n_DICPrism { get; }
	}

	/// <summary>
	/// After the general entries come four numbered groups of five ushorts each: ExcLow, ExcHigh,
	/// Splitter, EmisLow and EmisHigh, numbered 1 to 4.
	/// </summary>
	public interface IGetReflectorEntries
	{
		string x10_LongName { get; }
		string x11_ID { get; }
		string x12_Usage { get; }
		string x13_ModuleType { get; }
		string x14_Ordernumber { get; }
		string x15_ShortName1 { get; }
		string x16_ShortName2 { get; }
		float x20_Magnification { get; }
		string x21_Contrast { get; }
		short x22_LowerTransmission { get; }
		short x23_UpperTransmission { get; }
		/// <summary>
		/// The pixel shifts are sbyte, so each lies between -128 and 127.
		/// </summary>
		sbyte x24_PixelShiftX { get; }
		sbyte x25_PixelShiftY { get; }
		byte x26_Reflexion { get; }
		short x27_LowerReflexion { get; }
		short x28_UpperReflexion { get; }
		byte x29_Transmission { get; }
		short x2A_LowerTransmission { get; }
		short x2B_UpperTransmission { get; }
		ushort x30_ExcLow1 { get; }
		ushort x31_ExcHigh1 { get; }
		ushort x32_Splitter1 { get; }
		ushort x33_EmisLow1 { get; }
		ushort x34_EmisHigh1 { get; }
		ushort x40_ExcLow2 { get; }
		ushort x41_ExcHigh2 { get; }
		ushort x42_Splitter2 { get; }
		ushort x43_EmisLow2 { get; }
		ushort x44_EmisHigh2 { get; }
		ushort x50_ExcLow3 { get; }
		ushort x51_ExcHigh3 { get; }
		ushort x52_Splitter3 { get; }
		ushort x53_EmisLow3 { get; }
		ushort x54_EmisHigh3 { get; }
		ushort x60_ExcLow4 { get; }
		ushort x61_ExcHigh4 { get; }
		ushort x62_Splitter4 { get; }
		ushort x63_EmisLow4 { get; }
		ushort x64_EmisHigh4 { get; }
		byte x65_Features { get; }
	}

	public interface IGetREOReflectorEntries
	{
		string Name { get; }
	}

	/// <summary>
	/// Names one element ID per changer: emission, beamsplitter, internal excitation, external
	/// excitation and reflector. There is a byte position for four of them, but no position member
	/// for the internal excitation changer.
	/// </summary>
	public interface IGetVirtualReflectorEntries
	{
		string x10_LongName { get; }
		string x11_ShortName1 { get; }
		string x12_ShortName2 { get; }
		string x13_ID { get; }
		string x14_EmissionChangerElementID { get; }
		string x15_BeamsplitterChangerElementID { get; }
		string x16_InternalExcitationChangerElementID { get; }
		string x17_ExternalExcitationChangerElementID { get; }
		string x18_ReflectorChangerElementID { get; }
		byte x19_EmissionChangerPosition { get; }
		byte x1A_BeamsplitterChangerPosition { get; }
		byte x1B_ExternalExcitationChangerPosition { get; }
		byte x1C_ReflectorChangerPosition { get; }
	}
}
