/*
 * Embedded COM interface for direct, one-off access to controller I/O: DAC outputs and ADC inputs
 * as doubles, switches and trigger levels as ints, I/O ports as unsigned words, and a time value.
 * For a ComImport interface the declaration order fixes the vtable slots, so members must not be
 * reordered or removed.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.RTWrapperLib
{
	[Guid("01DB5A60-A3E1-466A-8BDC-D4E84137D07B")]
	[TypeIdentifier]
	[ComImport]
	public interface IAimRealtimeControllerAsynchronControl
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(100)]
		void SetDac([In] int Dac, [In] double Value);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(101)]
		double ReadAdc([In] int Adc);

		/// <summary>
		/// ListSize goes with two VT_I4 SAFEARRAYs passed by reference, and each Switches entry is
		/// paired with the Values entry at the same position.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(102)]
		void SetSwitches([In] int ListSize, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] ref int[] Switches, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] ref int[] Values);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(104)]
		void SetIoPort([In] int IoPort, [In] uint Value);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(105)]
		uint ReadIoPort([In] int IoPort);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(107)]
		double GetTime();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(108)]
		uint GetIoPort([In] int IoPort);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(109)]
		double GetDac([In] int Dac);

		/// <summary>
		/// Switches and ListSize are sent in. Values is an out SAFEARRAY filled by the COM side, so
		/// the caller doesn't preallocate it.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(110)]
		void GetSwitches([In] int ListSize, [In][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] ref int[] Switches, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] out int[] Values);

		/// <summary>
		/// Single switch states and trigger levels are carried as int, not bool.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(114)]
		void GetSwitch([In] int lSwitch, [Out] out int pbValue);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(115)]
		void ReadTriggerLevel([In] int lTrigger, [Out] out int pbValue);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(116)]
		void SetTriggerLevel([In] int lTrigger, [In] int bValue);
	}
}
