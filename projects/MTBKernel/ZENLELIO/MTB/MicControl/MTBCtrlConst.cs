namespace ZENLELIO.MTB.MicControl
{
	/// <summary>Command numbers of the incubation system: its components and its controller.</summary>
	internal static class MTBCtrlConst
	{
		public const short CAN29_DESTADDR_COMPONENT = 0xb0;
		public const short CAN29_DESTADDR_CONTROLLER = 0xb1;
	}

	/// <summary>Sub numbers of the incubation channels: the main temperature switch.</summary>
	internal enum MTBCtrlIncubationChannel
	{
		MainAdd = 0x22
	}
}
