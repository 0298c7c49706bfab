// Stand-in for the real-time controller wrapper coclass Interop.RTWrapperLib.RealtimeControllerWrapper
// (COM server and controller hardware, not available here). A plain controller: it reports one
// MicoIF interface board, records the hardware tree it is given, keeps the DAC, switch, IO-port
// and trigger state that commands set and answers from it, and raises OnRealtimeInitStateChanged
// when the system is initialised. It has no scan engine: GetScanJob gives null, grab buffers stay empty.
using System;
using System.Collections.Generic;

namespace Interop.RTWrapperLib
{
	public enum enumHardwareTreeLockStatus
	{
		eLocalDriverConfiguration,
		eLockConfigTree
	}

	public enum enumTraceSettings
	{
		eNoTracingEnabled = 0,
		eTraceFlagSaveError = 1,
		eTraceFlagSendAlways = 2
	}

	public class RealtimeControllerWrapper : MarshalByRefObject, IRealtimeControllerWrapper, IAimHardwareInformation,
		IAimRealtimeControllerAsynchronControl, IAimRealtimeControllerErrors, IAimRealtimeControllerGlobalSettings,
		IAimRealtimeControllerHardwareTree
	{
		private readonly Dictionary<int, double> m_Dacs = new Dictionary<int, double>();
		private readonly Dictionary<int, int> m_Switches = new Dictionary<int, int>();
		private readonly Dictionary<int, uint> m_IoPorts = new Dictionary<int, uint>();
		private readonly Dictionary<int, int> m_Triggers = new Dictionary<int, int>();
		private readonly Dictionary<int, double> m_Attenuators = new Dictionary<int, double>();
		private readonly DateTime m_Start = DateTime.Now;
		private enumUserPortConfiguration m_UserPortConfiguration = enumUserPortConfiguration.eUserPortPCIe;
		private int m_AttenuatorCount;
		private bool m_Connected;
		private int m_ScanTaskArraySize;

		public event _IAimRealtimeControllerWrapperEvents_OnRealtimeInitStateChangedEventHandler OnRealtimeInitStateChanged;
		public event _IAimRealtimeControllerWrapperEvents_OnMarkerReceivedEventHandler OnMarkerReceived;
		public event _IAimRealtimeControllerWrapperEvents_OnMicoIfHsTemperatureEmergencyEventHandler OnMicoIfHsTemperatureEmergency;

		public override object InitializeLifetimeService() { return null; }

		// IRealtimeControllerWrapper
		public int TraceFlags { get; set; }
		public void SetScanTaskArraySize(int Size) { m_ScanTaskArraySize = Size; }
		public int GetScanTaskArraySize() { return m_ScanTaskArraySize; }
		public void SetScanJobArraySize(int lTask, int Size) { }
		public int GetScanJobArraySize(int lTask) { return 0; }
		public object GetScanJob(int Task, int Index) { return null; }
		public object GlobalSettings() { return this; }
		public object AsynchronControl() { return this; }
		public object HardwareTree() { return this; }
		public object Errors() { return this; }
		public object HardwareInformation() { return this; }
		public void OpenRtNet(string pcServerName, int lPortNumber, double dTimeOut, string pcServerType) { }
		public void OpenRtNetData(string pcServerName, int lPortNumber, double dTimeOut, string pcServerType) { }

		public void InitRtSystem()
		{
			m_Connected = true;
			OnRealtimeInitStateChanged?.Invoke(enumRtHardwareInitState.eRtHardwareInitFinished);
		}

		public void Disconnect() { m_Connected = false; }
		public bool IsConnected() { return m_Connected; }
		public string GetWrapperDump() { return String.Empty; }

		public void WaitForNextGrabBuffer(double Timeout, out int ValidBytes, out byte[] GrabBuffer, out int plTimestamps, out int plMarkers)
		{
			ValidBytes = 0;
			GrabBuffer = new byte[0];
			plTimestamps = 0;
			plMarkers = 0;
		}

		public void ReleaseGrabBuffer(int lBytesToRelease) { }
		public void CleanupGrabBuffers() { }
		public void CleanupMarkerBuffer() { }
		public int GetNumberTimestamps() { return 0; }
		public void GetNextTimestamp(out double Timestamp) { Timestamp = 0; }
		public void CleanupTimestampBuffer() { }
		public void CleanupAdcBuffers() { }
		public void GetTimestamps(out double[] Timestaps) { Timestaps = new double[0]; }

		// IAimHardwareInformation: one MicoIF board without external LVDS links
		public void GetNumberInterfaceBoards(out uint pulNumberBoards) { pulNumberBoards = 1; }

		public void GetInterfaceBoardInfo(uint ulInterfaceBoard, out uint pulVersionHardware, out uint pulVersionFPGA, out uint pulVersionDriver, out enumInterfaceType InterfaceBoardType)
		{
			pulVersionHardware = 1;
			pulVersionFPGA = 1;
			pulVersionDriver = 1;
			InterfaceBoardType = enumInterfaceType.eInterfacePCIeG1;
		}

		public void GetUserPortInfo(uint ulInterfaceBoard, out enumUserPortConfiguration UserPortType, out enumUserPortConnection UserPort)
		{
			UserPortType = m_UserPortConfiguration;
			UserPort = enumUserPortConnection.eFrontPortConnectedSubHd26 | enumUserPortConnection.eHasAnalogPorts;
		}

		public void GetNumberLvdsLinks(uint ulInterfaceBoard, out uint pulNumberLvdsLinks) { pulNumberLvdsLinks = 0; }
		public void GetNumberLvdsDevices(uint ulInterfaceBoard, uint ulLvdsLink, out uint pulNumberDevices) { pulNumberDevices = 0; }

		public void GetLvdsDeviceInfo(uint ulInterfaceBoard, uint ulLvdsLink, uint ulSubLvdsNumber, out string DeviceName, out uint pulBaseAdddress, out uint pulFpgaNumber, out uint pulHardwareNumber, out enumLVDSConnectionType pulLinkSpeed)
		{
			throw new ArgumentOutOfRangeException("ulSubLvdsNumber");
		}

		public void SetUserPortConfiguration(uint ulInterfaceBoard, enumUserPortConfiguration eUserPortConfiguration) { m_UserPortConfiguration = eUserPortConfiguration; }
		public void GetInterfaceTemperature(uint ulInterfaceBoard, out short usCurrentTemperature) { usCurrentTemperature = 40; }

		// IAimRealtimeControllerAsynchronControl
		public void SetDac(int Dac, double Value) { m_Dacs[Dac] = Value; }
		public double GetDac(int Dac) { double v; return m_Dacs.TryGetValue(Dac, out v) ? v : 0; }
		public double ReadAdc(int Adc) { return 0; }
		public void SetIoPort(int IoPort, uint Value) { m_IoPorts[IoPort] = Value; }
		public uint GetIoPort(int IoPort) { uint v; return m_IoPorts.TryGetValue(IoPort, out v) ? v : 0; }
		public uint ReadIoPort(int IoPort) { return GetIoPort(IoPort); }
		public double GetTime() { return (DateTime.Now - m_Start).TotalSeconds; }

		public void SetSwitches(int ListSize, ref int[] Switches, ref int[] Values)
		{
			for (int i = 0; i < ListSize; i++)
				m_Switches[Switches[i]] = Values[i];
		}

		public void GetSwitches(int ListSize, ref int[] Switches, out int[] Values)
		{
			Values = new int[ListSize];
			for (int i = 0; i < ListSize; i++)
				GetSwitch(Switches[i], out Values[i]);
		}

		public void GetSwitch(int lSwitch, out int pbValue) { m_Switches.TryGetValue(lSwitch, out pbValue); }
		public void ReadTriggerLevel(int lTrigger, out int pbValue) { m_Triggers.TryGetValue(lTrigger, out pbValue); }
		public void SetTriggerLevel(int lTrigger, int bValue) { m_Triggers[lTrigger] = bValue; }

		// IAimRealtimeControllerErrors
		public string GetError() { return String.Empty; }
		public void EnableTrace(uint TraceFlags) { this.TraceFlags = (int)TraceFlags; }
		public string ReadTrace() { return String.Empty; }

		// IAimRealtimeControllerGlobalSettings
		public void SetParkPosition(int lScanner, double Position) { }
		public void EnableAttenuator(int Attenuator, bool Enable) { }
		public void SetAttenuator(int Attenuator, double Power) { m_Attenuators[Attenuator] = Power; }
		public void SetWaitMode(enumRtWaitMode Mode) { }
		public void SetTriggerOutPulseLenght(int Trigger, double Time) { }
		public void ConfigureEvent(enumRtEventSource EventSource, int Index, double TimeInterval, int EventActionFlags, int ActionReportMarker) { }

		// IAimRealtimeControllerHardwareTree: the tree is kept by the callers' indices; only the attenuator count is asked back
		public void LockHardwareTree(int bLock) { }
		public void RtInterfaceBoardsAddBoard(int lIndex, int lBoardNumber, int bResync) { }
		public void RtIOPortsAddPort(int lIndex, int lIndexInterface, int lGigastarLink, int lDeviceAddress, int lIOPortMask, enumRtIOPortMode eMode) { }
		public void RtTriggerSignalsAddTrigger(int lIndex, int lIndexIOPort, int lBit, int bPolarity) { }
		public void RtTriggerSignalsSetTriggerOutPulseLength(int lIndex, double dTime) { }
		public void RtTriggerSignalsSetTriggerOutPulseLengthPixel(int lIndex, int lPixels) { }
		public void RtTriggerSignalsSetTriggerOutMinSpacing(int lIndex, double dTime) { }
		public void RtTriggerSignalsSetTriggerOutMinSpacingPixel(int lIndex, int lPixels) { }
		public void RtDacsAddDac(int lIndex, int lIndexInterface, int lGigastarLink, int lDeviceAddress, int lResolution, int bIsMechanicalDac, double dMinValue, double dMaxValue) { }
		public void RtAdcsAddAdc(int lIndex, int lIndexInterface, int lGigastarLink, int lDeviceAddress, double dMinValue, double dMaxValue, enumRtAdcMode eMode, int IndexEnableSwitch) { }
		public void RtSwitchesAddSwitch(int lIndex, int lIndexInterface, int lGigastarLink, int lDeviceAddress, int lBit, int bPolarity) { }
		public void RtAttenuatorsGetSize(out int plSize) { plSize = m_AttenuatorCount; }
		public void RtAttenuatorsAddAttenuator(int lIndex, int lIndexAttenuatorDac, int lIndexEnableSwitch, int lIndexZoomDac) { m_AttenuatorCount = Math.Max(m_AttenuatorCount, lIndex + 1); }
		public void RtScannersAddScanner(int lIndex, int lIndexScannerDac, int lIndexEnableSwitch, int lIndexReadbackDetector, int lScannerType) { }
		public void RtDetectorsAddDetector(int lIndex, int lFcsReceiveAddress, int lIndexEnableSwitch, int lIndexAmplifierDac, int lIndexOffsetDac, int lIndexModeDio, int lNumberModes, ref enumRtDetectorMode[] Modes, ref uint[] ModeCodes, int lDetectorNumberInDetectorGroup) { }
		public void RtDetectorGroupsAddDetectorGroup(int lIndex, enumRtDetectorGroupType eType, int lDetectorCount, ref int[] IndexDetectors, int lIndexIOPortEnable, int lIndexSwitchValid, int lDioMultiplexerCount, ref int[] IndexDioMultiplexers, int lIndexIOPortTrackIndex, int lPipelineDelay, int lLvdsDataModes) { }
		public void RtIntegratorsAddIntegrator(int lIndex, enumRtIntegratorType eIntegratorType, int lIndexDio, int lIndexDioTimeConst, int lIndexDacTimeConst, int lIndexSwitchEnable) { }
	}
}
