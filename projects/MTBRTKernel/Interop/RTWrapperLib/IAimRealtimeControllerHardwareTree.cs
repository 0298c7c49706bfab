/*
 * Embedded COM interface for describing controller hardware as a set of indexed lists: interface
 * boards, I/O ports, trigger signals, DACs, ADCs, switches, attenuators, scanners, detectors,
 * detector groups and integrators. Each Add method places an entry at slot lIndex of its own list.
 * Many take index arguments into other lists, so composite entries such as attenuators, scanners
 * and detector groups are built from entries of simpler kinds. Low-level devices are located by
 * interface index, Gigastar link and device address.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.RTWrapperLib
{
	[Guid("EA12FCA4-D194-4457-B9D8-6F619864FE65")]
	[TypeIdentifier]
	[ComImport]
	public interface IAimRealtimeControllerHardwareTree
	{
		/// <summary>
		/// This interface passes its boolean flags (bLock, bResync, bPolarity, bIsMechanicalDac) as
		/// int, not bool.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(101)]
		void LockHardwareTree([In] int bLock);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(103)]
		void RtInterfaceBoardsAddBoard([In] int lIndex, [In] int lBoardNumber, [In] int bResync);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(107)]
		void RtIOPortsAddPort([In] int lIndex, [In] int lIndexInterface, [In] int lGigastarLink, [In] int lDeviceAddress, [In] int lIOPortMask, [In] enumRtIOPortMode eMode);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(110)]
		void RtTriggerSignalsAddTrigger([In] int lIndex, [In] int lIndexIOPort, [In] int lBit, [In] int bPolarity);

		/// <summary>
		/// Trigger-out pulse length and minimum spacing can each be set in two forms: a time as a
		/// double or a pixel count as an int.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(114)]
		void RtTriggerSignalsSetTriggerOutPulseLength([In] int lIndex, [In] double dTime);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(115)]
		void RtTriggerSignalsSetTriggerOutPulseLengthPixel([In] int lIndex, [In] int lPixels);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(116)]
		void RtTriggerSignalsSetTriggerOutMinSpacing([In] int lIndex, [In] double dTime);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(117)]
		void RtTriggerSignalsSetTriggerOutMinSpacingPixel([In] int lIndex, [In] int lPixels);

		/// <summary>
		/// A DAC entry carries its resolution and a dMinValue/dMaxValue range. The ADC entry below
		/// takes the same min/max pair plus an enable-switch index.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(119)]
		void RtDacsAddDac([In] int lIndex, [In] int lIndexInterface, [In] int lGigastarLink, [In] int lDeviceAddress, [In] int lResolution, [In] int bIsMechanicalDac, [In] double dMinValue, [In] double dMaxValue);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(139)]
		void RtAdcsAddAdc([In] int lIndex, [In] int lIndexInterface, [In] int lGigastarLink, [In] int lDeviceAddress, [In] double dMinValue, [In] double dMaxValue, [In] enumRtAdcMode eMode, [In] int IndexEnableSwitch);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(144)]
		void RtSwitchesAddSwitch([In] int lIndex, [In] int lIndexInterface, [In] int lGigastarLink, [In] int lDeviceAddress, [In] int lBit, [In] int bPolarity);

		/// <summary>
		/// The only query in this interface; it returns the size of the attenuator list through an
		/// out int.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(153)]
		void RtAttenuatorsGetSize([Out] out int plSize);

		/// <summary>
		/// An attenuator is made from other entries by index: an attenuator DAC, an enable switch
		/// and a zoom DAC.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(154)]
		void RtAttenuatorsAddAttenuator([In] int lIndex, [In] int lIndexAttenuatorDac, [In] int lIndexEnableSwitch, [In] int lIndexZoomDac);

		/// <summary>
		/// A scanner refers by index to its DAC, its enable switch and a readback detector; its
		/// type is a plain int, not an enum.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(159)]
		void RtScannersAddScanner([In] int lIndex, [In] int lIndexScannerDac, [In] int lIndexEnableSwitch, [In] int lIndexReadbackDetector, [In] int lScannerType);

		/// <summary>
		/// lNumberModes counts two parallel SAFEARRAYs, Modes as VT_I4 enum values and ModeCodes as
		/// VT_UI4 codes, matched by position.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(170)]
		void RtDetectorsAddDetector([In] int lIndex, [In] int lFcsReceiveAddress, [In] int lIndexEnableSwitch, [In] int lIndexAmplifierDac, [In] int lIndexOffsetDac, [In] int lIndexModeDio, [In] int lNumberModes, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] ref enumRtDetectorMode[] Modes, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI4)] ref uint[] ModeCodes, [In] int lDetectorNumberInDetectorGroup);

		/// <summary>
		/// Takes two count/array pairs, lDetectorCount with IndexDetectors and lDioMultiplexerCount
		/// with IndexDioMultiplexers. The group refers to its detectors by their list indices.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(176)]
		void RtDetectorGroupsAddDetectorGroup([In] int lIndex, [In] enumRtDetectorGroupType eType, [In] int lDetectorCount, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] ref int[] IndexDetectors, [In] int lIndexIOPortEnable, [In] int lIndexSwitchValid, [In] int lDioMultiplexerCount, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] ref int[] IndexDioMultiplexers, [In] int lIndexIOPortTrackIndex, [In] int lPipelineDelay, [In] int lLvdsDataModes);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(181)]
		void RtIntegratorsAddIntegrator([In] int lIndex, [In] enumRtIntegratorType eIntegratorType, [In] int lIndexDio, [In] int lIndexDioTimeConst, [In] int lIndexDacTimeConst, [In] int lIndexSwitchEnable);
	}
}
