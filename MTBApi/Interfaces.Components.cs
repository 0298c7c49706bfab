// Interfaces of the contract ZENLELIO.MTB.Api: components.
// Members mirror the kernel classes that implement them (their public API), the
// hierarchy mirrors the class hierarchy.
using System;
using System.Collections;

namespace ZENLELIO.MTB.Api
{
	/// <summary>
	/// Declares no members beyond IMTBChanger. The separate interface type is what lets a caller
	/// test for this changer with is or as; the same goes for the other empty interfaces below.
	/// </summary>
	public interface IMTB2TVCamerasChanger : IMTBChanger
	{
	}

	/// <summary>
	/// Boolean, Double, String and Int32 are the System names for bool, double, string and int, so
	/// these signatures match the keyword forms. Phase and Focus are IMTBServo objects, so each is
	/// positioned through the SetPosition and Move members it inherits through IMTBMove and
	/// IMTBContinual.
	/// </summary>
	public interface IMTBApoTome : IMTBComponent
	{
		event MTBApoTomeOperationStateChangedHandler MTBOperationStateChangedEvent;
		event MTBApoTomeGridChangedHandler MTBGridChangedEvent;
		MTBApoTomeOperationState OperationState { get; }
		IMTBApoTomePhase Phase { get; }
		IMTBApoTomeFocus Focus { get; }
		Boolean SWTrigger();
		Boolean SWTrigger(String clientID);
		Boolean HasGridRecognition { get; }
		Double Grid { get; }
		Boolean HasTrigger { get; }
		/// <summary>
		/// Returns both settings through out parameters and gives no result flag, whereas the
		/// matching SetHWTriggerProperties returns bool. A caller can read the pair, change one and
		/// write both back.
		/// </summary>
		void GetHWTriggerProperties(out Int32 channel, out MTBTriggerEdgeDetection condition);
		Boolean SetHWTriggerProperties(Int32 channel, MTBTriggerEdgeDetection condition);
		Boolean SetHWTriggerProperties(String clientID, Int32 channel, MTBTriggerEdgeDetection condition);
	}

	public interface IMTBApoTomeFocus : IMTBServo
	{
	}

	public interface IMTBApoTomePhase : IMTBServo
	{
		void GetPhaseWobble(out int speed, out double minPosition, out double maxPosition);
		bool SetPhaseWobble(int speed, double minPosition, double maxPosition);
		bool SetPhaseWobble(string clientID, int speed, double minPosition, double maxPosition);
		event MTBApoTomePhaseWobbleChangedHandler MTBPhaseWobbleChangedEvent;
	}

	/// <summary>
	/// Most commands come as a set of four overloads: with or without a leading clientID string,
	/// and with or without a trailing int timeout. SetFocusPositionOffset, for example, has all
	/// four. An implementing class must supply every one. Passing null as the first argument binds
	/// only to a clientID variant, since MTBCmdSetModes can't be null.
	/// </summary>
	public interface IMTBAutoFocus : IMTBComponent
	{
		bool FocusPeriodically(MTBOnOff onOff);
		bool FocusPeriodically(MTBOnOff onOff, double period);
		/// <summary>
		/// Gives the state as the return value and a second value through reason. The caller must
		/// supply a variable for reason even when it only wants the state.
		/// </summary>
		MTBOnOff GetFocusPeriodicallyOnOff(out MTBAutoFocusResultType reason);
		/// <summary>
		/// Period is a double here but a UInt32 on IMTBFocusStabilizer. Code moving between the two
		/// must convert, and fractions can't reach the stabilizer.
		/// </summary>
		double Period { get; set; }
		bool FocusNow(MTBCmdSetModes mode);
		bool FocusNow(MTBCmdSetModes mode, int timeout);
		byte SignalQuality { get; }
		MTBAutoFocusOperationMode GetOperationMode();
		bool SetOperationMode(MTBAutoFocusOperationMode mode);
		bool SetOperationMode(string clientID, MTBAutoFocusOperationMode mode);
		MTBAutoFocusSpecimenType GetSpecimenType();
		bool SetSpecimenType(MTBAutoFocusSpecimenType specimenType);
		bool SetSpecimenType(string clientID, MTBAutoFocusSpecimenType specimenType);
		double AdditionalFocusPosition { get; }
		bool SetFocusPositionOffsetForCurrentPosition(MTBCmdSetModes mode);
		bool SetFocusPositionOffsetForCurrentPosition(MTBCmdSetModes mode, int timeout);
		bool SetFocusPositionOffsetForCurrentPosition(string clientID, MTBCmdSetModes mode);
		bool SetFocusPositionOffsetForCurrentPosition(string clientID, MTBCmdSetModes mode, int timeout);
		bool SetFocusPositionOffset(MTBCmdSetModes mode, double offset, string unit);
		bool SetFocusPositionOffset(MTBCmdSetModes mode, double offset, string unit, int timeout);
		bool SetFocusPositionOffset(string clientID, MTBCmdSetModes mode, double offset, string unit);
		bool SetFocusPositionOffset(string clientID, MTBCmdSetModes mode, double offset, string unit, int timeout);
		/// <summary>
		/// Takes only a unit and returns the offset in it, matching the SetFocusPositionOffset
		/// overloads that take an offset and its unit together.
		/// </summary>
		double GetFocusPositionOffset(string unit);
		bool Stop(MTBCmdSetModes mode);
		bool Stop(MTBCmdSetModes mode, int timeout);
		bool Stop(string clientID, MTBCmdSetModes mode);
		bool Stop(string clientID, MTBCmdSetModes mode, int timeout);
		double MountingAngle { get; set; }
		event MTBAutoFocusPeriodicallyOnOffChangedHandler MTBPeriodicallyOnOffChangedEvent;
		event MTBAutoFocusPeriodChangedHandler MTBPeriodChangedEvent;
		event MTBAutoFocusCycleFinishedHandler MTBAutoFocusCycleFinishedEvent;
		event MTBAutoFocusOperationModeChangedHandler MTBOperationModeChangedEvent;
		event MTBAutoFocusSpecimenTypeChangedHandler MTBSpecimenTypeChangedEvent;
		event MTBAutoFocusAdditionalFocusPositionChangedHandler MTBAdditionalFocusPositionChangedEvent;
		event MTBAutoFocusFocusPositionOffsetChangedHandler MTBFocusPositionOffsetChangedEvent;
		event MTBAutoFocusMountingAngleChangedHandler MTBMountingAngleChangedEvent;
	}

