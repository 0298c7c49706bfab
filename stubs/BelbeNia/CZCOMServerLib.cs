// Stand-in for the enums of the CAN communication server's type library CZCOMServerLib (COM,
// not available here); used by the stand-alone CAN29 servos (021) and the simulated firmware.
namespace CZCOMServerLib
{
	public enum CZCOM_NodeType
	{
		CZCOM_NODE_ECU = 0x10
	}

	public enum CZCOM_CMDID
	{
		CZCAN_CMD_READ = 0x07,
		CZCAN_CMD_EXT = 0x09,
		// the generic multiple-answer class: the only one 004's SendReadMultipleCan29Msg sends
		CZCAN_DDIT = 0x15
	}

	public enum CAN29_CMD
	{
		CAN29_CMD_MONITORING_SUBSCRIPTION = 0x20,
		CAN29_CMD_SET_LOCKSTATE = 0x21,
		CAN29_GET_POSITIONINGSTATE = 0x22
	}

	public enum CAN29_EVENT : byte
	{
		CAN29_EVENT_NO_INDEX_FOUND = 0x01,
		CAN29_EVENT_POSITIONINGCOMMAND_NOT_EXECUTABLE = 0x02,
		CAN29_EVENT_COMMAND_NOT_EXECUTED = 0x03,
		CAN29_EVENT_DEVICE_NOT_INIT = 0x04
	}
}
