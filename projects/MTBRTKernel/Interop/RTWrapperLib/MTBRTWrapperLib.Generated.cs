/*
 * Declares the managed types shared between a realtime controller wrapper and the microscope
 * control layer, with no executable logic. The first namespace holds two event handler delegates
 * and the enumerations for interfaces, detectors, scan modes, event sources, hardware init states
 * and user port wiring. The second holds laser and shutter delegates, a flags enum of shutter
 * closing conditions, and the interfaces for shutters, laser module parts, port controllers, port
 * devices and slave devices. Enum members without an explicit value take the previous value plus
 * one, so inserting a member shifts every later implicit value.
 */
using System;
using System.Runtime.InteropServices;
using Interop.RTWrapperLib;
using ZENLELIO.MTB.Api;

namespace Interop.RTWrapperLib
{
	#region Events, Enumerations, Structs and CoClasses
	public delegate void _IAimRealtimeControllerWrapperEvents_OnMicoIfHsTemperatureEmergencyEventHandler();

	/// <summary>
	/// The handler's only argument is the new init state, and the In attribute marks it as an
	/// input-only parameter.
	/// </summary>
	public delegate void _IAimRealtimeControllerWrapperEvents_OnRealtimeInitStateChangedEventHandler([In] enumRtHardwareInitState initState);

	/// <summary>
	/// Invalid is 0, so an unset field of this type reads as Invalid, and MicoIfHs ends up as 5.
	/// </summary>
	public enum enumInterfaceType
	{
		eInterfaceInvalid,
		eInterfacePCIGigaStar,
		eInterfacePCIeLVDS,
		eInterfaceCardbusLVD,
		eInterfacePCIeG1,
		eInterfaceMicoIfHs
	}

	public enum enumLVDSConnectionType
	{
		eLVDSInvalid = -1,
		eLVDSNotConnected,
		eLVDS36MHz,
		eLVDS60MHz
	}

	public enum enumRtAdcAcquisitionMode
	{
		eRtAdcAcquisitionModeOff,
		eRtAdcAcquisitionModeY,
		eRtAdcAcquisitionModeZ,
		eRtAdcAcquisitionModeT
	}

	public enum enumRtAdcMode
	{
		enumRtAdcMode_Invalid = -1,
		eRtIOPortMode_DirectRead,
		eRtIOPortMode_RequestEvent,
		eRtIOPortMode_SyncronSampling,
		eRtIOPortMode_AsyncronSampling
	}

	public enum enumRtDataProcessingMode
	{
		eRtDataProcessingModeLineAverage,
		eRtDataProcessingModeLineSum,
		eRtDataProcessingModePixelAverage,
		eRtDataProcessingModePixelSum
	}

	public enum enumRtDetectorGroupType
	{
		/// <summary>
		/// Invalid is -1, so the underscored members count up from 0. ScannerReadback is written as
		/// 5, the same value it would get implicitly.
		/// </summary>
		eRtDetectorGroupInvalid = -1,
		_eRtDetectorGroupPmt2,
		_eRtDetectorGroupMeta32,
		_eRtDetectorGroupMeta16,
		_eRtDetectorGroupAPD,
		_eRtDetectorGroupPmt8,
		_eRtDetectorGroupScannerReadback = 5,
		/// <summary>
		/// From here each family starts just above a multiple of 256, and implicit members count on
		/// from the previous one. For example, ScannerReadback2 is 258 and ScannerReadback4 is 260.
		/// </summary>
		eRtDetectorGroupScannerReadback1 = 257,
		eRtDetectorGroupScannerReadback2,
		eRtDetectorGroupScannerReadback3,
		eRtDetectorGroupScannerReadback4,
		eRtDetectorGroupPMT1 = 513,
		eRtDetectorGroupPMT2,
		/// <summary>
		/// Each explicit value is the family base plus the number in the name. For example, PMT4 is
		/// 512 + 4 = 516, PMT64 is 512 + 64 = 576, and NDDPMT8 on base 768 is 776.
		/// </summary>
		eRtDetectorGroupPMT4 = 516,
		eRtDetectorGroupPMT8 = 520,
		eRtDetectorGroupPMT16 = 528,
		eRtDetectorGroupPMT32 = 544,
		eRtDetectorGroupPMT36 = 548,
		eRtDetectorGroupPMT64 = 576,
		eRtDetectorGroupNDDPMT1 = 769,
		eRtDetectorGroupNDDPMT2,
		eRtDetectorGroupNDDPMT4 = 772,
		eRtDetectorGroupNDDPMT8 = 776,
		eRtDetectorGroupAPD1 = 1025,
		eRtDetectorGroupAPD2,
		eRtDetectorGroupAPD4 = 1028,
		eRtDetectorGroupAPD8 = 1032,
		eRtDetectorGroupGAASP1 = 1281,
		eRtDetectorGroupGAASP2,
		eRtDetectorGroupGAASP4 = 1284,
		eRtDetectorGroupGAASP8 = 1288,
		eRtDetectorGroupOszi1 = 1537,
		eRtDetectorGroupOszi2,
		eRtDetectorGroupOszi4 = 1540,
		eRtDetectorGroupOszi8 = 1544,
		eRtDetectorGroupOszi16 = 1552,
		eRtDetectorGroupOszi32 = 1568
	}