	/// <summary>
	/// Through IMTBMove and IMTBContinual, an axis has both the unit-based SetPosition family and
	/// the speed-based Move and Stop. The features declared here mostly come with a Has* property
	/// (HasOnOff, HasLoadWork, HasSWLimit, HasHandwheelOnOff) beside their set and get members and
	/// a change event.
	/// </summary>
	public interface IMTBAxis : IMTBMove
	{
		MTBLoadWorkPosition LoadWorkType { get; set; }
		/// <summary>
		/// The Hashtable results are untyped, so keys and values come back as object and must be
		/// cast. The argument is an int with no unit, unlike the unit-string doubles of
		/// IMTBContinualSpeed.
		/// </summary>
		Hashtable GetScaledContinualSpeeds(int speed);
		Hashtable GetScaledContinualStartSpeeds(int speed);
		Hashtable GetScaledContinualAccelerations(int accel);
		int MaxContinualAcceleration { get; set; }
		int ContinualAcceleration { get; set; }
		int MaxContinualSpeed { get; set; }
		int ContinualSpeed { get; set; }
		bool HasOnOff { get; }
		bool SetOnOff(MTBOnOff onOff);
		bool SetOnOff(string clientID, MTBOnOff onOff);
		MTBOnOff GetOnOff();
		event MTBAxisOnOffChangedHandler MTBOnOffChangedEvent;
		/// <summary>
		/// CalibrationModes is read-only and CalibrationMode can be set. Both use the long-based
		/// [Flags] type MTBCalibrationModes, so either can hold several bits at once, up to bit 44.
		/// </summary>
		MTBCalibrationModes CalibrationModes { get; }
		MTBCalibrationModes CalibrationMode { get; set; }
		bool Calibrate(MTBCalibrationModes calMode, MTBCmdSetModes cmdMode, int timeout);
		bool Calibrate(MTBCalibrationModes calMode, MTBCmdSetModes cmdMode);
		bool Calibrate(string clientID, MTBCalibrationModes calMode, MTBCmdSetModes cmdMode, int timeout);
		bool Calibrate(string clientID, MTBCalibrationModes calMode, MTBCmdSetModes cmdMode);
		event MTBAxisCalibrationChangedHandler MTBCalibrationChangedEvent;
		bool HasLoadWork { get; }
		bool SetLoadWork(MTBLoadWorkPosition lwType, MTBCmdSetModes mode, int timeout);
		bool SetLoadWork(MTBLoadWorkPosition lwType, MTBCmdSetModes mode);
		bool SetLoadWork(string clientID, MTBLoadWorkPosition lwType, MTBCmdSetModes mode, int timeout);
		bool SetLoadWork(string clientID, MTBLoadWorkPosition lwType, MTBCmdSetModes mode);
		MTBLoadWorkPosition GetLoadWork();
		event MTBAxisLoadWorkChangedHandler MTBLoadWorkChangedEvent;
		/// <summary>
		/// HasSWLimit is an MTBLimits rather than a bool, so Lower, Upper or Both (3 = Lower |
		/// Upper) report each end separately. SetSWLimit, GetSWLimit, EnableSWLimit and
		/// IsSWLimitEnabled each pick a single end with the bool upper.
		/// </summary>
		MTBLimits HasSWLimit { get; }
		bool SetSWLimit(bool upper, double limit, string unit);
		bool SetSWLimit(string clientID, bool upper, double limit, string unit);
		double GetSWLimit(bool upper, string unit);
		MTBLimits IsOnSWLimit { get; set; }
		bool EnableSWLimit(bool upper, bool enable);
		bool EnableSWLimit(string clientID, bool upper, bool enable);
		bool IsSWLimitEnabled(bool upper);
		event MTBAxisSWLimitReachedHandler MTBSWLimitReachedEvent;
		event MTBAxisSWLimitChangedHandler MTBSWLimitChangedEvent;
		event MTBAxisSWLimitEnabledHandler MTBSWLimitEnabledEvent;
		bool SetMeasurementPosition(double position, string unit);
		bool SetMeasurementPosition(string clientID, double position, string unit);
		double GetMeasurementPosition(string unit);
		event MTBAxisMeasurementPositionChangedHandler MTBMeasurementPositionChangedEvent;
		bool SetMeasurementOrigin(double origin, string unit);
		bool SetMeasurementOrigin(string clientID, double origin, string unit);
		double GetMeasurementOrigin(string unit);
		event MTBAxisMeasurementOriginChangedHandler MTBMeasurementOriginChangedEvent;
		MTBDirection CoordinateDirection { get; }
		MTBOnOff ClosedLoop { get; set; }
		event MTBClosedLoopChangedHandler MTBClosedLoopChangedEvent;
		bool HasHandwheelOnOff { get; }
		bool SetHandwheelOnOff(MTBOnOff onOff);
		bool SetHandwheelOnOff(string clientID, MTBOnOff onOff);
		MTBOnOff GetHandwheelOnOff();
		event MTBAxisHandwheelOnOffChangedHandler MTBHandwheelOnOffChangedEvent;
		/// <summary>
		/// The declared type IMTBAxisAnalogControl has no base interface, so through this property
		/// only its own members are reachable.
		/// </summary>
		IMTBAxisAnalogControl AnalogControl { get; }
	}

	/// <summary>
	/// Like IMTBAxisTrigger, IMTBTrigger, IMTBFocusMapping and IMTBObjectiveProtection, it declares
	/// StartMonitoring with no result and has no base interface. GetScaleRange returns its two
	/// bounds through out parameters, which a caller can use to check a value before calling
	/// SetScale.
	/// </summary>
	public interface IMTBAxisAnalogControl
	{
		void StartMonitoring();
		MTBOnOff GetAnalogControlOnOff();
		bool SetAnalogControlOnOff(MTBOnOff onOff);
		bool SetAnalogControlOnOff(string clientID, MTBOnOff onOff);
		event MTBAxisAnalogControlOnOffChangedHandler MTBAxisAnalogControlOnOffChangedEvent;
		void GetScaleRange(out double minRange, out double maxRange);
		double Scale { get; }
		bool SetScale(double scale);
		bool SetScale(string clientID, double scale);
		event MTBAxisAnalogControlScaleChangedHandler MTBAxisAnalogControlScaleChangedEvent;
	}

