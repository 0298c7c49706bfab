// Stand-in for the enums of the CAN root server's type library CZCROOTLib (COM, not available
// here); used by the 042 devices to address NMT messages and statistics branches. The values are
// this stand-in's own: a branch value holds a CAN address in its high byte and a device ID in its
// low byte.
namespace CZCROOTLib
{
	// Combined with '|' and casts to ushort at the call sites, so constants, not an enum.
	public static class MessageAddress
	{
		public const ushort mcCmdReset = 0x0000;
		public const ushort mcCmdSet = 0x0001;
		public const ushort mcObjECU = 0x0000;
		public const ushort mcObjAppl = 0x0010;
		public const ushort mcObjAxis0 = 0x0010;
		public const ushort mcObjAxis1 = 0x0020;
		public const ushort mcProcApplRangeMin = 0x1900;
		public const ushort mcProcNetNodeInfoAddr = 0x0100;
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
