/*
 * Declares the COM channel interface that IZiIOCard.GetChannel returns. It exposes only a
 * read-only Key string marshaled as a BSTR and marked as the interface's default member.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.RTServerLib
{
    [
        ComImport,
        Guid("27F4E84F-0E75-4C21-BEF6-87FC4BDA88C3"),
        DefaultMember("Key"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        TypeIdentifier
    ]
    public interface IZiIOChannel
    {
        [DispId(0)]
        string Key { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
