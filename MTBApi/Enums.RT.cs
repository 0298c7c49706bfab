// Enums of the contract ZENLELIO.MTB.Api used by the real-time components.
using System;

namespace ZENLELIO.MTB.Api
{
	public enum MTBRTAOTFAttenuationMode
	{
		First_Line = 0,
		Lowest_Line = 1
	}

	/// <summary>
	/// The notifications of a hardware task (054); the project names none, so these names and
	/// values are chosen here. They are flags: a mask of them switches notifications off.
	/// </summary>
	[Flags]
	public enum MTBRTCanTaskNotification
	{
		/// <summary>
		/// Each value is its own bit, so Finished | Error is 0x14 and all five together are 0x1F.
		/// </summary>
		Progress = 0x01,
		UserInteraction = 0x02,
		Finished = 0x04,
		Aborted = 0x08,
		Error = 0x10
	}

	public enum MTBRTDetectorGroupType
	{
	}

	[Flags]
	public enum MTBRTDetectorLvdsDataModes
	{
		/// <summary>
		/// The three values are separate bits, so every combination from 0x00 to 0x07 can be held.
		/// 0 has no name.
		/// </summary>
		Acdc14bit = 0x01,
		MtbRtDlmXYB_Null = 0x02,
		MtbRtDlmYes = 0x04
	}

	public enum MTBRTErrorCode
	{
		AlreadyInitialized = 0,
		CantBeInitialized = 1
	}

	public enum MTBRTGlobalSettingsEventAction
	{
	}

	public enum MTBRTGlobalSettingsEventSource
	{
	}

	public enum MTBRTGlobalSettingsWaitMode
	{
	}

	public enum MTBRTLaserSafetyMode
	{
		Observation = 0
	}

	[Flags]
	public enum MTBRTLaserStates
	{
		/// <summary>
		/// None = 0 lets the empty mask print by name. Test MaskNotBusy with (value &amp;
		/// MaskNotBusy) != 0, because HasFlag(None) is always true.
		/// </summary>
		None = 0,
		MaskNotBusy = 0x01
	}

	public enum MTBRTPortPollingFrequency
	{
		/// <summary>
		/// The negative values sit below Low = 0, so a comparison such as value &gt;= Low picks out
		/// Low, Refinement, Normal and High from Unknown, OnlyIfUsed and Off.
		/// </summary>
		Unknown = -3,
		OnlyIfUsed = -2,
		Off = -1,
		Low = 0,
		Refinement = 1,
		Normal = 2,
		High = 3
	}

	public enum MTBRTScanJobAdcAcquisitionMode
	{
	}

	public enum MTBRTScanJobDataProcessingMode
	{
	}

	public enum MTBRTScanJobEventAction
	{
	}

	public enum MTBRTScanJobEventSource
	{
	}

	public enum MTBRTScanJobInterruptMode
	{
	}

	public enum MTBRTScanJobScanLineMode
	{
	}

	public enum MTBRTScanJobScanOptimizationMode
	{
	}

	public enum MTBRTScanJobStatus
	{
		Done = 0,
		Error = 1,
		Timeout = 2
	}

	public enum MTBRTScanJobTriggerPort
	{
	}

	public enum MTBRTScannerType
	{
		Galvo = 0
	}

	public enum MTBRTTriggerMode
	{
		/// <summary>
		/// Invalid is -1 and Frame is 0, so default(MTBRTTriggerMode) is Frame, not Invalid.
		/// </summary>
		Invalid = -1,
		Frame = 0,
		Input = 1,
		InputOutput = 2,
		Line = 3,
		Output = 4,
		Stack = 5,
		StartGrabbingBackup = 6
	}

	public enum MTBRTValidationResult
	{
		Ok = 0,
		NotPossible = 1,
		DriverUpdateNecessary = 2
	}

	public enum RtInterfaceType
	{
		LVDS = 0,
		MicoIf = 1,
		MicoIfHs = 2,
		None = 3,
		RtInterfaceTypeExpressCard = 4,
		RtInterfaceType_AxisBoard = 5,
		RtInterfaceType_Controller = 6,
		/// <summary>
		/// RtInterfaceType_Unknown is 7 while LVDS is 0, so an uninitialised value reads as LVDS.
		/// </summary>
		RtInterfaceType_Unknown = 7,
		XRM = 8,
		CX7000 = 9,
		CX7000HS = 10
	}
}
