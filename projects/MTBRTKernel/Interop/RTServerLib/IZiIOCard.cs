/*
 * Declares a COM card object, called through IUnknown vtable slots, which reports its own key and
 * looks up IZiIOChannel objects by string key.
 */
namespace Interop.RTServerLib
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Members must keep this order, since an IUnknown-based ComImport interface maps them to
    /// vtable slots by position.
    /// </summary>
    [TypeIdentifier, DefaultMember("Key"), Guid("7D55DB31-D238-4DB2-9BF5-2FE5347DEEA2")]
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IZiIOCard
    {
        /// <summary>
        /// DispId 0 with DefaultMember makes Key the object's default value.
        /// </summary>
        [DispId(0)]
        string Key { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IZiIOChannel GetChannel([In, MarshalAs(UnmanagedType.BStr)] string bstrID);
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool HasChannelWithKey([In, MarshalAs(UnmanagedType.BStr)] string bstrFullKey);
    }
}
