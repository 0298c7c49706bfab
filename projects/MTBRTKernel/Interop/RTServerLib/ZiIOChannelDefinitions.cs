using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.RTServerLib
{
 
	/// <summary>
	/// This is a ComImport interface derived from IUnknown, so calls are dispatched by vtable slot
	/// in declaration order, not by DispId. Reordering, inserting or removing members breaks the
	/// binding.
	/// </summary>
	[Guid("27F4E84F-0E75-4C21-BEF6-87FC4BDA88C3")]
    [DefaultMember("Key")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport()]
	public interface IZiIOChannel
	{
        [DispId(0)]
        string Key
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// The bounds arrive as VARIANTs, so their boxed .NET type depends on the channel.
        /// GetValueRange passes them on without converting them.
        /// </summary>
        [DispId(6)]
        object MinValue
        {
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }

        [DispId(7)]
        object MaxValue
        {
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }

        /// <summary>
        /// The getter and the setter share DispId 10. The setter is declared after the getter to
        /// keep the vtable order.
        /// </summary>
        [DispId(10)]
		bool ThrowEventsDuringProtocol
		{
			[DispId(10)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			get;
			[DispId(10)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			[param: In]
            set;
		}

		[DispId(11)]
		ZiIOChannelPollingFrequency PollingFrequency
		{
			[DispId(11)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			get;
			[DispId(11)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			[param: In]
            set;
		}
	}

	/// <summary>
	/// No InterfaceType is given, so the runtime treats this as a dual interface, and member order
	/// still has to match the type library.
	/// </summary>
	[Guid("A76930EC-0BE1-40F3-8457-3AB1FDA617A4")]
	[DefaultMember("Count")]
	[ComImport()]
	public interface IZiIOChannelsUpdateInfo
	{
		[DispId(0)]
		int Count
		{
			[DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			get;
		}

		/// <summary>
		/// The key comes back as a BSTR and the value as a VARIANT through ref parameters. Callers
		/// pass null in both and then check both for null afterwards.
		/// </summary>
		[DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetInfo(int lIndex, [MarshalAs(UnmanagedType.BStr)] ref string pChannelKey, [MarshalAs(UnmanagedType.Struct)] ref object pValue);
	}

    /// <summary>
    /// Defines the different polling frequencies.
    /// Depending on the used client the polling frequencies could have a different meaning.
    /// </summary>
    /// <remarks>
    /// Be careful when changing this enum. Some of the enums translate to a configurationfile output later on, 
    /// so these enums shouldnt' be changed!
    /// </remarks>
    public enum ZiIOChannelPollingFrequency
    {
        /// <summary>
        /// Disables updating the port
        /// </summary>
        ziIOChannelPollingFrequencyOff = 0,
 
        /// <summary>
        /// Slow non critical updates
        /// </summary>
        ziIOChannelPollingFrequencySlow = 1,
       
        /// <summary>
        /// Normal status updates
        /// </summary>
        ziIOChannelPollingFrequencyNormal = 2,
       
        /// <summary>
        /// Update as fast as possible
        /// </summary>
        ziIOChannelPollingFrequencyFast = 3,

        /// <summary>
        /// Realtime updates
        /// </summary>
        ziIOChannelPollingFrequencyRealtime = 4,

        /// <summary>
        /// Unknoen value
        /// </summary>
        ziIOChannelPollingFrequencyUnknown = 5,
    }

	/// <summary>
	/// Only the DigitalOut, DigitalIn, AnalogIn and AnalogOut values are registered as ports. The
	/// numbers must match the values the server uses.
	/// </summary>
	public enum ZiIOChannelType
	{
		ziIOChannelTypeDigitalOut = 0,
		ziIOChannelTypeDigitalIn = 1,
		ziIOChannelTypeDigitalMultiOut = 2,
		ziIOChannelTypeDigitalMultiIn = 3,
		ziIOChannelTypeAnalogIn = 4,
		ziIOChannelTypeAnalogOut = 5,
        ziIOChannelTypeUnknown = 6,
	}

	/// <summary>
	/// The update info arrives as a bare IUnknown object, and the handler casts it to
	/// IZiIOChannelsUpdateInfo before reading it.
	/// </summary>
	public delegate void _IZiIOChannelsManagerEvents_ValuesChangedEventHandler([In, MarshalAs(UnmanagedType.IUnknown)] object pUpdateInfo);

}