	public enum enumRtDetectorMode
	{
		eRtDetectorModeInvalid = -1,
		eRtDetectorModeIntegration,
		eRtDetectorModePhotonCounting,
		eRtDetectorModeFCS,
		eRtDetectorModeAsyncSampling
	}

	public enum enumRtEventSource
	{
		/// <summary>
		/// None is -1, so Trigger is 0. The implicit values run up to eRtNumberOfPossibleEvents at
		/// 14, one past eRtEventSources at 13.
		/// </summary>
		eRtEventNone = -1,
		eRtEventTrigger,
		eRtEventStackNumber,
		eRtEventPeriodicTimer,
		eRtEventStart,
		eRtEventEnd,
		eRtEventLineSync,
		eRtEventFrameSync,
		eRtEventVolumeSync,
		eRtEventSoftwareTriggerIn,
		eRtEventGrabbing,
		eRtEventGrabbingFrameLevel,
		eRtEventGrabbingVolumeLevel,
		eRtEventGrabbingTimeLevel,
		eRtEventSources,
		eRtNumberOfPossibleEvents
	}

	/// <summary>
	/// Finished has the value 0, so a default or zero-initialized field of this type reads as
	/// Finished, not NotInitialized.
	/// </summary>
	public enum enumRtHardwareInitState
	{
		eRtHardwareInitFinished,
		eRtHardwareInitNotInitialized,
		eRtHardwareInitInProgress,
		eRtHardwareInitFirmwareUpdate,
		eRtHardwareInitPowerOffRequested,
		eRtHardwareInitFailed
	}

	public enum enumRtIOPortMode
	{
		eRtIOPortMode_Invalid = -1,
		eRtIOPortMode_In,
		eRtIOPortMode_Out,
		eRtIOPortMode_InOut
	}

	public enum enumRtIntegratorType
	{
		eRtIntegratorTypeInvalid = -1,
		eRtIntegratorTypeLsm,
		eRtIntegratorTypeMeta,
		eRtIntegratorTypeCh8Grabber,
		eRtIntegratorTypeDigital
	}

	public enum enumRtScanJobInterruptMode
	{
		eRtScanJobInterruptModeImmediately,
		eRtScanJobInterruptModeNextY,
		eRtScanJobInterruptModeNextZ,
		eRtScanJobInterruptModeNextT,
		eRtScanJobInterruptModeFinish,
		eRtScanJobInterruptModeStop
	}

	public enum enumRtScanLineMode
	{
		eRtScanLineModeLine,
		eRtScanLineModeCircle,
		eRtScanLineModeMultipleLines,
		eRtScanLineModeSpline,
		eRtScanLineModeFourier,
		eRtScanLineModeFourierSawtooth,
		eRtScanLineModeLineStepOptimization,
		eRtScanLineModeParameterizedCubicSpline,
		eRtScanLineModeInterpolatedSpline,
		eRtScanLineModeInterpolatedSplineWithTarePixels,
		eRtScanLineModeLineStepModeLinearZ
	}

	public enum enumRtScanOptimizationMode
	{
		eRtSpeedOptimizationModeBestQuality,
		eRtSpeedOptimizationModeUniDirectional,
		eRtSpeedOptimizationModeBiDirectional
	}

	public enum enumRtWaitMode
	{
		eRtWaitModeInterval,
		eRtWaitModeDelay
	}

	public enum enumTriggerPort
	{
		eRS232_none = -1,
		eRS232_COM1,
		eRS232_COM2,
		eRS232_COM3,
		eRS232_COM4
	}

	/// <summary>
	/// LogicLevel5V takes 2 implicitly, and the values from 4 upward are single bits. The enum has
	/// no Flags attribute, so a combined value prints as a number. DigIoGroup3IsInput shares 0 with
	/// eUserPortInvalid, so a switch cannot list both as case labels, and converting 0 to text
	/// gives only one of the two names.
	/// </summary>
	public enum enumUserPortConfiguration
	{
		eUserPortInvalid,
		eUserPortPCIe,
		eUserPortPCIeG1LogicLevel5V,
		eUserPortPCIeG1DigIoOnRearPort = 4,
		eUserPortPCIeG1DigIoEnable = 8,
		eUserPortPCIeG1DigInEnable = 16,
		eUserPortPCIeG1DigIoGroup1IsOutput = 32,
		eUserPortPCIeG1DigIoGroup2IsOutput = 64,
		eUserPortPCIeG1DigIoGroup3IsOutput = 128,
		eUserPortPCIeG1DigIoGroup4IsOutput = 256,
		eUserPortPCIeG1DacOnRearPort = 512,
		eUserPortPCIeG1AdcOnRearPort = 1024,
		eUserPortPCIeG1AddToLsm = 2048,
		eUserPortPCIeG1DacOnFrontPort = 4096,
		eUserPortPCIeG1FastAdc = 8192,
		/// <summary>
		/// An input group is a group whose IsOutput bit is clear.
		/// </summary>
		eUserPortPCIeG1DigIoGroup3IsInput = 0
	}

