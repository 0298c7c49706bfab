using System;

namespace ZENLELIO.MTB.Api
{
	public enum MTBOnOff
	{
		Off = 0,
		On = 1,
		off_Impossible = 2,
		on_Impossible = 3,
		Invalid = 4
	}

	[Flags]
	public enum MTBCmdSetModes
	{
		Default = 0,
		Synchronous = 0x0001,
		Async = 0x0002,
		AsyncConfirmed = 0x0004,
		Relative = 0x0008,
		Execute = 0x0010,
		Wait = 0x0020,
		LOCATION_STANDARD = 0x0040,
		ModeOnce = 0x0080,
		SyncInSim = 0x0100,
		fast = 0x0200,
		Interrupt = 0x0400,
		MTBCmdSetModesAutomatic = 0x0800,
		MTBCmdSetModesSimulation = 0x1000
	}

	[Flags]
	public enum MTBAccessibility
	{
		Available = 0x02,
		Simulated = 0x04,
		Configured = 0x08,
		InUse = 0x10
	}

	public enum MTBLimits
	{
		None = 0,
		Lower = 1,
		Upper = 2
	}

	[Flags]
	public enum MTBCalibrationModes
	{
		None = 0
	}

	public enum MTBLoadWorkPosition
	{
		None = 0,
		LOAD = 1,
		WORK = 2,
		Moving = 3
	}

	public enum MTBMotorization
	{
		None = 0,
		Motorized = 1,
		AutoMotorized = 2,
		Manual = 3,
		MotorNonTurret = 4,
		MotorTurret = 5,
		Controllable = 6,
		Moveable = 7
	}

	[Flags]
	public enum MTBLightManagerModes
	{
		Auto = 0x01
	}

	[Flags]
	public enum MTBContrastManagerModes
	{
		Manual = 0x01
	}

	[Flags]
	public enum MTBContrastManagerContrastMethods
	{
		Transmitted = 0x01
	}

	[Flags]
	public enum MTBContrastTypes
	{
		None = 0,
		BF = 0x01,
		Default = 0x02
	}

	[Flags]
	public enum MTBTriggerMode
	{
		Undefined = 0,
		Error = 0x01,
		focusTrigger = 0x02
	}

	public enum MTBAxisTriggerMode
	{
		None = 0
	}

	public enum MTBTriggerEdgeDetection
	{
		MTB_TRIGGER_EDGE_RISING = 0,
		High = 1
	}

	public enum MTBLoggingLevel
	{
		MTBLogOff = 0,
		MTBLogFatal = 1,
		MTBLogError = 2,
		MTBLogWarn = 3,
		MTBLogInfo = 4,
		MTBLogDebug = 5
	}

	public enum MTBMonitorMessageSource
	{
		MTB = 0,
		Server = 1,
		Client = 2
	}

	public enum MTBMonitorMessageTypes
	{
		MTBMonitorMessageTypeError = 0
	}

	public enum MTBFocusMode
	{
		MTBFOCUSMODE_COARSE = 0,
		Fine = 1,
		Conventional = 2
	}

	public enum MTBFocusMappingMode
	{
		MappingOff = 0,
		XMapping = 1,
		XYMapping = 2
	}

	public enum MTBFocusStabilizer2OperationMode
	{
		LiveFalse = 0
	}

	public enum MTBFocusStabilizer2ResultType
	{
		NotStabilizedNone = 0
	}

	public enum MTBFocusStabilizerDataType
	{
		MTBInterfaceSpecificStabilizerData = 0,
		MTBManufacturerSpecificStabilizerData = 1
	}

	public enum MTBFocusStabilizerPeriodicallyOnOffChangedReason
	{
		MTBUndefined = 0
	}

	public enum MTBAutoFocusSpecimenType
	{
		Standard = 0
	}

	public enum MTBAutoFocusOperationMode
	{
		Liveview = 0
	}

	public enum MTBAutoFocusResultType
	{
		Invalid = 0
	}

	public enum MTBImmersionState
	{
	}

	public enum MTBImmersionWorkingState
	{
		Idle = 0
	}

	public enum MTBLightPathLocations
	{
		None = 0,
		NotInUse = 1,
		TransmittedLight = 2,
		Reflected = 4,
		Internal = 8
	}

	public enum MTBLifePeriodWarningLevel
	{
		MTBLifePeriodWarningLevel_None = 0
	}

	public enum MTBLaserSafety
	{
		LaserDisabled = 0
	}

	public enum MTBApoTomeOperationState
	{
		Unknown = 0
	}

	public enum MTBObjectiveImmersionTypes
	{
		Air = 0
	}

	[Flags]
	public enum MTBObjectiveFeatures
	{
		Nothing = 0
	}

	[Flags]
	public enum MTBSpectralInfluencerFeatures
	{
		NONE = 0
	}

	[Flags]
	public enum MTBReflectorFeatures
	{
		Motorized = 0x01
	}

	public enum MTBObservationMode
	{
		Auto = 0
	}

	public enum MTBLampType
	{
		Unknown = 0,
		Laser = 1
	}

	public enum MTBDirection
	{
		None = 0
	}

	public enum MTBUIControllerPopups
	{
		none = 0
	}

	public enum MTBUIControllerDialogs
	{
		none = 0
	}
}
