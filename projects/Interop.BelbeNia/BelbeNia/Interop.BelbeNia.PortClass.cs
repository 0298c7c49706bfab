/*
 * Exposes a COM coclass to .NET as a managed class in which every method is an extern call
 * forwarded by the runtime's COM interop to the registered COM object, so none of the port logic
 * runs here. Constructing the class with new activates the COM class named by the Guid attribute.
 * From then on, each call crosses the interop boundary: parameters marked UnmanagedType.Struct
 * travel as VARIANTs and those marked BStr travel as BSTRs. Most methods take a short sPID, the
 * same type that GetProcID returns and ReleaseProcID accepts. Results come back as a bool, int or
 * short return value or through out parameters, and events arrive through the _IPortEvents source
 * interface declared on the class.
 */
namespace BelbeNia
{

    /// <summary>
    /// ComImport with ClassInterfaceType.None means no class interface is generated, so calls reach
    /// the COM object through IPort and Port. FCanCreate marks the coclass as creatable, which is
    /// what lets new activate it. The ComSourceInterfaces string lists event interfaces separated
    /// by nulls and ended by a double null; here it names only _IPortEvents. Through it the runtime
    /// connects handlers added via _IPortEvents_Event to the COM object's event source. None of the
    /// methods sets PreserveSig, so a failing HRESULT from the COM side is raised as an exception,
    /// separate from the bool each method returns.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.ClassInterfaceAttribute(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
    [global::System.Runtime.InteropServices.ComSourceInterfacesAttribute(
            "BelbeNia._IPortEvents\x0\x0")]
    [global::System.Runtime.InteropServices.GuidAttribute("94E385F2-898C-40BE-9B13-D8B6877D5053")]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(global::System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    public class PortClass : IPort, Port, _IPortEvents_Event
    {
        
        /// <summary>
        /// SpecialName together with the get_ and set_ prefixes marks this method and set_IPAddress
        /// as the two accessors of one IPAddress member, which is why both carry DispId 20. The
        /// value arrives as a BSTR and is converted to a managed string.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Runtime.InteropServices.DispId(20)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string get_IPAddress();

        /// <summary>
        /// Unlike the getter, which always yields a string, the setter takes an object marshaled as
        /// a VARIANT. Any value the marshaler can place in a VARIANT is therefore accepted here,
        /// and converting it is left to the COM side.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Runtime.InteropServices.DispId(20)]
        public virtual extern void set_IPAddress([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object pVal);

        /// <summary>
        /// This is a getter that takes an argument, so it is the accessor of an indexed member:
        /// each int PortNbr is a separate query that returns a bool.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Runtime.InteropServices.DispId(29)]
        public virtual extern bool get_IsRS232PortAvailable([global::System.Runtime.InteropServices.In()] int PortNbr);

        /// <summary>
        /// C# callers may omit PortType and PortNbr, in which case CZCom_PortType_Unchanged and 0
        /// are passed. Addr_Baudr is Optional with no default, so an omitted value becomes
        /// Type.Missing and is sent as a missing VARIANT. For example, Connect(pid) runs as
        /// Connect(pid, CZCom_PortType_Unchanged, 0, Type.Missing). Arguments are positional, so
        /// supplying Addr_Baudr alone requires a named argument.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(40)]
        public virtual extern bool Connect([global::System.Runtime.InteropServices.In()] short sPID, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.Optional()] [global::System.Runtime.InteropServices.DefaultParameterValue(CZCom_PortType.CZCom_PortType_Unchanged)] CZCom_PortType PortType, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.Optional()] [global::System.Runtime.InteropServices.DefaultParameterValue(0)] int PortNbr, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.Optional()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Addr_Baudr);

        /// <summary>
        /// Takes only the short sPID, the same value type Connect receives. The bool result and any
        /// exception from a failing HRESULT are the only feedback.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(41)]
        public virtual extern bool Disconnect([global::System.Runtime.InteropServices.In()] short sPID);

        /// <summary>
        /// LockPort and UnLockPort form a pair that takes nothing but sPID. Nothing in this class
        /// enforces pairing them; that bookkeeping lives on the COM side.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(42)]
        public virtual extern bool LockPort([global::System.Runtime.InteropServices.In()] short sPID);

        /// <summary>
        /// Mirror of LockPort with its own DispId 43. It carries the same single short sPID.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(43)]
        public virtual extern bool UnLockPort([global::System.Runtime.InteropServices.In()] short sPID);

        /// <summary>
        /// The only send method here that takes neither sPID nor a VARIANT. Its argument is a
        /// 16-bit short, and C# has no implicit conversion from char to short, so a character
        /// literal needs a cast, as in SendChar((short)'A').
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(44)]
        public virtual extern bool SendChar(short c);

