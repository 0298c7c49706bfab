/*
 * Declares the COM interface through which managed code configures and starts a scan job on a
 * realtime controller object. No method has a managed body: each is marked InternalCall, and the
 * runtime's COM interop layer forwards the call to the native object. ComImport and the Guid bind
 * the interface to the COM type by its IID, and TypeIdentifier makes it type-equivalent to any
 * other declaration with the same identity. Declaration order fixes the vtable slots and the
 * DispIds fix late-bound identity, so reordering, inserting or renumbering members sends calls to
 * the wrong native method. A failing HRESULT is raised as an exception, because no method uses
 * PreserveSig.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.RTWrapperLib
{
	/// <summary>
	/// This GUID is the IID used by QueryInterface when a COM object is cast to this interface. If
	/// it changes, the cast fails with InvalidCastException.
	/// </summary>
	[Guid("12EB4892-4533-4550-AAB1-63C7593A4ADB")]
	[TypeIdentifier]
	[ComImport]
	public interface IAimRealtimeControllerScanJob
	{
		[DispId(100)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void StartMultiPropertyTransfer();

		/// <summary>
		/// The marker is a plain 32-bit int handed to the native side. Nothing here checks or keeps
		/// it.
		/// </summary>
		[DispId(101)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void EndMultiPropertyTransfer([In] int Marker);

		[DispId(102)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetNumberTracks([In] int NumberTracks);

		/// <summary>
		/// For COM interop, a bool parameter is marshaled by default as VARIANT_BOOL (-1 for true,
		/// 0 for false), not as a 4-byte Win32 BOOL.
		/// </summary>
		[DispId(103)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void EnableTrack([In] int Track, [In] bool Enabled);

		[DispId(104)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void EnableDetector([In] int Track, [In] int Detector, [In] bool Enabled);

		/// <summary>
		/// All four arguments are positional across the COM boundary. The int pixel count sits
		/// between Camera and Enabled, so swapping int arguments compiles but changes what the
		/// native side receives.
		/// </summary>
		[DispId(105)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void EnableCamera([In] int Track, [In] int Camera, [In] int lPixels, [In] bool Enabled);

		[DispId(106)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetSPIMultiplexer([In] int Track, [In] int Detector, [In] int InputChannels);

		/// <summary>
		/// Four separate int counts are passed, one per dimension (X, Y, Z, T). They are not a
		/// packed size.
		/// </summary>
		[DispId(107)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetScanFieldSize([In] int PixelsX, [In] int PixelsY, [In] int PixelsZ, [In] int PixelsT);

		[DispId(108)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetRepeatZ([In] int RepeatZ);

		[DispId(109)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetRepeatT([In] int RepeatT);

		[DispId(110)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetInterleaveY([In] int Interleave);

		/// <summary>
		/// Each enum argument is marshaled as its underlying integer, one mode per axis. Any value
		/// cast to the enum type is passed through unchecked.
		/// </summary>
		[DispId(111)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetSpeedOptimizationMode([In] enumRtScanOptimizationMode ModeX, [In] enumRtScanOptimizationMode ModeY, [In] enumRtScanOptimizationMode ModeZ);

		[DispId(112)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetScanPixelPeriod([In] double PixelPeriod);

		[DispId(113)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetTimeSeriesInterval([In] double IntervalTime);

		[DispId(114)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetScanRotation([In] double Rotation);

		[DispId(115)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetScanNutation([In] double Nutation);

		[DispId(116)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetScanAmplitude([In] double AmplitudeX, [In] double AmplitudeY, [In] double AmplitudeZ);

		[DispId(117)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetScanOffsetXY([In] double OffsetX, [In] double OffsetY);

		[DispId(118)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetScanOffsetZ([In] double OffsetZ);

		[DispId(119)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetAmplifierGain([In] int Track, [In] int Detector, [In] double Gain);

		[DispId(120)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetAmplifierGainIncrementZ([In] int Track, [In] int Detector, [In] double GainIncrement);

		[DispId(121)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetAmplifierOffset([In] int Track, [In] int Detector, [In] double Offset);

		[DispId(122)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetAmplifierOffsetIncrementZ([In] int Track, [In] int Detector, [In] double OffsetIncrement);

		[DispId(123)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetPhotonCounting([In] int Track, [In] int Detector, [In] bool PhotonCounting);

		[DispId(124)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetAttenuatorListSize([In] int Size);

		/// <summary>
		/// The array crosses as a SAFEARRAY of VT_I4 passed by reference. Its length also travels
		/// separately in ArraySize, so the caller supplies both the array and the count.
		/// </summary>
		[DispId(125)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void EnableAttenuator([In] int ListIndex, [In] int Track, [In] int ArraySize, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] ref int[] Enable);

		/// <summary>
		/// Power values must be a double[], marshaled as a SAFEARRAY of VT_R8. ListIndex and Track
		/// pick the entry, and ArraySize gives the element count alongside the array.
		/// </summary>
		[DispId(126)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetAttenuatorPower([In] int ListIndex, [In] int Track, [In] int ArraySize, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref double[] Power);

		[DispId(127)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetAttenuatorIncrementZ([In] int ListIndex, [In] int Track, [In] int ArraySize, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref double[] PowerIncrement);

		[DispId(128)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetRoiMaskLineArraysSize([In] int Size);

		/// <summary>
		/// Pixels and AttenuatorListIndexes are two VT_I4 SAFEARRAYs that share the single
		/// ArraySize count.
		/// </summary>
		[DispId(129)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetRoiMaskLine([In] int ListIndex, [In] int ArraySize, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] ref int[] Pixels, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] ref int[] AttenuatorListIndexes);

		[DispId(130)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetLineDataProcessing([In] enumRtDataProcessingMode Mode, [In] int BytesPerSample, [In] int RightShift, [In] int Count);

		[DispId(131)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetLineThickness([In] double Thickness);

		/// <summary>
		/// X, Y and Z are three separate VT_R8 SAFEARRAYs of coordinates that share one ArraySize
		/// count.
		/// </summary>
		[DispId(132)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetScanLine([In] enumRtScanLineMode Mode, [In] int ArraySize, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref double[] X, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref double[] Y, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref double[] Z);

		/// <summary>
		/// The 17 arguments are bound by position. They mix ints, doubles, enums, a VT_I4 SAFEARRAY
		/// with its own size argument, and a string marshaled as a BSTR. Any change to order or
		/// types must match the native signature exactly.
		/// </summary>
		[DispId(133)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ConfigureEvent([In] enumRtEventSource EventSource, [In] int Index, [In] int StackNumber, [In] int StackNumberRepeat, [In] double TimeInterval, [In] int EventActionFlags, [In] double ActionTimeInterval, [In] int ActionTriggerOutArraySize, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] ref int[] ActionTriggerOutArray, [In] int TriggerPosition, [In] int ActionReportMarker, [In] int ScanJob, [In] int Task, [In] int lSoftwareTrigger, [In] enumRtScanJobInterruptMode InterruptMode, [In] enumTriggerPort eTriggerPort, [In][MarshalAs(UnmanagedType.BStr)] string TriggerCommand);

		[DispId(134)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetAdcAcquisitionMode([In] int Adc, [In] enumRtAdcAcquisitionMode Mode);

		[DispId(135)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetRtScannerSuperSampling([In] int lSuperSampling, [In] double dStep);

		[DispId(136)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Cleanup();

		/// <summary>
		/// DispIds restart at 200 here. They are fixed by the COM type and must keep their values
		/// whatever the declaration order.
		/// </summary>
		[DispId(200)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetStartMarker([In] int Marker);

		[DispId(201)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetStopMarker([In] int Marker);

		[DispId(202)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetSuspendMarker([In] int Marker);

		[DispId(203)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetResumeMarker([In] int Marker);

		[DispId(204)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetScanner([In] int ScannerX, [In] int ScannerY, [In] int ScannerZ);

		[DispId(205)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetScannerOnlineCalibration([In] bool Enable);

		[DispId(206)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void StartScan([In] enumRtScanJobInterruptMode InterruptMode, [In] int Marker);

		[DispId(207)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void StartScanOnDemand([In] enumRtScanJobInterruptMode InterruptMode, [In] int Marker);

		[DispId(208)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ScanDemand();

		[DispId(209)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Stop([In] int Marker);

		/// <summary>
		/// No separate count argument is given here. The only length the native side receives is
		/// the SAFEARRAY's own bounds.
		/// </summary>
		[DispId(210)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetRepeatTElevationMap([In] int lRepeatT, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref double[] Elevations);

		/// <summary>
		/// This array is float[], marshaled as VT_R4 (32-bit). A double[] cannot be passed, unlike
		/// the VT_R8 arrays elsewhere in this interface.
		/// </summary>
		[DispId(211)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetAttenuatorZCorrection([In] int lTrackNo, [In] int lAttenuatorNo, [In] int lRoiListIndex, [In] int lPlanesCount, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R4)] ref float[] IlluminationMultiplicator);

		[DispId(212)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetAmplifierGainZCorrection([In] int lTrackNo, [In] int lDetectorNo, [In] int lPlanesCount, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R4)] ref float[] AmplifierGainMultiplicator);

		[DispId(213)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetAmplifierOffsetZCorrection([In] int lTrackNo, [In] int lDetectorNo, [In] int lPlanesCount, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R4)] ref float[] AmplifierOffsetSummand);

		[DispId(214)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void EnableTrackSwitchPerPlane([In] bool Enable);

		/// <summary>
		/// The source coordinate is a short, marshaled as a 16-bit integer rather than as an enum.
		/// </summary>
		[DispId(215)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetZScannerMicroStepMode([In] short eSourceCoordinate, [In] double StartOffset, [In] double EndOffset);
	}
}