	/// <summary>
	/// RearPortConnectedSubHd15 takes 2 implicitly, so from FrontPortConnectedSubHd26 onward every
	/// member is a distinct bit. These can be combined with | even without the Flags attribute.
	/// </summary>
	public enum enumUserPortConnection
	{
		eNotConnected,
		eFrontPortConnectedSubHd26,
		eRearPortConnectedSubHd15,
		eRearPortISGConnectedSubHd26 = 4,
		eRearPortISGConnectedSubHd44 = 8,
		eHasAnalogPorts = 16,
		eUndefinedConnection = 32,
		eRearPortISGAdapter = 64,
		eRearPortUserPortAdapter = 128
	}
	#endregion

}

namespace ZENLELIO.MTB.MicControl
{
	#region Delegates, Enumerations and Events
	public delegate void MTBAOTFChannelParametersChangedHandler();

	public delegate void MTBRTAOTFLaserLineIntensityChangedHandler(double intensity);

	public delegate void MTBRTAOTFLaserLineOnOffChangedHandler(MTBOnOff onOff);

	public enum MTBRTAttenuationCapability
	{
		None,
		Discrete,
		Continual
	}

	/// <summary>
	/// The Flags attribute lets conditions combine. For example, Laser | AOTF is 3 and prints as
	/// "Laser, AOTF". None is 0, the only value with no bit set.
	/// </summary>
	[Flags]
	public enum MTBRTLaserShutterClosingCondition
	{
		None = 0,
		Laser = 1,
		AOTF = 2,
		LaserLine = 4
	}
	#endregion

	#region Interfaces
	/// <summary>
	/// Open and Close take a command mode and report their outcome as a bool. IsOpen and IsClosed
	/// are two separate read-only members rather than one flag.
	/// </summary>
	public interface IMTBInternalShutter : IMTBShutter, IMTBChanger, IMTBComponent, IMTBBase, IMTBIdent
	{
		bool IsOpen
		{
			get;
		}

		bool IsClosed
		{
			get;
		}

		bool Open(MTBCmdSetModes mode);

		bool Close(MTBCmdSetModes mode);
	}

	public interface IMTBRTLaserModuleComponent : IMTBBase, IMTBIdent
	{
		MTBRTCtrlLaserModule LaserModule
		{
			get;
			set;
		}

		void Uninitialize();
	}

	/// <summary>
	/// Adds setting handling to the internal shutter and laser module access. CreateDefaultSetting
	/// returns a new setting, while CreateCurrentSetting and ResyncSetting both take a forceRead
	/// flag.
	/// </summary>
	public interface IMTBRTLaserModuleShutter : IMTBInternalShutter, IMTBShutter, IMTBChanger, IMTBComponent, IMTBBase, IMTBIdent, IMTBRTLaserModuleComponent
	{
		MTBRTLaserShutterSetting CreateDefaultSetting();

		MTBRTLaserShutterSetting CreateCurrentSetting(bool forceRead);

		void ResyncSetting(MTBRTLaserShutterSetting setting, bool forceRead);
	}

	/// <summary>
	/// Ports are addressed by a string key. AddPort takes the port type and a read-only flag and
	/// returns a bool, and OnValueChanged passes the new value and a time stamp, both typed as
	/// object.
	/// </summary>
	public interface IMTBRTPortControllerManagement
	{
		MTBRTPort GetPort(string portKey);

		bool AddPort(MTBRTPort.MTBRTPortType portType, string portKey, bool isReadOnly);

		void OnValueChanged(string portKey, object newValue, object timeStamp);
	}

	/// <summary>
	/// Every member is keyed by the port key string. Values and range bounds are typed as object,
	/// so callers cast them to the port's own type. GetValueRange returns both bounds through out
	/// parameters alongside a bool result.
	/// </summary>
	public interface IMTBRTPortDevice
	{
		bool SetPortValue(string portKey, object newValue);

		object GetPortValue(string portKey);

		bool GetValueRange(string portKey, out object minValue, out object maxValue);

		bool SetPollingFrequency(string portKey, MTBRTPortPollingFrequency newValue);

		MTBRTPortPollingFrequency GetPollingFrequency(string portKey);

		bool SetThrowEventsDuringTriggeredExperiments(string portKey, bool newValue);

		bool GetThrowEventsDuringTriggeredExperiments(string portKey);
	}

	public interface IMTBRTSlaveDevice
	{
		MTBRTCtrlContainerDevice ContainerDevice
		{
			get;
			set;
		}
	}
	#endregion
}

namespace ZENLELIO.MTB.MicControl.Calibration
{
	#region Interfaces
	/// <summary>
	/// Exposes the calibration directory as a read-only string.
	/// </summary>
	public interface ISupportsCalibrationDirectory
	{
		string CalibrationDirectory
		{
			get;
		}
	}
	#endregion
}
