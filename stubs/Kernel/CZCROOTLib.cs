// Stand-in for the enums of the CAN root server's type library CZCROOTLib (COM, not available
// here); used by the 042 devices to address NMT messages and statistics branches. The values are
// this stand-in's own: a branch value holds a CAN address in its high byte and a device ID in its
// low byte.
namespace CZCROOTLib
{
	public enum MessageAddress : ushort
	{
		mcCmdReset = 0x0000,
		mcCmdSet = 0x0001,
		mcObjECU = 0x0000,
		mcObjAppl = 0x0010,
		mcObjAxis0 = 0x0010,
		mcObjAxis1 = 0x0020,
		mcProcApplRangeMin = 0x1900,
		mcProcNetNodeInfoAddr = 0x0100
	}

	public enum CommandSetTypes
	{
		mcCmdSetSetTime = 25
	}

	public enum NMTCommandNo
	{
		mcSetLocalTimeDate = 2
	}
}
