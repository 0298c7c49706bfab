// Interfaces of the contract ZENLELIO.MTB.Api: changer elements and wavelength areas.
// Members mirror the kernel classes that implement them (their public API), the
// hierarchy mirrors the class hierarchy.
using System;
using System.Collections;

namespace ZENLELIO.MTB.Api
{
	/// <summary>
	/// Declares read-only views of the elements that changers hold. Each view extends
	/// IMTBChangerElement, which adds a settable Position and an ElementType string to IMTBIdent.
	/// Spectral data is exposed as a count method paired with an index getter, both typed short. A
	/// caller loops up to the count and fetches one wavelength-area object per index. The area
	/// interfaces carry only short low/high bounds and, for some, a double efficiency. Elements
	/// refer to other parts of the light path only through string ID properties, never through
	/// object references.
	/// </summary>
	public interface IMTBAperture : IMTBChangerElement
	{
		double Diameter { get; }
	}

	public interface IMTBApoTomeGrid : IMTBChangerElement
	{
		double LinesPerMM { get; set; }
	}

	public interface IMTBBeamSplitter : IMTBChangerElement
	{
		string Successor2ID { get; }
		string Successor1ID { get; }
		double SplittingRatioSuccessor1 { get; }
	}

	public interface IMTBBlockWavelengthArea
	{
		short BlockLow { get; }
		short BlockHigh { get; }
		double Efficiency { get; }
	}

	public interface IMTBChangerElement : IMTBIdent
	{
		/// <summary>
		/// Position is the only setter on the base contract. Apart from it, the element views in
		/// this file expose only two setters: LinesPerMM and LongName.
		/// </summary>
		int Position { get; set; }
		string ElementType { get; }
	}

	public interface IMTBColorBeamSplitter : IMTBChangerElement
	{
		string Successor2ID { get; }
		string Successor1ID { get; }
		/// <summary>
		/// The count and the index share the short type, so at most 32767 areas can be addressed
		/// through this pair.
		/// </summary>
		short GetWavelengthAreaCount();
		IMTBColorBeamSplitterWavelengthArea GetWavelengthArea(short index);
	}

	public interface IMTBColorBeamSplitterWavelengthArea
	{
		/// <summary>
		/// Int16 is the same type as short, so these five bounds match the short bounds used by the
		/// other area interfaces.
		/// </summary>
		Int16 BeamSplitter { get; }
		Int16 Emission1Low { get; }
		Int16 Emission1High { get; }
		Int16 Emission2Low { get; }
		Int16 Emission2High { get; }
	}

	public interface IMTBComponentID : IMTBChangerElement
	{
		string ComponentID { get; }
	}

	public interface IMTBContrast : IMTBChangerElement
	{
		/// <summary>
		/// IMTBObjective declares its own ContrastMethod of the same type but does not extend
		/// IMTBContrast. A type test for IMTBContrast therefore does not match objectives.
		/// </summary>
		MTBContrastTypes ContrastMethod { get; }
	}

	public interface IMTBCorrObjective : IMTBObjective
	{
		string CorrectionServo1ID { get; }
		string CorrectionServo2ID { get; }
		string CorrectionControllerID { get; }
	}

	public interface IMTBDichroicBeamSplitter : IMTBChangerElement
	{
		/// <summary>
		/// Items here are called wavelengths rather than wavelength areas. Each item carries only a
		/// BeamSplitter value, with no low/high range.
		/// </summary>
		short GetWavelengthCount();
		IMTBDichroicBeamSplitterWavelength GetWavelength(short index);
	}

	public interface IMTBDichroicBeamSplitterWavelength
	{
		short BeamSplitter { get; }
	}

	public interface IMTBEmissionFilter : IMTBChangerElement
	{
		short GetWavelengthAreaCount();
		IMTBEmissionWavelengthArea GetWavelengthArea(short index);
	}

	public interface IMTBEmissionWavelengthArea
	{
		short EmissionLow { get; }
		short EmissionHigh { get; }
	}

	public interface IMTBExcitationFilter : IMTBChangerElement
	{
		short GetWavelengthAreaCount();
		IMTBExcitationWavelengthArea GetWavelengthArea(short index);
	}

	public interface IMTBExcitationWavelengthArea
	{
		short ExcitationLow { get; }
		short ExcitationHigh { get; }
	}

	public interface IMTBFilter : IMTBChangerElement
	{
		double Transmission { get; }
	}

	public interface IMTBFocusMode : IMTBChangerElement
	{
		MTBFocusMode FocusMode { get; }
	}

	public interface IMTBFrontLens : IMTBChangerElement
	{
		bool SwungIn { get; }
	}

	public interface IMTBHalfPupilOpeningAngle : IMTBChangerElement
	{
		double OpeningAngle { get; }
	}

	public interface IMTBImmersionState : IMTBChangerElement
	{
		MTBImmersionState ImmersionState { get; }
	}

