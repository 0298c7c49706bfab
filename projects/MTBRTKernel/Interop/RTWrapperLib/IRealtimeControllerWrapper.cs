/*
 * Declares the top-level COM interface of the realtime controller wrapper. It sizes the task and
 * per-task job arrays, returns sub-objects as IDispatch references, opens and closes network
 * connections, and pulls grab buffers, markers and timestamps from the native side. As in the scan
 * job interface, declaration order fixes the vtable slots and the DispIds fix late-bound identity,
 * so members must not be reordered or renumbered. A failing HRESULT is raised as an exception.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.RTWrapperLib
{
	[Guid("C68A674D-EE9B-4BCE-A0BD-0E31C0EAF55E")]
	[TypeIdentifier]
	[ComImport]
	public interface IRealtimeControllerWrapper
	{
		[DispId(100)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetScanTaskArraySize([In] int Size);

		[DispId(101)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int GetScanTaskArraySize();

		/// <summary>
		/// The job array is sized separately for each task index, which is passed in lTask.
		/// </summary>
		[DispId(102)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetScanJobArraySize([In] int lTask, [In] int Size);

		[DispId(103)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int GetScanJobArraySize([In] int lTask);

		/// <summary>
		/// The result is typed only as object, an IDispatch reference. Casting it to a specific COM
		/// interface performs a QueryInterface, which throws InvalidCastException if the object
		/// does not support that interface.
		/// </summary>
		[DispId(104)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object GetScanJob([In] int Task, [In] int Index);

		[DispId(107)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object GlobalSettings();

		[DispId(108)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object AsynchronControl();

		[DispId(109)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object HardwareTree();

		[DispId(110)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object Errors();

		/// <summary>
		/// The property and both of its accessors share DispId 200, so late-bound get and set
		/// resolve to the same member.
		/// </summary>
		[DispId(200)]
		int TraceFlags
		{
			[DispId(200)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[DispId(200)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			set;
		}

		[DispId(203)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void InitRtSystem();

		/// <summary>
		/// The server name and server type are converted to BSTRs. Port and timeout are passed by
		/// value as int and double.
		/// </summary>
		[DispId(207)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OpenRtNet([In][MarshalAs(UnmanagedType.BStr)] string pcServerName, [In] int lPortNumber, [In] double dTimeOut, [In][MarshalAs(UnmanagedType.BStr)] string pcServerType);

		[DispId(208)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OpenRtNetData([In][MarshalAs(UnmanagedType.BStr)] string pcServerName, [In] int lPortNumber, [In] double dTimeOut, [In][MarshalAs(UnmanagedType.BStr)] string pcServerType);

		/// <summary>
		/// Disconnect is declared before HardwareInformation even though its DispId is higher. The
		/// vtable follows declaration order, not DispId, so this order must be kept.
		/// </summary>
		[DispId(214)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Disconnect();

		[DispId(213)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object HardwareInformation();

		/// <summary>
		/// All results come back through out parameters. The marshaler builds a new managed byte[]
		/// from the returned VT_UI1 SAFEARRAY, and ValidBytes is reported on its own rather than
		/// taken from the array length.
		/// </summary>
		[DispId(217)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void WaitForNextGrabBuffer([In] double Timeout, out int ValidBytes, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)] out byte[] GrabBuffer, out int plTimestamps, out int plMarkers);

		/// <summary>
		/// This takes a byte count rather than a buffer reference, so the caller passes the number
		/// of bytes it has finished with.
		/// </summary>
		[DispId(218)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ReleaseGrabBuffer(int lBytesToRelease);

		[DispId(219)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void CleanupGrabBuffers();

		[DispId(222)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void CleanupMarkerBuffer();

		[DispId(223)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		int GetNumberTimestamps();

		[DispId(224)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetNextTimestamp(out double Timestamp);

		[DispId(225)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void CleanupTimestampBuffer();

		[DispId(228)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void CleanupAdcBuffers();

		/// <summary>
		/// The marshaler allocates the returned double[] from the VT_R8 SAFEARRAY that the native
		/// side produces.
		/// </summary>
		[DispId(233)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetTimestamps([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] out double[] Timestaps);

		/// <summary>
		/// The return value is marshaled as VARIANT_BOOL and converted to a managed bool.
		/// </summary>
		[DispId(234)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool IsConnected();

		/// <summary>
		/// The marshaler converts the returned BSTR into a managed string.
		/// </summary>
		[DispId(235)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetWrapperDump();
	}
}
