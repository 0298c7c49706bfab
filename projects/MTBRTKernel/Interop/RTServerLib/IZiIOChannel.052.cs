/*
 * Declares a COM channel object, returned by IZiIOCard.GetChannel, that exposes only its BSTR key
 * through an IUnknown-based vtable.
 */
namespace Interop.RTServerLib
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeIdentifier, DefaultMember("Key"), Guid("27F4E84F-0E75-4C21-BEF6-87FC4BDA88C3")]
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IZiIOChannel
    {
        /// <summary>
        /// DispId 0 makes Key the default member.
        /// </summary>
        [DispId(0)]
        string Key { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