	/// <summary>
	/// Follows the shape of IMTBTrigger but inherits nothing and uses MTBAxisTriggerMode, which has
	/// no [Flags]. ORing triggerInterruptCamera (1) and triggerOutput (2) gives 3, which is
	/// triggerStepDevicedriven, so a combination in AvailableTriggerModes can't be told apart from
	/// that single mode.
	/// </summary>
	public interface IMTBAxisTrigger
	{
		void StartMonitoring();
		MTBAxisTriggerMode AvailableTriggerModes { get; set; }
		MTBAxisTriggerMode GetTriggerMode();
		bool SetTriggerMode(MTBAxisTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout);
		bool SetTriggerMode(MTBAxisTriggerMode triggerMode, MTBCmdSetModes cmdSetMode);
		bool SetTriggerMode(string clientID, MTBAxisTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout);
		bool SetTriggerMode(string clientID, MTBAxisTriggerMode triggerMode, MTBCmdSetModes cmdSetMode);
		Int32 MaxTriggerPositionListLength { get; }
		Int32 TriggerPositionListLength { get; }
		double[] GetTriggerPositionList(string unit);
		bool SetTriggerPositionList(double[] list, string unit);
		bool SetTriggerPositionList(string clientID, double[] list, string unit);
		double GetTriggerPositionListEntry(Int32 index, string unit);
		bool SetTriggerPositionListEntry(Int32 index, double entry, string unit);
		bool SetTriggerPositionListEntry(string clientID, Int32 index, double entry, string unit);
		bool ClearTriggerPositionList();
		bool ClearTriggerPositionList(string clientID);
		Int32 GetTriggerPositionListPointer();
		bool SetTriggerPositionListPointer(Int32 pointer);
		bool SetTriggerPositionListPointer(string clientID, Int32 pointer);
		/// <summary>
		/// Mixes out and in parameters: unit is passed in between the outs, so startPosition and
		/// stepSize come back in that unit, while numOfSteps is a plain count.
		/// </summary>
		bool GetTriggerStepDefinition(out double startPosition, out double stepSize, string unit, out Int32 numOfSteps);
		bool SetTriggerStepDefinition(double startPosition, double stepSize, string unit, Int32 numOfSteps);
		bool SetTriggerStepDefinition(string clientID, double startPosition, double stepSize, string unit, Int32 numOfSteps);
		Int32 GetTriggerStepNumber();
		bool SetTriggerStepNumber(Int32 stepNumber);
		bool SetTriggerStepNumber(string clientID, Int32 stepNumber);
		event MTBAxisTriggerModeChangedHandler MTBAxisTriggerModeChangedEvent;
	}

	public interface IMTBBaseportChanger : IMTBChanger
	{
	}

	/// <summary>
	/// SetPosition takes all positions at once as a short[] beside the string[] BatchComponents.
	/// Neither signature ties the two array lengths together.
	/// </summary>
	public interface IMTBBatchCommander : IMTBComponent
	{
		string[] BatchComponents { get; }
		bool SetPosition(short[] positions, MTBCmdSetModes mode, int timeout);
		bool SetPosition(short[] positions, MTBCmdSetModes mode);
		bool SetPosition(string clientID, short[] positions, MTBCmdSetModes mode, int timeout);
		bool SetPosition(string clientID, short[] positions, MTBCmdSetModes mode);
	}

	public interface IMTBBeamCombiner : IMTBComponent
	{
		/// <summary>
		/// Int16 is short, so the wavelength is a whole number from -32768 to 32767.
		/// </summary>
		Int16 Wavelength { get; }
	}

	public interface IMTBCameraAdapter : IMTBMagnificationPort
	{
	}

	public interface IMTBCameraInfo : IMTBComponent
	{
		event MTBCameraInfoChangedHandler MTBCameraInfoChangedEvent;
		string CameraID { get; }
		string CameraName { get; }
		string TriggerSetting { get; }
	}

	/// <summary>
	/// Position, MinPosition, MaxPosition and the SetPosition argument are short. A literal such as
	/// 3 converts implicitly because it is an in-range constant, but an int variable needs a cast.
	/// Element access uses int (GetElementCount, GetElement).
	/// </summary>
	public interface IMTBChanger : IMTBComponent
	{
		short Position { get; }
		short MinPosition { get; }
		short MaxPosition { get; }
		int GetElementCount();
		IMTBChangerElement GetElement(int n);
		bool SetPosition(short position, MTBCmdSetModes mode, int timeout);
		bool SetPosition(short position, MTBCmdSetModes mode);
		bool SetPosition(string clientID, short position, MTBCmdSetModes mode, int timeout);
		bool SetPosition(string clientID, short position, MTBCmdSetModes mode);
		/// <summary>
		/// Trigger is an IMTBChangerTrigger, whose lists hold short positions like Position itself.
		/// Continual components instead expose IMTBContinualTrigger with double values and units.
		/// </summary>
		IMTBChangerTrigger Trigger { get; }
		event MTBChangerPositionChangedHandler MTBPositionChangedEvent;
		event MTBChangerPositionSettledHandler MTBPositionSettledEvent;
		event MTBChangerTargetPositionChangedHandler MTBTargetPositionChangedEvent;
		event MTBChangerElementConfigurationChangedHandler MTBElementConfigurationChangedEvent;
		event MTBChangerElementConfigurationFinishedHandler MTBElementConfigurationFinishedEvent;
		string GetUniqueNameFromName(string name);
	}

	/// <summary>
	/// Adds the short-typed list and step members to IMTBTrigger, which already holds the mode,
	/// list pointer, step number and clear members shared with IMTBContinualTrigger.
	/// </summary>
	public interface IMTBChangerTrigger : IMTBTrigger
	{
		short[] GetTriggerPositionList();
		bool SetTriggerPositionList(short[] list);
		bool SetTriggerPositionList(string clientID, short[] list);
		short GetTriggerPositionListEntry(int index);
		bool SetTriggerPositionListEntry(int index, short entry);
		bool SetTriggerPositionListEntry(string clientID, int index, short entry);
		bool GetTriggerStepDefinition(out short startPosition, out short stepSize, out int numOfSteps);
		bool SetTriggerStepDefinition(short startPosition, short stepSize, int numOfSteps);
		bool SetTriggerStepDefinition(string clientID, short startPosition, short stepSize, int numOfSteps);
	}

