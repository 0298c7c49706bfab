// Interfaces of the contract ZENLELIO.MTB.Api: device components.
// Members mirror the kernel classes that implement them (their public API), the
// hierarchy mirrors the class hierarchy; interfaces without an implementer carry
// the members their call sites use.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZENLELIO.MTB.Api
{
	/// <summary>
	/// Declares the device-specific interfaces of the ZENLELIO.MTB.Api contract, each extending a
	/// base interface such as IMTBChanger, IMTBLamp, IMTBComponent or IMTBIncubationChannel and
	/// adding that device's events, queries and setters. Setters mostly return bool and come in
	/// overload families: with or without a leading string clientID, and, where an MTBCmdSetModes
	/// value is taken, with or without a trailing int timeout. Physical values cross the contract
	/// as double together with a string unit name. Many interfaces declare no members of their own
	/// and differ from their base only as a type. The incubation interfaces form one chain: sensor,
	/// channel, temperature channel, circulator channel.
	/// </summary>
	public interface IMTBApoTomeGridChanger : IMTBChanger
	{
		event MTBApoTomeOperationStateChangedHandler MTBOperationStateChangedEvent;
	}

	/// <summary>
	/// The trigger position list is read and written as a whole double array in a named unit, and
	/// the list pointer is a separate int. Each has its own change event, so a caller tracking both
	/// must subscribe to both.
	/// </summary>
	public interface IMTBApoTomeServo : IMTBServo
	{
		event MTBApoTomeServoTriggerPositionListChangedHandler MTBTriggerPositionListChangedEvent;
		event MTBApoTomeServoTriggerPositionListPointerChangedHandler MTBTriggerPositionListPointerChangedEvent;
		/// <summary>
		/// This read-only capacity sits beside setters whose array parameter has no fixed length,
		/// so the contract itself does not tie the two together.
		/// </summary>
		int MaxTriggerPositionListEntries { get; }
		double[] GetTriggerPositionList(string unit);
		int GetTriggerPositionListPointer();
		/// <summary>
		/// Both setters return bool and differ only by the leading clientID. The unit string
		/// applies to every element of the list.
		/// </summary>
		bool SetTriggerPositionList(double[] list, string unit);
		bool SetTriggerPositionList(string clientID, double[] list, string unit);
		bool SetTriggerPositionListPointer(int pointer);
		bool SetTriggerPositionListPointer(string clientID, int pointer);
	}

	public interface IMTBBeamsplitterChanger : IMTBChanger
	{
	}

	/// <summary>
	/// Stands alone with no base interface. Every member returns bool and none takes a client ID.
	/// GenerateStandardCalibrationData is the only member that takes input, a serial number string.
	/// </summary>
	public interface IMTBCalibration
	{
		bool GenerateStandardCalibrationData(string serialNumber);
		bool IsCalibrated();
		bool ReloadFromFile();
		bool ReloadFromHardware();
		bool StoreToFile();
	}

	public interface IMTBCondenserFrontLensChanger : IMTBChanger
	{
	}

	public interface IMTBContrastChanger : IMTBChanger
	{
	}

	/// <summary>
	/// GetDiskRotationOnOff reads the MTBOnOff state, while the only setter declared here switches
	/// rotation off. Changes to that state are signalled through MTBDiskRotationOnOffChangedEvent.
	/// </summary>
	public interface IMTBCSUSpinningDisk : IMTBContinual
	{
		event MTBCSUDiskRotationOnOffChangedHandler MTBDiskRotationOnOffChangedEvent;
		/// <summary>
		/// These four overloads are the product of two choices, with or without clientID and with
		/// or without timeout. exposureTime is a bare double with no unit string, unlike the
		/// unit-qualified values elsewhere in this contract.
		/// </summary>
		bool AdjustSpeedToExposureTime(double exposureTime, MTBCmdSetModes mode, int timeout);
		bool AdjustSpeedToExposureTime(double exposureTime, MTBCmdSetModes mode);
		bool AdjustSpeedToExposureTime(string clientID, double exposureTime, MTBCmdSetModes mode, int timeout);
		bool AdjustSpeedToExposureTime(string clientID, double exposureTime, MTBCmdSetModes mode);
		MTBOnOff GetDiskRotationOnOff();
		bool SetDiskRotationOff(MTBCmdSetModes mode, int timeout);
		bool SetDiskRotationOff(MTBCmdSetModes mode);
		bool SetDiskRotationOff(string clientID, MTBCmdSetModes mode, int timeout);
		bool SetDiskRotationOff(string clientID, MTBCmdSetModes mode);
	}

	public interface IMTBFilterChanger : IMTBChanger
	{
	}

	/// <summary>
	/// Wavelength and the excitation filter bounds are short values, the pulse duration is a uint
	/// and the trigger channel is a byte. GetExcitationFilter returns a name and a low/high pair
	/// through out parameters. SetPulseDuration has a clientID overload, but SetTriggerChannel has
	/// none.
	/// </summary>
	public interface IMTBFluorescenceLED : IMTBLamp
	{
		event MTBFluorescenceLEDPulseDurationChangedHandler MTBPulseDurationChangedEvent;
		event MTBFluorescenceLEDTriggerChannelChangedHandler MTBTriggerChannelChangedEvent;
		short Wavelength { get; }
		void GetExcitationFilter(out string name, out short wavelengthLow, out short wavelengthHigh);
		uint GetPulseDuration();
		byte GetTriggerChannel();
		bool SetPulseDuration(uint duration);
		bool SetPulseDuration(string clientID, uint duration);
		bool SetTriggerChannel(byte triggerChannelNumber);
	}

	/// <summary>
	/// The LED array and NumberOfLEDs are both read-only. Each of the three configurable aspects
	/// has its own change event: trigger inversion, operation mode and trigger buffer entries.
	/// </summary>
	public interface IMTBFluorescenceLEDControl : IMTBComponent
	{
		event MTBFluorescenceLEDControlInvertTriggerSignalChangedHandler MTBInvertTriggerSignalChangedEvent;
		event MTBFluorescenceLEDControlOperationModeChangedHandler MTBOperationModeChangedEvent;
		event MTBFluorescenceLEDControlTriggerBufferEntryChangedHandler MTBTriggerBufferEntryChangedEvent;
		IMTBFluorescenceLED[] LED { get; }
		int NumberOfLEDs { get; }
		/// <summary>
		/// Inversion flags come back as two byte arrays, one for trigger inputs and one for trigger
		/// outputs. SetInvertTriggerSignal takes the same two arrays in the same order.
		/// </summary>
		void GetInvertTriggerSignal(out byte[] triggerIn, out byte[] triggerOut);
		void GetOperationMode(out MTBFluorescenceLEDOperationMode operationMode, out MTBFluorescenceLEDTriggerMode triggerMode);
		/// <summary>
		/// entryNumber selects the entry. unit is an input placed between the two out parameters
		/// and governs the returned brightness values. Brightness and duration come back as arrays,
		/// so one entry carries several values of each.
		/// </summary>
		void GetTriggerBufferEntry(byte entryNumber, out double[] brightness, string unit, out uint[] duration);
		byte GetTriggerBufferPointer();
		void SetInvertTriggerSignal(byte[] triggerIn, byte[] triggerOut);
		/// <summary>
		/// Operation mode and trigger mode are always set together in one call, matching
		/// GetOperationMode, which returns both as out parameters.
		/// </summary>
		bool SetOperationMode(MTBFluorescenceLEDOperationMode operationMode, MTBFluorescenceLEDTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout);
		bool SetOperationMode(MTBFluorescenceLEDOperationMode operationMode, MTBFluorescenceLEDTriggerMode triggerMode, MTBCmdSetModes cmdSetMode);
		bool SetOperationMode(string clientID, MTBFluorescenceLEDOperationMode operationMode, MTBFluorescenceLEDTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout);
		bool SetOperationMode(string clientID, MTBFluorescenceLEDOperationMode operationMode, MTBFluorescenceLEDTriggerMode triggerMode, MTBCmdSetModes cmdSetMode);
		/// <summary>
		/// Unlike SetOperationMode, the trigger buffer and inversion setters return void, so no
		/// success flag comes back to the caller. Entries and the pointer are both addressed by
		/// byte.
		/// </summary>
		void SetTriggerBufferEntry(byte entryNumber, double[] brightness, string unit, uint[] duration);
		void SetTriggerBufferPointer(byte entryNumber);
	}

	/// <summary>
	/// The Expose overloads mirror IMTBShutter, but this interface extends IMTBChanger rather than
	/// IMTBShutter. A type test against IMTBShutter therefore does not match an object known only
	/// through this interface.
	/// </summary>
	public interface IMTBFluorescenceLEDShutter : IMTBChanger
	{
		event MTBFluorescenceLEDShutterTriggerChannelChangedHandler MTBTriggerChannelChangedEvent;
		/// <summary>
		/// exposeTime is an int with no unit parameter, followed by the mode and an optional
		/// timeout.
		/// </summary>
		bool Expose(int exposeTime, MTBCmdSetModes mode);
		bool Expose(int exposeTime, MTBCmdSetModes mode, int timeout);
		bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode);
		bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode, int timeout);
		byte GetTriggerChannel();
		bool SetTriggerChannel(byte triggerChannelNumber);
	}

	/// <summary>
	/// Combines the axis and continual-speed contracts and adds a read-only IMTBFocusMapping.
	/// </summary>
	public interface IMTBFocus : IMTBAxis, IMTBContinualSpeed
	{
		IMTBFocusMapping Mapping { get; }
	}

	public interface IMTBFocusModeChanger : IMTBChanger
	{
	}

	public interface IMTBImmersionChanger : IMTBChanger
	{
	}

	public interface IMTBIncubationAirHeaterChannel : IMTBIncubationChannel
	{
	}

	public interface IMTBIncubationCalibrationSensor : IMTBIncubationSensor
	{
	}

	/// <summary>
	/// The on/off state is exposed both as a read-write property and as GetOnOff/SetOnOff methods.
	/// Only the method overloads can carry a clientID, a mode and a timeout, and only they return a
	/// bool result.
	/// </summary>
	public interface IMTBIncubationChannel : IMTBIncubationSensor
	{
		event MTBIncubationChannelNameChangedHandler MTBNameChangedEvent;
		event MTBIncubationChannelOnOffChangedHandler MTBOnOffChangedEvent;
		MTBOnOff OnOff { get; set; }
		MTBOnOff GetOnOff();
		bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode, int timeout);
		bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode);
		bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode, int timeout);
		bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode);
	}

	/// <summary>
	/// Adds to the temperature channel two read-only strings, Error and Status, each with its own
	/// change event.
	/// </summary>
	public interface IMTBIncubationCirculatorChannel : IMTBIncubationTemperatureChannel
	{
		event MTBIncubationCirculatorErrorChangedHandler MTBErrorChangedEvent;
		event MTBIncubationCirculatorStatusChangedHandler MTBStatusChangedEvent;
		string Error { get; }
		string Status { get; }
	}

	/// <summary>
	/// Saturation is read-only, while SaturationType can also be set. Both use MTBSaturationType,
	/// and only the saturation has a change event.
	/// </summary>
	public interface IMTBIncubationCO2Channel : IMTBIncubationChannel
	{
		event MTBIncubationCO2SaturationChangedHandler MTBSaturationChangedEvent;
		MTBSaturationType Saturation { get; }
		MTBSaturationType SaturationType { get; set; }
	}

	public interface IMTBIncubationHumiditySensor : IMTBIncubationChannel
	{
	}

	public interface IMTBIncubationO2Channel : IMTBIncubationChannel
	{
	}

	public interface IMTBIncubationTemperatureChannel : IMTBIncubationChannel
	{
	}

	public interface IMTBIncubationTemperatureSwitch : IMTBChanger
	{
	}

	public interface IMTBIncubationVacuumChannel : IMTBIncubationChannel
	{
	}

	/// <summary>
	/// A combined Position stands for three sub-positions: shutter, attenuator and excitation
	/// changer. BatchPositionsToPosition packs three ints into one int, and
	/// PositionToBatchPositions unpacks a uint. The int from Position must therefore be cast to
	/// uint before it can be split.
	/// </summary>
	public interface IMTBLambdaDGController : IMTBBatchCommander
	{
		event MTBLambdaDGTurboBlankingChangedHandler MTBTurboBlankingChangedEvent;
		int Position { get; }
		/// <summary>
		/// An object-typed member is the shape used as a lock target. The contract does not state
		/// which operations it covers.
		/// </summary>
		object SyncObject { get; }
		IMTBLambdaDGTrigger Trigger { get; }
		int BatchPositionsToPosition(int ShutterPosition, int AttenuatorPosition, int ExcitationChangerPosition);
		MTBOnOff GetTurboBlanking();
		void PositionToBatchPositions(uint position, out int ShutterPosition, out int AttenuatorPosition, out int ExcitationChangerPosition);
		bool SendPositionCommand(byte command);
		/// <summary>
		/// SetPosition takes the three sub-positions as short, while the conversion methods use
		/// int, so values move between the two widths.
		/// </summary>
		bool SetPosition(short shutterPosition, short attenuatorPosition, short excitationChangerPosition);
		bool SetPosition(string clientID, short shutterPosition, short attenuatorPosition, short excitationChangerPosition);
		bool SetTurboBlanking(MTBOnOff onOff, MTBCmdSetModes mode, int timeout);
		bool SetTurboBlanking(MTBOnOff onOff, MTBCmdSetModes mode);
		bool SetTurboBlanking(string clientID, MTBOnOff onOff, MTBCmdSetModes mode, int timeout);
		bool SetTurboBlanking(string clientID, MTBOnOff onOff, MTBCmdSetModes mode);
	}

	/// <summary>
	/// The trigger position list holds shutter, attenuator and excitation changer positions. It can
	/// be set whole or one entry at a time by int index.
	/// </summary>
	public interface IMTBLambdaDGTrigger : IMTBTrigger
	{
		event MTBLambdaDGRingBufferTriggerModeChangedHandler MTBRingBufferTriggerModeChangedEvent;
		bool IsRingBufferModeActivated { get; }
		MTBLambdaDGRingBufferTriggerMode RingBufferTriggerMode { get; set; }
		/// <summary>
		/// Packs three short positions into one byte list entry, returned through an out parameter,
		/// and reports success through the bool result.
		/// </summary>
		bool ConvertToTriggerPositionListEntry(short shutterPosition, short attenuatorPosition, short excitationChangerPosition, out byte triggerPositionListEntry);
		/// <summary>
		/// The three arrays are returned together. GetTriggerPositionListEntry yields one value of
		/// each kind per index, so the arrays line up by index.
		/// </summary>
		bool GetTriggerPositionList(out short[] shutterPositions, out short[] attenuatorPositions, out short[] excitationChangerPositions);
		bool GetTriggerPositionListEntry(int index, out short shutterPosition, out short attenuatorPosition, out short excitationChangerPosition);
		bool HasStrobe();
		bool PulseStrobe();
		bool SetTriggerPositionList(short[] shutterPositions, short[] attenuatorPositions, short[] excitationChangerPositions);
		bool SetTriggerPositionList(string clientID, short[] shutterPositions, short[] attenuatorPositions, short[] excitationChangerPositions);
		bool SetTriggerPositionListEntry(int index, short shutterPosition, short attenuatorPosition, short excitationChangerPosition);
		bool SetTriggerPositionListEntry(string clientID, int index, short shutterPosition, short attenuatorPosition, short excitationChangerPosition);
	}

	/// <summary>
	/// AOTFLaserLineId is the only settable property. Frequency is read-only and is compared
	/// through IsMyAOTFFrequency, which takes a double frequency. ReleaseAOTFChannel's bool
	/// argument chooses whether the line is also switched off.
	/// </summary>
	public interface IMTBLaserLine : IMTBLamp
	{
		event MTBCanSwitchOnChangedHandler MTBCanSwitchOnChangedEvent;
		event MTBOutputChannelChangedHandler MTBOutputChannelChangedEvent;
		int AOTFLaserLineId { get; set; }
		bool CanSwitchOn { get; }
		double Frequency { get; }
		int OutputChannel { get; }
		short Wavelength { get; }
		bool IsMyAOTFFrequency(double Frequency);
		bool ReleaseAOTFChannel(bool bSwitchOff);
	}

	/// <summary>
	/// The pattern, sub-pattern selection, operation mode and user-defined pattern each have a
	/// setter with and without clientID. Trigger inversion and buffer setters return void and have
	/// no clientID overload. Each changeable aspect has its own change event.
	/// </summary>
	public interface IMTBLEDArray : IMTBLamp
	{
		event MTBLEDArrayInvertTriggerSignalChangedHandler MTBInvertTriggerSignalChangedEvent;
		event MTBLEDArrayOperationModeChangedHandler MTBOperationModeChangedEvent;
		event MTBLEDArrayPatternChangedHandler MTBPatternChangedEvent;
		event MTBLEDArraySelectedSubPatternChangedHandler MTBSelectedSubPatternChangedEvent;
		event MTBLEDArraySubPatternCountChangedHandler MTBSubPatternCountChangedEvent;
		event MTBLEDArrayTriggerBufferEntryChangedHandler MTBTriggerBufferEntryChangedEvent;
		MTBLEDArrayType ArrayType { get; }
		byte SubPatternCount { get; }
		void GetInvertTriggerSignal(out bool invert);
		MTBLEDArrayOperationMode GetOperationMode();
		/// <summary>
		/// The out parameters come in the same order as SetPattern's parameters, so values read
		/// here can be passed back unchanged.
		/// </summary>
		bool GetPattern(out MTBLEDArrayContrastType contrastType, out float numericalAperture, out ushort patternAngle, out float numericalApertureInnerRing, out byte RGBRed, out byte RGBGreen, out byte RGBBlue);
		byte GetSelectedSubPattern();
		/// <summary>
		/// Unlike IMTBFluorescenceLEDControl, a buffer entry here holds a single brightness and a
		/// single duration, plus the sub-pattern index to show.
		/// </summary>
		void GetTriggerBufferEntry(byte entryNumber, out double brightness, string unit, out byte subPatternIndex, out uint duration);
		byte GetTriggerBufferPointer();
		/// <summary>
		/// Addresses a user-defined pattern by sub-pattern index and line index, with one short
		/// intensity per LED in LEDIntensity and an RGB colour.
		/// </summary>
		bool GetUserDefinedPattern(out byte subPatternIndex, out byte lineIndex, out short[] LEDIntensity, out byte RGBRed, out byte RGBGreen, out byte RGBBlue);
		bool SelectSubPattern(byte subPatternIndex);
		bool SelectSubPattern(string clientID, byte subPatternIndex);
		void SetInvertTriggerSignal(bool invert);
		bool SetOperationMode(MTBLEDArrayOperationMode operationMode);
		bool SetOperationMode(string clientID, MTBLEDArrayOperationMode operationMode);
		bool SetPattern(MTBLEDArrayContrastType contrastType, float numericalAperture, ushort patternAngle, float numericalApertureInnerRing, byte RGBRed, byte RGBGreen, byte RGBBlue);
		bool SetPattern(string clientID, MTBLEDArrayContrastType contrastType, float numericalAperture, ushort patternAngle, float numericalApertureInnerRing, byte RGBRed, byte RGBGreen, byte RGBBlue);
		void SetTriggerBufferEntry(byte entryNumber, double brightness, string unit, byte subPatternIndex, uint duration);
		void SetTriggerBufferPointer(byte entryNumber);
		bool SetUserDefinedPattern(byte subPatternIndex, byte lineIndex, short[] LEDIntensity, byte RGBRed, byte RGBGreen, byte RGBBlue);
		bool SetUserDefinedPattern(string clientID, byte subPatternIndex, byte lineIndex, short[] LEDIntensity, byte RGBRed, byte RGBGreen, byte RGBBlue);
	}

	public interface IMTBLEDModuleChanger : IMTBChanger
	{
	}

	/// <summary>
	/// Holds an array of IMTBMultiChannelAOTF with NumberOfAOTFs. The controller and each AOTF have
	/// their own ControlMode, SetControlMode and change event, using the same handler type.
	/// </summary>
	public interface IMTBMDSController : IMTBComponent
	{
		event MTBAOTFControlModeChangedHandler MTBControlModeChangedEvent;
		IMTBMultiChannelAOTF[] AOTF { get; }
		MTBAOTFControlMode ControlMode { get; }
		int NumberOfAOTFs { get; }
		object SyncObject { get; }
		bool SetControlMode(MTBAOTFControlMode controlMode);
		bool SetControlMode(string clientID, MTBAOTFControlMode controlMode);
	}

	public interface IMTBMirrorChanger : IMTBChanger
	{
	}

	/// <summary>
	/// Line selections are passed as MTBOnOff arrays with one element per laser line.
	/// GetAllLineSwitchingStates returns a jagged array of such states. CanSwitchOnLines tests a
	/// selection, optionally returning output channel ids.
	/// </summary>
	public interface IMTBMultiChannelAOTF : IMTBComponent
	{
		event MTBAOTFControlModeChangedHandler MTBControlModeChangedEvent;
		MTBAOTFControlMode ControlMode { get; }
		MTBAOTFFunctions Functions { get; }
		IMTBLaserLine[] LaserLine { get; }
		int NumberOfLaserLines { get; }
		int NumberOfOutputChannels { get; }
		bool CanSwitchOnLines(MTBOnOff[] lineSwitchingStates);
		bool CanSwitchOnLines(MTBOnOff[] lineSwitchingStates, out int[] outputChannelIds);
		MTBOnOff[][] GetAllLineSwitchingStates();
		/// <summary>
		/// Switching states and positions are separate arrays, with positions expressed in the
		/// named unit. The output channels used are returned through the out array.
		/// </summary>
		bool SelectLines(MTBOnOff[] lineSwitchingStates, double[] positions, string unit, out int[] outputChannels);
		bool SelectLines(string clientID, MTBOnOff[] lineSwitchingStates, double[] positions, string unit, out int[] outputChannels);
		bool SetControlMode(MTBAOTFControlMode controlMode);
		bool SetControlMode(string clientID, MTBAOTFControlMode controlMode);
		bool SwitchAllLinesOff();
		bool SwitchAllLinesOff(string clientID);
	}

	public interface IMTBObservationModeChanger : IMTBChanger
	{
	}

	public interface IMTBOnOffChanger : IMTBChanger
	{
	}

	/// <summary>
	/// Each generator is addressed by a byte port number. Its interval, duration and count are
	/// defined together, then started and stopped separately. All four methods return void, so no
	/// failure is reported through a return value.
	/// </summary>
	public interface IMTBPulseGenerator : IMTBComponent
	{
		short NumberOfPulseGenerators { get; }
		void GetPulseGeneratorDefinition(byte portNumber, out uint pulseInterval, out uint pulseDuration, out ushort pulseCount);
		void SetPulseGeneratorDefinition(byte portNumber, uint pulseInterval, uint pulseDuration, ushort pulseCount);
		void StartPulseGenerator(byte portNumber);
		void StopPulseGenerator(byte portNumber);
	}

	public interface IMTBRearportChanger : IMTBChanger
	{
	}

	public interface IMTBRLHalogenLamp : IMTBLamp
	{
	}

	/// <summary>
	/// Joins an incubation channel with continual speed, acceleration and start speed, each with
	/// its own change event. HasContinualAcceleration and HasContinualStartSpeed report whether
	/// those two quantities are offered.
	/// </summary>
	public interface IMTBSampleTempering : IMTBIncubationChannel
	{
		event MTBContinualSpeedAccelerationChangedHandler MTBContinualAccelerationChangedEvent;
		event MTBContinualSpeedChangedHandler MTBContinualSpeedChangedEvent;
		event MTBContinualSpeedStartSpeedChangedHandler MTBContinualStartSpeedChangedEvent;
		MTBSampleTemperingCoolingDevice CoolingDevice { get; }
		bool HasContinualAcceleration { get; }
		bool HasContinualStartSpeed { get; }
		/// <summary>
		/// Calibration values are reference/actual pairs. Overloads exist for three, four and five
		/// pairs, and each setter overload has a clientID twin.
		/// </summary>
		void GetCalibrationValues(out float reference1, out float actual1, out float reference2, out float actual2, out float reference3, out float actual3);
		void GetCalibrationValues(out float reference1, out float actual1, out float reference2, out float actual2, out float reference3, out float actual3, out float reference4, out float actual4);
		void GetCalibrationValues(out float reference1, out float actual1, out float reference2, out float actual2, out float reference3, out float actual3, out float reference4, out float actual4, out float reference5, out float actual5);
		double GetContinualAcceleration(string unit);
		/// <summary>
		/// Each quantity pairs a unit count with an index-based unit-name getter. Every value
		/// getter, setter and min/max query for that quantity takes a unit string.
		/// </summary>
		string GetContinualAccelerationUnit(int index);
		int GetContinualAccelerationUnitCount();
		double GetContinualSpeed(string unit);
		string GetContinualSpeedUnit(int index);
		int GetContinualSpeedUnitCount();
		double GetContinualStartSpeed(string unit);
		string GetContinualStartSpeedUnit(int index);
		int GetContinualStartSpeedUnitCount();
		double GetMaxContinualAcceleration(string unit);
		double GetMaxContinualSpeed(string unit);
		double GetMaxContinualStartSpeed(string unit);
		double GetMinContinualAcceleration(string unit);
		double GetMinContinualSpeed(string unit);
		double GetMinContinualStartSpeed(string unit);
		/// <summary>
		/// Returns a non-generic Hashtable, so keys and values arrive as object and must be cast by
		/// the caller.
		/// </summary>
		Hashtable GetScaledContinualSpeeds(int speed);
		bool SetCalibrationValues(float reference1, float actual1, float reference2, float actual2, float reference3, float actual3);
		bool SetCalibrationValues(string clientID, float reference1, float actual1, float reference2, float actual2, float reference3, float actual3);
		bool SetCalibrationValues(float reference1, float actual1, float reference2, float actual2, float reference3, float actual3, float reference4, float actual4);
		bool SetCalibrationValues(string clientID, float reference1, float actual1, float reference2, float actual2, float reference3, float actual3, float reference4, float actual4);
		bool SetCalibrationValues(float reference1, float actual1, float reference2, float actual2, float reference3, float actual3, float reference4, float actual4, float reference5, float actual5);
		bool SetCalibrationValues(string clientID, float reference1, float actual1, float reference2, float actual2, float reference3, float actual3, float reference4, float actual4, float reference5, float actual5);
		bool SetContinualAcceleration(double continualAcceleration, string unit);
		bool SetContinualAcceleration(string clientID, double continualAcceleration, string unit);
		bool SetContinualSpeed(double continualSpeed, string unit);
		bool SetContinualSpeed(string clientID, double continualSpeed, string unit);
		bool SetContinualStartSpeed(double continualSpeed, string unit);
		bool SetContinualStartSpeed(string clientID, double continualSpeed, string unit);
		/// <summary>
		/// Has no unit or value parameters, and is offered with and without clientID.
		/// </summary>
		bool UseFactoryCalibrationValues();
		bool UseFactoryCalibrationValues(string clientID);
	}

	public interface IMTBShutter : IMTBChanger
	{
		/// <summary>
		/// Four overloads: clientID optional, timeout optional, with the int exposeTime first.
		/// </summary>
		bool Expose(int exposeTime, MTBCmdSetModes mode);
		bool Expose(int exposeTime, MTBCmdSetModes mode, int timeout);
		bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode);
		bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode, int timeout);
	}

	/// <summary>
	/// LoadTray selects a tray by slot number, while UnloadTray takes no slot and acts on the
	/// loaded tray reported by SlotNumberOfLoadedTray. SetSystemWorkingState takes no mode or
	/// timeout.
	/// </summary>
	public interface IMTBSlideScanner : IMTBComponent
	{
		event MTBSlideScannerPositionChangedHandler MTBPositionChangedEvent;
		event MTBSlideScannerSlotLEDStateChangedHandler MTBSlotLEDStateChangedEvent;
		event MTBSlideScannerSystemWorkingStateChangedHandler MTBSystemWorkingStateChangedEvent;
		event MTBSlideScannerTrayLoadHandler MTBTrayLoadEvent;
		short NumberOfSlots { get; }
		MTBSlideScannerPosition Position { get; }
		short SlotNumberOfLoadedTray { get; }
		MTBSlideScannerSystemWorkingState SystemWorkingState { get; }
		MTBSlideScannerSlotLEDState GetSlotLEDState(short slotNumber);
		bool LoadTray(short slotNumber, MTBCmdSetModes mode, int timeout);
		bool LoadTray(short slotNumber, MTBCmdSetModes mode);
		bool SetPosition(MTBSlideScannerPosition position, MTBCmdSetModes mode, int timeout);
		bool SetPosition(MTBSlideScannerPosition position, MTBCmdSetModes mode);
		bool SetSystemWorkingState(MTBSlideScannerSystemWorkingState workingState);
		bool UnloadTray(MTBCmdSetModes mode, int timeout);
		bool UnloadTray(MTBCmdSetModes mode);
	}

	/// <summary>
	/// A changer element that reports whether it is loaded, its current and maximum slide counts,
	/// and per-index slide availability. Its working state has both a getter and a setter.
	/// </summary>
	public interface IMTBSlideScannerTray : IMTBChangerElement
	{
		event MTBSlideScannerTrayChangedHandler MTBSlideScannerTrayChangedEvent;
		event MTBSlideScannerTrayWorkingStateChangedHandler MTBSlideScannerTrayWorkingStateChangedEvent;
		bool IsLoaded { get; }
		short MaxNumOfSlides { get; }
		short NumOfSlides { get; }
		MTBSlideScannerTrayType Type { get; }
		bool GetSlideAvailable(short slideIndex);
		MTBSlideScannerTrayWorkingState GetWorkingState();
		bool SetWorkingState(MTBSlideScannerTrayWorkingState state);
	}

	public interface IMTBSlideScannerTrayChanger : IMTBChanger
	{
	}

	public interface IMTBTirfAngularAdjust : IMTBContinual
	{
	}

	public interface IMTBTLHalogenLamp : IMTBLamp
	{
	}

	/// <summary>
	/// TriggerMode is read-only as a property and changes only through SetMode, with or without
	/// clientID.
	/// </summary>
	public interface IMTBToposcopeTrigger : IMTBComponent
	{
		event MTBToposcopeTriggerModeChangedHandler MTBToposcopeTriggerModeChangedEvent;
		MTBToposcopeTriggerMode TriggerMode { get; }
		bool SetMode(MTBToposcopeTriggerMode mode);
		bool SetMode(string clientID, MTBToposcopeTriggerMode mode);
	}
}
