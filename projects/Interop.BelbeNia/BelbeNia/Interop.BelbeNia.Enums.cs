/*
 * Defines the integer codes used by the CZCom communication layer. They cover error and state
 * results, how errors and traffic are reported, which message formats are filtered or received,
 * the port type and the simulation mode. Several of the enums are bit sets whose combined members
 * are the OR of single bits, so a value can be tested with & against a named combination. No enum
 * here carries the Flags attribute, so ToString on an unnamed combination yields the bare number.
 */
namespace BelbeNia {
    /// <summary>
    /// Zero means no error, 1 to 10 are state reports, and 16 to 40 are setting checks. From 256
    /// on, each family sits in its own multiple of 256: open 256, receive 512, transmit 1024, sync
    /// 1280, socket and commit 1536, acknowledge 1792, simulation 2048. Dividing a code by 256
    /// therefore gives its family; for example, TransmitTimeout 1026 / 256 = 4.
    /// </summary>
    public enum CZCom_Error {
        
        CZCom_Error_NoError = 0,
        
        CZCom_State_Open = 1,
        
        CZCom_State_Close = 2,
        
        CZCom_State_Login = 3,
        
        CZCom_State_Logout = 4,
        
        CZCom_State_SimOut = 5,
        
        CZCom_State_SimAll = 6,
        
        CZCom_State_SimPart = 7,
        
        CZCom_State_Reconnected = 8,
        
        CZCom_State_Open_Busselect = 9,
        
        CZCom_State_USB_Suspended = 10,
        
        /// <summary>
        /// Numerically 16 lies between the last state code (10) and the first setting error (17).
        /// </summary>
        CZCom_Error_MaxWarning = 16,
        
        CZCom_Error_FormatCombination = 17,
        
        CZCom_Error_UnsupportedFormat = 18,
        
        CZCom_Error_FormatForOpenPort = 19,
        
        CZCom_Error_Baudrate = 20,
        
        CZCom_Error_Handshake = 21,
        
        CZCom_Error_PortType = 22,
        
        CZCom_Error_UndefPortType = 23,
        
        CZCom_Error_EthernetAddress = 24,
        
        CZCom_Error_InvalidAddress = 25,
        
        CZCom_Error_PortNbr = 26,
        
        CZCom_Error_BusSelect = 27,
        
        CZCom_Error_NoCAN = 28,
        
        CZCom_Error_NoString = 29,
        
        CZCom_Error_Stopbits = 30,
        
        CZCom_Error_Databits = 31,
        
        CZCom_Error_Parity = 32,
        
        CZCom_Error_InvalidStopbits = 33,
        
        CZCom_Error_InvalidDatabits = 34,
        
        CZCom_Error_InvalidParity = 35,
        
        CZCom_Error_NoPalm = 36,
        
        CZCom_Error_VID = 37,
        
        CZCom_Error_PID = 38,
        
        CZCom_Error_noMAC = 39,
        
        CZCom_Error_noRaw = 40,
        
        CZCom_Error_Open = 256,
        
        CZCom_Error_OpenPortType = 257,
        
        CZCom_Error_OpenPortNbr = 258,
        
        CZCom_Error_OpenBaudrate = 259,
        
        CZCom_Error_OpenHandshake = 260,
        
        CZCom_Error_OpenEthernetAddress = 261,
        
        CZCom_Error_OpenProperties = 262,
        
        CZCom_Error_OpenUndefPortType = 263,
        
        CZCom_Error_OpenUndefPortNbr = 264,
        
        CZCom_Error_OpenUndefBaudrate = 265,
        
        CZCom_Error_OpenUndefEthernetAddress = 266,
        
        CZCom_Error_OpenNoUSB = 267,
        
        CZCom_Error_OpenNoEthernet = 268,
        
        /// <summary>
        /// Values 273 to 275 are 256 plus the values 17 to 19 of the matching setting checks. The
        /// later Open codes do not keep that offset, so OpenBusSelect is 281, not 256 + 27, and
        /// codes must not be derived by adding 256.
        /// </summary>
        CZCom_Error_OpenFormatCombination = 273,
        
        CZCom_Error_OpenUnsupportedFormat = 274,
        
        CZCom_Error_OpenFormatForOpenPort = 275,
        
