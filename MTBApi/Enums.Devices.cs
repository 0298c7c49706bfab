// Enums of the contract ZENLELIO.MTB.Api used by the device components.
using System;

namespace ZENLELIO.MTB.Api
{
	public enum MTBAOTFControlMode
	{
		Auto = 0,
		Manual = 1
	}

	public enum MTBAOTFFunctions
	{
		None = 0,
		AOTF_TIRFShutter = 1,
		AOTF_FRAPShutter = 2,
		AOTF_CSUShutter = 3
	}

	public enum MTBFluorescenceLEDOperationMode
	{
		Digital = 0,
		DigitalContinual = 1,
		Fluorescence = 2
	}

	public enum MTBFluorescenceLEDTriggerMode
	{
		OnOff = 0,
		OneShot = 1,
		UpDown = 2,
		ZeroShot = 3
	}

	public enum MTBLambdaDGRingBufferTriggerMode
	{
		MTBLambdaDGRingBufferTriggerModeNone = 0,
		MTBLambdaDGRingBufferTriggerModePhotopath = 1,
		MTBLambdaDGRingBufferTriggerModeImmediatePhotopath = 2
	}

	/// <summary>
	/// No members are declared, so default(MTBLEDArrayContrastType) is an unnamed 0 and ToString
	/// prints the number. The same holds for every other empty enum in these files.
	/// </summary>
	public enum MTBLEDArrayContrastType
	{
	}

	public enum MTBLEDArrayOperationMode
	{
		/// <summary>
		/// The only named value is 0, which is also the default of any field or array element of
		/// this type, so an unset value reads as MTB_LEDARRAY_OPERATIONMODE_UNKNOWN.
		/// </summary>
		MTB_LEDARRAY_OPERATIONMODE_UNKNOWN = 0
	}

	public enum MTBLEDArrayType
	{
		MULTILINE = 0,
		MULTILINE_STARTER = 1,
		/// <summary>
		/// UNKNOWN is 2, not 0, so a default-initialised MTBLEDArrayType reads as MULTILINE.
		/// MTBSlideScannerTrayType below likewise defaults to NoTray, not Unknown.
		/// </summary>
		UNKNOWN = 2
	}

	public enum MTBSampleTemperingCoolingDevice
	{
		LinkamPump = 0,
		LinkamWater = 1
	}

	public enum MTBSaturationType
	{
		Normal = 0,
		Overdose = 1,
		Purge = 2
	}

	public enum MTBSlideScannerPosition
	{
		SP6_2 = 0,
		SP6_3 = 1,
		SP6_4 = 2,
		SP6_5 = 3
	}

	public enum MTBSlideScannerSlotLEDState
	{
	}

	public enum MTBSlideScannerSystemWorkingState
	{
	}

	public enum MTBSlideScannerTrayType
	{
		NoTray = 0,
		SlideTwo = 1,
		Unknown = 2
	}

	public enum MTBSlideScannerTrayWorkingState
	{
		Unknown = 0
	}

	public enum MTBToposcopeTriggerMode
	{
		Firefly = 0
	}
}
