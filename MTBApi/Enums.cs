/*
 * Declares the enums shared across the contract. Some are plain sets of states, such as on/off,
 * limits, motorization and lamp types; others are [Flags] sets whose members are meant to be ORed.
 * The flag sets are built differently. MTBAccessibility and MTBCalibrationModes give each member
 * its own bit, and MTBCalibrationModes uses a long base so its members can go past bit 31.
 * MTBCmdSetModes uses single bits only up to 0x2000 and then steps by 0x2000, so most of its later
 * members share bits with earlier ones. For each enum, an unset field reads as its zero member, or
 * as an unnamed 0 where none is declared.
 */
using System;

namespace ZENLELIO.MTB.Api
{
	public enum MTBOnOff
	{
		/// <summary>
		/// Values 2 to 4 are states beyond plain on and off, so a test like value == MTBOnOff.On
		/// treats every one of them as not on.
		/// </summary>
		Off = 0,
		On = 1,
		off_Impossible = 2,
		on_Impossible = 3,
		Invalid = 4
	}

	[Flags]
	public enum MTBCmdSetModes
	{
		/// <summary>
		/// Default is the empty mask. HasFlag(Default) is true for every value, so test it with ==.
		/// </summary>
		Default = 0,
		/// <summary>
		/// Members up to All each take one bit, so they combine without collision; for example,
		/// Synchronous | Wait is 0x0021.
		/// </summary>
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
		MTBCmdSetModesSimulation = 0x1000,
		All = 0x2000,
		BreakOnNewPosition = 0x4000,
		/// <summary>
		/// From here the values are multiples of 0x2000 and no longer single bits. CYCLIC (0x6000)
		/// is BreakOnNewPosition (0x4000) | All (0x2000), so (mode &amp; All) != 0 is true for
		/// CYCLIC. Compare these members with ==, not HasFlag or a mask.
		/// </summary>
		CYCLIC = 0x6000,
		CancelOnError = 0x8000,
		CoordXAndF = 0xA000,
		Direct = 0xC000,
		Direction = 0xE000,
		DirectionScan = 0x10000,
		DontUpdateLastCommandedPosition = 0x12000,
		DwellTimeScan = 0x14000,
		EXPOSE = 0x16000,
		ExecVirtualKey = 0x18000,
		Force = 0x1A000,
		/// <summary>
		/// Hardware (0x1C000) holds the same bits as DirectionScan | Direct (0x10000 | 0xC000), so
		/// it can't be told apart from that combination.
		/// </summary>
		Hardware = 0x1C000,
		MTBApproach = 0x1E000,
		MTBCmdModeExtending = 0x20000,
		MTBCmdModeJog = 0x22000,
		MTBCmdModeTrigger = 0x24000,
		MTBCmdSetModes_SetPositionTrajectory = 0x26000,
		MTBCmdSetThirdparty = 0x28000,
		MTBContinueOnError = 0x2A000,
		MTBContinueOnIrregular = 0x2C000,
		MTBModeEnterLowerSWLimit = 0x2E000,
		MTBModeEnterUpperSWLimit = 0x30000,
		MTBModeSpeedDecrease = 0x32000,
		MTBModeSpeedMoveSpecific = 0x34000,
		NotAvailable = 0x36000,
		NotifyOnCompletion = 0x38000,
		OptPathLengthAndF = 0x3A000,
		PosFilterScan = 0x3C000,
		PulseAndF = 0x3E000,
		RawCommand = 0x40000,
		SelAutofocus = 0x42000,
		SelFlagLiveMode = 0x44000,
		SelFocus = 0x46000,
		SelRelativeTarget = 0x48000,
		SelStartRef = 0x4A000,
		Shortest = 0x4C000,
		Start = 0x4E000,
		StartInThisPosition = 0x50000,
		Step = 0x52000,
		TestMove = 0x54000,
		TimedScan = 0x56000,
		USEBACKLASH = 0x58000,
		USESMOOTHSPEED = 0x5A000,
		Use_AA = 0x5C000,
		Use_Enable = 0x5E000,
		Use_HwEvent = 0x60000,
		Use_Z_Centred = 0x62000,
		Velocity = 0x64000,
		WaitForMessage = 0x66000,
		cmMotDownOnly = 0x68000,
		eCmdOverwrite = 0x6A000,
		eContinual = 0x6C000,
		mtbAdd = 0x6E000,
		normalorigin = 0x70000,
		remove = 0x72000,
		slowestorigin = 0x74000,
		slowestposition = 0x76000
	}