        CZCom_Error_OpenDownloadPortTwice = 276,
        
        CZCom_Error_OpenConnectionLost = 277,
        
        CZCom_Error_OpenNoDriver = 278,
        
        CZCom_Error_OpenInitHW = 279,
        
        CZCom_Error_OpenEthernetConflict = 280,
        
        CZCom_Error_OpenBusSelect = 281,
        
        CZCom_Error_OpenNoCAN = 282,
        
        CZCom_Error_OpenNoString = 283,
        
        CZCom_Error_OpenInvalidCOM = 284,
        
        CZCom_Error_OpenStopBits = 285,
        
        CZCom_Error_OpenDataBits = 286,
        
        CZCom_Error_OpenParity = 287,
        
        CZCom_Error_OpenNoPalm = 288,
        
        CZCom_Error_OpenPID = 289,
        
        CZCom_Error_OpenNoMAC = 290,
        
        CZCom_Error_OpenNoRaw = 291,
        
        CZCom_Error_OpenInvalidUSB = 292,
        
        /// <summary>
        /// The CAN11 and CAN29 length checks come in short and long pairs here (514 to 517), and
        /// again in the transmit block (1028 to 1031).
        /// </summary>
        CZCom_Error_Receive = 512,
        
        CZCom_Error_ReceiveTooShort = 513,
        
        CZCom_Error_ReceiveCan11TooShort = 514,
        
        CZCom_Error_ReceiveCan11TooLong = 515,
        
        CZCom_Error_ReceiveCan29TooShort = 516,
        
        CZCom_Error_ReceiveCan29TooLong = 517,
        
        CZCom_Error_ReceiveTooLong = 518,
        
        CZCom_Error_ReceiveReserve2 = 519,
        
        CZCom_Error_ReceiveReserve3 = 520,
        
        CZCom_Error_ReceiveUndefAddress = 521,
        
        CZCom_Error_ReceiveUnexpectedDLE = 522,
        
        CZCom_Error_ReceiveNoASCII = 523,
        
        CZCom_Error_ReceiveFrame = 524,
        
        CZCom_Error_ReceiveUnexpectedCR = 525,
        
        CZCom_Error_ReceiveCharAfterDLE = 526,
        
        CZCom_Error_ReceiveUnexpectedChar = 527,
        
        CZCom_Error_ReceiveBufferFull = 528,
        
        CZCom_Error_ReceiveTimeout = 529,
        
        CZCom_Error_ReceiveTCP_IP_Length = 530,
        
        CZCom_Error_ReceiveFormatNotSupported = 531,
        
        CZCom_Error_ReceiveChecksum = 532,
        
        CZCom_Error_ReceivedNAK = 533,
        
        CZCom_Error_ReceivedNAK93 = 534,
        
        CZCom_Error_Transmit = 1024,
        
        CZCom_Error_TransmitNoOpen = 1025,
        
        CZCom_Error_TransmitTimeout = 1026,
        
        CZCom_Error_TransmitTooShort = 1027,
        
        CZCom_Error_TransmitCan11TooShort = 1028,
        
        CZCom_Error_TransmitCan11TooLong = 1029,
        
        CZCom_Error_TransmitCan29TooShort = 1030,
        
        CZCom_Error_TransmitCan29TooLong = 1031,
        
        CZCom_Error_TransmitChannelBlocked = 1032,
        
        CZCom_Error_TransmitResereve1 = 1033,
        
        CZCom_Error_TransmitNoMsgSupport = 1034,
        
        CZCom_Error_NoSingleChar = 1035,
        
        CZCom_Error_TransmitUndefAddress = 1036,
        
        CZCom_Error_TransmitFormatNotSupported = 1037,
        
        CZCom_Error_TransmitEmptyString = 1038,
        
        CZCom_Error_TransmitNoArrayAccess = 1039,
        
        CZCom_Error_TransmitArrayDimension = 1040,
        
        CZCom_Error_TransmitArrayEmpty = 1041,
        
        CZCom_Error_TransmitArrayElements = 1042,
        
        CZCom_Error_TransmitVariantType = 1043,
        
        CZCom_Error_TransmitDestAddress = 1044,
        
        CZCom_Error_TransmitSrcAddress = 1045,
        
        CZCom_Error_TransmitFormatType = 1046,
        