        /// <summary>
        /// var is marshaled as a VARIANT, so the managed type the caller passes (string, array,
        /// number) decides what the COM side receives. This form has no timeout; SendSync adds one.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(47)]
        public virtual extern bool Send([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object var, short sPID);

        /// <summary>
        /// Same shape as Send but with an int lTimeOut between the payload and sPID. lTimeOut has
        /// no default here, unlike the timeouts of the read methods, so every caller must supply
        /// it.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(48)]
        public virtual extern bool SendSync([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object var, [global::System.Runtime.InteropServices.In()] int lTimeOut, short sPID);

        /// <summary>
        /// The seven leading values are all required and positional, and six of them are shorts, so
        /// the compiler cannot catch two swapped addresses or command numbers. sPID precedes the
        /// payload here, the reverse of Send. vData is optional without a default and is sent as
        /// Type.Missing when left out.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(49)]
        public virtual extern bool SendMessage(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, short sPID, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.Optional()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object vData);

        /// <summary>
        /// Extends SendMessage with lTimeOut = 0 at the end. Because the optional vData comes
        /// before it, a caller who wants a timeout but no data must write lTimeOut by name or pass
        /// Type.Missing for vData explicitly.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(50)]
        public virtual extern bool SendMessageSync(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, short sPID, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.Optional()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object vData, [global::System.Runtime.InteropServices.In()] int lTimeOut = 0);

        /// <summary>
        /// Send with a short SubbusAddr placed first. The payload is still a VARIANT and there is
        /// no timeout.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(51)]
        public virtual extern bool SendSubbus([global::System.Runtime.InteropServices.In()] short SubbusAddr, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object var, short sPID);

        /// <summary>
        /// SendSync with SubbusAddr prepended. The order is SubbusAddr, var, lTimeOut, sPID, and
        /// lTimeOut is again required.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(52)]
        public virtual extern bool SendSyncSubbus([global::System.Runtime.InteropServices.In()] short SubbusAddr, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object var, [global::System.Runtime.InteropServices.In()] int lTimeOut, short sPID);

        /// <summary>
        /// SubbusAddr sits between SourceAddr and CmdClass here, while SendReadCan29MsgSubbus puts
        /// it first. Since all of these are shorts, copying an argument list from one method to the
        /// other compiles without complaint but passes the values in different roles.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(53)]
        public virtual extern bool SendMessageSubbus(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short SubbusAddr, short CmdClass, short CmdNbr, short sSubNr, short sPID, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.Optional()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object vData);

        /// <summary>
        /// Same layout as SendMessageSubbus plus a trailing lTimeOut = 0. The fifth parameter is
        /// declared as Cmdass, so callers using named arguments must spell it that way rather than
        /// CmdClass. Naming lTimeOut also lets vData be omitted.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(54)]
        public virtual extern bool SendMessageSyncSubbus(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short SubbusAddr, short Cmdass, short CmdNbr, short sSubNr, short sPID, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.Optional()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object vData, [global::System.Runtime.InteropServices.In()] int lTimeOut = 0);

        /// <summary>
        /// SendData goes out as a BSTR. pReadData is filled from the BSTR the COM object returns,
        /// and the runtime converts it to a managed string. sPID defaults to 0 and there is no
        /// timeout parameter, unlike SendReadString.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(55)]
        public virtual extern bool SendReadCan11([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string SendData, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pReadData, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// SendReadCan11 preceded by the short DestAddr and SourceAddr. The string data, string
        /// reply and sPID defaulting to 0 follow.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(56)]
        public virtual extern bool SendReadCan11Msg([global::System.Runtime.InteropServices.In()] short DestAddr, [global::System.Runtime.InteropServices.In()] short SourceAddr, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string SendData, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pReadData, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// SendReadCan11 preceded by a short SubbusAddr. It has the same string in, string out
        /// form.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(57)]
        public virtual extern bool SendReadCan11Subbus([global::System.Runtime.InteropServices.In()] short SubbusAddr, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string SendData, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pReadData, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// Order is DestAddr, SourceAddr, SubbusAddr, which matches SendMessageSubbus but not
        /// SendReadCan29MsgSubbus. That method leads with SubbusAddr, so the three shorts must be
        /// placed per method.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(58)]
        public virtual extern bool SendReadCan11MsgSubbus([global::System.Runtime.InteropServices.In()] short DestAddr, [global::System.Runtime.InteropServices.In()] short SourceAddr, [global::System.Runtime.InteropServices.In()] short SubbusAddr, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string SendData, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pReadData, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// Takes no arguments and returns the short that the sPID parameters across this class
        /// accept. Any allocation or numbering scheme behind it belongs to the COM object.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(59)]
        public virtual extern short GetProcID();

        /// <summary>
        /// Takes back a short of the type GetProcID returns. Whether a released value may be used
        /// again is decided on the COM side.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(60)]
        public virtual extern bool ReleaseProcID([global::System.Runtime.InteropServices.In()] short sPID);

        /// <summary>
        /// Unlike the Can11 family, the payload and reply are VARIANTs here, so pReadData's runtime
        /// type depends on what the COM object stores and must be checked or cast by the caller.
        /// sPID has no default and lTimeOut defaults to 0.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(61)]
        public virtual extern bool SendReadCan29([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object vData, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] out object pReadData, [global::System.Runtime.InteropServices.In()] short sPID, [global::System.Runtime.InteropServices.In()] int lTimeOut = 0);

        /// <summary>
        /// Adds DestAddr, SourceAddr, CmdClass, CmdNbr and sSubNr, all shorts, ahead of the VARIANT
        /// data. sPID is required and lTimeOut defaults to 0, so a two-value omission is not
        /// possible without naming.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(62)]
        public virtual extern bool SendReadCan29Msg([global::System.Runtime.InteropServices.In()] short DestAddr, [global::System.Runtime.InteropServices.In()] short SourceAddr, [global::System.Runtime.InteropServices.In()] short CmdClass, [global::System.Runtime.InteropServices.In()] short CmdNbr, [global::System.Runtime.InteropServices.In()] short sSubNr, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object vData, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] out object pReadData, [global::System.Runtime.InteropServices.In()] short sPID, [global::System.Runtime.InteropServices.In()] int lTimeOut = 0);

        /// <summary>
        /// SendReadCan29 with a leading short SubbusAddr. It has the same VARIANT in and out and
        /// the same required sPID.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(63)]
        public virtual extern bool SendReadCan29Subbus([global::System.Runtime.InteropServices.In()] short SubbusAddr, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object vData, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] out object pReadData, [global::System.Runtime.InteropServices.In()] short sPID, [global::System.Runtime.InteropServices.In()] int lTimeOut = 0);

        /// <summary>
        /// SubbusAddr comes first, before DestAddr and SourceAddr. This differs from
        /// SendReadCan11MsgSubbus and SendMessageSubbus, so positional calls must be checked
        /// against this exact signature.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(64)]
        public virtual extern bool SendReadCan29MsgSubbus([global::System.Runtime.InteropServices.In()] short SubbusAddr, [global::System.Runtime.InteropServices.In()] short DestAddr, [global::System.Runtime.InteropServices.In()] short SourceAddr, [global::System.Runtime.InteropServices.In()] short CmdClass, [global::System.Runtime.InteropServices.In()] short CmdNbr, [global::System.Runtime.InteropServices.In()] short sSubNr, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object vData, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] out object pReadData, [global::System.Runtime.InteropServices.In()] short sPID, [global::System.Runtime.InteropServices.In()] int lTimeOut = 0);

        /// <summary>
        /// Takes no arguments and returns an int. GetUSBDeviceProperties takes an int Number; the
        /// COM object defines how that number relates to this result.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(65)]
        public virtual extern int SearchUSBDevices();

        /// <summary>
        /// Takes nothing and reports only a bool, so any properties it acts on are state held
        /// inside the COM object.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(70)]
        public virtual extern bool UpdateUsedProperties();

        /// <summary>
        /// Both trailing parameters have defaults: sPID and lTimeOut are 0 unless given. To set
        /// only a timeout, a caller writes SendReadString(data, out reply, lTimeOut: 500) so that
        /// sPID keeps its default.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(82)]
        public virtual extern bool SendReadString([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string SendData, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pReadData, [global::System.Runtime.InteropServices.In()] short sPID = 0, [global::System.Runtime.InteropServices.In()] int lTimeOut = 0);

        /// <summary>
        /// Returns three values through out parameters; the product id is declared as pPoductId. It
        /// is a signed short, so a 16-bit id with its high bit set reads as negative: 0x8000
        /// arrives as -32768 and needs (ushort) to become 32768.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(84)]
        public virtual extern bool GetUSBDeviceProperties([global::System.Runtime.InteropServices.In()] int Number, out short pPoductId, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pName, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pSerialNumber);

        /// <summary>
        /// Has the same parameters, optional defaults and Type.Missing handling of Addr_Baudr as
        /// Connect, but is a distinct member under DispId 87.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(87)]
        public virtual extern bool ConnectSync([global::System.Runtime.InteropServices.In()] short sPID, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.Optional()] [global::System.Runtime.InteropServices.DefaultParameterValue(CZCom_PortType.CZCom_PortType_Unchanged)] CZCom_PortType PortType, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.Optional()] [global::System.Runtime.InteropServices.DefaultParameterValue(0)] int PortNbr, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.Optional()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Addr_Baudr);

        /// <summary>
        /// SendReadCan11's outgoing half without a reply parameter. The string still travels as a
        /// BSTR, with sPID defaulting to 0.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(88)]
        public virtual extern bool SendSyncOutCan11([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string SendData, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// SendReadCan11Msg without the out reply. DestAddr and SourceAddr precede the string data.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(89)]
        public virtual extern bool SendSyncOutCan11Msg([global::System.Runtime.InteropServices.In()] short DestAddr, [global::System.Runtime.InteropServices.In()] short SourceAddr, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string SendData, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// In the Can29 form the data is a VARIANT rather than a string, and sPID has no default.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(90)]
        public virtual extern bool SendSyncOutCan29([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object vData, [global::System.Runtime.InteropServices.In()] short sPID);

        /// <summary>
        /// SendReadCan29Msg minus the reply and timeout. The five shorts, VARIANT data and required
        /// sPID keep the same order.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(91)]
        public virtual extern bool SendSyncOutCan29Msg([global::System.Runtime.InteropServices.In()] short DestAddr, [global::System.Runtime.InteropServices.In()] short SourceAddr, [global::System.Runtime.InteropServices.In()] short CmdClass, [global::System.Runtime.InteropServices.In()] short CmdNbr, [global::System.Runtime.InteropServices.In()] short sSubNr, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object vData, [global::System.Runtime.InteropServices.In()] short sPID);

        /// <summary>
        /// Same parameter shape as Send, a VARIANT payload and sPID, under its own DispId 92.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(92)]
        public virtual extern bool SendSyncOut([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object var, short sPID);

        /// <summary>
        /// Same parameter list as SendMessage, including the optional vData that is sent as
        /// Type.Missing when omitted.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(93)]
        public virtual extern bool SendSyncOutMessage(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, short sPID, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.Optional()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object vData);

        /// <summary>
        /// Returns an int with no inputs. It pairs by type with the int Number that
        /// GetMDSProperties takes.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(97)]
        public virtual extern int SearchMDSDevices();

        /// <summary>
        /// For an int Number, returns a short port number and a serial number string through out
        /// parameters. Both out values are set by the marshaler from what the COM object returns.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(98)]
        public virtual extern bool GetMDSProperties([global::System.Runtime.InteropServices.In()] int Number, out short pPortNumber, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pSerialNumber);

        /// <summary>
        /// Maps an int PortNumber to a serial string; GetMDSPort goes the other way. The port is
        /// int on input but short on output, so values outside −32768 to 32767 cannot round-trip
        /// through GetMDSPort.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(99)]
        public virtual extern bool GetMDSSerialNumber([global::System.Runtime.InteropServices.In()] int PortNumber, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pSerialNumber);

        /// <summary>
        /// Reverse lookup of GetMDSSerialNumber: the serial string goes in as a BSTR and the port
        /// comes out as a short.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(100)]
        public virtual extern bool GetMDSPort([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string SerialNumber, out short pPortNumber);

        /// <summary>
        /// Takes the int PortNumber and returns the firmware version as a string through a BSTR out
        /// parameter.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(101)]
        public virtual extern bool GetMDSFirmwareVersion([global::System.Runtime.InteropServices.In()] int PortNumber, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pFirmwareVersion);

        /// <summary>
        /// Same shape as SearchMDSDevices, no inputs and an int result, but a separate member under
        /// DispId 102.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(102)]
        public virtual extern int SearchFFIDevices();

        /// <summary>
        /// Mirrors GetMDSProperties: an int Number in, a short port and a serial string out.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(103)]
        public virtual extern bool GetFFIProperties([global::System.Runtime.InteropServices.In()] int Number, out short pPortNumber, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pSerialNumber);

        /// <summary>
        /// Mirrors GetMDSSerialNumber: int port in, serial string out. The same int-versus-short
        /// port width applies when the result is fed to GetFFIPort.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(104)]
        public virtual extern bool GetFFISerialNumber([global::System.Runtime.InteropServices.In()] int PortNumber, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pSerialNumber);

        /// <summary>
        /// Serial string in, short port out, the inverse of GetFFISerialNumber.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(105)]
        public virtual extern bool GetFFIPort([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string SerialNumber, out short pPortNumber);

        /// <summary>
        /// Takes the int PortNumber and returns the firmware version as a string, like
        /// GetMDSFirmwareVersion.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(106)]
        public virtual extern bool GetFFIFirmwareVersion([global::System.Runtime.InteropServices.In()] int PortNumber, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pFirmwareVersion);

        /// <summary>
        /// Returns an int with no inputs. GetHidDeviceProperties takes an int Number.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(108)]
        public virtual extern int SearchHidDevices();

        /// <summary>
        /// Vendor and product ids both come back as signed shorts, so a value such as 0xFFFF reads
        /// as -1 until cast to ushort. The serial number arrives as a BSTR.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(109)]
        public virtual extern bool GetHidDeviceProperties([global::System.Runtime.InteropServices.In()] int Number, out short pVendorId, out short pPoductId, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pSerialNumber);

        /// <summary>
        /// Takes no sPID, unlike the Can and string exchange methods. The payload and reply are
        /// VARIANTs and lTimeOut defaults to 0.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(110)]
        public virtual extern bool SendReadHID([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object vData, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] out object pReadData, [global::System.Runtime.InteropServices.In()] int lTimeOut = 0);

        /// <summary>
        /// Both values are bytes, so command and result are limited to 0 to 255. The result arrives
        /// through the out byte, not the bool.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(111)]
        public virtual extern bool ReadHID([global::System.Runtime.InteropServices.In()] byte Command, out byte pReadParam, [global::System.Runtime.InteropServices.In()] int lTimeOut = 0);

        /// <summary>
        /// Byte-sized write counterpart of ReadHID: a command byte and a parameter byte, with
        /// lTimeOut defaulting to 0.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(112)]
        public virtual extern bool SetHID([global::System.Runtime.InteropServices.In()] byte Command, [global::System.Runtime.InteropServices.In()] byte Param, [global::System.Runtime.InteropServices.In()] int lTimeOut = 0);

        /// <summary>
        /// The low-level raw methods carry the command as a VARIANT, while the high-level ones at
        /// DispIds 117 to 119 carry a BSTR string. sPID defaults to 0.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(114)]
        public virtual extern bool SendRawLowLevel([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Command, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// Same parameters as SendRawLowLevel, a VARIANT command and sPID defaulting to 0, under
        /// DispId 115.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(115)]
        public virtual extern bool SendSyncOutRawLowLevel([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Command, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// AnswerLength is passed as an int alongside the command, and the answer comes back as a
        /// VARIANT in pAnswer. There is no timeout parameter here, unlike SendReadRaw.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(116)]
        public virtual extern bool SendReadRawLowLevel([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Command, [global::System.Runtime.InteropServices.In()] int AnswerLength, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] out object pAnswer, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// String form of SendRawLowLevel. Command is marshaled as a BSTR and sPID defaults to 0.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(117)]
        public virtual extern bool SendRawHighLevel([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Command, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// String form of SendSyncOutRawLowLevel, with the same BSTR command and default sPID.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(118)]
        public virtual extern bool SendSyncOutRawHighLevel([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Command, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// String in, string out: the answer is a managed string converted from the returned BSTR.
        /// No AnswerLength is taken, unlike the low-level read.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(119)]
        public virtual extern bool SendReadRawHighLevel([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Command, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pAnswer, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// VARIANT command with sPID defaulting to 0, the Mac counterpart of
        /// SendSyncOutRawLowLevel.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(120)]
        public virtual extern bool SendSyncOutMacLowLevel([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Command, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// Mac counterpart of SendRawLowLevel, taking the same VARIANT command and default sPID.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(121)]
        public virtual extern bool SendMacLowLevel([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Command, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// Like SendReadRawLowLevel: a VARIANT command, an int AnswerLength and a VARIANT answer
        /// through pAnswer, with no timeout.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(122)]
        public virtual extern bool SendReadMacLowLevel([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Command, [global::System.Runtime.InteropServices.In()] int AnswerLength, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] out object pAnswer, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// String form of SendMacLowLevel; the command travels as a BSTR.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(123)]
        public virtual extern bool SendMacHighLevel([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Command, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// String form of SendSyncOutMacLowLevel with the same default sPID of 0.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(124)]
        public virtual extern bool SendSyncOutMacHighLevel([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Command, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// String in, string out through pAnswer, with no AnswerLength or timeout.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(125)]
        public virtual extern bool SendReadMacHighLevel([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string Command, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] out string pAnswer, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// Three required shorts, DevAddr, CmdNbr and sIndex, precede a VARIANT payload. Their
        /// order is positional and unchecked by type, and sPID defaults to 0.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(126)]
        public virtual extern bool SendMac6000(short DevAddr, short CmdNbr, short sIndex, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object vData, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// Same parameters as SendMac6000 under DispId 127.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(127)]
        public virtual extern bool SendSyncOutMac6000(short DevAddr, short CmdNbr, short sIndex, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object vData, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// SendMac6000's parameters plus a VARIANT answer through pAnswer, placed before the
        /// defaulted sPID.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(128)]
        public virtual extern bool SendReadMac6000(short DevAddr, short CmdNbr, short sIndex, [global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object vData, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] out object pAnswer, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// Sends a single byte value, limited to 0 to 255, with sPID defaulting to 0.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(129)]
        public virtual extern bool SendMacRequest([global::System.Runtime.InteropServices.In()] byte request, [global::System.Runtime.InteropServices.In()] short sPID = 0);

        /// <summary>
        /// Takes only the VARIANT command. It has no sPID, unlike SendRawLowLevel and
        /// SendRawHighLevel.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(130)]
        public virtual extern bool SendRaw([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Command);

        /// <summary>
        /// Same single VARIANT parameter as SendRaw, under DispId 131.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(131)]
        public virtual extern bool SendSyncOutRaw([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Command);

        /// <summary>
        /// AnswerLength is passed with the command and the reply returns as a VARIANT. Here
        /// lTimeOut defaults to 0 and there is no sPID, the opposite of SendReadRawLowLevel.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(132)]
        public virtual extern bool SendReadRaw([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Command, [global::System.Runtime.InteropServices.In()] int AnswerLength, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] out object pAnswer, [global::System.Runtime.InteropServices.In()] int lTimeOut = 0);

        /// <summary>
        /// TerminationChar is a short, not a char, so a character needs an explicit cast, as in
        /// (short)'\r'. The reply comes back as a VARIANT in pAnswer, and lTimeOut defaults to 0.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(133)]
        public virtual extern bool SendReadToCharacterRaw([global::System.Runtime.InteropServices.In()] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Command, [global::System.Runtime.InteropServices.In()] short TerminationChar, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] out object pAnswer, [global::System.Runtime.InteropServices.In()] int lTimeOut = 0);
    }
}
