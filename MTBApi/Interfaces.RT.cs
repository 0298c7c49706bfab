// Interfaces of the contract ZENLELIO.MTB.Api: real-time components.
// Members mirror the kernel classes that implement them (their public API), the
// hierarchy mirrors the class hierarchy; interfaces without an implementer carry
// the members their call sites use.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZENLELIO.MTB.Api
{
	/// <summary>
	/// Declares the contracts for the real-time side: I/O ports, beam shapes, calibration tasks,
	/// scan jobs, hardware administration, lasers and pinholes. Many getters return bool and
	/// deliver their data through out parameters rather than return values. Collections come either
	/// as arrays with a separate count property, or as a count method with per-index getters. Laser
	/// control is layered: a module exposes ports and lasers, a port exposes laser lines, a laser
	/// exposes beams, and a line refers back to its beam and laser. Changes are announced through
	/// events on the port, laser, module and manager interfaces.
	/// </summary>
	public interface IMTBRTAnalogPort : IMTBRTIoPort
	{
		/// <summary>
		/// Unlike IMTBRTDigitalPort, the analog port also reports its limits. GetValueRange passes
		/// the bounds back through out parameters and returns a bool.
		/// </summary>
		double GetValue();
		bool GetValueRange(out double minValue, out double maxValue);
		bool SetValue(double newValue);
	}

	/// <summary>
	/// Adds no members, so an analog user port is used entirely through IMTBContinual.
	/// </summary>
	public interface IMTBRTAnalogUserPort : IMTBContinual
	{
	}

	/// <summary>
	/// Adds no members to IMTBChangerElement. The shape is told apart only by the derived
	/// interface: circle, cross or rectangle.
	/// </summary>
	public interface IMTBRTBeamshape : IMTBChangerElement
	{
	}

	public interface IMTBRTBeamshapeCircle : IMTBRTBeamshape
	{
		double Diameter { get; }
	}

	public interface IMTBRTBeamshapeCross : IMTBRTBeamshape
	{
		double Barlength { get; }
		double Barthickness { get; }
	}

	public interface IMTBRTBeamshapeRectangle : IMTBRTBeamshape
	{
		double Height { get; }
		double Width { get; }
	}

	/// <summary>
	/// Tasks are addressed by int index, and GetTaskCount gives how many there are. Properties are
	/// string name/value pairs, read and written per task. Replies to user interaction carry the
	/// task index, a uint interaction id and a string reply.
	/// </summary>
	public interface IMTBRTCanCalibrationTask
	{
		event MTBRTCanTaskNotificationHandler OnTaskNotification;
		bool AbortTask(int taskIdx);
		bool GetAllPropertiesOfTask(int taskIdx, out string[] taskProperties);
		bool GetErrorDescriptionFromId(uint errorId, out string errorDescription);
		object GetLockObject();
		bool GetPropertyValue(int taskIdx, string property, out string value);
		int GetTaskCount();
		bool GetTaskStatus(int taskIdx, out int percent);
		bool ReplyUserInteraction(int taskIdx, uint interactionId, string interactionReply);
		bool SetPropertyValue(int taskIdx, string property, string value);
		bool SetupProcessNotification(int taskIdx, MTBRTCanTaskNotification switchOffMask);
		bool StartTask(int taskIdx);
	}

	/// <summary>
	/// Connect reports a bool, while Disconnect returns nothing. ConfigurationHasChanged is
	/// read-only.
	/// </summary>
	public interface IMTBRTConfiguration
	{
		bool ConfigurationHasChanged { get; }
		string Name { get; }
		string UniqueName { get; }
		bool Connect();
		void Disconnect();
		string GetConfiguration();
		string GetConnectedHardware();
	}

	public interface IMTBRTCtrlRTWrapperManager
	{
		event MarkerReceivedHandler OnMarkerReceivedEvent;
		event EventHandler OnMicoIfHsTemperatureEmergency;
		event EventHandler DeviceDetectionDone;
		event EventHandler HardwareBuildDoneEvent;
		event EventHandler HardwareTreePrepareBuildEvent;
		event EventHandler InterfaceBoardDetectionDone;
		/// <summary>
		/// IsHardwareTreeBuild and IsInitialized are read-only flags. The tree is built through
		/// BuildHardwareTree, and the manager is set up through Initialize.
		/// </summary>
		bool IsHardwareTreeBuild { get; }
		bool IsInitialized { get; }
		MTBRTPortPollingFrequency PollingFrequency { get; set; }
		bool SimulationMode { get; }
		bool BuildHardwareTree();
		void ForcePolling();
		List<string> GetAllScannerRtId();
		string GetHardwareTreeInfo();
		/// <summary>
		/// Name lists come back through out List&lt;string&gt; parameters, with one method per kind
		/// of resource: RtAdc, RtDac, RtIoPort, RtSwitch and RtTrigger.
		/// </summary>
		void GetNameRtAdcs(out List<string> RtAdcNames);
		void GetNameRtDacs(out List<string> RtDacNames);
		void GetNameRtIoPorts(out List<string> RtIoPortNames);
		void GetNameRtSwitches(out List<string> RtSwitchNames);
		void GetNameRtTriggers(out List<string> RtTriggerNames);
		int GetNumberOfRtAttenuators();
		/// <summary>
		/// The scan-job array size is kept per task index, while the scan-task array size is a
		/// single value. IMTBRTCtrlScanJobManager declares the same four size methods.
		/// </summary>
		int GetScanJobArraySize(int indexTask);
		int GetScanTaskArraySize();
		/// <summary>
		/// Both Initialize and Uninitialize take a clientId string. Initialize also takes a flag
		/// for simulated operation.
		/// </summary>
		bool Initialize(string clientId, bool simulated);
		void LogRtWrapperAndRtsDump();
		bool SetInterfaceType(RtInterfaceType interfaceType);
		bool SetResync(bool useResync);
		void SetScanJobArraySize(int indexTask, int iSize);
		void SetScanTaskArraySize(int iSize);
		bool Uninitialize(string clientId);
	}

	public interface IMTBRTCtrlScanJobManager : IMTBComponent
	{
		event MarkerReceivedHandler OnMarkerReceivedEvent;
		long BaseClock { get; }
		double TimeStamp { get; }
		void Cleanup();
		void CleanupAdcBuffers();
		void CleanupGrabBuffers();
		void CleanupMarkerBuffer();
		void CleanupTimestampBuffer();
		/// <summary>
		/// One call carries a whole event definition. It includes the source and index, stack
		/// counters, two time intervals and action flags. It also takes a trigger-out array whose
		/// size is passed separately, a report marker, job and task indexes, a trigger port and a
		/// trigger command string.
		/// </summary>
		void ConfigureEvent(MTBRTScanJobEventSource EventSource, int Index, int StackNumber, int StackNumberRepeat, double TimeInterval, MTBRTScanJobEventAction EventActionFlags, double ActionTimeInterval, int ActionTriggerOutArraySize, int[] ActionTriggerOutArray, int TriggerPosition, int ActionReportMarker, int ScanJob, int Task, int lSoftwareTrigger, MTBRTScanJobInterruptMode InterruptMode, MTBRTScanJobTriggerPort eTriggerPort, string TriggerCommand);
		void EnableAttenuator(int ListIndex, int Track, int ArraySize, int[] Enable);
		void EnableCamera(int Track, int Camera, int lPixels, bool Enabled);
		void EnableDetector(int Track, int Detector, bool Enabled);
		void EnableTrack(int Track, bool Enabled);
		void EnableTrackSwitchPerPlane(bool Enable);
		void EndMultiPropertyTransfer(int Marker);
		void ForceMarkerPolling();
		void GetCurrentIndexes(out int currentScanTaskIndex, out int currentScanJobIndex);
		void GetNextTimestamp(out double timestamp);
		int GetNumberTimestamps();
		int GetScanJobArraySize(int indexTask);
		int GetScanTaskArraySize();
		void GetTimestamps(out double[] timestamps);
		bool IsInitialized();
		void ReleaseGrabBuffer(int bytes);
		void ScanDemand();
		void SetAdcAcquisitionMode(int Adc, MTBRTScanJobAdcAcquisitionMode Mode);
		void SetAmplifierGain(int Track, int Detector, double Gain);
		void SetAmplifierGainIncrementZ(int Track, int Detector, double GainIncrement);
		/// <summary>
		/// The ZCorrection variants take a planes count together with a float array. The IncrementZ
		/// variants take a single double per track and detector instead.
		/// </summary>
		void SetAmplifierGainZCorrection(int lTrackNo, int lDetectorNo, int lPlanesCount, float[] pfAmplifierGainMultiplicator);
		void SetAmplifierOffset(int Track, int Detector, double Offset);
		void SetAmplifierOffsetIncrementZ(int Track, int Detector, double OffsetIncrement);
		void SetAmplifierOffsetZCorrection(int lTrackNo, int lDetectorNo, int lPlanesCount, float[] pfAmplifierOffsetSummand);
		void SetAttenuatorIncrementZ(int ListIndex, int Track, int ArraySize, double[] PowerIncrement);
		void SetAttenuatorListSize(int Size);
		/// <summary>
		/// Power and enable values are passed as arrays with their length given separately in
		/// ArraySize, together with a ListIndex and a track.
		/// </summary>
		void SetAttenuatorPower(int ListIndex, int Track, int ArraySize, double[] Power);
		void SetAttenuatorZCorrection(int lTrackNo, int lAttenuatorNo, int lRoiListIndex, int lPlanesCount, float[] pfIlluminationMultiplicator);
		void SetInterleaveY(int Interleave);
		void SetLineDataProcessing(MTBRTScanJobDataProcessingMode Mode, int BytesPerSample, int RightShift, int Count);
		void SetLineThickness(double Thickness);
		void SetNumberTracks(int NumberTracks);
		void SetPhotonCounting(int Track, int Detector, bool PhotonCounting);
		void SetRepeatT(int RepeatT);
		void SetRepeatTElevationMap(int lRepeatT, double[] pdElevations);
		void SetRepeatZ(int RepeatZ);
		void SetResumeMarker(int Marker);
		void SetRoiMaskLine(int ListIndex, int ArraySize, int[] Pixels, int[] AttenuatorListIndexes);
		void SetRoiMaskLineArraysSize(int Size);
		void SetRtScannerSuperSampling(int lSuperSampling, double dStep);
		void SetScanAmplitude(double AmplitudeX, double AmplitudeY, double AmplitudeZ);
		void SetScanFieldSize(int PixelsX, int PixelsY, int PixelsZ, int PixelsT);
		void SetScanJobArraySize(int indexTask, int iSize);
		bool SetScanJobInterface(int indexScanTask, int indexScanJob);
		/// <summary>
		/// The X, Y and Z coordinate arrays share the single ArraySize argument.
		/// </summary>
		void SetScanLine(MTBRTScanJobScanLineMode Mode, int ArraySize, double[] X, double[] Y, double[] Z);
		void SetScanner(int ScannerX, int ScannerY, int ScannerZ);
		void SetScannerOnlineCalibration(bool Enable);
		void SetScanNutation(double Nutation);
		void SetScanOffsetXY(double OffsetX, double OffsetY);
		void SetScanOffsetZ(double OffsetZ);
		void SetScanPixelPeriod(double PixelPeriod);
		void SetScanRotation(double Rotation);
		void SetScanTaskArraySize(int iSize);
		void SetSpeedOptimizationMode(MTBRTScanJobScanOptimizationMode ModeX, MTBRTScanJobScanOptimizationMode ModeY, MTBRTScanJobScanOptimizationMode ModeZ);
		void SetSPIMultiplexer(int Track, int Detector, int InputChannels);
		/// <summary>
		/// Start, stop, suspend and resume markers are plain ints, each set by its own method.
		/// StartScan, StartScanOnDemand and Stop also take a marker.
		/// </summary>
		void SetStartMarker(int Marker);
		void SetStopMarker(int Marker);
		void SetSuspendMarker(int Marker);
		void SetTimeSeriesInterval(double IntervalTime);
		void SetZScannerMicroStepMode(short eSourceCoordinate, double StartOffset, double EndOffset);
		void StartMultiPropertyTransfer();
		void StartScan(MTBRTScanJobInterruptMode InterruptMode, int Marker);
		void StartScanOnDemand(MTBRTScanJobInterruptMode InterruptMode, int Marker);
		void Stop(int Marker);
		/// <summary>
		/// Returns a status value. The buffer, its valid byte count, a timestamps count and a
		/// marker all come back through out parameters. ReleaseGrabBuffer takes a byte count as its
		/// argument.
		/// </summary>
		MTBRTScanJobStatus WaitForNextGrabBuffer(double timeout, out int validBytes, out byte[] grabBuffer, out int timestamps, out int marker);
	}

	public interface IMTBRTDeviceHealthStatus : IMTBComponent
	{
		event MTBRTHealthStatusLoggingEventHandler MTBRTHealthStatusLoggingEvent;
		IMTBContinual[] DeviceStatusContinual { get; }
		IMTBContinual[] OwnStatusContinuals { get; }
		/// <summary>
		/// Takes a List&lt;IMTBContinual&gt; as its argument, while the two status properties
		/// return arrays.
		/// </summary>
		void AddToPublicList(List<IMTBContinual> deviceStatus);
		string GetHealthStatusXML();
	}

	public interface IMTBRTDigitalPort : IMTBRTIoPort
	{
		bool GetValue();
		bool SetValue(bool newValue);
	}

	public interface IMTBRTDigitalUserPort : IMTBChanger
	{
	}

	public interface IMTBRTGlobalSettings
	{
		void ConfigureEvent(MTBRTGlobalSettingsEventSource eventSource, int index, double timeInterval, MTBRTGlobalSettingsEventAction eventActionFlags, int actionReportMarker);
		void EnableAttenuator(int attenuatorIndex, bool enable);
		void SetAttenuator(int attenuatorIndex, double power);
		void SetParkPosition(int scannerIndex, double position);
		void SetTriggerOutPulseLenght(int triggerIndex, double time);
		void SetWaitMode(MTBRTGlobalSettingsWaitMode mode);
	}

	/// <summary>
	/// Each resource kind has a GetNumberOf method and a set of per-index getters. These getters
	/// return bool and place the value in an out parameter. The kinds are RtAdc, RtDac, RtIoPort,
	/// RtSwitch and RtTrigger.
	/// </summary>
	public interface IMTBRTHardwareAdmin : IMTBComponent
	{
		bool GetBitOfRtSwitch(int index, out int Bit);
		bool GetBitOfRtTrigger(int index, out int Bit);
		bool GetChangeDirectionOfRtDac(int index, out bool ChangeDirection);
		bool GetIFBoardOfRtAdc(int index, out int IFBoard);
		bool GetIFBoardOfRtDac(int index, out int IFBoard);
		bool GetIFBoardOfRtIoPort(int index, out int IFBoard);
		bool GetIFBoardOfRtSwitch(int index, out int IFBoard);
		bool GetIFBoardOfRtTrigger(int index, out int IFBoard);
		bool GetIFLinkOfRtAdc(int index, out int IFLink);
		bool GetIFLinkOfRtDac(int index, out int IFLink);
		bool GetIFLinkOfRtIoPort(int index, out int IFLink);
		bool GetIFLinkOfRtSwitch(int index, out int IFLink);
		bool GetIFLinkOfRtTrigger(int index, out int IFLink);
		bool GetMinMaxValuesOfRtAdc(int index, out double MinValue, out double MaxValue);
		bool GetMinMaxValuesOfRtDac(int index, out double MinValue, out double MaxValue);
		bool GetModeOfRtAdc(int index, out string AdcMode);
		bool GetModeOfRtIoPort(int index, out string IoMode);
		bool GetModeOfRtTrigger(int index, out MTBRTTriggerMode mode);
		bool GetNameOfRtAdc(int index, out string Name);
		bool GetNameOfRtDac(int index, out string Name);
		bool GetNameOfRtIoPort(int index, out string Name);
		bool GetNameOfRtSwitch(int index, out string Name);
		bool GetNameOfRtTrigger(int index, out string Name);
		int GetNumberOfRtAdcs();
		int GetNumberOfRtDacs();
		int GetNumberOfRtIoPorts();
		int GetNumberOfRtSwitches();
		int GetNumberOfRtTriggers();
		bool GetPolarityOfRtSwitch(int index, out bool Polarity);
		bool GetPolarityOfRtTrigger(int index, out bool Polarity);
		bool GetPositionToFirstPixelOfRtTrigger(int index, out double positionToFirstPixel);
		/// <summary>
		/// PostInit getters return a flag plus a value, and the value type follows the resource:
		/// double for RtDac, bool for RtSwitch.
		/// </summary>
		bool GetPostInitOfRtDac(int index, out bool PostInit, out double PostInitValue);
		bool GetPostInitOfRtSwitch(int index, out bool PostInit, out bool PostInitValue);
		bool GetResolutionOfRtDac(int index, out int Resolution);
		bool GetRtAddressOfRtAdc(int index, out int RtAddress);
		bool GetRtAddressOfRtDac(int index, out int RtAddress);
		bool GetRtAddressOfRtIoPort(int index, out int RtAddress);
		bool GetRtAddressOfRtSwitch(int index, out int RtAddress);
		bool GetRtAddressOfRtTrigger(int index, out int RtAddress);
		bool GetRtIndexOfRtAdc(int index, out int RtIndex);
		bool GetRtIndexOfRtDac(int index, out int RtIndex);
		bool GetRtIndexOfRtIoPort(int index, out int RtIndex);
		bool GetRtIndexOfRtSwitch(int index, out int RtIndex);
		bool GetRtIndexOfRtTrigger(int index, out int RtIndex);
		bool GetScanjobUsabilityOfRtTrigger(int index, out bool IsForScanjobs);
		bool GetUiNameOfRtTrigger(int index, out string UiName);
		bool GetValueOfRtAdc(int index, out double Value);
		bool GetValueOfRtDac(int index, out double Value);
		/// <summary>
		/// Value types differ by resource: uint for RtIoPort, bool for RtSwitch and RtTrigger,
		/// double for RtAdc and RtDac. Setters exist here only for RtDac, RtIoPort and RtSwitch.
		/// </summary>
		bool GetValueOfRtIoPort(int index, out uint Value);
		bool GetValueOfRtSwitch(int index, out bool Value);
		bool GetValueOfRtTrigger(int index, out bool Value);
		bool SetValueOfRtDac(int index, double Value);
		bool SetValueOfRtIoPort(int index, uint Value);
		bool SetValueOfRtSwitch(int index, bool Value);
	}

	public interface IMTBRTInterfaceBoardInformation : IMTBComponent
	{
		RtInterfaceType InterfaceType { get; }
	}

	public interface IMTBRTIoPort
	{
		/// <summary>
		/// IMTBRTAnalogPort and IMTBRTDigitalPort both inherit this event, the polling frequency
		/// and the settable PortKey from this base.
		/// </summary>
		event MTBRTIoPortValueChangedHandler MTBRTIoPortValueChangedEvent;
		bool Generic { get; }
		bool IsReadOnly { get; }
		MTBRTPortPollingFrequency PollingFrequency { get; set; }
		string PortKey { get; set; }
		bool ThrowEventsDuringTriggeredExperiments { get; set; }
	}

	public interface IMTBRTLaser : IMTBComponent
	{
		event MTBRTLaserOnOffChangedHandler MTBLaserOnOffChangedEvent;
		event MTBRTLaserWarmingUpChangedHandler MTBLaserWarmingUpChangedEvent;
		bool HasOnOff { get; }
		bool HasShutter { get; }
		bool IsWarmingUp { get; }
		/// <summary>
		/// LaserBeams is an array, with NumberOfLaserBeams as a separate count property.
		/// </summary>
		IMTBRTLaserBeam[] LaserBeams { get; }
		int NumberOfLaserBeams { get; }
		short Power { get; }
		/// <summary>
		/// Warm-up is reported in two forms: as a remaining TimeSpan and as a finish DateTime.
		/// </summary>
		TimeSpan RemainingWarmUpTime { get; }
		IMTBShutter Shutter { get; }
		DateTime WarmUpFinishTime { get; }
		int GetLaserEnableTime();
		MTBOnOff GetOnOff();
		/// <summary>
		/// The four SetOnOff overloads cover every combination of an optional clientID and an
		/// optional timeout. The onOff and mode arguments are required in all of them.
		/// </summary>
		bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode, int timeout);
		bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode);
		bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode, int timeout);
		bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode);
		void Uninitialize();
	}

	public interface IMTBRTLaserBeam : IMTBComponent
	{
		short CalibrationWavelength { get; }
		short Wavelength { get; }
		void Uninitialize();
		/// <summary>
		/// The constraint means T must implement IMTBRTLaserBeamFeature, such as
		/// IMTBRTLaserBeamOnOff or IMTBRTLaserWavelengthTuner.
		/// </summary>
		T GetFeature<T>() where T : IMTBRTLaserBeamFeature;
	}

	/// <summary>
	/// Has no members. In this file it serves as the base of the beam features and as the
	/// constraint of GetFeature&lt;T&gt;.
	/// </summary>
	public interface IMTBRTLaserBeamFeature
	{
	}

	public interface IMTBRTLaserBeamOnOff : IMTBRTLaserBeamFeature
	{
	}

	public interface IMTBRTLaserFeature
	{
	}

	/// <summary>
	/// Derives from IMTBLamp rather than IMTBComponent. The line reaches its beam as an object
	/// through LaserBeam, and its laser and beam as string IDs.
	/// </summary>
	public interface IMTBRTLaserLine : IMTBLamp
	{
		string BeamID { get; }
		double Intensity { get; set; }
		IMTBRTLaserBeam LaserBeam { get; }
		string LaserID { get; }
		double MinIntensity { get; set; }
		string PortID { get; set; }
		short Wavelength { get; }
		void Uninitialize();
	}

	public interface IMTBRTLaserModule : IMTBComponent
	{
		event MTBRTLaserModuleRealtimeModeStartedHandler MTBRealtimeModeStartedEvent;
		event MTBRTLaserModuleRealtimeModeStoppedHandler MTBRealtimeModeStoppedEvent;
		bool HasMainShutter { get; }
		bool IsRealtimeModeActive { get; }
		IMTBShutter LaserModuleShutter { get; }
		IMTBRTLaserPort[] LaserPorts { get; }
		IMTBRTLaser[] Lasers { get; }
		int NumberOfLaserPorts { get; }
		int NumberOfLasers { get; }
		TimeSpan RemainingLaserWarmUpTime { get; }
		object SyncObject { get; }
		/// <summary>
		/// The Execute overloads follow the same pattern as SetOnOff: clientID and Timeout are
		/// optional, while the setting and mode are required.
		/// </summary>
		bool Execute(IMTBRTLaserModuleSetting laserModuleSetting, MTBCmdSetModes mode);
		bool Execute(string clientID, IMTBRTLaserModuleSetting laserModuleSetting, MTBCmdSetModes mode);
		bool Execute(IMTBRTLaserModuleSetting laserModuleSetting, MTBCmdSetModes mode, int Timeout);
		bool Execute(string clientID, IMTBRTLaserModuleSetting laserModuleSetting, MTBCmdSetModes mode, int Timeout);
		void FinishRuntimeConfiguration();
		IMTBRTLaserModuleSetting GetCurrentSetting();
		/// <summary>
		/// The array form returns string[] and the IList form returns a non-generic IList. Both
		/// give back an object start setting, which is the type StartRealtimeMode accepts.
		/// </summary>
		MTBRTValidationResult GetRealtimeSettings(IMTBRTLaserModuleSetting[] laserModuleSettings, out object startSetting, out string[] realtimeSettings);
		MTBRTValidationResult GetRealtimeSettings(IList laserModuleSettingsList, out object startSetting, out IList realtimeSettingsList);
		/// <summary>
		/// There are three forms of input: one setting, a start setting plus a setting, or a single
		/// line ID with on/off state and intensity. Each returns a validation result and delivers
		/// the setting through an out parameter.
		/// </summary>
		MTBRTValidationResult GetResultingSetting(IMTBRTLaserModuleSetting laserModuleSetting, out IMTBRTLaserModuleSetting resultingSetting);
		MTBRTValidationResult GetResultingSetting(IMTBRTLaserModuleSetting startSetting, IMTBRTLaserModuleSetting laserModuleSetting, out IMTBRTLaserModuleSetting resultingSetting);
		MTBRTValidationResult GetResultingSetting(string LaserLineID, MTBOnOff onOff, double Intensity, out IMTBRTLaserModuleSetting resultingSetting);
		bool SetMainShutterState(string clientID, bool open, MTBCmdSetModes mode, int timeout);
		bool StartInteractiveSequence(IMTBRTLaserModuleSetting[] laserModuleSettings);
		bool StartInteractiveSequence(string clientID, IMTBRTLaserModuleSetting[] laserModuleSettings);
		bool StartRealtimeMode(object startSetting);
		bool StartRealtimeMode(string clientID, object startSetting);
		bool StopRealtimeMode();
		bool StopRealtimeMode(string clientID);
		bool SwitchAllLinesOff(MTBCmdSetModes mode);
		bool SwitchAllLinesOff(MTBCmdSetModes mode, int Timeout);
		bool SwitchAllLinesOff(string clientID, MTBCmdSetModes mode);
		bool SwitchAllLinesOff(string clientID, MTBCmdSetModes mode, int Timeout);
		void Uninitialize();
		MTBRTValidationResult Validate(IMTBRTLaserModuleSetting laserModuleSetting);
		MTBRTValidationResult Validate(IMTBRTLaserModuleSetting[] laserModuleSettings);
	}

	public interface IMTBRTLaserModuleLM800 : IMTBRTLaserModule
	{
	}

	/// <summary>
	/// Settings are keyed by line ID strings. The Get methods return bool with the value in an out
	/// parameter, while the Set methods return nothing. The XML pair converts a setting to and from
	/// a string form.
	/// </summary>
	public interface IMTBRTLaserModuleSetting
	{
		bool GetLineOnOff(string lineID, out MTBOnOff onOff);
		void SetLineOnOff(string lineID, MTBOnOff onOff);
		bool GetLineIntensity(string lineID, out double intensity);
		void SetLineIntensity(string lineID, double intensity);
		IMTBRTLaserModuleSetting Clone();
		string GetXmlString();
		void InitFromXmlString(string xmlString);
	}

	public interface IMTBRTLaserMonitorDiode : IMTBContinual
	{
		event MTBRTMonitorDiodeTransimpedanzChangedHandler OnTransimpedanzChangedEvent;
		int MaximumTransimpedanz { get; }
		int MinimumTransimpedanz { get; }
		/// <summary>
		/// Transimpedanz is settable, with read-only MinimumTransimpedanz and MaximumTransimpedanz
		/// alongside it. OnTransimpedanzChangedEvent is the change notification.
		/// </summary>
		int Transimpedanz { get; set; }
	}

	public interface IMTBRTLaserPort : IMTBComponent
	{
		IMTBRTLaserLine[] LaserLines { get; }
		int NumberOfLaserLines { get; }
	}

	public interface IMTBRTLaserWavelengthTuner : IMTBRTLaserBeamFeature
	{
		/// <summary>
		/// Takes the unit as a string. Unit names are not defined by this interface.
		/// </summary>
		double GetPosition(string unit);
	}

	public interface IMTBRTLens
	{
		double FocalDistance { get; }
	}

	public interface IMTBRTLSM800 : IMTBComponent
	{
	}

	public interface IMTBRTLsmLaserAttenuatorServo
	{
		string CalibrationDirectory { get; }
		int ClosedPosition { get; }
		int OpenedPosition { get; }
		int[] GetAllKnownWavelengths();
		/// <summary>
		/// Takes an int wavelength, the same type as the entries returned by
		/// GetAllKnownWavelengths. The transmission comes back through an out parameter, with a
		/// bool result.
		/// </summary>
		bool GetTransmissionAtWaveLength(int waveLength, out double transmission);
	}

	/// <summary>
	/// Combines three existing contracts and adds no members of its own.
	/// </summary>
	public interface IMTBRTLVDSCan29Device : IMTBDescriptorIO, IMTBDescriptors, IMTBDevice
	{
	}

	public interface IMTBRTMuSPIM : IMTBComponent
	{
	}

	public interface IMTBRTPinhole : IMTBComponent
	{
		string CalibrationDirectory { get; }
		/// <summary>
		/// Each axis (diameter, X, Y) is exposed as an IMTBContinual through a Get…Control method,
		/// with a matching Has… method per axis.
		/// </summary>
		IMTBContinual GetDiameterControl();
		IMTBContinual GetXPosControl();
		IMTBContinual GetYPosControl();
		bool HasDiameterControl();
		bool HasXControl();
		bool HasYControl();
	}

	public interface IMTBRTPinholeAxis
	{
	}

	public interface IMTBRTPortController : IMTBComponent
	{
		string[] PortKeys { get; }
		/// <summary>
		/// GetDigitalPort delivers the port through an out parameter. GetPortValue and SetPortValue
		/// are typed object, so the type of the value is not checked at compile time.
		/// </summary>
		void GetDigitalPort(string portKey, out IMTBRTDigitalPort port);
		void GetRtWrapperManager(out IMTBRTCtrlRTWrapperManager wrapperManager);
		bool SetPortValue(string portKey, object newValue);
		object GetPortValue(string portKey);
	}

	public interface IMTBRTPortExpander
	{
		Type StatusEnumType { get; }
		/// <summary>
		/// Takes the raw state, which is uint like the result of GetState, together with a uint
		/// mask, and returns a uint.
		/// </summary>
		uint ExtractStatusValue(uint state, uint enumMask);
		uint GetState();
		/// <summary>
		/// When resetmode is omitted, it defaults to 1. The compiler takes the default from the
		/// declared type at the call site, so a class implementing this interface can supply a
		/// different default for calls made through the class type.
		/// </summary>
		void Reset(byte resetmode = 1);
	}

	public interface IMTBRTSystemIdentification
	{
		string SystemName { get; }
		string SystemSerialNumber { get; }
	}
}