	/// <summary>
	/// Position comes in two forms: the int Position property with the ADValue members, which carry
	/// no unit, and the double overloads, which take a unit string. GetPositionUnitCount and
	/// GetPositionUnit list the unit names. GetTargetPosition, GetPosition, GetMinPosition and
	/// GetMaxPosition all take a unit in the same way as SetPosition.
	/// </summary>
	public interface IMTBContinual : IMTBComponent
	{
		int Position { get; set; }
		/// <summary>
		/// GetScaledPositions, like ConvertPositionToAllUnits below, returns an untyped Hashtable,
		/// so entries must be cast after lookup.
		/// </summary>
		Hashtable GetScaledPositions(int position);
		int GetPositionADValue(double position, string unit, MTBCmdSetModes mode);
		int MaxPositionADValue { get; set; }
		int MinPositionADValue { get; set; }
		int TypADDeviation { get; set; }
		int MaxADDeviation { get; set; }
		int InvertDirectionSimulated { get; }
		double GetMinPosition(string unit);
		double GetMaxPosition(string unit);
		double TypicalDeviation(string unit);
		double MaxDeviation(string unit);
		double StepWidth(string unit);
		/// <summary>
		/// IsOnHWLimit uses MTBLimits, so Both (3) reports both ends at once. Unlike most state
		/// here, it has a setter as well as a getter.
		/// </summary>
		MTBLimits IsOnHWLimit { get; set; }
		double GetPosition(string unit);
		bool SetPosition(string clientID, double position, string unit, MTBCmdSetModes mode);
		bool SetPosition(string clientID, double position, string unit, MTBCmdSetModes mode, int timeout);
		bool SetPosition(double position, string unit, MTBCmdSetModes mode);
		bool SetPosition(double position, string unit, MTBCmdSetModes mode, int timeout);
		int GetPositionUnitCount();
		string GetPositionUnit(int index);
		double GetTargetPosition(string unit);
		IMTBContinualTrigger Trigger { get; }
		double AlignPosition(double position, string unit);
		Hashtable ConvertPositionToAllUnits(double position, string unit);
		event MTBContinualPositionSettledHandler MTBPositionSettledEvent;
		event MTBContinualTargetPositionChangedHandler MTBTargetPositionChangedEvent;
		event MTBContinualPositionChangedHandler MTBPositionChangedEvent;
		event MTBContinualHWLimitReachedHandler MTBHWLimitReachedEvent;
	}

	/// <summary>
	/// Has no base interface. Speed, start speed and acceleration each get min, max, get and two
	/// set overloads taking a unit string, plus a count and index pair that lists the units. Start
	/// speed and acceleration are also paired with a Has* property.
	/// </summary>
	public interface IMTBContinualSpeed
	{
		double GetMinContinualSpeed(string unit);
		double GetMaxContinualSpeed(string unit);
		double GetMinContinualStartSpeed(string unit);
		double GetMaxContinualStartSpeed(string unit);
		double GetMinContinualAcceleration(string unit);
		double GetMaxContinualAcceleration(string unit);
		double GetContinualSpeed(string unit);
		bool SetContinualSpeed(double continualSpeed, string unit);
		bool SetContinualSpeed(string clientID, double continualSpeed, string unit);
		bool HasContinualStartSpeed { get; }
		double GetContinualStartSpeed(string unit);
		bool SetContinualStartSpeed(double continualSpeed, string unit);
		bool SetContinualStartSpeed(string clientID, double continualSpeed, string unit);
		bool HasContinualAcceleration { get; }
		double GetContinualAcceleration(string unit);
		bool SetContinualAcceleration(double continualAcceleration, string unit);
		bool SetContinualAcceleration(string clientID, double continualAcceleration, string unit);
		int GetContinualSpeedUnitCount();
		string GetContinualSpeedUnit(int index);
		int GetContinualStartSpeedUnitCount();
		string GetContinualStartSpeedUnit(int index);
		int GetContinualAccelerationUnitCount();
		string GetContinualAccelerationUnit(int index);
		event MTBContinualSpeedChangedHandler MTBContinualSpeedChangedEvent;
		event MTBContinualSpeedStartSpeedChangedHandler MTBContinualStartSpeedChangedEvent;
		event MTBContinualSpeedAccelerationChangedHandler MTBContinualAccelerationChangedEvent;
	}

	/// <summary>
	/// Overloads with a leading MTBTriggerMode share their arity with the clientID ones, and the
	/// compiler picks by the first argument. A literal 0 converts implicitly to any enum but not to
	/// string, so SetTriggerPositionList(0, list, unit) binds to the mode overload. A null first
	/// argument binds to the clientID overload.
	/// </summary>
	public interface IMTBContinualTrigger : IMTBTrigger
	{
		double[] GetTriggerPositionList(string unit);
		bool SetTriggerPositionList(double[] list, string unit);
		bool SetTriggerPositionList(string clientID, double[] list, string unit);
		double GetTriggerPositionListEntry(int index, string unit);
		bool SetTriggerPositionListEntry(int index, double entry, string unit);
		bool SetTriggerPositionListEntry(string clientID, int index, double entry, string unit);
		bool GetTriggerStepDefinition(out double startPosition, out double stepSize, string unit, out int numOfSteps);
		bool SetTriggerStepDefinition(double startPosition, double stepSize, string unit, int numOfSteps);
		bool SetTriggerStepDefinition(string clientID, double startPosition, double stepSize, string unit, int numOfSteps);
		/// <summary>
		/// Each pair of limits comes back through out parameters with a bool result, and each
		/// setter takes the lower limit before the upper one.
		/// </summary>
		bool GetTriggerPositionListPointerLimits(out int lowerLimitIndex, out int upperLimitIndex);
		bool SetTriggerPositionListPointerLimits(int lowerLimitIndex, int upperLimitIndex);
		bool SetTriggerPositionListPointerLimits(string clientID, int lowerLimitIndex, int upperLimitIndex);
		bool GetTriggerStepNumberLimits(out int lowerLimitStep, out int upperLimitStep);
		bool SetTriggerStepNumberLimits(int lowerLimitStep, int upperLimitStep);
		bool SetTriggerStepNumberLimits(string clientID, int lowerLimitStep, int upperLimitStep);
		bool GetTriggerOutWindowLimits(out double lowerLimit, out double upperLimit, string unit);
		bool SetTriggerOutWindowLimits(double lowerLimit, double upperLimit, string unit);
		bool SetTriggerOutWindowLimits(string clientID, double lowerLimit, double upperLimit, string unit);
		double[] GetTriggerPositionList(MTBTriggerMode mode, string unit);
		bool SetTriggerPositionList(MTBTriggerMode mode, double[] list, string unit);
		bool SetTriggerPositionList(string clientID, MTBTriggerMode mode, double[] list, string unit);
		double GetTriggerPositionListEntry(MTBTriggerMode mode, int index, string unit);
		bool SetTriggerPositionListEntry(MTBTriggerMode mode, int index, double entry, string unit);
		bool SetTriggerPositionListEntry(string clientID, MTBTriggerMode mode, int index, double entry, string unit);
	}