	[Flags]
	public enum MTBAccessibility
	{
		None = 0,
		/// <summary>
		/// Bit 0x01 is unused; the members start at 0x02.
		/// </summary>
		Available = 0x02,
		Simulated = 0x04,
		/// <summary>
		/// ReadWrite is both bits (0x06), so HasFlag(ReadWrite) is true only when Available and
		/// Simulated are both set.
		/// </summary>
		ReadWrite = Available | Simulated,
		Configured = 0x08,
		InUse = 0x10,
		AllHardware = 0x20,
		AsyncAndOrSync = 0x40,
		ChangeInLS = 0x80,
		ChangeOnSys = 0x100,
		Exchangable = 0x200,
		Exist = 0x400,
		ExistAsDefault = 0x800,
		Hardware = 0x1000,
		LockFlags = 0x2000,
		NoHardwareInit = 0x4000,
		Occupied = 0x8000,
		Reserved = 0x10000,
		SyncOnly = 0x20000
	}

	public enum MTBLimits
	{
		None = 0,
		Lower = 1,
		Upper = 2,
		/// <summary>
		/// Both is Lower | Upper (3), so (limits &amp; MTBLimits.Upper) != 0 holds for Upper and
		/// Both, even though this enum has no [Flags].
		/// </summary>
		Both = 3
	}

	[Flags]
	public enum MTBCalibrationModes : long
	{
		None = 0,
		AUTOAFTER = 0x1,
		Absolute = 0x2,
		AtCurrentPosition = 0x4,
		AtNextIndex = 0x8,
		CalibN = 0x10,
		CalibrateAll = 0x20,
		CalibratePotiInfo = 0x40,
		CalibrateXY = 0x80,
		CalibrationDone = 0x100,
		CalibrationReturn = 0x200,
		Enabled = 0x400,
		ExecutingClient = 0x800,
		ExpLoad = 0x1000,
		IMMANDITSTART = 0x2000,
		InductiveByDistance = 0x4000,
		InductiveByFirstLimit = 0x8000,
		LowerLimit = 0x10000,
		MTBCalModeTravelRange = 0x20000,
		MTBCalibrationModes_Coarse = 0x40000,
		MTBCalibrationModes_Fine = 0x80000,
		MTBCalibrationModes_Reference = 0x100000,
		MTBCalibrationNecessary = 0x200000,
		MTBCmNTL = 0x400000,
		MTBMeasurementOrigin = 0x800000,
		MTBStageFakeCalibration = 0x1000000,
		MTB_CAL_USER_REF = 0x2000000,
		Mechanical = 0x4000000,
		NORMAL = 0x8000000,
		NoCalibration = 0x10000000,
		NotDone = 0x20000000,
		Online = 0x40000000,
		Park = 0x80000000,
		/// <summary>
		/// From REFERENCED (bit 32) upward, the bits are lost when a value is cast to int. Park
		/// (bit 31) turns into a negative int, so keep these values in long.
		/// </summary>
		REFERENCED = 0x100000000,
		Raw = 0x200000000,
		Relative = 0x400000000,
		SYNCHRONIZE = 0x800000000,
		Simple = 0x1000000000,
		StageIsHome = 0x2000000000,
		USER_REQUESTED = 0x4000000000,
		Undefined = 0x8000000000,
		UpperLimit = 0x10000000000,
		calibration = 0x20000000000,
		eLimit = 0x40000000000,
		eValue = 0x80000000000,
		eWorkObject = 0x100000000000
	}

	public enum MTBLoadWorkPosition
	{
		None = 0,
		LOAD = 1,
		WORK = 2,
		Moving = 3,
		BeforeNTB = 4,
		MTBLoadWorkLeft = 5,
		MTBRight = 6,
		Rear = 7,
		eBothWork = 8,
		Lower = 9,
		Upper = 10,
		FOCUS = 11
	}

	public enum MTBMotorization
	{
		/// <summary>
		/// None is 0 and Unknown is 14, so an uninitialised MTBMotorization reads as None rather
		/// than Unknown.
		/// </summary>
		None = 0,
		Motorized = 1,
		AutoMotorized = 2,
		Manual = 3,
		MotorNonTurret = 4,
		MotorTurret = 5,
		Controllable = 6,
		Moveable = 7,
		Coded = 8,
		Controlled = 9,
		DCMotor = 10,
		ExternalAtlas = 11,
		Simulation = 12,
		Stepper = 13,
		Unknown = 14,
		Virtual = 15,
		ZModulReceiveOnly = 16
	}

