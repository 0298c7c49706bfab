// Stand-in for the real-time controller wrapper coclass Interop.RTWrapperLib.RealtimeControllerWrapper
// (COM server and controller hardware, not available here). A plain controller with two interface
// boards installed: board 0 a MicoIF (PCIe), board 1 an ExpressCard (Cardbus LVDS); the MicoIF has
// one external LVDS link with the LSM 800 scan module "LSM800" at base address 0x100 and the laser
// interface "LaserInterface800" at 0x200 (names and addresses chosen here, after the application
// names of 054's LVDS devices). It keeps the hardware tree it is given: an IO port, switch, DAC or ADC sits at
// its device address (board, link, address); a switch or trigger is a bit of that address with its
// polarity; a DAC keeps its range. Switches and IO ports set the bits at their address and read them
// back; a DAC drives the voltage at its address, limited to its range, which an ADC at the same
// address reads (limited to the ADC's range; 0 where no DAC drives it); an attenuator sets its DAC
// to the power and its enable switch. It raises OnRealtimeInitStateChanged when the system is
// initialised. It has no scan engine: GetScanJob gives null, grab buffers stay empty.
using System;
using System.Collections.Generic;

namespace Interop.RTWrapperLib
{
	/// <summary>
	/// Hardware-tree calls file each IO port, DAC, ADC and switch under the caller's index with a
	/// packed address, board &lt;&lt; 40 | link &lt;&lt; 32 | device address (board 0, link 1,
	/// address 0x100 gives 0x100000100). A trigger copies its IO port's address when it is added,
	/// so the port has to be registered first. Bits are kept in one word per address, so a switch,
	/// trigger and IO port at one address see each other's writes, and SetIoPort replaces the whole
	/// word. An index with no tree entry gets an address derived from that index, so it still keeps
	/// what was written to it. SetDac clamps to the range whichever bound is larger, and records a
	/// voltage for ADCs only when the DAC is in the tree. Attenuator calls do nothing for an index
	/// never added.
	/// </summary>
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
		private static readonly enumInterfaceType[] s_Boards = { enumInterfaceType.eInterfacePCIeG1, enumInterfaceType.eInterfaceCardbusLVD };
		private static readonly string[] s_LvdsDevices = { "LSM800", "LaserInterface800" };

		/// <summary>A bit at a device address, high or low active.</summary>
		private class Line
		{
			public long Address;
			public int Bit;
			public bool HighActive;
		}

		private readonly Dictionary<int, double> m_Dacs = new Dictionary<int, double>();
		private readonly Dictionary<int, long> m_Ports = new Dictionary<int, long>();
		private readonly Dictionary<int, Line> m_Switches = new Dictionary<int, Line>();
		private readonly Dictionary<int, Line> m_Triggers = new Dictionary<int, Line>();
		private readonly Dictionary<int, double[]> m_DacRanges = new Dictionary<int, double[]>();
		private readonly Dictionary<int, double[]> m_AdcRanges = new Dictionary<int, double[]>();
		private readonly Dictionary<long, uint> m_Bits = new Dictionary<long, uint>();
		private readonly Dictionary<long, double> m_Voltages = new Dictionary<long, double>();
		private readonly Dictionary<int, int[]> m_AttenuatorWiring = new Dictionary<int, int[]>();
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

		// IAimHardwareInformation: the boards installed, without external LVDS links
		public void GetNumberInterfaceBoards(out uint pulNumberBoards) { pulNumberBoards = (uint)s_Boards.Length; }

		public void GetInterfaceBoardInfo(uint ulInterfaceBoard, out uint pulVersionHardware, out uint pulVersionFPGA, out uint pulVersionDriver, out enumInterfaceType InterfaceBoardType)
		{
			pulVersionHardware = 1;
			pulVersionFPGA = 1;
			pulVersionDriver = 1;
			InterfaceBoardType = s_Boards[ulInterfaceBoard];
		}

		public void GetUserPortInfo(uint ulInterfaceBoard, out enumUserPortConfiguration UserPortType, out enumUserPortConnection UserPort)
		{
			UserPortType = m_UserPortConfiguration;
			UserPort = enumUserPortConnection.eFrontPortConnectedSubHd26 | enumUserPortConnection.eHasAnalogPorts;
		}

		public void GetNumberLvdsLinks(uint ulInterfaceBoard, out uint pulNumberLvdsLinks) { pulNumberLvdsLinks = ulInterfaceBoard == 0 ? 1u : 0u; }
		public void GetNumberLvdsDevices(uint ulInterfaceBoard, uint ulLvdsLink, out uint pulNumberDevices) { pulNumberDevices = ulInterfaceBoard == 0 ? (uint)s_LvdsDevices.Length : 0u; }

