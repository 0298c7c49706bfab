/*
 * Declares the managed binding for a COM dual interface identified by the Guid below, so .NET code
 * can connect to a port, send and read data, and look up devices. Being ComImport, it holds no
 * state or code: casting a COM object to IPort makes the runtime query that object for this IID,
 * and each call is forwarded to it. Members fall into families: connection control keyed by a
 * short sPID, the same type GetProcID returns and ReleaseProcID accepts; sends in plain, Sync,
 * SyncOut and SendRead forms with Msg and Subbus variants; and Search/Get pairs for USB, MDS, FFI
 * and HID devices.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BelbeNia
{
	[Guid("63120782-B930-4C88-A109-16C8389B12CB")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public partial interface IPort
	{
		/// <summary>
		/// For a dual ComImport interface, declaration order is also the vtable slot order after
		/// IDispatch, so inserting or reordering members breaks early-bound calls even when DispIds
		/// stay correct. This getter returns a BSTR as a string, but the setter under the same
		/// DispId 20 takes a VARIANT, and a C# property cannot mix the two types.
		/// </summary>
		string IPAddress
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(20)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// SpecialName and the set_ prefix mark this as the put half of IPAddress, yet C# callers
		/// must call set_IPAddress(value) as a method; the argument is marshalled as a VARIANT.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(20)]
		void set_IPAddress([In][MarshalAs(UnmanagedType.Struct)] object pVal);

		/// <summary>
		/// A COM property that takes an argument cannot be a C# property, so it appears as a get_
		/// method; get_IsRS232PortAvailable(1) asks about port number 1.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(29)]
		bool get_IsRS232PortAvailable([In] int PortNbr);

		/// <summary>
		/// Without PreserveSig, a failing HRESULT is thrown as an exception, so false and an
		/// exception are separate outcomes to handle. An omitted PortType becomes
		/// CZCom_PortType_Unchanged and PortNbr 0; Addr_Baudr has no default, so C# passes
		/// Type.Missing, which arrives as a missing-argument VARIANT.
		/// </summary>
		[DispId(40)]
		bool Connect([In] short sPID, [In][Optional][DefaultParameterValue(CZCom_PortType.CZCom_PortType_Unchanged)] CZCom_PortType PortType, [In][Optional][DefaultParameterValue(0)] int PortNbr, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Addr_Baudr);

		[DispId(41)]
		bool Disconnect([In] short sPID);

		[DispId(42)]
		bool LockPort([In] short sPID);

		[DispId(43)]
		bool UnLockPort([In] short sPID);

		[DispId(44)]
		bool SendChar(short c);

		/// <summary>
		/// var travels as a VARIANT, so one signature accepts any value the VARIANT marshaller can
		/// convert; SendSync and SendSyncOut take the same payload, SendSync adding lTimeOut.
		/// </summary>
		[DispId(47)]
		bool Send([MarshalAs(UnmanagedType.Struct)] object var, short sPID);

		[DispId(48)]
		bool SendSync([In][MarshalAs(UnmanagedType.Struct)] object var, [In] int lTimeOut, short sPID);

		/// <summary>
		/// Message sends pass MsgType and the address and command fields as separate shorts before
		/// sPID; vData is optional and becomes Type.Missing when omitted.
		/// </summary>
		[DispId(49)]
		bool SendMessage(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, short sPID, [In][Optional][MarshalAs(UnmanagedType.Struct)] object vData);

		[DispId(50)]
		bool SendMessageSync(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, short sPID, [In][Optional][MarshalAs(UnmanagedType.Struct)] object vData, [In] int lTimeOut = 0);

		[DispId(51)]
		bool SendSubbus([In] short SubbusAddr, [In][MarshalAs(UnmanagedType.Struct)] object var, short sPID);

		[DispId(52)]
		bool SendSyncSubbus([In] short SubbusAddr, [In][MarshalAs(UnmanagedType.Struct)] object var, [In] int lTimeOut, short sPID);

		/// <summary>
		/// Here SubbusAddr follows SourceAddr, but SendReadCan29MsgSubbus puts it first; since all
		/// these arguments are shorts, a swapped positional call still compiles.
		/// </summary>
		[DispId(53)]
		bool SendMessageSubbus(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short SubbusAddr, short CmdClass, short CmdNbr, short sSubNr, short sPID, [In][Optional][MarshalAs(UnmanagedType.Struct)] object vData);

		[DispId(54)]
		bool SendMessageSyncSubbus(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short SubbusAddr, short Cmdass, short CmdNbr, short sSubNr, short sPID, [In][Optional][MarshalAs(UnmanagedType.Struct)] object vData, [In] int lTimeOut = 0);

		/// <summary>
		/// The string in pReadData is converted from a BSTR that the marshaller then frees; sPID
		/// comes last with C# default 0, unlike Send and SendSync, where it is required.
		/// </summary>
		[DispId(55)]
		bool SendReadCan11([In][MarshalAs(UnmanagedType.BStr)] string SendData, [MarshalAs(UnmanagedType.BStr)] out string pReadData, [In] short sPID = 0);

		[DispId(56)]
		bool SendReadCan11Msg([In] short DestAddr, [In] short SourceAddr, [In][MarshalAs(UnmanagedType.BStr)] string SendData, [MarshalAs(UnmanagedType.BStr)] out string pReadData, [In] short sPID = 0);

		[DispId(57)]
		bool SendReadCan11Subbus([In] short SubbusAddr, [In][MarshalAs(UnmanagedType.BStr)] string SendData, [MarshalAs(UnmanagedType.BStr)] out string pReadData, [In] short sPID = 0);

		[DispId(58)]
		bool SendReadCan11MsgSubbus([In] short DestAddr, [In] short SourceAddr, [In] short SubbusAddr, [In][MarshalAs(UnmanagedType.BStr)] string SendData, [MarshalAs(UnmanagedType.BStr)] out string pReadData, [In] short sPID = 0);

		[DispId(59)]
		short GetProcID();

		[DispId(60)]
		bool ReleaseProcID([In] short sPID);

		/// <summary>
		/// Unlike the Can11 reads, which exchange strings, the Can29 reads take and return
		/// VARIANTs, so pReadData arrives as an object that callers must cast; sPID has no default
		/// and must precede the optional lTimeOut.
		/// </summary>
		[DispId(61)]
		bool SendReadCan29([In][MarshalAs(UnmanagedType.Struct)] object vData, [MarshalAs(UnmanagedType.Struct)] out object pReadData, [In] short sPID, [In] int lTimeOut = 0);

		[DispId(62)]
		bool SendReadCan29Msg([In] short DestAddr, [In] short SourceAddr, [In] short CmdClass, [In] short CmdNbr, [In] short sSubNr, [In][MarshalAs(UnmanagedType.Struct)] object vData, [MarshalAs(UnmanagedType.Struct)] out object pReadData, [In] short sPID, [In] int lTimeOut = 0);

		[DispId(63)]
		bool SendReadCan29Subbus([In] short SubbusAddr, [In][MarshalAs(UnmanagedType.Struct)] object vData, [MarshalAs(UnmanagedType.Struct)] out object pReadData, [In] short sPID, [In] int lTimeOut = 0);

		[DispId(64)]
		bool SendReadCan29MsgSubbus([In] short SubbusAddr, [In] short DestAddr, [In] short SourceAddr, [In] short CmdClass, [In] short CmdNbr, [In] short sSubNr, [In][MarshalAs(UnmanagedType.Struct)] object vData, [MarshalAs(UnmanagedType.Struct)] out object pReadData, [In] short sPID, [In] int lTimeOut = 0);

		/// <summary>
		/// Returns an int and pairs with GetUSBDeviceProperties, which takes an int Number and
		/// fills product id, name and serial out parameters; the MDS, FFI and HID families follow
		/// the same Search-then-Get shape.
		/// </summary>
		[DispId(65)]
		int SearchUSBDevices();

		[DispId(70)]
		bool UpdateUsedProperties();

		/// <summary>
		/// Both sPID and lTimeOut default to 0; C# compiles optional values into each call site, so
		/// changing a default here leaves already-built callers passing the old one.
		/// </summary>
		[DispId(82)]
		bool SendReadString([In][MarshalAs(UnmanagedType.BStr)] string SendData, [MarshalAs(UnmanagedType.BStr)] out string pReadData, [In] short sPID = 0, [In] int lTimeOut = 0);

		[DispId(84)]
		bool GetUSBDeviceProperties([In] int Number, out short pPoductId, [MarshalAs(UnmanagedType.BStr)] out string pName, [MarshalAs(UnmanagedType.BStr)] out string pSerialNumber);

		/// <summary>
		/// Takes the same arguments and defaults as Connect under its own DispId; arguments are
		/// matched by position, so keep both lists in the same order.
		/// </summary>
		[DispId(87)]
		bool ConnectSync([In] short sPID, [In][Optional][DefaultParameterValue(CZCom_PortType.CZCom_PortType_Unchanged)] CZCom_PortType PortType, [In][Optional][DefaultParameterValue(0)] int PortNbr, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Addr_Baudr);

		[DispId(88)]
		bool SendSyncOutCan11([In][MarshalAs(UnmanagedType.BStr)] string SendData, [In] short sPID = 0);

		[DispId(89)]
		bool SendSyncOutCan11Msg([In] short DestAddr, [In] short SourceAddr, [In][MarshalAs(UnmanagedType.BStr)] string SendData, [In] short sPID = 0);

		[DispId(90)]
		bool SendSyncOutCan29([In][MarshalAs(UnmanagedType.Struct)] object vData, [In] short sPID);

		[DispId(91)]
		bool SendSyncOutCan29Msg([In] short DestAddr, [In] short SourceAddr, [In] short CmdClass, [In] short CmdNbr, [In] short sSubNr, [In][MarshalAs(UnmanagedType.Struct)] object vData, [In] short sPID);

		[DispId(92)]
		bool SendSyncOut([MarshalAs(UnmanagedType.Struct)] object var, short sPID);

		[DispId(93)]
		bool SendSyncOutMessage(CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short sSubNr, short sPID, [In][Optional][MarshalAs(UnmanagedType.Struct)] object vData);

		/// <summary>
		/// MDS lookups go both ways: GetMDSSerialNumber maps an int port to a serial, and
		/// GetMDSPort maps a serial to a short port, which widens to int when passed back.
		/// </summary>
		[DispId(97)]
		int SearchMDSDevices();

		[DispId(98)]
		bool GetMDSProperties([In] int Number, out short pPortNumber, [MarshalAs(UnmanagedType.BStr)] out string pSerialNumber);

		[DispId(99)]
		bool GetMDSSerialNumber([In] int PortNumber, [MarshalAs(UnmanagedType.BStr)] out string pSerialNumber);

		[DispId(100)]
		bool GetMDSPort([In][MarshalAs(UnmanagedType.BStr)] string SerialNumber, out short pPortNumber);

		[DispId(101)]
		bool GetMDSFirmwareVersion([In] int PortNumber, [MarshalAs(UnmanagedType.BStr)] out string pFirmwareVersion);

		[DispId(102)]
		int SearchFFIDevices();

		[DispId(103)]
		bool GetFFIProperties([In] int Number, out short pPortNumber, [MarshalAs(UnmanagedType.BStr)] out string pSerialNumber);

		[DispId(104)]
		bool GetFFISerialNumber([In] int PortNumber, [MarshalAs(UnmanagedType.BStr)] out string pSerialNumber);

		[DispId(105)]
		bool GetFFIPort([In][MarshalAs(UnmanagedType.BStr)] string SerialNumber, out short pPortNumber);

		[DispId(106)]
		bool GetFFIFirmwareVersion([In] int PortNumber, [MarshalAs(UnmanagedType.BStr)] out string pFirmwareVersion);

		/// <summary>
		/// HID properties add a vendor id to the product id and serial; the HID calls below take no
		/// sPID.
		/// </summary>
		[DispId(108)]
		int SearchHidDevices();

		[DispId(109)]
		bool GetHidDeviceProperties([In] int Number, out short pVendorId, out short pPoductId, [MarshalAs(UnmanagedType.BStr)] out string pSerialNumber);

		[DispId(110)]
		bool SendReadHID([In][MarshalAs(UnmanagedType.Struct)] object vData, [MarshalAs(UnmanagedType.Struct)] out object pReadData, [In] int lTimeOut = 0);

		/// <summary>
		/// ReadHID returns one byte through pReadParam for a byte Command, while SetHID sends one
		/// Param byte; both default lTimeOut to 0.
		/// </summary>
		[DispId(111)]
		bool ReadHID([In] byte Command, out byte pReadParam, [In] int lTimeOut = 0);

		[DispId(112)]
		bool SetHID([In] byte Command, [In] byte Param, [In] int lTimeOut = 0);

		/// <summary>
		/// Raw and Mac commands come in LowLevel forms taking a VARIANT and HighLevel forms taking
		/// a string, each with send, SyncOut and SendRead variants; only the LowLevel reads take
		/// AnswerLength.
		/// </summary>
		[DispId(114)]
		bool SendRawLowLevel([In][MarshalAs(UnmanagedType.Struct)] object Command, [In] short sPID = 0);

		[DispId(115)]
		bool SendSyncOutRawLowLevel([In][MarshalAs(UnmanagedType.Struct)] object Command, [In] short sPID = 0);

		[DispId(116)]
		bool SendReadRawLowLevel([In][MarshalAs(UnmanagedType.Struct)] object Command, [In] int AnswerLength, [MarshalAs(UnmanagedType.Struct)] out object pAnswer, [In] short sPID = 0);

		[DispId(117)]
		bool SendRawHighLevel([In][MarshalAs(UnmanagedType.BStr)] string Command, [In] short sPID = 0);

		[DispId(118)]
		bool SendSyncOutRawHighLevel([In][MarshalAs(UnmanagedType.BStr)] string Command, [In] short sPID = 0);

		[DispId(119)]
		bool SendReadRawHighLevel([In][MarshalAs(UnmanagedType.BStr)] string Command, [MarshalAs(UnmanagedType.BStr)] out string pAnswer, [In] short sPID = 0);

		[DispId(120)]
		bool SendSyncOutMacLowLevel([In][MarshalAs(UnmanagedType.Struct)] object Command, [In] short sPID = 0);

		[DispId(121)]
		bool SendMacLowLevel([In][MarshalAs(UnmanagedType.Struct)] object Command, [In] short sPID = 0);

		[DispId(122)]
		bool SendReadMacLowLevel([In][MarshalAs(UnmanagedType.Struct)] object Command, [In] int AnswerLength, [MarshalAs(UnmanagedType.Struct)] out object pAnswer, [In] short sPID = 0);

		[DispId(123)]
		bool SendMacHighLevel([In][MarshalAs(UnmanagedType.BStr)] string Command, [In] short sPID = 0);

		[DispId(124)]
		bool SendSyncOutMacHighLevel([In][MarshalAs(UnmanagedType.BStr)] string Command, [In] short sPID = 0);

		[DispId(125)]
		bool SendReadMacHighLevel([In][MarshalAs(UnmanagedType.BStr)] string Command, [MarshalAs(UnmanagedType.BStr)] out string pAnswer, [In] short sPID = 0);

		/// <summary>
		/// DevAddr, CmdNbr and sIndex come before the VARIANT payload; SendReadMac6000 returns its
		/// answer as an object.
		/// </summary>
		[DispId(126)]
		bool SendMac6000(short DevAddr, short CmdNbr, short sIndex, [In][MarshalAs(UnmanagedType.Struct)] object vData, [In] short sPID = 0);

		[DispId(127)]
		bool SendSyncOutMac6000(short DevAddr, short CmdNbr, short sIndex, [In][MarshalAs(UnmanagedType.Struct)] object vData, [In] short sPID = 0);

		[DispId(128)]
		bool SendReadMac6000(short DevAddr, short CmdNbr, short sIndex, [In][MarshalAs(UnmanagedType.Struct)] object vData, [MarshalAs(UnmanagedType.Struct)] out object pAnswer, [In] short sPID = 0);

		[DispId(129)]
		bool SendMacRequest([In] byte request, [In] short sPID = 0);

		/// <summary>
		/// The plain Raw methods take no sPID, unlike RawLowLevel and RawHighLevel, and SendReadRaw
		/// takes lTimeOut instead.
		/// </summary>
		[DispId(130)]
		bool SendRaw([In][MarshalAs(UnmanagedType.Struct)] object Command);

		[DispId(131)]
		bool SendSyncOutRaw([In][MarshalAs(UnmanagedType.Struct)] object Command);

		[DispId(132)]
		bool SendReadRaw([In][MarshalAs(UnmanagedType.Struct)] object Command, [In] int AnswerLength, [MarshalAs(UnmanagedType.Struct)] out object pAnswer, [In] int lTimeOut = 0);

		/// <summary>
		/// Takes a short TerminationChar where SendReadRaw takes AnswerLength; lTimeOut again
		/// defaults to 0.
		/// </summary>
		[DispId(133)]
		bool SendReadToCharacterRaw([In][MarshalAs(UnmanagedType.Struct)] object Command, [In] short TerminationChar, [MarshalAs(UnmanagedType.Struct)] out object pAnswer, [In] int lTimeOut = 0);
	}
}