	/// <summary>
	/// ObservationZoom and IlluminationZoom share the type IMTBCoupledZoomZoom, which inherits
	/// IMTBZoom, IMTBServo, IMTBMove and IMTBContinual, so each can be positioned on its own. The
	/// coupling uses MTBOnOff, so GetZoomCoupling can also return the values beyond On and Off.
	/// </summary>
	public interface IMTBCoupledZoom : IMTBComponent
	{
		IMTBCoupledZoomZoom ObservationZoom { get; }
		IMTBCoupledZoomZoom IlluminationZoom { get; }
		bool SetZoomCoupling(MTBOnOff onOff, MTBCmdSetModes mode, int timeout);
		bool SetZoomCoupling(MTBOnOff onOff, MTBCmdSetModes mode);
		bool SetZoomCoupling(string clientID, MTBOnOff onOff, MTBCmdSetModes mode, int timeout);
		bool SetZoomCoupling(string clientID, MTBOnOff onOff, MTBCmdSetModes mode);
		MTBOnOff GetZoomCoupling();
		event MTBCoupledZoomCouplingChangedHandler MTBZoomCouplingChangedEvent;
	}

	public interface IMTBCoupledZoomZoom : IMTBZoom
	{
	}

	public interface IMTBDigiport : IMTBCameraAdapter
	{
		double FocalLength { get; }
	}

	public interface IMTBDoubleCameraAdapter : IMTBPort
	{
	}

	/// <summary>
	/// Two of its events use MTBPort* delegate types, the same naming as the IMTBMagnificationPort
	/// events, while only Resolution uses an MTBEyepiece* type.
	/// </summary>
	public interface IMTBEyepiece : IMTBMagnificationPort
	{
		double FieldOfView { get; }
		double TotalFieldOfView { get; }
		double DepthOfField { get; }
		double Resolution { get; }
		event MTBPortTotalFieldOfViewChangedHandler MTBTotalFieldOfViewChangedEvent;
		event MTBPortDepthOfFieldChangedHandler MTBDepthOfFieldChangedEvent;
		event MTBEyepieceResolutionChangedHandler MTBResolutionChangedEvent;
	}

	/// <summary>
	/// The level overloads follow the clientID and timeout pattern of SetPosition with an extra int
	/// level. GetLevelPosition takes a unit and a level.
	/// </summary>
	public interface IMTBFluorescenceLamp : IMTBContinual
	{
		int GetLevelCount();
		bool SetLevelPosition(string clientID, double position, string unit, int level, MTBCmdSetModes mode);
		bool SetLevelPosition(string clientID, double position, string unit, int level, MTBCmdSetModes mode, int timeout);
		bool SetLevelPosition(double position, string unit, int level, MTBCmdSetModes mode);
		bool SetLevelPosition(double position, string unit, int level, MTBCmdSetModes mode, int timeout);
		double GetLevelPosition(string unit, int level);
		bool SetLevel(string clientID, int level, MTBCmdSetModes mode);
		bool SetLevel(string clientID, int level, MTBCmdSetModes mode, int timeout);
		bool SetLevel(int level, MTBCmdSetModes mode);
		bool SetLevel(int level, MTBCmdSetModes mode, int timeout);
		int GetLevel();
		int GetLampHours();
		bool IsWarmingUp();
		event MTBFluorescenceLampLevelChangedHandler MTBLevelChangedEvent;
		event MTBFluorescenceLampLevelPositionChangedHandler MTBLevelPositionChangedEvent;
		event MTBFluorescenceLampWarmingUpChangedHandler MTBWarmingUpChangedEvent;
	}

	/// <summary>
	/// The full list is an untyped ArrayList while a single entry is a Double[]. Items from
	/// GetMappingPositionList must therefore be cast, and nothing in the types fixes the length of
	/// each entry array.
	/// </summary>
	public interface IMTBFocusMapping
	{
		event MTBFocusMappingOnOffChangedHandler MTBFocusMappingOnOffChangedEvent;
		event MTBFocusMappingModeChangedHandler MTBFocusMappingModeChangedEvent;
		void StartMonitoring();
		MTBOnOff GetMappingOnOff();
		bool SetMappingOnOff(MTBOnOff onOff);
		bool SetMappingOnOff(string clientID, MTBOnOff onOff);
		MTBFocusMappingMode GetMappingMode();
		bool SetMappingMode(MTBFocusMappingMode mappingMode);
		bool SetMappingMode(string clientID, MTBFocusMappingMode mappingMode);
		int MaxMappingPositionListLength { get; }
		int MappingPositionListLength { get; }
		ArrayList GetMappingPositionList(string unit);
		bool SetMappingPositionList(ArrayList list, string unit);
		bool SetMappingPositionList(string clientID, ArrayList list, string unit);
		Double[] GetMappingPositionListEntry(int index, string unit);
		bool SetMappingPositionListEntry(int index, Double[] entry, string unit);
		bool SetMappingPositionListEntry(string clientID, int index, Double[] entry, string unit);
		bool ClearMappingPositionList();
		bool ClearMappingPositionList(string clientID);
		bool ActivateFocusMap();
		bool ActivateFocusMap(string clientID);
	}

	/// <summary>
	/// Period is a UInt32, so it can't be negative and an int needs a cast to reach it.
	/// StabilizePeriodically(onOff, period) takes the same type.
	/// </summary>
	public interface IMTBFocusStabilizer : IMTBComponent
	{
		event MTBFocusStabilizerPeriodicallyOnOffChangedHandler MTBPeriodicallyOnOffChangedEvent;
		event MTBFocusStabilizerExclusiveModeChangedHandler MTBExclusiveModeChangedEvent;
		event MTBFocusStabilizerDeviationChangedHandler MTBDeviationChangedEvent;
		event MTBFocusStabilizerDataChangedHandler MTBDataChangedEvent;
		MTBOnOff GetStabilizePeriodicallyOnOff(out MTBFocusStabilizerPeriodicallyOnOffChangedReason reason);
		double GetDeviation(string unit);
		bool SetExclusiveMode(MTBOnOff onOff);
		bool SetExclusiveMode(string clientID, MTBOnOff onOff);
		MTBOnOff GetExclusiveModeOnOff();
		/// <summary>
		/// The contract gives the returned byte[] no structure; the MTBFocusStabilizerDataType
		/// argument is the only selector.
		/// </summary>
		byte[] GetStabilizerData(MTBFocusStabilizerDataType type);
		event MTBFocusStabilizerPeriodChangedHandler MTBPeriodChangedEvent;
		UInt32 Period { get; set; }
		bool StabilizePeriodically(MTBOnOff onOff);
		bool StabilizePeriodically(MTBOnOff onOff, UInt32 period);
		bool StabilizeNow(MTBCmdSetModes mode);
		bool StabilizeNow(MTBCmdSetModes mode, int timeout);
	}