		public void GetLvdsDeviceInfo(uint ulInterfaceBoard, uint ulLvdsLink, uint ulSubLvdsNumber, out string DeviceName, out uint pulBaseAdddress, out uint pulFpgaNumber, out uint pulHardwareNumber, out enumLVDSConnectionType pulLinkSpeed)
		{
			if (ulInterfaceBoard != 0 || ulSubLvdsNumber < 1 || ulSubLvdsNumber > s_LvdsDevices.Length)
				throw new ArgumentOutOfRangeException("ulSubLvdsNumber");
			DeviceName = s_LvdsDevices[ulSubLvdsNumber - 1];
			pulBaseAdddress = 0x100 * ulSubLvdsNumber;
			pulFpgaNumber = 1;
			pulHardwareNumber = 1;
			pulLinkSpeed = enumLVDSConnectionType.eLVDS60MHz;
		}

		public void SetUserPortConfiguration(uint ulInterfaceBoard, enumUserPortConfiguration eUserPortConfiguration) { m_UserPortConfiguration = eUserPortConfiguration; }
		public void GetInterfaceTemperature(uint ulInterfaceBoard, out short usCurrentTemperature) { usCurrentTemperature = 40; }

		// IAimRealtimeControllerAsynchronControl
		public void SetDac(int Dac, double Value)
		{
			double[] range;
			if (m_DacRanges.TryGetValue(Dac, out range))
			{
				Value = Math.Max(Math.Min(range[1], range[2]), Math.Min(Math.Max(range[1], range[2]), Value));
				m_Voltages[(long)range[0]] = Value;
			}
			m_Dacs[Dac] = Value;
		}

		public double GetDac(int Dac) { double v; return m_Dacs.TryGetValue(Dac, out v) ? v : 0; }

		public double ReadAdc(int Adc)
		{
			double[] range;
			double v;
			if (!m_AdcRanges.TryGetValue(Adc, out range) || !m_Voltages.TryGetValue((long)range[0], out v))
				return 0;
			return Math.Max(range[1], Math.Min(range[2], v));
		}

		public void SetIoPort(int IoPort, uint Value) { m_Bits[PortAddress(IoPort)] = Value; }
		public uint GetIoPort(int IoPort) { uint v; return m_Bits.TryGetValue(PortAddress(IoPort), out v) ? v : 0; }
		public uint ReadIoPort(int IoPort) { return GetIoPort(IoPort); }
		public double GetTime() { return (DateTime.Now - m_Start).TotalSeconds; }

		public void SetSwitches(int ListSize, ref int[] Switches, ref int[] Values)
		{
			for (int i = 0; i < ListSize; i++)
				SetLine(SwitchLine(Switches[i]), Values[i]);
		}

		public void GetSwitches(int ListSize, ref int[] Switches, out int[] Values)
		{
			Values = new int[ListSize];
			for (int i = 0; i < ListSize; i++)
				GetSwitch(Switches[i], out Values[i]);
		}

		public void GetSwitch(int lSwitch, out int pbValue) { pbValue = GetLine(SwitchLine(lSwitch)); }
		public void ReadTriggerLevel(int lTrigger, out int pbValue) { pbValue = GetLine(TriggerLine(lTrigger)); }
		public void SetTriggerLevel(int lTrigger, int bValue) { SetLine(TriggerLine(lTrigger), bValue); }

		/// <summary>The address of an IO port of the tree (a port not in the tree stands alone).</summary>
		private long PortAddress(int port) { long a; return m_Ports.TryGetValue(port, out a) ? a : -1 - port; }

		/// <summary>A switch or trigger not in the tree is a high active bit of its own.</summary>
		private Line SwitchLine(int index) { Line l; return m_Switches.TryGetValue(index, out l) ? l : new Line { Address = -1000 - index, HighActive = true }; }
		private Line TriggerLine(int index) { Line l; return m_Triggers.TryGetValue(index, out l) ? l : new Line { Address = -2000 - index, HighActive = true }; }

		private void SetLine(Line line, int value)
		{
			uint bits;
			m_Bits.TryGetValue(line.Address, out bits);
			m_Bits[line.Address] = ((value != 0) == line.HighActive) ? bits | (1u << line.Bit) : bits & ~(1u << line.Bit);
		}

		private int GetLine(Line line)
		{
			uint bits;
			m_Bits.TryGetValue(line.Address, out bits);
			return ((bits & (1u << line.Bit)) != 0) == line.HighActive ? 1 : 0;
		}

		private static long Address(int board, int link, int address) { return ((long)board << 40) | ((long)link << 32) | (uint)address; }

		// IAimRealtimeControllerErrors
		public string GetError() { return String.Empty; }
		public void EnableTrace(uint TraceFlags) { this.TraceFlags = (int)TraceFlags; }
		public string ReadTrace() { return String.Empty; }