        CZCom_Error_TransmitUSBsuspended = 1047,
        
        CZCom_Error_TransmitSync = 1048,
        
        CZCom_Error_TransmitAcknowledge = 1049,
        
        /// <summary>
        /// The blocks from here on start one above their multiple of 256: 1281 = 5 × 256 + 1, 1537
        /// = 6 × 256 + 1, 1793 = 7 × 256 + 1 and 2049 = 8 × 256 + 1.
        /// </summary>
        CZCom_Error_SyncTimeout = 1281,
        
        CZCom_Error_Winsocket = 1537,
        
        CZCom_Error_CommitFailed = 1538,
        
        CZCom_Error_CommitData = 1539,
        
        CZCom_Error_CommitUnexpected = 1540,
        
        CZCom_Error_AckTimeout = 1793,
        
        CZCom_Error_AckFailed = 1794,
        
        CZCom_Error_AckUnexpected = 1796,
        
        CZCom_Error_SimulationNotChanged = 2049,
        
        CZCom_Error_SimulationNoArrayAccess = 2050,
        
        CZCom_Error_SimulationArrayDimension = 2051,
        
        CZCom_Error_SimulationNotConnected = 2052,
        
        CZCom_Error_SimulationAlreadyConnected = 2053,
        
        CZCom_Error_SimulationOnlyOne = 2054,
        
        CZCom_Error_SimulationAddressNotChanged = 2055,
        
        CZCom_Error_SimulationInvalidMode = 2056,
        
        CZCom_Error_SimulationCommandRejected = 2057,
        
        CZCom_Error_SimulationOpen = 2058,
    }

    
    /// <summary>
    /// Two bits: Numbers is 1, Strings is 2, and NumbersStrings is their OR, 3. Nothing (0) is also
    /// the default of an unset field of this type.
    /// </summary>
    public enum CZCom_ErrorMode {
        
        CZCom_ErrorMode_Nothing = 0,
        
        CZCom_ErrorMode_Numbers = 1,
        
        CZCom_ErrorMode_Strings = 2,
        
        CZCom_ErrorMode_NumbersStrings = 3,
    }
    
    /// <summary>
    /// Each base format is one bit (1, 2, 4, 8, 16, 32, 512, 1024), and the named combinations are
    /// ORs of these. For example, Can 3 = Can11 | Can29 and MAC_ALL 1536 = MAC | MAC6000.
    /// </summary>
    public enum CZCom_FormatFilter {
        
        CZCom_FormatFilter_Nothing = 0,
        
        CZCom_FormatFilter_Can11 = 1,
        
        CZCom_FormatFilter_Can29 = 2,
        
        CZCom_FormatFilter_Can = 3,
        
        CZCom_FormatFilter_String = 4,
        
        CZCom_FormatFilter_Palm = 8,
        
        CZCom_FormatFilter_HID = 16,
        
        CZCom_FormatFilter_Raw = 32,
        
        /// <summary>
        /// Bit 256 is ORed onto the CAN bits: Can11_BusSelect 257 = 256 | 1, Can29_BusSelect 258 =
        /// 256 | 2 and Can_BusSelect 259 = 256 | 3.
        /// </summary>
        CZCom_FormatFilter_BusSelect = 256,
        
        CZCom_FormatFilter_Can11_BusSelect = 257,
        
        CZCom_FormatFilter_Can29_BusSelect = 258,
        
        CZCom_FormatFilter_Can_BusSelect = 259,
        
        CZCom_FormatFilter_MAC = 512,
        
        CZCom_FormatFilter_MAC6000 = 1024,
        
        CZCom_FormatFilter_MAC_ALL = 1536,
    }
    
    /// <summary>
    /// Values 1 to 32 and 1024 equal the same-named FormatFilter bits. For those types, ANDing the
    /// type with a filter value is nonzero exactly when the filter includes that format.
    /// </summary>
    public enum CZCom_MessageType {
        
        CZCom_MessageType_Info_0 = 0,
        
        CZCom_MessageType_CAN11 = 1,
        
        CZCom_MessageType_CAN29 = 2,
        
        CZCom_MessageType_String = 4,
        
        CZCom_MessageType_Palm = 8,
        
        CZCom_MessageType_HID = 16,
        
        CZCom_MessageType_Raw = 32,
        
