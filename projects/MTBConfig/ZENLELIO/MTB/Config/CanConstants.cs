namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Endpoints of CAN 2.9 inquiries: the PC as sender (0x10, as MTBConfigIOCAN29 sends) and the
	/// read command class (24, as the readers use).
	/// </summary>
	public enum CZCom_Node : short
	{
		EP_Host_Primary = 0x10,
		EP_MCXX_PI = 24,
	}

	/// <summary>
	/// Device ids of the changer element count query (24/161/5); no value source, so the node
	/// numbers of the same devices in PhxNode are used.
	/// </summary>
	public enum CAN29DeviceIDs : byte
	{
		RefTurret = 1,
		Tube2TV = 46,
	}

	/// <summary>
	/// Expected answer length of a Phoenix login reply, as IM2Login passes it (0x02).
	/// </summary>
	public static class PhxCanPriority
	{
		public const int NextCard = 0x02;
	}
}
