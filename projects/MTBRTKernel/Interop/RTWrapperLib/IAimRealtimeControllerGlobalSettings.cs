/*
 * Embedded COM interface for controller-wide settings addressed by index. It covers scanner park
 * positions, attenuator enable and power, trigger-out pulse length, the wait mode and event
 * configuration.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.RTWrapperLib
{
	[Guid("C1567866-80A7-4A03-B870-6AF0E679AA91")]
	[TypeIdentifier]
	[ComImport]
	public interface IAimRealtimeControllerGlobalSettings
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(100)]
		void SetParkPosition([In] int lScanner, [In] double Position);

		/// <summary>
		/// Enable is a managed bool, which COM interop marshals as VARIANT_BOOL by default, unlike
		/// the int flags used in the hardware-tree interface.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(101)]
		void EnableAttenuator([In] int Attenuator, [In] bool Enable);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(102)]
		void SetAttenuator([In] int Attenuator, [In] double Power);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(103)]
		void SetWaitMode([In] enumRtWaitMode Mode);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(104)]
		void SetTriggerOutPulseLenght([In] int Trigger, [In] double Time);

		/// <summary>
		/// Besides the enumRtEventSource and its Index, this takes a double TimeInterval and two
		/// plain ints for the action flags and the report marker.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(105)]
		void ConfigureEvent([In] enumRtEventSource EventSource, [In] int Index, [In] double TimeInterval, [In] int EventActionFlags, [In] int ActionReportMarker);
	}
}