        /// <summary>
        /// The three MAC values are consecutive rather than single bits: 513 is 512 | 1 and 514 is
        /// 512 | 2. Masking them against a filter therefore also hits the Can11 or Can29 bit.
        /// </summary>
        CZCom_MessageType_MAC_LOW = 512,
        
        CZCom_MessageType_MAC_HIGH = 513,
        
        CZCom_MessageType_MAC_REQ = 514,
        
        CZCom_MessageType_MAC_6000 = 1024,
    }
    
    /// <summary>
    /// The low byte holds the _ASCII members, while bits 256 to 2048 hold the others, so the two
    /// groups never share a bit.
    /// </summary>
    public enum CZCom_MonitorMode {
        
        CZCom_MonitorMode_Nothing = 0,
        
        CZCom_MonitorMode_Error_ASCII = 1,
        
        CZCom_MonitorMode_State_ASCII = 2,
        
        CZCom_MonitorMode_SendRawData_ASCII = 4,
        
        CZCom_MonitorMode_ReceiveRawData_ASCII = 8,
        
        CZCom_MonitorMode_SendMsg_ASCII = 16,
        
        CZCom_MonitorMode_ReceiveMsg_ASCII = 32,
        
        /// <summary>
        /// 15 = 1 | 2 | 4 | 8, so this combination includes the Error and State bits as well as
        /// both raw-data bits. AllMsg_ASCII 51 = 1 | 2 | 16 | 32 likewise carries Error and State.
        /// </summary>
        CZCom_MonitorMode_AllRawData_ASCII = 15,
        
        CZCom_MonitorMode_AllMsg_ASCII = 51,
        
        /// <summary>
        /// 255 sets all eight low bits, including 64 and 128, which no single member names.
        /// </summary>
        CZCom_MonitorMode_All_ASCII = 255,
        
        CZCom_MonitorMode_SendMsg = 256,
        
        CZCom_MonitorMode_ReceiveMsg = 512,
        
        /// <summary>
        /// 768 = 256 | 512, just as AllRawData 3072 = 1024 | 2048 below.
        /// </summary>
        CZCom_MonitorMode_AllMsg = 768,
        
        CZCom_MonitorMode_SendRawData = 1024,
        
        CZCom_MonitorMode_ReceiveRawData = 2048,
        
        CZCom_MonitorMode_AllRawData = 3072,
        
        /// <summary>
        /// int.MinValue sets only the sign bit, 0x80000000, which no other member uses. It differs
        /// from Nothing (0), which is the default of an unset field of this type.
        /// </summary>
        CZCom_MonitorMode_NoMonitor = -2147483648,
    }
    
    public enum CZCom_PortType {
        
        /// <summary>
        /// 0 is the default of a PortType field, so an unset field reads as Unchanged, not None.
        /// </summary>
        CZCom_PortType_Unchanged = 0,
        
        CZCom_PortType_RS232 = 1,
        
        CZCom_PortType_Ethernet = 2,
        
        CZCom_PortType_CANusb = 3,
        
        CZCom_PortType_USB = 4,
        
        CZCom_PortType_HID = 5,
        
        /// <summary>
        /// CAN29 over the LVDS link of a real-time controller (051)
        /// </summary>
        CZCom_PortType_LVDS = 6,
        
        /// <summary>
        /// No port configured (device PortType "None"); not a server value, so outside 0..5.
        /// </summary>
        CZCom_PortType_None = -1,
    }
    
    /// <summary>
    /// Single bits 256, 512 and 4096 with no overlap, so they can be ORed together; 0 is both
    /// Nothing and the default.
    /// </summary>
    public enum CZCom_ReceiveMode {
        
        CZCom_ReceiveMode_Nothing = 0,
        
        CZCom_ReceiveMode_Message = 256,
        
        CZCom_ReceiveMode_Data = 512,
        
        CZCom_ReceiveMode_Char = 4096,
    }
    
    /// <summary>
    /// These are plain values, not bits, so All and Partially are not meant to be combined. Nothing
    /// (0) is the default.
    /// </summary>
    public enum CZCom_SimulationMode {
        
        CZCom_SimulationMode_Nothing = 0,
        
        CZCom_SimulationMode_All = 1,
        
        CZCom_SimulationMode_Partially = 2,
    }
}
