/*
 * Embedded COM interface, made type-equivalent by its Guid and TypeIdentifier, for reading
 * interface-board hardware details. Results come back through out parameters. Lookups nest by
 * address: a board index, then an LVDS link on that board, then a device within that link. A count
 * query exists at each level.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.RTWrapperLib
{
	[Guid("49B39C97-33DD-4A56-A6CB-2C174BAD103A")]
	[TypeIdentifier]
	[ComImport]
	public interface IAimHardwareInformation
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void GetNumberInterfaceBoards([Out] out uint pulNumberBoards);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		void GetInterfaceBoardInfo([In] uint ulInterfaceBoard, [Out] out uint pulVersionHardware, [Out] out uint pulVersionFPGA, [Out] out uint pulVersionDriver, [Out] out enumInterfaceType InterfaceBoardType);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void GetUserPortInfo([In] uint ulInterfaceBoard, [Out] out enumUserPortConfiguration UserPortType, [Out] out enumUserPortConnection UserPort);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void GetNumberLvdsLinks([In] uint ulInterfaceBoard, [Out] out uint pulNumberLvdsLinks);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		void GetNumberLvdsDevices([In] uint ulInterfaceBoard, [In] uint ulLvdsLink, [Out] out uint pulNumberDevices);

		/// <summary>
		/// DeviceName arrives as a BSTR converted to a managed string, and the link speed comes
		/// back as an enumLVDSConnectionType value.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		void GetLvdsDeviceInfo([In] uint ulInterfaceBoard, [In] uint ulLvdsLink, [In] uint ulSubLvdsNumber, [Out][MarshalAs(UnmanagedType.BStr)] out string DeviceName, [Out] out uint pulBaseAdddress, [Out] out uint pulFpgaNumber, [Out] out uint pulHardwareNumber, [Out] out enumLVDSConnectionType pulLinkSpeed);

		/// <summary>
		/// Takes the same enumUserPortConfiguration type that GetUserPortInfo reports, so a value
		/// read there can be written back here.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		void SetUserPortConfiguration([In] uint ulInterfaceBoard, [In] enumUserPortConfiguration eUserPortConfiguration);

		/// <summary>
		/// The temperature is a signed short, so readings below zero can be represented.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(8)]
		void GetInterfaceTemperature([In] uint ulInterfaceBoard, [Out] out short usCurrentTemperature);
	}
}
