/*
 * Declares an imported dual COM interface whose members open a connection by port type, port
 * number and optional IP address, by HID vendor and product IDs, or close it.
 */
namespace BelbeNia
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The GUID must match the interface ID the COM object exposes, or casting to this interface
    /// fails.
    /// </summary>
    [Guid("8043F1DC-9CA6-4109-9DDF-936E8B121E6C")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [ComImport]
    public interface ISimulation
    {
        /// <summary>
        /// Calls are forwarded to the COM object; late-bound callers find each member by its
        /// DispId.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        bool Connect([In] CZCom_PortType PortType, [In] int PortNbr, [Optional, MarshalAs(UnmanagedType.BStr)] [In] string IPAddr);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        bool Disconnect();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        bool HIDConnect([In] int VendorID, [In] int ProductID);
    }
}
