// Delegates of the contract ZENLELIO.MTB.Api: the events of the device components.
// Parameters follow the raise sites (AsyncHelper.FireAndForget arguments).
using System;
using System.Collections;

namespace ZENLELIO.MTB.Api
{
	/// <summary>
	/// Every delegate here returns void, so a subscriber can't hand a result back to whoever raises
	/// the event; all it gets comes through the parameters.
	/// </summary>
	public delegate void MTBAOTFControlModeChangedHandler(MTBAOTFControlMode controlMode);
	/// <summary>
	/// Carries no data, only the fact of a change.
	/// </summary>
	public delegate void MTBApoTomeServoTriggerPositionListChangedHandler();
	public delegate void MTBApoTomeServoTriggerPositionListPointerChangedHandler(int pointer);
	public delegate void MTBCanSwitchOnChangedHandler(bool canSwitchOn);
	public delegate void MTBCSUDiskRotationOnOffChangedHandler(MTBOnOff onOff);
	/// <summary>
	/// The two byte arrays arrive side by side, and nothing in the signature ties their lengths
	/// together, so a handler should check each length before indexing.
	/// </summary>
	public delegate void MTBFluorescenceLEDControlInvertTriggerSignalChangedHandler(byte[] triggerInScaled, byte[] triggerOutScaled);
	public delegate void MTBFluorescenceLEDControlOperationModeChangedHandler(MTBFluorescenceLEDOperationMode operationMode, MTBFluorescenceLEDTriggerMode triggerMode);
	/// <summary>
	/// Hashtable is untyped, so keys and values arrive as object and the handler must cast them.
	/// duration is a uint array here next to a single entryNumber.
	/// </summary>
	public delegate void MTBFluorescenceLEDControlTriggerBufferEntryChangedHandler(byte entryNumber, Hashtable brightnessTranslated, uint[] duration);
	public delegate void MTBFluorescenceLEDPulseDurationChangedHandler(uint duration);
	public delegate void MTBFluorescenceLEDShutterTriggerChannelChangedHandler(byte trigChan);
	public delegate void MTBFluorescenceLEDTriggerChannelChangedHandler(byte trigChan);
	public delegate void MTBIncubationChannelNameChangedHandler(string name);
	public delegate void MTBIncubationChannelOnOffChangedHandler(MTBOnOff onOff);
	public delegate void MTBIncubationCirculatorErrorChangedHandler(string error);
	public delegate void MTBIncubationCirculatorStatusChangedHandler(string status);
	public delegate void MTBIncubationCO2SaturationChangedHandler(MTBSaturationType saturationType);
	public delegate void MTBLambdaDGRingBufferTriggerModeChangedHandler(MTBLambdaDGRingBufferTriggerMode newMode);
	public delegate void MTBLambdaDGTurboBlankingChangedHandler(MTBOnOff onOff);
	public delegate void MTBLEDArrayInvertTriggerSignalChangedHandler(byte trig);
	public delegate void MTBLEDArrayOperationModeChangedHandler(MTBLEDArrayOperationMode operationMode);
	/// <summary>
	/// contrastType is an MTBLEDArrayContrastType, which declares no members, so any value passed
	/// is an unnamed integer cast to the enum. The three colour parts are bytes, each 0 to 255.
	/// </summary>
	public delegate void MTBLEDArrayPatternChangedHandler(MTBLEDArrayContrastType contrastType, float numericalAperture, ushort patternAngle, float numericalApertureInnerRing, byte rGBRed, byte rGBGreen, byte rGBBlue);
	public delegate void MTBLEDArraySelectedSubPatternChangedHandler(byte selectedSubPattern);
	public delegate void MTBLEDArraySubPatternCountChangedHandler(byte count);
	/// <summary>
	/// brightnessScaled is again an untyped Hashtable, while duration is a single uint here, unlike
	/// the uint[] of the fluorescence LED trigger-buffer delegate.
	/// </summary>
	public delegate void MTBLEDArrayTriggerBufferEntryChangedHandler(byte entryNumber, byte subPatternNumber, Hashtable brightnessScaled, uint duration);
	public delegate void MTBOutputChannelChangedHandler(int outputChannel);
	public delegate void MTBSlideScannerPositionChangedHandler(MTBSlideScannerPosition position);
	/// <summary>
	/// slotNumber is a short, like the slide counts in the tray delegates below, so no value above
	/// 32767 can be carried.
	/// </summary>
	public delegate void MTBSlideScannerSlotLEDStateChangedHandler(short slotNumber, MTBSlideScannerSlotLEDState state);
	public delegate void MTBSlideScannerSystemWorkingStateChangedHandler(MTBSlideScannerSystemWorkingState state);
	/// <summary>
	/// maxNumOfSlides, numOfSlides and slidesAvailable arrive separately. Nothing in the types
	/// makes the array length equal maxNumOfSlides or its true entries add up to numOfSlides, so a
	/// handler should not assume either.
	/// </summary>
	public delegate void MTBSlideScannerTrayChangedHandler(MTBSlideScannerTrayType type, bool isLoaded, short maxNumOfSlides, short numOfSlides, bool[] slidesAvailable);
	public delegate void MTBSlideScannerTrayLoadHandler(bool loaded, short slotNumber);
	public delegate void MTBSlideScannerTrayWorkingStateChangedHandler(MTBSlideScannerTrayWorkingState state);
	public delegate void MTBToposcopeTriggerModeChangedHandler(MTBToposcopeTriggerMode mode);
}
