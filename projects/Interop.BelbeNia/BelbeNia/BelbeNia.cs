namespace BelbeNia
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// This is a dispatch-only event source: handlers are reached through IDispatch::Invoke with
    /// the ids below. A vtable layout is never used here.
    /// </summary>
    [ComImport, Guid("45AA365C-93BC-44D3-B55C-C07F57D5FD70"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _IMonitorEvents
    {
        /// <summary>
        /// The DispId values, not the member order or names, bind each callback to the server's
        /// event. Changing a DispId silently stops that event from arriving.
        /// </summary>
        [PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        void MonitorASCII([In] CZCom_MonitorMode MonMode, [In] short PortNbr, [In] CZCom_Error ErrorStateNbr, [In, MarshalAs(UnmanagedType.BStr)] string stText);
        /// <summary>
        /// vData arrives as a VARIANT, so the runtime type of the object depends on what the server
        /// sends. Callers should test it before casting.
        /// </summary>
        [DispId(3), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void MonitorMessage([In] CZCom_MonitorMode MonMode, [In] short PortNbr, [In, MarshalAs(UnmanagedType.BStr)] string stTime, [In] CZCom_MessageType MsgType, [In] short DestAddr, [In] short SourceAddr, [In] short CmdClass, [In] short CmdNbr, [In] short CmdSubNbr, [In] short sPID, [In, MarshalAs(UnmanagedType.Struct)] object vData);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), PreserveSig]
        void MonitorPID([In] short PIDNumber);
        /// <summary>
        /// DispId 2 sits out of source order on purpose. Dispatch interfaces match by id, so the
        /// order of declarations here does not matter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), PreserveSig, DispId(2)]
        void MonitorRawData([In] CZCom_MonitorMode MonMode, [In] short PortNbr, [In, MarshalAs(UnmanagedType.BStr)] string stTime, [In, MarshalAs(UnmanagedType.Struct)] object vData);
    }

    /// <summary>
    /// These delegate shapes must mirror the event signatures exactly, or handler binding fails at
    /// runtime.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IMonitorEvents_MonitorMessageEventHandler([In] CZCom_MonitorMode MonMode, [In] short PortNbr, [In, MarshalAs(UnmanagedType.BStr)] string stTime, [In] CZCom_MessageType MsgType, [In] short DestAddr, [In] short SourceAddr, [In] short CmdClass, [In] short CmdNbr, [In] short CmdSubNbr, [In] short sPID, [In, MarshalAs(UnmanagedType.Struct)] object vData);

    [ComVisible(false)]
    public delegate void _IMonitorEvents_MonitorPIDEventHandler([In] short PIDNumber);

    [TypeLibType(TypeLibTypeFlags.FDispatchable), Guid("CA8B5475-1C84-47A5-92E4-C5A2AD3D99DB"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IPortEvents
    {
        [PreserveSig, DispId(10), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Error([In] CZCom_Error ErrorNbr, [In] short sPID, [In, MarshalAs(UnmanagedType.BStr)] string sError);
        /// <summary>
        /// The Sync variants carry sPID so a reply can be matched to the request that caused it.
        /// The plain Received variant has no such id.
        /// </summary>
        [PreserveSig, DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ReceivedSync([In, MarshalAs(UnmanagedType.Struct)] object vData, [In] short sPID);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2), PreserveSig]
        void Received([In, MarshalAs(UnmanagedType.Struct)] object vData);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(5), PreserveSig]
        void ReceivedCANMessageSync([In] CZCom_MessageType MsgType, [In] short DestAddr, [In] short SourceAddr, [In] short CmdClass, [In] short CmdNbr, [In] short SubNr, [In] short sPID, [In, MarshalAs(UnmanagedType.Struct)] object vData);
        [DispId(1), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ReceivedChar([In] short c);
        [PreserveSig, DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ReceivedCANMessage([In] CZCom_MessageType MsgType, [In] short DestAddr, [In] short SourceAddr, [In] short CmdClass, [In] short CmdNbr, [In] short SubNr, [In] short sPID, [In, MarshalAs(UnmanagedType.Struct)] object vData);
        /// <summary>
        /// ErrorDescription, ErrorNumber and Error split the same report across separate DispIds. A
        /// sink may receive more than one of them for a single fault.
        /// </summary>
        [DispId(9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), PreserveSig]
        void ErrorDescription([In] short sPID, [In, MarshalAs(UnmanagedType.BStr)] string sError);
        [DispId(8), PreserveSig, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ErrorNumber([In] CZCom_Error ErrorNbr, [In] short sPID);
    }

    [ComVisible(false)]
    public delegate void _IPortEvents_ErrorNumberEventHandler([In] CZCom_Error ErrorNbr, [In] short sPID);

    [ComVisible(false)]
    public delegate void _IPortEvents_ReceivedCANMessageEventHandler([In] CZCom_MessageType MsgType, [In] short DestAddr, [In] short SourceAddr, [In] short CmdClass, [In] short CmdNbr, [In] short SubNr, [In] short sPID, [In, MarshalAs(UnmanagedType.Struct)] object vData);

    [ComVisible(false)]
    public delegate void _IPortEvents_ReceivedCANMessageSyncEventHandler([In] CZCom_MessageType MsgType, [In] short DestAddr, [In] short SourceAddr, [In] short CmdClass, [In] short CmdNbr, [In] short SubNr, [In] short sPID, [In, MarshalAs(UnmanagedType.Struct)] object vData);

    [ComVisible(false)]
    public delegate void _IPortEvents_ReceivedCharEventHandler([In] short c);

#if BELBENIA_COM // COM-only coclass; without COM, stubs/BelbeNia/SimulationClass.cs serves the name
    /// <summary>
    /// A COM coclass; creating it activates the registered server. Its methods are
    /// runtime-implemented externs, so they have no managed bodies.
    /// </summary>
    [Guid("733BF252-6E58-4969-B64E-FF8F919A64BA"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport]
    public class SimulationClass : ISimulation, Simulation
    {
        /// <summary>
        /// Connects to a USB HID device by vendor and product ID instead of a port type and number.
        /// The outcome comes back only as the returned bool, so callers must check it.
        /// </summary>
        [DispId(12), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool HIDConnect([In] int VendorID, [In] int ProductID);
        /// <summary>
        /// IPAddr is optional and is marshalled as a BSTR. When it is omitted, COM interop passes a
        /// missing-argument marker, so only port types that need an address should rely on it being
        /// supplied.
        /// </summary>
        [DispId(10), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool Connect([In] CZCom_PortType PortType, [In] int PortNbr, [Optional, In, MarshalAs(UnmanagedType.BStr)] string IPAddr);
        [DispId(11), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool Disconnect();
    }
#endif
}
