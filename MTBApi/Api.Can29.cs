// Constants of the CAN29 protocols used by the stand-alone CAN29 parts (004, 019-021) and by the
// simulated firmware (stubs/MTBSimulation).
using System;

namespace ZENLELIO.MTB.Api
{
	/// <summary>CAN29 servo protocol (021): command classes, command number, sub numbers.</summary>
	public enum MTBCan29ServoCommands
	{
		SubPOS = 0x01,
		SubSTATUS = 0x02,
		SubMAX_POS = 0x03,
		SubSPEED = 0x04,
		Class = 0x07,
		ClassRQ = 0x08,
		MoveCmd = 0x0A,
		MoveRqCmd = 0x0B,
		StatusRqInfo = 0x40,
		SubLRQ = 0x80
	}

	/// <summary>CAN29 addresses of the servo protocol (021).</summary>
	public enum CZCan29Addr
	{
		CANADDR_MC_PD = 0x0C,
		CANADDR_MSC = 0x10
	}

	/// <summary>Stand-alone changer protocol (020).</summary>
	public enum CmdBasic
	{
		GENERIC_AID = 0x10
	}

	public enum ECanCmdClasses
	{
		CMDC_MISCC = 7,
		CMDC_DRIVEC = 9
	}

	public enum CmdClass
	{
		MiscC = 7,
		DriveC = 9,
		// REO devices (038, 043): reads go as class 24 (Get), writes as 25; monitoring set-ups as 27
		Activation = 0x20,
		Get = 0x18,
		Error = 0x22,
		Monitoring = 0x15,
		MonitoringConfig = 0x1B,
		SetCommandSet = 0x1C,
		ExecuteCommandSet = 0x1D
	}

	public enum CmdG29ChangerStandAlone
	{
		// the command number 016's objective changer (AnalyseMessage) takes its changer messages on
		Settings = 80
	}

	public enum CmdSubG29MiscC
	{
		Position = 0x01,
		Status = 0x02
	}

	public enum CmdSubG29DriveC
	{
		MotPositionE = 0x01,
		XyPositioning = 0x02,
		LockUnlock = 0x03,
		Monitoring = 0x04
	}

	public enum CmdSubG29ParSet
	{
		MotMaxPosition = 0x05
	}

	[Flags]
	public enum CmdParG29ChangerStandAlone
	{
		HasAddFuncModule = 0x0100
	}

	[Flags]
	public enum DriveStatus
	{
		MOVING = 0x0001
	}

	public enum DriveMonitoring
	{
		OFF = 0,
		ON = 1,
		ON_MULTIPLE_REQUESTERS = 2
	}

	public enum DriveLock
	{
		OFF = 0,
		ON = 1
	}

	public enum CmdEC
	{
		COMMAND_IS_NOT_ALLOWED = 0x02
	}

	/// <summary>Facility and error parts of the changer's exception codes (020).</summary>
	public static class MTBError_Base
	{
		public const MTBExceptionCode FACILITY_STD = unchecked((MTBExceptionCode)0x80040000);
		public const MTBExceptionCode FACILITY_MC = unchecked((MTBExceptionCode)0x80041000);
		public const MTBExceptionCode FACILITY_MC_CTRL = unchecked((MTBExceptionCode)0x80042000);
		public const MTBExceptionCode E_FAIL = (MTBExceptionCode)0x01;
		public const MTBExceptionCode E_INVALID = (MTBExceptionCode)0x02;
		public const MTBExceptionCode E_POS_CANCEL = (MTBExceptionCode)0x03;
		public const MTBExceptionCode E_COMMAND_NO = (MTBExceptionCode)0x04;
		public const MTBExceptionCode E_HARD_CANBUS = (MTBExceptionCode)0x05;
	}

	/// <summary>Error codes of the stand-alone CAN29 servos (021).</summary>
	public static class MTBCtrlError
	{
		public const MTBExceptionCode MTB0401_MIC_COMPONENT_ALREADY_LOCKED = MTBExceptionCode.AlreadyLocked;
		public const MTBExceptionCode MTB0402_MIC_CLIENT_NOT_AVAILABLE = MTBExceptionCode.ClientNotAvailable;
		public const MTBExceptionCode MTB1041_MIC_AXIS_CAN_ERROR_DEFAULT = MTBExceptionCode.CanCommunication;
		public const MTBExceptionCode MTB1042_MIC_AXIS_CAN_DEVICE_NOT_INITIALIZED = unchecked((MTBExceptionCode)0x80041061);
		public const MTBExceptionCode MTB1044_MIC_AXIS_CAN_COMMAND_NOT_ALLOWED = MTBExceptionCode.CannotExecute;
		public const MTBExceptionCode MTB1046_MIC_AXIS_CAN_POSITIONING_COMMAND_ABORTED = unchecked((MTBExceptionCode)0x80041062);
		public const MTBExceptionCode MTB1073_MIC_AXIS_CAN_NO_INDEX_FOUND = unchecked((MTBExceptionCode)0x80041063);
	}

	/// <summary>Focus stabilizer protocol (004).</summary>
	public enum CanAddresses
	{
		PC = 0x10,
		CZCFM = 0x18,
		CZCFS = 0x19,
		CZCFZ = 0x1A
	}

	public enum CommandClass
	{
		// chosen here: the registration query is a multi-part read, which SendReadMultipleCan29Msg (004) takes only on class 0x15
		MonitoringCommand = 0x15,
		StabilizerCommand = 0x30
	}

	public enum FcsCommandID
	{
		StabilizePeriodically = 1, StabilizePeriodicallyLk, Period, SetPeriod, SetPeriodLk, StabilizeNow, StabilizeNowLk,
		InitStabilizerPosition, InitStabilizerPositionLk, Deviation, ExclusiveMode, SetExclusiveMode, SetExclusiveModeLk,
		MonitoringRegistration, MonitoringDeregistration, StabilizerLocking, StabilizerDataLeft,
		InterfaceSpecificStabilizerData, ManufacturerSpecificStabilizerData
	}

	public enum FcsStatID
	{
		CtrlBusyStatus = 1, SettledStatus, CompletionData, StabilizerData, Deviation, ExclusiveMode, Locking, Period
	}

	public enum FcsStatQueryID
	{
		CommandAcknowledge = 1,
		MonitoringEvent = 2
	}

	[Flags]
	public enum CanFcsStatusBits
	{
		STATEBUSY = 0x01,
		INITACTIVE = 0x02
	}

	public enum CanFcsError
	{
		InitializeError = 1, FocusLocked, FocusLockingError, FocusOnLimit, CameraError, MaximumOffsetDifference
	}

	public enum CanFcsLocking
	{
		Unlock = 0,
		Lock = 1
	}

	/// <summary>Move modes of a CAN29 axis positioning command (004).</summary>
	[Flags]
	public enum CanPositionMoveMode
	{
		WaitWithReturn = 0x00,
		ReturnNoWait = 0x01,
		WaitNoReturn = 0x02,
		BreakOnNewTarget = 0x10,
		CancelOnError = 0x20
	}
}