	[Flags]
	public enum MTBLightManagerModes
	{
		None = 0,
		/// <summary>
		/// Bit 0x10 is skipped between LIGHT_COMBINED (0x8) and OBJ_ON_OFF (0x20), so casting 0x10
		/// gives an unnamed value.
		/// </summary>
		Auto = 0x01,
		DISCOVERY = 0x2,
		Fixed3200K = 0x4,
		LIGHT_COMBINED = 0x8,
		OBJ_ON_OFF = 0x20,
		REFLECTED_LIGHT = 0x40,
		REFL_ON_OFF = 0x80,
		Sleep = 0x100,
		Standard = 0x200,
		TRANSMITTED_LIGHT = 0x400,
		User = 0x800
	}

	[Flags]
	public enum MTBContrastManagerModes
	{
		/// <summary>
		/// No member is 0, so the empty mask, which is also the default, has no name and prints as
		/// 0.
		/// </summary>
		Manual = 0x01,
		ContrastEvents = 0x2,
		ContrastOff = 0x4,
		ContrastOn = 0x8,
		ContrastOnOff = 0x10,
		EXTERNFILTERTURRET = 0x20,
		MTBContrastManagerModeDICOnly = 0x40,
		ContrastAuto = 0x80
	}

	[Flags]
	public enum MTBContrastManagerContrastMethods
	{
		None = 0,
		/// <summary>
		/// One bit per method, so several can be held at once; for example, ContrastBright |
		/// ContrastDic is 0x0A.
		/// </summary>
		Transmitted = 0x01,
		ContrastBright = 0x2,
		ContrastDark = 0x4,
		ContrastDic = 0x8,
		ContrastFLU = 0x10,
		ContrastFRBright = 0x20,
		ContrastFRDark = 0x40,
		ContrastFRDic = 0x80,
		ContrastFRPol = 0x100,
		ContrastPhase = 0x200,
		ContrastPol = 0x400
	}

	[Flags]
	public enum MTBContrastTypes
	{
		None = 0,
		/// <summary>
		/// BF and Default are separate bits, so BF | Default is 0x03.
		/// </summary>
		BF = 0x01,
		Default = 0x02
	}

	[Flags]
	public enum MTBTriggerMode
	{
		/// <summary>
		/// Undefined = 0 is the empty mask; HasFlag(Undefined) is always true.
		/// </summary>
		Undefined = 0,
		Error = 0x01,
		focusTrigger = 0x02,
		MTBTriggerModeRingBuffer = 0x4
	}

	public enum MTBAxisTriggerMode
	{
		None = 0,
		triggerInterruptCamera = 1,
		triggerOutput = 2,
		triggerStepDevicedriven = 3
	}

	public enum MTBTriggerEdgeDetection
	{
		/// <summary>
		/// Rising is 0 and falling is 2, with High at 1 between them, so the numbers don't order
		/// the edges and each must be matched by name.
		/// </summary>
		MTB_TRIGGER_EDGE_RISING = 0,
		High = 1,
		MTB_TRIGGER_EDGE_FALLING = 2
	}

	public enum MTBLoggingLevel
	{
		/// <summary>
		/// The numbers rise from MTBLogOff (0) to MTBLogDebug (5), so a level can be compared
		/// numerically. With MTBLogWarn (3), levels 1 to 3 are at or below it.
		/// </summary>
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
		Idle = 0,
		Creating = 1,
		Priming = 2,
		Renewal = 3
	}

	public enum MTBLightPathLocations
	{
		/// <summary>
		/// Value 3 is skipped (TransmittedLight is 2, Reflected is 4), so casting 3 gives an
		/// unnamed value.
		/// </summary>
		None = 0,
		NotInUse = 1,
		TransmittedLight = 2,
		Reflected = 4,
		EpiTube = 5,
		InLightBase = 6,
		InLightHead = 7,
		Internal = 8,
		LPL_TRANSPORT = 9,
		MTBProjectionLPL = 10,
		eRL = 11,
		ipLightPathTla = 12
	}

	public enum MTBLifePeriodWarningLevel
	{
		MTBLifePeriodWarningLevel_None = 0,
		PERIOD_OVER_WARNLEVEL = 1,
		WARNLEVEL_REACHED = 2
	}

	public enum MTBLaserSafety
	{
		LaserDisabled = 0
	}

	public enum MTBApoTomeOperationState
	{
		Unknown = 0,
		MTB_APO_OPERATION_FAILED = 1,
		MTB_APO_OPERATION_RUNNING = 2,
		MTB_APO_OPERATION_RUNNING_TRIGGER_WAIT = 3,
		eTranslation = 4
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
		FluorescenceLED = 1,
		Halogen = 2,
		LED = 3,
		LEDARRAY = 4,
		Laser = 5,
		RefLight = 6,
		Transmitted = 7,
		TypeLampHXP = 8
	}

	public enum MTBDirection
	{
		None = 0,
		ApproachSample = 1,
		MTBDirection_Negative = 2,
		Normal = 3,
		Positive = 4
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
