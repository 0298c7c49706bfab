/*
 * Declares a COM interface for an I/O card that is called through its IUnknown vtable. Callers
 * read the card's Key, test for a channel by its full key, and fetch a channel as IZiIOChannel,
 * with strings passed as BSTR.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.RTServerLib
{
    [ 
        ComImport,
        Guid("7D55DB31-D238-4DB2-9BF5-2FE5347DEEA2"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        DefaultMember("Key"),
        TypeIdentifier
    ]
    
    public interface IZiIOCard
    {
        [DispId(0)]
        string Key { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// Under InterfaceIsIUnknown, members map to vtable slots in declaration order, so
        /// reordering or inserting members breaks the calls.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IZiIOChannel GetChannel([In, MarshalAs(UnmanagedType.BStr)] string bstrID);
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool HasChannelWithKey([In, MarshalAs(UnmanagedType.BStr)] string bstrFullKey);
    }


}
