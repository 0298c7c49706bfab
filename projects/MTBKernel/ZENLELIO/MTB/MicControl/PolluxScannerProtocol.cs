namespace ZENLELIO.MTB.MicControl
{
	// CAN29 protocol constants of the Pollux slide scanner (037): request classes, the scanner
	// command and its sub-numbers, message classes and scanner error codes. The values are those
	// the simulated firmware answers to.
	internal enum CAN29MsgType
	{
		CAN29_READ_REQ = 24,
		CAN29_SEND_REQ = 25
	}

	internal enum CAN29CMD
	{
		CAN29_SC_MESSAGES = 0xA1
	}

	internal enum CAN29MsgID
	{
		CAN29_MSG_SC_GET_SCAN_ACCESS = 0x01,
		CAN29_SC_MESSAGES_GET_SCAN_WORK_STATE = 0x02,
		CAN29_SC_MESSAGES_SCAN_LED = 0x03,
		CMDPERIPH_CZ_GetScannerSlidePosition = 0x04,
		CMDPERIPH_CZ_FullLoadScannerTrayPosition = 0x05,
		CMDPERIPH_CZ_EmptyLoadScannerTrayPosition = 0x06
	}

	internal enum CAN29Class
	{
		SLIDE_LOADER = 0x07,
		ACKNOWLEDGES = 0x09
	}

	internal enum CAN29Error
	{
		SCAN_SYSTEM_INTERNAL_ERROR = 0x01,
		SCAN_LOADER_INTERNAL = 0x02,
		SCAN_TIMEOUT = 0x03,
		SCAN_POS_NOT_REACHED = 0x04,
		SCAN_POS_NOT_ALLOWED = 0x05,
		SCAN_NO_TRAY_LOADED = 0x06,
		SCAN_TRAY_NOT_LOADED = 0x07,
		SCAN_TRAY_NOT_UNLOADED = 0x08,
		SCAN_TRAY_ALREADY_LOADED = 0x09,
		SCAN_TRAY_LOCKED = 0x0A,
		SCAN_NO_FREE_SLOT = 0x0B,
		SCAN_SLOT_OCCUPIED = 0x0C,
		SCAN_SLIDE_NOT_AVAILABLE = 0x0D,
		SCAN_FILE_ERROR = 0x0E
	}

	/// <summary>Command names of the slide scanner in the available command set modes.</summary>
	internal static class MTBSlideScannerCmd
	{
		public const string SETPOSITION = "SetPosition";
		public const string LOADTRAY = "LoadTray";
		public const string UNLOADTRAY = "UnloadTray";
	}

	/// <summary>Client types holding the scanner's access lock (byte 1 of the access state).</summary>
	internal enum MTBLockingClientType
	{
		MTBCAN29 = 2
	}

	/// <summary>The server's own client, which keeps the root monitored for the slide scanner.</summary>
	internal static class MTBBase
	{
		public const string ServerClientID = "MTBServer";
	}
}