	/// <summary>
	/// The operations come with Has* properties for creation, removal, auto immersion, priming,
	/// renewal and the bubble elimination move. HasBubbleEliminationMove has no matching command in
	/// this interface. PrimeImmersion has StopPrimeImmersion as its counterpart, also with a
	/// clientID overload.
	/// </summary>
	public interface IMTBImmersionHandling
	{
		bool HasImmersionCreation { get; }
		bool CreateImmersion(MTBCmdSetModes mode);
		bool CreateImmersion(string clientID, MTBCmdSetModes mode);
		bool HasImmersionRemoval { get; }
		bool RemoveImmersion(MTBCmdSetModes mode);
		bool RemoveImmersion(string clientID, MTBCmdSetModes mode);
		bool ImmersionAvailable { get; }
		event MTBImmersionAvailableChangedHandler MTBImmersionAvailableChangedEvent;
		bool HasAutoImmersion { get; }
		MTBOnOff AutoImmersionOnOff { get; set; }
		event MTBAutoImmersionOnOffChangedHandler MTBAutoImmersionOnOffChangedEvent;
		bool HasImmersionPriming { get; }
		bool ImmersionPrimed { get; }
		bool PrimeImmersion(MTBCmdSetModes mode);
		bool PrimeImmersion(string clientID, MTBCmdSetModes mode);
		bool StopPrimeImmersion();
		bool StopPrimeImmersion(string clientID);
		event MTBImmersionPrimingChangedHandler MTBImmersionPrimingChangedEvent;
		bool HasImmersionRenewal { get; }
		bool RenewImmersion(MTBCmdSetModes mode);
		bool RenewImmersion(string clientID, MTBCmdSetModes mode);
		MTBImmersionWorkingState ImmersionWorkingState { get; }
		event MTBImmersionWorkingStateChangedHandler MTBImmersionWorkingStateChangedEvent;
		bool HasBubbleEliminationMove { get; }
	}

	/// <summary>
	/// SensorAvailable can be set and SensorIsAvailable is read-only. They are separate members, so
	/// the contract says nothing about how setting one affects the other.
	/// </summary>
	public interface IMTBIncubationSensor : IMTBContinual
	{
		event MTBIncubationSensorAvailableChangedHandler MTBSensorAvailableChangedEvent;
		Boolean SensorAvailable { get; set; }
		Boolean SensorIsAvailable { get; }
	}

	/// <summary>
	/// SetKeyLabel returns void, unlike most setters here, so a failed label change can't be
	/// reported through the call. HasKeyLabeling and HasVirtualKeyExecution sit beside the label
	/// and execution members.
	/// </summary>
	public interface IMTBKeyFunctions
	{
		event MTBKeyFunctionsExecuteHandler MTBKeyFunctionsExecuteEvent;
		event MTBKeyFunctionsLabelChangedHandler MTBKeyFunctionsLabelChangedEvent;
		int KeyCount { get; }
		bool HasKeyLabeling { get; }
		void SetKeyLabel(int keyIndex, string label);
		string GetKeyLabel(int keyIndex);
		bool HasVirtualKeyExecution { get; }
		bool ExecuteVirtualKey(int keyIndex, MTBCmdSetModes mode);
		bool ExecuteVirtualKey(int keyIndex, MTBCmdSetModes mode, int timeout);
	}