	public interface IMTBInOutState : IMTBChangerElement
	{
		bool InOut { get; }
	}

	public interface IMTBLEDModule : IMTBChangerElement
	{
		short Wavelength { get; }
	}

	public interface IMTBMirror : IMTBChangerElement
	{
		string SuccessorID { get; }
	}

	public interface IMTBObjective : IMTBChangerElement
	{
		string OrderNumber { get; }
		MTBObjectiveImmersionTypes ImmersionType { get; }
		double Aperture { get; }
		MTBContrastTypes ContrastMethod { get; }
		double Magnification { get; }
		double WorkingDistance { get; }
		MTBObjectiveFeatures Features { get; }
		double TIRFAngleCorrection { get; }
		/// <summary>
		/// Returns in one call the values also exposed by seven of the properties above.
		/// OrderNumber is not among its outputs.
		/// </summary>
		void GetInformations(out double magnification, out double aperture, out MTBObjectiveImmersionTypes immersionType, out MTBContrastTypes contrastMethod, out double workingDistance, out MTBObjectiveFeatures features, out double TIRFAngleCorrection);
	}

	public interface IMTBObservationMode : IMTBChangerElement
	{
		MTBObservationMode Mode { get; }
	}

	public interface IMTBOnOffState : IMTBChangerElement
	{
		bool OnOff { get; }
	}

	/// <summary>
	/// State uses MTBOnOff, whereas IMTBOnOffState reports a plain bool.
	/// </summary>
	public interface IMTBOnOffSwitchState : IMTBChangerElement
	{
		MTBOnOff State { get; }
	}

	public interface IMTBOpenClosedState : IMTBChangerElement
	{
		bool OpenClosed { get; }
	}

	public interface IMTBOptovar : IMTBChangerElement
	{
		double Magnification { get; }
	}

	public interface IMTBRLTLSwitchState : IMTBChangerElement
	{
		MTBLightPathLocations State { get; }
	}

	public interface IMTBReflectionWavelengthArea
	{
		short ReflectionLow { get; }
		short ReflectionHigh { get; }
		double Efficiency { get; }
	}

	public interface IMTBReflector : IMTBChangerElement
	{
		string LongName { get; set; }
		string BuildName();
		short GetWavelengthAreaCount();
		IMTBReflectorWavelengthArea GetWavelengthArea(short index);
		MTBReflectorFeatures Features { get; }
	}

	/// <summary>
	/// Combines an excitation range, a beam-splitter value and an emission range in one record.
	/// This is the same five-value shape as IMTBColorBeamSplitterWavelengthArea, but with one
	/// emission range instead of two.
	/// </summary>
	public interface IMTBReflectorWavelengthArea
	{
		short ExcitationLow { get; }
		short ExcitationHigh { get; }
		short BeamSplitter { get; }
		short EmissionLow { get; }
		short EmissionHigh { get; }
	}

	public interface IMTBShutterState : IMTBChangerElement
	{
		bool Open { get; }
	}

	public interface IMTBSpectralInfluencer : IMTBChangerElement
	{
		/// <summary>
		/// There are three independent count/getter pairs, one per kind of area. Each index should
		/// go to the getter that matches the count it was taken from.
		/// </summary>
		short GetTransmissionWavelengthAreaCount();
		IMTBTransmissionWavelengthArea GetTransmissionWavelengthArea(short index);
		short GetReflectionWavelengthAreaCount();
		IMTBReflectionWavelengthArea GetReflectionWavelengthArea(short index);
		short GetBlockWavelengthAreaCount();
		IMTBBlockWavelengthArea GetBlockWavelengthArea(short index);
		MTBSpectralInfluencerFeatures Features { get; }
		string OrderNumber { get; }
	}

	public interface IMTBTransmissionWavelengthArea
	{
		short TransmissionLow { get; }
		short TransmissionHigh { get; }
		double Efficiency { get; }
	}

	/// <summary>
	/// References five changers, each as a triple of changer ID, element ID and int position. The
	/// roles are emission, beamsplitter, internal excitation, external excitation and reflector.
	/// </summary>
	public interface IMTBVirtualReflector : IMTBChangerElement
	{
		string EmissionChangerID { get; }
		string EmissionChangerElementID { get; }
		int EmissionChangerPosition { get; }
		string BeamsplitterChangerID { get; }
		string BeamsplitterChangerElementID { get; }
		int BeamsplitterChangerPosition { get; }
		string InternalExcitationChangerID { get; }
		string InternalExcitationChangerElementID { get; }
		int InternalExcitationChangerPosition { get; }
		string ExternalExcitationChangerID { get; }
		string ExternalExcitationChangerElementID { get; }
		int ExternalExcitationChangerPosition { get; }
		string ReflectorChangerID { get; }
		string ReflectorChangerElementID { get; }
		int ReflectorChangerPosition { get; }
	}
}