		// IAimRealtimeControllerGlobalSettings
		public void SetParkPosition(int lScanner, double Position) { }
		public void EnableAttenuator(int Attenuator, bool Enable)
		{
			int[] wiring;
			if (m_AttenuatorWiring.TryGetValue(Attenuator, out wiring))
				SetLine(SwitchLine(wiring[1]), Enable ? 1 : 0);
		}

		public void SetAttenuator(int Attenuator, double Power)
		{
			int[] wiring;
			if (m_AttenuatorWiring.TryGetValue(Attenuator, out wiring))
				SetDac(wiring[0], Power);
		}
		public void SetWaitMode(enumRtWaitMode Mode) { }
		public void SetTriggerOutPulseLenght(int Trigger, double Time) { }
		public void ConfigureEvent(enumRtEventSource EventSource, int Index, double TimeInterval, int EventActionFlags, int ActionReportMarker) { }

		// IAimRealtimeControllerHardwareTree: the tree is kept by the callers' indices
		public void LockHardwareTree(int bLock) { }
		public void RtInterfaceBoardsAddBoard(int lIndex, int lBoardNumber, int bResync) { }
		public void RtIOPortsAddPort(int lIndex, int lIndexInterface, int lGigastarLink, int lDeviceAddress, int lIOPortMask, enumRtIOPortMode eMode) { m_Ports[lIndex] = Address(lIndexInterface, lGigastarLink, lDeviceAddress); }
		public void RtTriggerSignalsAddTrigger(int lIndex, int lIndexIOPort, int lBit, int bPolarity) { m_Triggers[lIndex] = new Line { Address = PortAddress(lIndexIOPort), Bit = lBit, HighActive = bPolarity != 0 }; }
		public void RtTriggerSignalsSetTriggerOutPulseLength(int lIndex, double dTime) { }
		public void RtTriggerSignalsSetTriggerOutPulseLengthPixel(int lIndex, int lPixels) { }
		public void RtTriggerSignalsSetTriggerOutMinSpacing(int lIndex, double dTime) { }
		public void RtTriggerSignalsSetTriggerOutMinSpacingPixel(int lIndex, int lPixels) { }
		public void RtDacsAddDac(int lIndex, int lIndexInterface, int lGigastarLink, int lDeviceAddress, int lResolution, int bIsMechanicalDac, double dMinValue, double dMaxValue) { m_DacRanges[lIndex] = new double[] { Address(lIndexInterface, lGigastarLink, lDeviceAddress), dMinValue, dMaxValue }; }
		public void RtAdcsAddAdc(int lIndex, int lIndexInterface, int lGigastarLink, int lDeviceAddress, double dMinValue, double dMaxValue, enumRtAdcMode eMode, int IndexEnableSwitch) { m_AdcRanges[lIndex] = new double[] { Address(lIndexInterface, lGigastarLink, lDeviceAddress), dMinValue, dMaxValue }; }
		public void RtSwitchesAddSwitch(int lIndex, int lIndexInterface, int lGigastarLink, int lDeviceAddress, int lBit, int bPolarity) { m_Switches[lIndex] = new Line { Address = Address(lIndexInterface, lGigastarLink, lDeviceAddress), Bit = lBit, HighActive = bPolarity != 0 }; }
		public void RtAttenuatorsGetSize(out int plSize) { plSize = m_AttenuatorCount; }
		public void RtAttenuatorsAddAttenuator(int lIndex, int lIndexAttenuatorDac, int lIndexEnableSwitch, int lIndexZoomDac)
		{
			m_AttenuatorCount = Math.Max(m_AttenuatorCount, lIndex + 1);
			m_AttenuatorWiring[lIndex] = new int[] { lIndexAttenuatorDac, lIndexEnableSwitch };
		}
		public void RtScannersAddScanner(int lIndex, int lIndexScannerDac, int lIndexEnableSwitch, int lIndexReadbackDetector, int lScannerType) { }
		public void RtDetectorsAddDetector(int lIndex, int lFcsReceiveAddress, int lIndexEnableSwitch, int lIndexAmplifierDac, int lIndexOffsetDac, int lIndexModeDio, int lNumberModes, ref enumRtDetectorMode[] Modes, ref uint[] ModeCodes, int lDetectorNumberInDetectorGroup) { }
		public void RtDetectorGroupsAddDetectorGroup(int lIndex, enumRtDetectorGroupType eType, int lDetectorCount, ref int[] IndexDetectors, int lIndexIOPortEnable, int lIndexSwitchValid, int lDioMultiplexerCount, ref int[] IndexDioMultiplexers, int lIndexIOPortTrackIndex, int lPipelineDelay, int lLvdsDataModes) { }
		public void RtIntegratorsAddIntegrator(int lIndex, enumRtIntegratorType eIntegratorType, int lIndexDio, int lIndexDioTimeConst, int lIndexDacTimeConst, int lIndexSwitchEnable) { }
	}
}