	/// <summary>
	/// _3200K starts with an underscore because a C# identifier can't begin with a digit. State can
	/// be reached two ways. The OnOff, _3200K and Remote property setters return nothing. The Set*
	/// methods return bool, and for on/off and 3200K they also take a mode and an optional timeout;
	/// SetRemote takes neither.
	/// </summary>
	public interface IMTBLamp : IMTBContinual
	{
		void On3200KChangedForced(MTBOnOff onOff);
		void On3200KChanged(MTBOnOff onOff);
		MTBOnOff OnOff { get; set; }
		MTBOnOff _3200K { get; set; }
		MTBOnOff Remote { get; set; }
		bool Has3200K { get; }
		bool HasOnOff { get; }
		bool HasRemote { get; }
		bool Set3200K(MTBOnOff onOff, MTBCmdSetModes mode, int timeout);
		bool Set3200K(MTBOnOff onOff, MTBCmdSetModes mode);
		bool Set3200K(string clientID, MTBOnOff onOff, MTBCmdSetModes mode, int timeout);
		bool Set3200K(string clientID, MTBOnOff onOff, MTBCmdSetModes mode);
		MTBOnOff Get3200K();
		bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode, int timeout);
		bool SetOnOff(MTBOnOff onOff, MTBCmdSetModes mode);
		bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode, int timeout);
		bool SetOnOff(string clientID, MTBOnOff onOff, MTBCmdSetModes mode);
		MTBOnOff GetOnOff();
		bool SetRemote(MTBOnOff onOff);
		bool SetRemote(string clientID, MTBOnOff onOff);
		MTBOnOff GetRemote();
		MTBLightPathLocations LightPathLocation { get; }
		bool IsActive { get; set; }
		MTBLampType LampType { get; }
		event MTBLamp3200KChangedHandler MTB3200KChangedEvent;
		event MTBLampOnOffChangedHandler MTBOnOffChangedEvent;
		event MTBLampRemoteChangedHandler MTBRemoteChangedEvent;
		event MTBLampActiveChangedHandler MTBActiveChangedEvent;
	}

	public interface IMTBLampChanger : IMTBChanger
	{
	}

	public interface IMTBMagnificationPort : IMTBPort
	{
		double Magnification { get; }
		double TotalMagnification { get; }
		double TotalAperture { get; }
		event MTBPortTotalMagnificationChangedHandler MTBTotalMagnificationChangedEvent;
		event MTBPortTotalApertureChangedHandler MTBTotalApertureChangedEvent;
	}

	/// <summary>
	/// Most features share one shape: a Has* bool, an MTBOnOff property with get and set, and a
	/// matching event. Because a property setter returns nothing, these can't report failure
	/// through the call, unlike the bool Set* methods elsewhere. KeyFunctions, Statistics,
	/// ImmersionHandling and the other sub-objects are interfaces with no base.
	/// </summary>
	public interface IMTBMicroscopeManager : IMTBComponent
	{
		IMTBKeyFunctions KeyFunctions { get; }
		event MTBParfocalCorrectionChangedHandler MTBParfocalCorrectionChangedEvent;
		event MTBParfocalCorrectionSilentModeOnOffChangedHandler MTBParfocalCorrectionSilentModeOnOffChangedEvent;
		event MTBLightManagerModeChangedHandler MTBLightManagerModeChangedEvent;
		event MTBLightManagerTemporaryOnOffChangedHandler MTBLightManagerTemporaryOnOffChangedEvent;
		event MTBDazzleProtectionOnOffChangedHandler MTBDazzleProtectionOnOffChangedEvent;
		event MTBContrastManagerContrastMethodsChangedHandler MTBContrastManagerContrastMethodsChangedEvent;
		event MTBContrastManagerContrastMethodChangedHandler MTBContrastManagerContrastMethodChangedEvent;
		event MTBContrastManagerModeChangedHandler MTBContrastManagerModeChangedEvent;
		event MTBCondenserFocusingOnOffChangedHandler MTBCondenserFocusingOnOffChangedEvent;
		event MTBCurrentFeedOnOffChangedHandler MTBCurrentFeedOnOffChangedEvent;
		event MTBLoadWorkCouplingOnOffChangedHandler MTBLoadWorkCouplingOnOffChangedEvent;
		event MTBVignettingFreeModeTemporaryOnOffChangedHandler MTBVignettingFreeModeTemporaryOnOffChangedEvent;
		event MTBLaserSafetyChangedHandler MTBLaserSafetyChangedEvent;
		event MTBParcentralCorrectionOnOffChangedHandler MTBParcentralCorrectionOnOffChangedEvent;
		event MTBParcentralCorrectionSilentModeOnOffChangedHandler MTBParcentralCorrectionSilentModeOnOffChangedEvent;
		event MTBObjectiveCorrFocusCorrectionChangedHandler MTBObjectiveCorrFocusCorrectionChangedEvent;
		/// <summary>
		/// Takes an objective changer position as int while IMTBChanger positions are short, so a
		/// Position value widens without a cast.
		/// </summary>
		bool ObjectiveCorrFocusCorrectionAllowed(int objChangerPosition);
		bool HasParfocalCorrection { get; }
		MTBOnOff ParfocalCorrection { get; set; }
		bool HasParfocalCorrectionSilentMode { get; }
		MTBOnOff ParfocalCorrectionSilentModeOnOff { get; set; }
		/// <summary>
		/// LightManagerModes and ContrastManagerModes are read-only [Flags] masks beside settable
		/// singular properties of the same type; for example, a mask of Auto | Standard is 0x201.
		/// </summary>
		MTBLightManagerModes LightManagerModes { get; }
		MTBLightManagerModes LightManagerMode { get; set; }
		bool HasLightManagerTemporaryOnOff { get; }
		MTBOnOff LightManagerTemporaryOnOff { get; set; }
		bool HasDazzleProtection { get; }
		MTBOnOff DazzleProtectionOnOff { get; set; }
		MTBContrastManagerModes ContrastManagerModes { get; }
		MTBContrastManagerModes ContrastManagerMode { get; set; }
		MTBContrastManagerContrastMethods ContrastManagerContrastMethods { get; }
		MTBContrastManagerContrastMethods ContrastManagerContrastMethod { get; set; }
		bool HasCondenserFocusing { get; }
		MTBOnOff CondenserFocusingOnOff { get; set; }
		bool HasCurrentFeedOnOff { get; }
		MTBOnOff CurrentFeedOnOff { get; set; }
		bool HasLoadWorkCouplingOnOff { get; }
		MTBOnOff LoadWorkCouplingOnOff { get; set; }
		bool HasVignettingFreeModeTemporaryOnOff { get; }
		MTBOnOff VignettingFreeModeTemporaryOnOff { get; set; }
		MTBLaserSafety LaserSafety { get; }
		bool HasParcentralCorrection { get; }
		MTBOnOff ParcentralCorrectionOnOff { get; set; }
		bool HasParcentralCorrectionSilentMode { get; }
		MTBOnOff ParcentralCorrectionSilentModeOnOff { get; set; }
		IMTBParfocalParcentralValues ParfocalParcentralValues { get; }
		IMTBStatistics Statistics { get; }
		IMTBImmersionHandling ImmersionHandling { get; }
		IMTBUIController UIController { get; }
		bool HasObjectiveCorrFocusCorrection { get; }
		MTBOnOff ObjectiveCorrFocusCorrection { get; set; }
		IMTBObjectiveProtection ObjectiveProtection { get; }
	}

	/// <summary>
	/// MinSpeedADValue and MaxSpeedADValue are ints with no unit, while GetMinMoveSpeed,
	/// GetMaxMoveSpeed and Move take a unit string. SpeedDefaultUnit is a settable string, and
	/// GetSpeedUnitCount with GetSpeedUnit list the unit names.
	/// </summary>
	public interface IMTBMove : IMTBContinual
	{
		string SpeedDefaultUnit { get; set; }
		int MinSpeedADValue { get; }
		int MaxSpeedADValue { get; }
		double GetMinMoveSpeed(string unit);
		double GetMaxMoveSpeed(string unit);
		bool Move(double moveSpeed, string unit);
		bool Move(string clientID, double moveSpeed, string unit);
		bool Stop();
		bool Stop(string clientID);
		int GetSpeedUnitCount();
		string GetSpeedUnit(int index);
		event MTBMoveSpeedSettledHandler MTBMoveSpeedSettledEvent;
	}

	public interface IMTBObject : IMTBComponent
	{
	}

	/// <summary>
	/// new hides IMTBChanger.GetUniqueNameFromName, which has the same signature. A class can
	/// implement both with one public method, or give each interface its own explicit
	/// implementation, and then which body runs depends on whether the call goes through an
	/// IMTBChanger or an IMTBObjectiveChanger reference. IMTBReflectorChanger does the same.
	/// </summary>
	public interface IMTBObjectiveChanger : IMTBChanger
	{
		new string GetUniqueNameFromName(string name);
		bool HasOilStop { get; }
		bool OilStopActive { get; }
		event MTBObjectiveChangerOilStopChangedHandler MTBOilStopChangedEvent;
	}

	/// <summary>
	/// Besides the clientID overloads it has a settable ClientID property. Advise and Unadvise take
	/// a plain object, so the contract puts no limit on what is passed. GetParameterDefinition
	/// returns six values through out parameters plus a bool result.
	/// </summary>
	public interface IMTBObjectiveCorrController : IMTBComponent
	{
		string[] GetModesIDs();
		string GetMode();
		bool SetMode(string modeID);
		bool SetMode(string clientID, string modeID);
		string[] GetParameterIDs();
		bool GetParameterDefinition(String parameterID, out string unit, out double minFullRangeValue, out double maxFullRangeValue, out double minRecommendedRangeValue, out double maxRecommendedRangeValue, out double defaultValue);
		double GetParameterValue(String parameterID);
		bool SetParameterValue(string parameterID, double value);
		bool SetParameterValue(string clientID, string parameterID, double value);
		double GetWorkingDistance();
		bool ApplyParameters(MTBCmdSetModes cmdSetMode);
		bool ApplyParameters(string clientID, MTBCmdSetModes cmdSetMode);
		bool IsApplied { get; }
		event MTBObjectiveCorrControllerModeChangedHandler MTBModeChangedEvent;
		event MTBObjectiveCorrControllerParameterValueChangedHandler MTBParameterValueChangedEvent;
		event MTBObjectiveCorrControllerWorkingDistanceChangedHandler MTBWorkingDistanceChangedEvent;
		event MTBObjectiveCorrControllerIsAppliedHandler MTBIsAppliedEvent;
		string ClientID { get; set; }
		void Advise(object toAdvise);
		void Unadvise(object toUnadvise);
	}

	public interface IMTBObjectiveProtection
	{
		void StartMonitoring();
		bool ProtectionIsActive { get; }
		event MTBObjectiveProtectionChangedHandler MTBObjectiveProtectionChangedEvent;
	}

	public interface IMTBOptovarChanger : IMTBChanger
	{
	}

	/// <summary>
	/// GetValues and SetValues take an int[] of component positions and three units, for focus, x
	/// and y. ComponentIDsOfValues is an untyped ArrayList. The three events share one delegate
	/// type, so a single handler method can subscribe to all three but can't tell from its
	/// parameters which one fired.
	/// </summary>
	public interface IMTBParfocalParcentralValues
	{
		bool HasParfocalValues { get; }
		bool HasParcentralValues { get; }
		ArrayList ComponentIDsOfValues { get; }
		double[] GetValues(int[] componentPositions, string focusUnit, string xAxisUnit, string yAxisUnit);
		bool SetValues(int[] componentPositions, double[] values, string focusUnit, string xAxisUnit, string yAxisUnit);
		bool SetValues(string clientID, int[] componentPositions, double[] values, string focusUnit, string xAxisUnit, string yAxisUnit);
		event MTBParfocalParcentralValueChangedHandler MTBParfocalValueChangedEvent;
		event MTBParfocalParcentralValueChangedHandler MTBParcentralXValueChangedEvent;
		event MTBParfocalParcentralValueChangedHandler MTBParcentralYValueChangedEvent;
	}

	public interface IMTBPort : IMTBComponent
	{
	}

	public interface IMTBReflectorChanger : IMTBChanger
	{
		new string GetUniqueNameFromName(string name);
	}

	public interface IMTBServo : IMTBMove
	{
	}

	public interface IMTBSideportChanger : IMTBChanger
	{
	}

	/// <summary>
	/// XAxis and YAxis are IMTBStageAxis and therefore full IMTBAxis objects. The stage's own
	/// GetPosition, SetPosition and Move take an x and a y value under a single unit string, so
	/// both coordinates must be given in the same unit.
	/// </summary>
	public interface IMTBStage : IMTBComponent
	{
		IMTBStageAxis XAxis { get; }
		IMTBStageAxis YAxis { get; }
		void GetPosition(out double xPosition, out double yPosition, string unit);
		bool SetPosition(double xPosition, double yPosition, string unit, MTBCmdSetModes mode, int timeout);
		bool SetPosition(double xPosition, double yPosition, string unit, MTBCmdSetModes mode);
		bool SetPosition(string clientID, double xPosition, double yPosition, string unit, MTBCmdSetModes mode, int timeout);
		bool SetPosition(string clientID, double xPosition, double yPosition, string unit, MTBCmdSetModes mode);
		bool Move(double xMoveSpeed, double yMoveSpeed, string unit);
		bool Move(string clientID, double xMoveSpeed, double yMoveSpeed, string unit);
		bool Stop();
		bool Stop(string clientID);
		double GetMeasurementDistance(string unit);
		event MTBStagePositionSettledHandler MTBPositionSettledEvent;
	}

	public interface IMTBStageAxis : IMTBAxis
	{
	}

	public interface IMTBStatistics
	{
		bool HasLifePeriodWarningLevel { get; }
		MTBLifePeriodWarningLevel LifePeriodWarningLevel { get; }
		event MTBLifePeriodWarningLevelChangedHandler MTBLifePeriodWarningLevelChangedEvent;
	}

	/// <summary>
	/// AvailableTriggerModes and GetTriggerMode use the [Flags] MTBTriggerMode, so the available
	/// set is a mask; for example, Error | focusTrigger is 0x03. The list contents are declared
	/// only in IMTBChangerTrigger and IMTBContinualTrigger, which add short and double versions.
	/// </summary>
	public interface IMTBTrigger
	{
		MTBTriggerMode AvailableTriggerModes { get; set; }
		MTBTriggerMode GetTriggerMode();
		bool SetTriggerMode(MTBTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout);
		bool SetTriggerMode(MTBTriggerMode triggerMode, MTBCmdSetModes cmdSetMode);
		bool SetTriggerMode(string clientID, MTBTriggerMode triggerMode, MTBCmdSetModes cmdSetMode, int timeout);
		bool SetTriggerMode(string clientID, MTBTriggerMode triggerMode, MTBCmdSetModes cmdSetMode);
		void StartMonitoring();
		int MaxTriggerPositionListLength { get; }
		int TriggerPositionListLength { get; }
		bool ClearTriggerPositionList();
		bool ClearTriggerPositionList(string clientID);
		int GetTriggerPositionListPointer();
		bool SetTriggerPositionListPointer(int pointer);
		bool SetTriggerPositionListPointer(string clientID, int pointer);
		int GetTriggerStepNumber();
		bool SetTriggerStepNumber(int stepNumber);
		bool SetTriggerStepNumber(string clientID, int stepNumber);
		event MTBTriggerModeChangedHandler MTBTriggerModeChangedEvent;
	}

	/// <summary>
	/// PossibleDialogs and Dialog share MTBUIControllerDialogs, which has only none = 0 and no
	/// [Flags]. Popups follow the same pattern with MTBUIControllerPopups.
	/// </summary>
	public interface IMTBUIController
	{
		MTBUIControllerDialogs PossibleDialogs { get; }
		MTBUIControllerDialogs Dialog { get; }
		bool SetDialog(MTBUIControllerDialogs dialog);
		bool SetDialog(string clientID, MTBUIControllerDialogs dialog);
		MTBUIControllerPopups PossiblePopups { get; }
		MTBUIControllerPopups Popup { get; }
		bool SetPopup(MTBUIControllerPopups popup);
		bool SetPopup(string clientID, MTBUIControllerPopups popup);
		event MTBUIControllerDialogChangedHandler MTBDialogChangedEvent;
		event MTBUIControllerPopupChangedHandler MTBPopupChangedEvent;
	}

	/// <summary>
	/// A zoom inherits everything through IMTBServo, so it is positioned and moved like any
	/// IMTBMove.
	/// </summary>
	public interface IMTBZoom : IMTBServo
	{
	}
}
