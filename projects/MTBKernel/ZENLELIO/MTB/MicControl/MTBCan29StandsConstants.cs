/*
 * Holds the numeric vocabulary of the CAN29 stand protocol as compile-time constants in static
 * classes: host and group addresses, command numbers, command classes, sub numbers, error codes
 * and bit positions in a device status word. Several values repeat across groups (0x10 twice as
 * the host address, 0x07 and 0x09 as both changer and generic classes, 0x01 and 0x02 in many
 * sub-number groups). A value therefore identifies a message only together with the command number
 * and class it travels with. Nothing here holds state or runs code; callers compare incoming
 * fields against these values and build outgoing fields from them.
 */
namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Protocol constants of the CAN29 stands (main controller node): host address, command classes,
	/// command and sub numbers, status bits. Components are told apart by command number and CAN ID.
	/// </summary>
	public static class API
	{
		public const short DLLIdMC = 0x10;
		/// <summary>
		/// AllComponents and AllFocusDrives sit at the top of the byte range, above any single
		/// component address.
		/// </summary>
		public const short AllComponents = 0xFF;
		public const short AllFocusDrives = 0xFE;
		// command numbers
		public const short CmdCan29ChangerPosition = 0x40;
		public const short CmdCan29Lock = 0x41;
		// command classes of events (info) and completions
		public const short CmdClassChangerPar = 0x07;
		public const short CmdClassMonitoring = 0x09;
		// sub numbers
		public const short ParCmdShortCan = 0x01;
		public const short ActPosCan = 0x02;
		public const short SettledCan = 0x03;
		public const short StatusShortCan = 0x04;
		public const short MessageShortCan = 0x05;
		public const short MessageAbortCan = 0x06;
		public const short MaxPosCan = 0x08;
		public const short StatusCan = 0x11;
		public const short StatusMonitoringCan = 0x1F;
		public const short SetPositionCan = 0x01;
		public const short SetPositionLockedCan = 0x02;
		public const short LockMTBCan = 0x01;
		public const short UnlockMTBCan = 0x02;
		public const short RenewLockMTBCan = 0x03;
		public const short AdDevMQCan = 0x30;
		public const short AdMQCan = 0x31;
		public const short AdMQUnitSamplesCan = 0x32;
		public const short MessageTypeNormal = 0;
		public const short MonitoringAllowed = 1;
		public const byte ErrorCodePositioningAbort = 0x01;
		public const byte ErrorCodeCommandNotLocked = 0x02;
		// bits of the status word
		public const int StatusOnOffDeviceBit = 0;
		public const int StatusOn3200KDeviceBit = 1;
		/// <summary>Bits 2 and 3 (the axes read them there).</summary>
		public const int StatusMotorizationDeviceBit = 2;
		/// <summary>
		/// The mask applies after shifting by StatusMotorizationDeviceBit: a status of 0x0008 gives
		/// (0x0008 &gt;&gt; 2) &amp; 0x03 = 2.
		/// </summary>
		public const int MotorizationDeviceBitMask = 0x03;
		public const int StatusSettledDeviceBit = 4;
		public const int StatusLockedDeviceBit = 5;
		public const int StatusOnSWLimitMinDeviceBit = 6;
		public const int StatusOnSWLimitMaxDeviceBit = 7;
		// bit 8: the axis supports triggered execution (read by the axes)
		public const int StatusOnLoadPositionDeviceBit = 9;
		public const int StatusOnWorkPositionDeviceBit = 10;
		public const int StatusOnHWLimitMinDeviceBit = 11;
		public const int StatusOnHWLimitMaxDeviceBit = 12;
		public const int StatusOilStopActiveDeviceBit = 13;
		public const int StatusClosedLoopAvailableDeviceBit = 14;
	}

	/// <summary>Command numbers of the axes.</summary>
	public static class MTBCANAddress
	{
		public const short CAN_AXIS = 0x5F;
		public const short CAN_LIM_AXIS = 0x60;
	}

	public static class MTBCAN_TYPES
	{
		/// <summary>Source address of control messages (the host).</summary>
		public const short MTBCAN_MSG_CONTROL = 0x10;
	}

	public static class MTBCAN_Values
	{
		public const short EXEC_INDEX = 0;
	}

	public static class COMMAND_CLASS
	{
		public const short CMD_CLASS_INF = 0x07;
		public const short CMD_CLASS_DONE = 0x09;
		public const short CMD_CLASS_REQ = 0x18;
		public const short CMD_CLASS_SET = 0x19;
		/// <summary>Set without completion message.</summary>
		public const short CMD_CLASS_SOA = 0x1A;
	}

	/// <summary>
	/// The set sub numbers line up with MTBAXIS_REQ and INFAXIS_ChA: 0x02 and 0x08 to 0x0C name the
	/// same quantity whether it is set (CMD_CLASS_SET), requested (CMD_CLASS_REQ) or reported as an
	/// event (CMD_CLASS_INF).
	/// </summary>
	public static class MTBAXIS_SET
	{
		public const short SetPosition = 0x02;
		public const short SetPositionLoad = 0x03;
		public const short SetSpeed = 0x04;
		public const short SetSpeedLoad = 0x05;
		public const short SetCalibrate = 0x06;
		public const short SetCalibrateLoad = 0x07;
		public const short SetLimitH = 0x08;
		public const short SetLimitL = 0x09;
		public const short SetMeasureOrigin = 0x0A;
		public const short SetJoySpeed = 0x0B;
		public const short SetJoyAccel = 0x0C;
	}

	/// <summary>
	/// Requests 0x0D to 0x0F have no set counterpart; 0x0E and 0x0F share their numbers with
	/// INFAXIS_ChA_CalibU and INFAXIS_ChA_CalibO.
	/// </summary>
	public static class MTBAXIS_REQ
	{
		public const short MTBAXIS_REQ_POSITION = 0x02;
		public const short MTBAXIS_REQ_LIMITH = 0x08;
		public const short MTBAXIS_REQ_LIMITL = 0x09;
		public const short MTBAXIS_REQ_MEASORIGIN = 0x0A;
		public const short MTBAXIS_REQ_JOY_SPEED = 0x0B;
		public const short MTBAXIS_REQ_JOY_ACCEL = 0x0C;
		public const short MTBAXIS_REQ_CALIB_POS = 0x0D;
		public const short MTBAXIS_REQ_CALIBVALUE_L = 0x0E;
		public const short MTBAXIS_REQ_CALIBVALUE_U = 0x0F;
	}

	public static class MTBAXIS_Values
	{
		public const byte Calib_UNTEN = 0;
		public const byte Calib_OBEN = 1;
	}

	/// <summary>Sub numbers of the axis events (class CMD_CLASS_INF).</summary>
	public static class INFAXIS_ChA
	{
		public const short INFAXIS_ChA_Start = 0x01;
		public const short INFAXIS_ChA_Positon = 0x02;
		public const short INFAXIS_ChA_SyncStatus = 0x03;
		public const short INFAXIS_ChA_LimH = 0x08;
		public const short INFAXIS_ChA_LimL = 0x09;
		public const short INFAXIS_ChA_MeassOrigin = 0x0A;
		public const short INFAXIS_ChA_JoyGeschw = 0x0B;
		public const short INFAXIS_ChA_JoyBeschl = 0x0C;
		public const short INFAXIS_ChA_CalibU = 0x0E;
		public const short INFAXIS_ChA_CalibO = 0x0F;
	}

	public static class INFDRIVE_ChA
	{
		public const short INFDRIVE_ChA_Settled = 0x04;
	}

	/// <summary>Sub numbers of the completion of a positioning towards the lower / upper end.</summary>
	public static class DONE_CHANNEL
	{
		/// <summary>
		/// These completion sub numbers lie above the 0x01 to 0x0F range used by the axis set,
		/// request and event sub numbers, so they do not overlap them.
		/// </summary>
		public const short DONE_CHANNEL_POS_UNTEN = 0x20;
		public const short DONE_CHANNEL_POS_OBEN = 0x21;
	}

	public static class LIMSubID
	{
		public const byte LIM01 = 0xF1;
		public const byte LIM02 = 0xF2;
	}

	public static class MTBMoveModes
	{
		public const byte MOVE_DRIVE_UNSYNC = 0;
	}

	public static class MTBMonitorType
	{
		public const int Monitoring = 1;
	}

	public static class MTBCtrlCan29CmdClass
	{
		public const short ImageFilterClass = 0x0B;
		public const short ImageManagerClass = 0x05;
	}

	public static class MTBCtrlCan29TransferItems
	{
		public const short ReadCompleteDescriptorAnsw = 0x04;
		public const short PartialReadDescriptorAnsw = 0x10;
	}
}
