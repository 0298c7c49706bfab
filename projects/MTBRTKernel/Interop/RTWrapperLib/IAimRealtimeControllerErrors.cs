/*
 * Embedded COM interface that fetches error text and trace output, both marshaled from BSTR into
 * managed strings.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.RTWrapperLib
{
	[Guid("53E540AF-3440-4FC7-87CE-FED309599541")]
	[TypeIdentifier]
	[ComImport]
	public interface IAimRealtimeControllerErrors
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(100)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetError();

		/// <summary>
		/// The trace flags travel as an unsigned 32-bit word, and the trace output is read back as
		/// text through ReadTrace.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(102)]
		void EnableTrace([In] uint TraceFlags);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(103)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string ReadTrace();
	}
}
